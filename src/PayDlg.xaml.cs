using System.Windows;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// PayDlg.xaml 的交互逻辑
    /// Stand-in for the purchase of an activation code: the payment services are stand-ins that
    /// answer unpaid, and closing the dialog changes no licence value.
    /// </summary>
    public partial class PayDlg : Window
    {
        public PayDlg()
        {
            InitializeComponent();
        }

        private void btnAliPay_Click(object sender, RoutedEventArgs e)
        {
            ShowPaymentResult(new AliPay().Pay());
        }

        private void btnWechat_Click(object sender, RoutedEventArgs e)
        {
            ShowPaymentResult(new Wechat().Pay());
        }

        private void ShowPaymentResult(bool paid)
        {
            if (!paid)
            {
                MessageBox.Show("支付未完成，没有获得授权码！", Constants.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
