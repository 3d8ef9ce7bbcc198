/*
 * Code-behind of the About window, whose only action is that the OK button closes it.
 */
using System.Windows;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// AboutDialog.xaml 的交互逻辑
    /// </summary>
    public partial class AboutDialog : Window
    {
        public AboutDialog()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
