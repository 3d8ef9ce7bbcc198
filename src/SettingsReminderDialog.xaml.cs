/*
 * OK and Cancel set DialogResult to true or false, which closes the window and makes ShowDialog
 * return that value; it must be opened with ShowDialog or the setters throw.
 */
using System.Windows;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// SettingsReminderDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SettingsReminderDialog : Window
    {
        public SettingsReminderDialog()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
