using System.Windows;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// LocalUserDataFolder.xaml 的交互逻辑
    /// Asked on the first run, before the main window is built: the chosen data folder is left in
    /// _LocalFolder, "" meaning the program's folder.
    /// </summary>
    public partial class LocalUserDataFolder : Window
    {
        public string _LocalFolder = "";

        public LocalUserDataFolder()
        {
            InitializeComponent();
        }

        private void BtnFolder_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlgBrowse = new System.Windows.Forms.FolderBrowserDialog();
            dlgBrowse.SelectedPath = TxtFolder.Text;
            if (dlgBrowse.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                TxtFolder.Text = dlgBrowse.SelectedPath;
            }
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            _LocalFolder = TxtFolder.Text.Trim();
            this.DialogResult = true;
        }
    }
}
