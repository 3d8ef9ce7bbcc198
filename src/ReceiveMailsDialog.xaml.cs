using System;
using System.Windows;
using System.Windows.Threading;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// ReceiveMailsDialog.xaml 的交互逻辑
    /// Shows the progress text of the receive in progress; the stop button asks the receive to
    /// stop. It closes when the receive ends: the completion handlers close it, and an
    /// interrupted receive sets _ISFinishedReceiveMails.
    /// </summary>
    public partial class ReceiveMailsDialog : Window
    {
        public static bool _ISFinishedReceiveMails = false;

        private DispatcherTimer timerRunning = new DispatcherTimer();

        public ReceiveMailsDialog()
        {
            InitializeComponent();
            _ISFinishedReceiveMails = false;

            timerRunning.Interval = TimeSpan.FromMilliseconds(200);
            timerRunning.Tick += new EventHandler(timerRunning_Tick);
            timerRunning.IsEnabled = true;
        }

        private void timerRunning_Tick(object sender, EventArgs e)
        {
            if (_ISFinishedReceiveMails)
            {
                _ISFinishedReceiveMails = false;
                this.Close();
                return;
            }
            if (MainWindow._MainWindow._CurrentMailboxSendReceiveString != "")
            {
                labelText.Text = MainWindow._MainWindow._CurrentMailboxSendReceiveString;
            }
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            Facade._UserInterrupte = true;
            btnStop.IsEnabled = false;
            labelText.Text = "正在停止收取邮件 . . . . . .";
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            timerRunning.IsEnabled = false;
        }
    }
}
