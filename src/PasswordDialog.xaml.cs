using System.Windows;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// PasswordDialog.xaml 的交互逻辑
    /// Asked at start when the settings need a password: only the right password gives true.
    /// </summary>
    public partial class PasswordDialog : Window
    {
        private bool _IsRightClose = false;

        public PasswordDialog()
        {
            InitializeComponent();
            txtPasswordbox.Focus();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (txtPasswordbox.Password == Facade._clientSettings.Password)
            {
                _IsRightClose = true;
                this.DialogResult = true;
            }
            else
            {
                labelMessage.Content = "密码不正确，请重新输入！";
                txtPasswordbox.Password = "";
                txtPasswordbox.Focus();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            _IsRightClose = true;
            this.DialogResult = false;
        }

        /// <summary>
        /// Closing by the title bar counts as cancel.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!_IsRightClose)
            {
                this.DialogResult = false;
            }
        }
    }
}
