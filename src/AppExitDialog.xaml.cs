using SelteRex.DesktopClient.WPF;
using System.Windows;
using System.Windows.Controls;


namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// AppExitDialog.xaml 的交互逻辑
    /// </summary>
    public partial class AppExitDialog : Window
    {
        private bool _IsRightClose;

        public AppExitDialog()
        {
            this.InitializeComponent();
            this._IsRightClose = false;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Ticking "don't ask again" stores NeedAnswerExit as false and saves the settings at
            // once, before the dialog closes. IsChecked is a nullable bool, and the cast throws if
            // it is null.
            Facade._clientSettings.NeedAnswerExit = !(bool)ChkAnswer.IsChecked;
            Facade.GetInstance().SaveClientSettings();

            // The flag is set before DialogResult, because setting DialogResult closes the window
            // and raises Closing, which checks this flag.
            this._IsRightClose = true;
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this._IsRightClose = true;
            this.DialogResult = false;
        }

        /// <summary>
        /// Blocks closing by the title bar close button or Alt+F4. Only the OK and Cancel buttons
        /// can end the dialog.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.DialogResult == true || this._IsRightClose == true)
            {
                e.Cancel = false;
            }
            else
            {
                e.Cancel = true;
            }
        }
    }
}
