/*
 * Shows a contact list read from an XML file in the configuration folder, and lets the user sort,
 * edit, delete and mail contacts. The constructor loads the Contacts object, builds the grid
 * columns from user settings, then binds the list through LoadContacts. Each editor path opens a
 * modal ContactEditor and then rebinds through LoadContacts. Deletion changes
 * _contacts.ContactsList in memory, writes the whole list back to the same file, and rebinds. The
 * handlers share _contacts and ContactsFileName with static state on MainWindow and Facade, which
 * must be set up before this control is used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.Mime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ActiveUp.Net.Mail;
namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// ContactView.xaml 的交互逻辑
    /// </summary>
    public partial class ContactView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Combined with MainWindow._ConfigurationFolder for both loading and saving; it stays
        /// empty when the constructor returns early.
        /// </summary>
        public string ContactsFileName = "";
        /// <summary>
        /// LoadContacts and the delete handler read this list, so both assume construction got past
        /// the main-window check; otherwise it stays null.
        /// </summary>
        public Contacts _contacts = null;
        public ContactView()
        {
            InitializeComponent();

            // With no main window there is no configuration folder to read from, so construction
            // stops after InitializeComponent and the columns stay as the markup declares them.
            if (MainWindow._MainWindow == null)
            {
                return;
            }
            ContactsFileName = "Contacts.xml";
            _contacts = Contacts.Load(Path.Combine(MainWindow._ConfigurationFolder, ContactsFileName));
            
            // Rebuilds the columns from scratch in a fixed order. User name and email are always
            // added; each other column is added only when its settings flag is true.
            // btnPropertiesContact_Click repeats this same sequence.
            contactListViewGridView.Columns.Clear();
            if (SelteRex.DesktopClient.WPF.Properties.Settings.Default.IsManColunmVisible)
            {
                contactListViewGridView.Columns.Add(IsManColumn);
            }
            contactListViewGridView.Columns.Add(UserNameColumn);
            contactListViewGridView.Columns.Add(EmailAddressColumn);
            if (SelteRex.DesktopClient.WPF.Properties.Settings.Default.CompanyNameColumnVisible)
            {
                contactListViewGridView.Columns.Add(CompanyNameColumn);
            }
            if (SelteRex.DesktopClient.WPF.Properties.Settings.Default.TitleColunmVisible)
            {
                contactListViewGridView.Columns.Add(TitleColumn);
            }
            if (SelteRex.DesktopClient.WPF.Properties.Settings.Default.RealAddressColumnVisible)
            {
                contactListViewGridView.Columns.Add(RealAddressColumn);
            }
            if (SelteRex.DesktopClient.WPF.Properties.Settings.Default.PhoneCallColumnVisible)
            {
                contactListViewGridView.Columns.Add(PhoneCallColumn);
            }
            if (SelteRex.DesktopClient.WPF.Properties.Settings.Default.LastEmailSubjectColumnVisible)
            {
                contactListViewGridView.Columns.Add(LastSentMailSubjectColumn);
            }
            
            LoadContacts();
        }
        /// <summary>
        /// ItemsSource is set to null before Items.Clear because WPF throws if Items is cleared
        /// while ItemsSource is set. Rebinding to the same list also makes the view show edits made
        /// by the editor dialogs.
        /// </summary>
        public void LoadContacts()
        {
            this.contactListView.ItemsSource = null;
            this.contactListView.Items.Clear();
            this.contactListView.ItemsSource = _contacts.ContactsList;
            this.contactListView.InvalidateVisual();
            
        }
        /// <summary>
        /// Binds a list supplied by the caller instead of _contacts, which stays unchanged, so a
        /// later LoadContacts returns to the full list.
        /// </summary>
        public void LoadContactsExt(BindingList<Contact> contactlist)
        {
            this.contactListView.ItemsSource = null;
            this.contactListView.Items.Clear();
            this.contactListView.ItemsSource = contactlist;
            this.contactListView.InvalidateVisual();
        }
        private void contactListView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }
        /// <summary>
        /// Each sort handler clears the old sort first, so only one column is ever sorted. The
        /// Click event fires after the toggle has flipped, so a first click (unchecked to checked)
        /// sorts descending, a second click sorts ascending, and a null state also sorts
        /// descending. The property name string must match a Contact property.
        /// </summary>
        private void btnIsManColumn_Click(object sender, RoutedEventArgs e)
        {
            this.contactListView.Items.SortDescriptions.Clear();
            this.contactListView.Items.SortDescriptions.Add(new SortDescription("IsMan", ((sender as ToggleButton).IsChecked == false) ? ListSortDirection.Ascending : ListSortDirection.Descending));
        }
        private void btnUserNameColumn_Click(object sender, RoutedEventArgs e)
        {
            this.contactListView.Items.SortDescriptions.Clear();
            this.contactListView.Items.SortDescriptions.Add(new SortDescription("UserName", ((sender as ToggleButton).IsChecked == false) ? ListSortDirection.Ascending : ListSortDirection.Descending));
        }
        private void btnCompanyNameColumn_Click(object sender, RoutedEventArgs e)
        {
            this.contactListView.Items.SortDescriptions.Clear();
            this.contactListView.Items.SortDescriptions.Add(new SortDescription("CompanyName", ((sender as ToggleButton).IsChecked == false) ? ListSortDirection.Ascending : ListSortDirection.Descending));
        }
        private void btnTitleColumn_Click(object sender, RoutedEventArgs e)
        {
            this.contactListView.Items.SortDescriptions.Clear();
            this.contactListView.Items.SortDescriptions.Add(new SortDescription("Title", ((sender as ToggleButton).IsChecked == false) ? ListSortDirection.Ascending : ListSortDirection.Descending));
        }
        private void btnRealAddressColumn_Click(object sender, RoutedEventArgs e)
        {
            this.contactListView.Items.SortDescriptions.Clear();
            this.contactListView.Items.SortDescriptions.Add(new SortDescription("RealAddress", ((sender as ToggleButton).IsChecked == false) ? ListSortDirection.Ascending : ListSortDirection.Descending));
        }
        private void btnPhoneCallColumn_Click(object sender, RoutedEventArgs e)
        {
            this.contactListView.Items.SortDescriptions.Clear();
            this.contactListView.Items.SortDescriptions.Add(new SortDescription("PhoneCall", ((sender as ToggleButton).IsChecked == false) ? ListSortDirection.Ascending : ListSortDirection.Descending));
        }
        private void btnLastSentMailSubjectColumn_Click(object sender, RoutedEventArgs e)
        {
            this.contactListView.Items.SortDescriptions.Clear();
            this.contactListView.Items.SortDescriptions.Add(new SortDescription("LastSentMailSubject", ((sender as ToggleButton).IsChecked == false) ? ListSortDirection.Ascending : ListSortDirection.Descending));
        }
        private void btnEmmailAddressColumn_Click(object sender, RoutedEventArgs e)
        {
            this.contactListView.Items.SortDescriptions.Clear();
            this.contactListView.Items.SortDescriptions.Add(new SortDescription("EmailAddress", ((sender as ToggleButton).IsChecked == false) ? ListSortDirection.Ascending : ListSortDirection.Descending));
        }
        /// <summary>
        /// The editor is shown modally, so the rebind runs only after it closes; this handler does
        /// not save anything itself.
        /// </summary>
        private void btnNewContact_Click(object sender, RoutedEventArgs e)
        {
            ContactEditor contactEditorDialog = new ContactEditor() { newContact=true };
            contactEditorDialog.LoadForm();
            contactEditorDialog.ShowDialog();
            LoadContacts();
        }
        /// <summary>
        /// When nothing is selected, contact is null and is passed to the editor as it is.
        /// </summary>
        private void btnEditContact_Click(object sender, RoutedEventArgs e)
        {
            Contact contact = this.contactListView.SelectedItem as Contact;
            ContactEditor contactEditorDialog = new ContactEditor() {_contact=contact };
            contactEditorDialog.LoadForm();
            contactEditorDialog.ShowDialog();
            LoadContacts();
        }
        /// <summary>
        /// The tooltip is rebuilt on every mouse move, so it shows the contact's current values
        /// even after an edit.
        /// </summary>
        private void ListViewItem_MouseMove(object sender, MouseEventArgs e)
        {
            var item = sender as ListViewItem;
            item.ToolTip = MakeListViewItemToolTipText(item.Content as Contact);
        }
        /// <summary>
        /// Builds one labelled line per field, separated by newlines. Any IsMan value other than
        /// true picks the second gender label.
        /// </summary>
        private string MakeListViewItemToolTipText(Contact contact)
        {
            return
                "联系人: " + contact.UserName + "\n" +
                "性别: " + (contact.IsMan == true ? "男性" : "女性") + "\n" +
                "邮件地址: " + contact.EmailAddress + "\n" +
                "公司: " + contact.CompanyName + "\n" +
                "职称: " + contact.Title + "\n" +
                "通讯地址: " + contact.RealAddress + "\n" +
                "电话: " + contact.PhoneCall + "\n" +
                "最新邮件: " + contact.LastSentMailSubject;
        }
        /// <summary>
        /// A sending account and its facade must both be selected, or the user is warned and no
        /// dialog opens.
        /// </summary>
        private void btnNewEmailContact_Click(object sender, RoutedEventArgs e)
        {
            if (Facade._CurrentAccountInfo == null || Facade._CurrentOneFacade == null)
            {
                MessageBox.Show("请选择一个发信邮箱！", "SelteRex Email Clent", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            string toString = "";
            Contact contact = this.contactListView.SelectedItem as Contact;
            if (contact == null)
            {
                return;
            }
            // A contact with a name N and address A gives "\"N\" <A>, ", and one without a name
            // gives "A, ". The trailing comma and space act as a recipient separator.
            if(contact.UserName!="")
            {
                toString += "\"" + contact.UserName + "\" <" + contact.EmailAddress + ">, ";
            }
            else
            {
                toString += contact.EmailAddress  + ", ";
            }
           
            // The dialog is modeless and gets the account and facade before LoadMessage;
            // ChangeTheme is called only after Show.
            MailSenderDialog mailSenderDialog = new MailSenderDialog() { _ToAddress = toString };
            string name = "\"" + Facade._CurrentAccountInfo.UserName.Trim() + "\"";
            mailSenderDialog._CurrentAccount = Facade._CurrentAccountInfo;
            mailSenderDialog._OneFacade = Facade._CurrentOneFacade;
            mailSenderDialog.Title = "发送邮件" + " : " + name + " " + Facade._CurrentAccountInfo.EmailAddress;
            mailSenderDialog.LoadMessage(null, MailSenderType.NewMessage, null);
            mailSenderDialog.Show();
            mailSenderDialog.ChangeTheme();
        }
        private void contactListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            string toString = "";
            Contact contact = this.contactListView.SelectedItem as Contact;
            if (contact != null)
            {
                if(contact.UserName!="")
                {
                    toString += "\"" + contact.UserName + "\" <" + contact.EmailAddress + ">, ";
                }
                else
                {
                    toString += contact.EmailAddress + ", ";
                }
            }
            // Looks for any open sender dialog that is Topmost. If one exists, the contact editor
            // is not opened below.
            bool isFormExistence = false;
            foreach(MailSenderDialog msd in MainWindow.mailSenderFormList)
            {
                if(msd.Topmost)
                {
                    isFormExistence = true;
                    break;
                }
            }
           
            // Selects the first main-window combo entry equal to the contact's user name, counting
            // the index by hand. If nothing matches, the selection is left as it was.
            if (contact != null && contact.UserName != "")
            {

                int i = 0;
                foreach (string con in MainWindow._MainWindow.contactComboBox.Items)
                {
                    if (con == contact.UserName)
                    {
                        MainWindow._MainWindow.contactComboBox.SelectedIndex = i;
                        break;
                    }
                    i++;
                }

            }
            // Runs only when no topmost sender dialog was found. It opens the modal editor for the
            // selected contact, which may be null, and then rebinds.
            if (!isFormExistence)
            {

                ContactEditor contactEditorDialog = new ContactEditor() { _contact = contact };
                contactEditorDialog.LoadForm();
                contactEditorDialog.ShowDialog();
                LoadContacts();
                this.contactListView.InvalidateVisual();
            }
        }
        private void btnDeleteContact_Click(object sender, RoutedEventArgs e)
        {
            // The selected items are copied first because the view is bound to ContactsList, and
            // removing from that list can change SelectedItems during iteration.
            List<Contact> contactTempArray = new List<Contact>();
            foreach (object contact in this.contactListView.SelectedItems)
            {
                contactTempArray.Add(contact as Contact);
            }
            foreach (Contact tempContact in contactTempArray)
            {
                // Finds each contact by ID with a linear scan and removes only the first match; a
                // contact that is not found is skipped. For example, with IDs [1,3,5,7] and 3 and
                // 7 selected, index 1 is removed, leaving [1,5,7], and then index 2 is removed.
                int index = 0;
                bool isFind = false;
                foreach (Contact contact in _contacts.ContactsList)
                {
                    if (contact.ID == tempContact.ID)
                    {
                        isFind = true;
                        break;
                    }
                    ++index;
                }
                if (isFind)
                {
                    _contacts.ContactsList.RemoveAt(index);
                }
                if (contactTempArray.Count <= 0)
                {
                    break;
                }
            }
            // The whole list is saved to the same file on every delete, even when nothing was
            // selected.
            Contacts.Save(Path.Combine(MainWindow._ConfigurationFolder, ContactsFileName), _contacts);
            LoadContacts();
        }
        /// <summary>
        /// The context menu items simply forward to the matching button handlers.
        /// </summary>
        private void newEmailContactMenuItem_Click(object sender, RoutedEventArgs e)
        {
            btnNewEmailContact_Click(sender,e);
        }
        private void editContactMenuItem_Click(object sender, RoutedEventArgs e)
        {
            btnEditContact_Click(sender, e);
        }
        private void deleteContactMenuItem_Click(object sender, RoutedEventArgs e)
        {
            btnDeleteContact_Click(sender, e);
        }

        /// <summary>
        /// Once the modal properties dialog closes, the columns are rebuilt from the settings it
        /// may have changed. The items are not rebound, only the columns.
        /// </summary>
        private void btnPropertiesContact_Click(object sender, RoutedEventArgs e)
        {
            ContactViewPropertiesDialog contactViewPropertiesDialog = new ContactViewPropertiesDialog();
            contactViewPropertiesDialog.ShowDialog();

            contactListViewGridView.Columns.Clear();
            if (SelteRex.DesktopClient.WPF.Properties.Settings.Default.IsManColunmVisible)
            {
                contactListViewGridView.Columns.Add(IsManColumn);
            }
            contactListViewGridView.Columns.Add(UserNameColumn);
            contactListViewGridView.Columns.Add(EmailAddressColumn);
            if (SelteRex.DesktopClient.WPF.Properties.Settings.Default.CompanyNameColumnVisible)
            {
                contactListViewGridView.Columns.Add(CompanyNameColumn);
            }
            if (SelteRex.DesktopClient.WPF.Properties.Settings.Default.TitleColunmVisible)
            {
                contactListViewGridView.Columns.Add(TitleColumn);
            }
            if (SelteRex.DesktopClient.WPF.Properties.Settings.Default.RealAddressColumnVisible)
            {
                contactListViewGridView.Columns.Add(RealAddressColumn);
            }
            if (SelteRex.DesktopClient.WPF.Properties.Settings.Default.PhoneCallColumnVisible)
            {
                contactListViewGridView.Columns.Add(PhoneCallColumn);
            }
            if (SelteRex.DesktopClient.WPF.Properties.Settings.Default.LastEmailSubjectColumnVisible)
            {
                contactListViewGridView.Columns.Add(LastSentMailSubjectColumn);
            }
        }
    }
}
