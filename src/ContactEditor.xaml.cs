/*
 * Edits a single Contact in a modal window. The caller sets _contact (or leaves it null for a
 * blank form) and newContact, then calls LoadForm before showing the window. OK checks the email
 * (required) and phone (optional), copies the fields into _contact, and then either adds it to the
 * main window's contact collection or updates the entry with the same ID. It then saves the whole
 * collection to a file and refreshes the main window's combo box. The window only closes through
 * OK or Cancel.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// ContactEditor.xaml 的交互逻辑
    /// </summary>
    public partial class ContactEditor : Window
    {
        public Contact _contact = null;
        /// <summary>
        /// Holds the IsMan value as loaded, so Cancel can undo what ChkIsMan_Click has already
        /// written into _contact.
        /// </summary>
        bool _isMan = false;
        /// <summary>
        /// Set by the caller: true adds _contact to the collection; false updates the existing
        /// entry whose ID matches.
        /// </summary>
        public bool newContact = false;
        /// <summary>
        /// Set by OK and Cancel so the Closing handler lets the window close; a close from anywhere
        /// else is cancelled.
        /// </summary>
        bool _IsRightClose = false;

        public ContactEditor()
        {
            InitializeComponent();
            _IsRightClose = false;
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Set before the checks and reset on each failing path, so a rejected OK leaves the
            // window open and still blocked from closing.
            _IsRightClose = true;

            if (TxtEmailAddress.Text == "" || !Contacts.IsTrueEmailAddress(TxtEmailAddress.Text))
            {
                System.Windows.MessageBox.Show("不是正确的邮箱地址！", "SelteRex Desktop Client", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
                _IsRightClose = false;
                return;
            }
            

            // The phone number is checked only when something was typed; an empty phone is
            // accepted.
            if (TxtPhoneCall.Text != "" && !Contacts.IsTruePhoneNo(TxtPhoneCall.Text))
            {
                System.Windows.MessageBox.Show("不是正确的电话号码格式！", "SelteRex Desktop Client", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
                _IsRightClose = false;
                return;
            }

            _contact.UserName = TxtUserName.Text;
            _contact.EmailAddress = TxtEmailAddress.Text;
            _contact.CompanyName = TxtCompany.Text;
            _contact.Title = TxtTitle.Text;
            _contact.RealAddress = TxtRealAddress.Text;
            _contact.PhoneCall = TxtPhoneCall.Text;
            // IsChecked is a nullable bool; the cast expects it to hold true or false.
            _contact.IsMan = (bool)ChkIsMan.IsChecked;
            
            if (newContact)
            {
                MainWindow._MainWindow.contactView._contacts.AddContact(_contact);
            }
            else
            {
                // Only the first entry with a matching ID is updated. If none matches, nothing
                // changes in the list, but the file is still saved below.
                foreach (Contact c in MainWindow._MainWindow.contactView._contacts.ContactsList)
                {
                    if (c.ID == _contact.ID)
                    {
                        c.UserName = _contact.UserName;
                        c.EmailAddress = _contact.EmailAddress;
                        c.CompanyName = _contact.CompanyName;
                        c.Title = _contact.Title;
                        c.RealAddress = _contact.RealAddress;
                        c.PhoneCall = _contact.PhoneCall;
                        c.IsMan = _contact.IsMan;
                        break;
                    }
                }
            }
            // The whole collection is written to the file in the configuration folder on every
            // successful OK.
            Contacts.Save(Path.Combine(MainWindow._ConfigurationFolder, MainWindow._MainWindow.contactView.ContactsFileName), MainWindow._MainWindow.contactView._contacts);
            MainWindow._MainWindow.Refresh_findContactToolStripComboBox();

            this.DialogResult = true;
            this.Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            _IsRightClose = true;
            // Restores the loaded IsMan value, because clicking the checkbox writes straight into
            // _contact.
            _contact.IsMan = _isMan;
            this.DialogResult = false;
            this.Close();
        }

        private void contactDialog_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Return anywhere in the window, including inside a text box, submits the form. It
                // is taken on key down, so the key up of a Return that closed a message box does
                // not submit again.
                BtnOK_Click(sender, e);
            }
        }

        /// <summary>
        /// Fills the form from _contact and locks the email box for an existing contact. When
        /// _contact is null, it creates a new Contact that defaults to IsMan true and the man
        /// picture. It does not set newContact.
        /// </summary>
        public void LoadForm()
        {
            if (_contact != null)
            {
                TxtUserName.Text = _contact.UserName;
                TxtEmailAddress.IsReadOnly = true;
                TxtEmailAddress.Text = _contact.EmailAddress;
                TxtCompany.Text = _contact.CompanyName;
                TxtTitle.Text = _contact.Title;
                TxtRealAddress.Text = _contact.RealAddress;
                TxtPhoneCall.Text = _contact.PhoneCall;
                _isMan = _contact.IsMan;
                if (_contact.IsMan == true)
                {
                    picHead.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/Images/Contacts/Man.png", UriKind.RelativeOrAbsolute));
                    ChkIsMan.IsChecked = true;
                }
                else
                {
                    picHead.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/Images/Contacts/Woman.png", UriKind.RelativeOrAbsolute));
                    ChkIsMan.IsChecked = false;
                }
            }
            else
            {
                _contact = new Contact();
                _contact.IsMan = true;
                ChkIsMan.IsChecked = true;
                picHead.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/Images/Contacts/Man.png", UriKind.RelativeOrAbsolute));
            }
        }

        /// <summary>
        /// Updates _contact and the picture at once, before OK, which is why Cancel has to restore
        /// _isMan.
        /// </summary>
        private void ChkIsMan_Click(object sender, RoutedEventArgs e)
        {
            _contact.IsMan = (bool)ChkIsMan.IsChecked;
            if ((bool)ChkIsMan.IsChecked == true)
            {
                picHead.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/Images/Contacts/Man.png", UriKind.RelativeOrAbsolute));
            }
            else
            {
                picHead.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/Images/Contacts/Woman.png", UriKind.RelativeOrAbsolute));
            }
        }

        private void contactDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A close started any other way, such as the title bar button, is cancelled and leaves
            // the window open.
            if (DialogResult == true || _IsRightClose == true)
            {
                e.Cancel = false;
            }
            else
                e.Cancel = true;
        }
    }
}
