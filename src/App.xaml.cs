using System; using System.Windows;using System.Threading;using System.Diagnostics;

namespace SelteRex.DesktopClient.WPF
{

    /// <summary>

    /// App.xaml 的交互逻辑

    /// </summary>

    public partial class App : Application
    {
        public static MainWindow _RootMainWindow;

        public System.Windows.Media.Brush WindowForegroundBrush;
        public System.Windows.Media.Brush Brush;
        public bool _IsCurrentDark = true;
        public Application _App;

        void Application_Startup(object sender, StartupEventArgs e)
        {
            // Waits 500 ms, then checks up to three times with a 1 s pause after each busy result,
            // so a closing instance has up to 3.5 s to exit before this one gives up.
            Thread.Sleep(500);

            bool isrunning = false;
            for (int i = 0; i < 3; i++)
            {
                //给资源充足时间清理！

                isrunning = AppAlreadyRunning();
                if (!isrunning) break;

                Thread.Sleep(1000);
            }

            if (isrunning)
            {
                MessageBox.Show("已经有一个 SelteRex.DesktopClient.WPF 的实例在运行！\n请点击 [ 确定 ] 或者 [ OK ] 退出！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Warning);

                Shutdown();
                return;
            }

            MainWindow win = new MainWindow();
            win._App = this;//传递指针！
            win.Show();

        }

        /// <summary>
        /// 检查正在运行的相同进程
        /// </summary>
        /// <returns></returns>
        public static bool AppAlreadyRunning()
        {

            Process currentProcess = Process.GetCurrentProcess();


            foreach (Process process in Process.GetProcessesByName(currentProcess.ProcessName))
            {
                // Another process counts only if both its name and its main module file name
                // match. The current process is skipped by Id, and so is one whose module cannot be
                // read, such as another user's or an elevated one.
                try
                {
                    if ((process.Id != currentProcess.Id) && (currentProcess.MainModule.ModuleName == process.MainModule.ModuleName))
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                }
            }


            return false;
        }


    }
}
