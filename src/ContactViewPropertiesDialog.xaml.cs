/*
 * Lets the user choose which contact list columns are visible. The constructor copies the stored
 * application settings into the checkboxes. OK writes them back and persists them with
 * Settings.Save; Cancel leaves the settings unchanged. As in the contact editor, the window only
 * closes through OK or Cancel.
 */
using System.Windows;
using System.Windows.Input;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// ContactViewPropertiesDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ContactViewPropertiesDialog : Window
    {
        bool _IsRightClose = false;

        public ContactViewPropertiesDialog()
        {
            this.InitializeComponent();
            _IsRightClose = false;
            // The property names, including the Colunm spelling, must match the generated settings
            // class exactly.
            ChkIsMan.IsChecked = SelteRex.DesktopClient.WPF.Properties.Settings.Default.IsManColunmVisible;
            ChkCompanyName.IsChecked = SelteRex.DesktopClient.WPF.Properties.Settings.Default.CompanyNameColumnVisible;
            ChkTitle.IsChecked = SelteRex.DesktopClient.WPF.Properties.Settings.Default.TitleColunmVisible;
            ChkRealAddress.IsChecked = SelteRex.DesktopClient.WPF.Properties.Settings.Default.RealAddressColumnVisible;
            ChkPhoneCall.IsChecked = SelteRex.DesktopClient.WPF.Properties.Settings.Default.PhoneCallColumnVisible;
            ChkLastEmailSubject.IsChecked = SelteRex.DesktopClient.WPF.Properties.Settings.Default.LastEmailSubjectColumnVisible;
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            SelteRex.DesktopClient.WPF.Properties.Settings.Default.IsManColunmVisible = (bool)ChkIsMan.IsChecked;
            SelteRex.DesktopClient.WPF.Properties.Settings.Default.CompanyNameColumnVisible = (bool)ChkCompanyName.IsChecked;
            SelteRex.DesktopClient.WPF.Properties.Settings.Default.TitleColunmVisible = (bool)ChkTitle.IsChecked;
            SelteRex.DesktopClient.WPF.Properties.Settings.Default.RealAddressColumnVisible = (bool)ChkRealAddress.IsChecked;
            SelteRex.DesktopClient.WPF.Properties.Settings.Default.PhoneCallColumnVisible = (bool)ChkPhoneCall.IsChecked;
            SelteRex.DesktopClient.WPF.Properties.Settings.Default.LastEmailSubjectColumnVisible = (bool)ChkLastEmailSubject.IsChecked;
            // Save persists the values so they are still in effect the next time the application
            // runs.
            SelteRex.DesktopClient.WPF.Properties.Settings.Default.Save();

            _IsRightClose = true;
            this.DialogResult = true;
            this.Close();
        }
        
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // DialogResult true or _IsRightClose lets the window close; any other close, such as
            // the title bar button, is cancelled.
            if (DialogResult == true || _IsRightClose == true)
            {
                e.Cancel = false;
            }
            else
                e.Cancel = true;
        }

        /// <summary>
        /// Return released anywhere in the window submits the form, just as OK does.
        /// </summary>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                BtnOK_Click(sender, e);
            }
        }

        /// <summary>
        /// Only the checkboxes were changed, so closing here leaves the stored settings as they
        /// were.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            _IsRightClose = true;
            this.DialogResult = false;
            this.Close();
        }
    }
}
