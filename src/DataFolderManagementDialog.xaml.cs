/*
 * Lets the user choose a new data folder and then copy, move or redirect the current data folder
 * into it. The OK handler rejects an unchanged folder, creates the target and sets RunningForm's
 * static job fields. It then shows that form and hides this dialog. For copy and move, a worker
 * thread does the file work and sets the form's _FinishedFlag when it returns; redirect sets it at
 * once. Facade._IsSelteRexMailBusy is raised when the dialog loads and cleared by Cancel. The
 * window can close only after a button has set _IsBtnClose or DialogResult is true.
 */
using System;
using System.Threading;
using System.Windows;
using System.IO;

namespace SelteRex.DesktopClient.WPF {
    public partial class DataFolderManagementDialog : Window {
        /// <summary>
        /// Each value matches the _UserIndex that the OK handler's branches pass to RunningForm:
        /// copy 0, move 1, redirect 2.
        /// </summary>
        public enum OPERATION {
            Copy = 0,
            Move = 1,
            Redirect = 2
        };

        /// <summary>
        /// Set by Cancel and OK so that Window_Closing lets the window close; without it every
        /// close request is cancelled.
        /// </summary>
        public Boolean _IsBtnClose;
        private OPERATION _operation;
        /// <summary>
        /// Target folder, preset by the caller and shown when the dialog loads, replaced by the
        /// browse button and compared with MainWindow._LocalDataFolder on OK.
        /// </summary>
        public String _FolderName = "";
        public String _OpType = "";

        public OPERATION Operation {
            get { return _operation; }
            set { _operation = value; }
        }

        public DataFolderManagementDialog() {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the preset target and marks the application busy; only Cancel in this dialog
        /// clears the flag again.
        /// </summary>
        private void Dialog_Load(object sender, EventArgs e) {
            this.TxtFolder.Text = _FolderName;
            Facade._IsSelteRexMailBusy = true;
            this.BringToFront();
        }

        /// <summary>
        /// The browser opens at the current target; if the user cancels it, _FolderName and the
        /// text box keep their old value.
        /// </summary>
        private void BtnFolder_Click(object sender, RoutedEventArgs e) {
            System.Windows.Forms.FolderBrowserDialog dlgBrowse = new System.Windows.Forms.FolderBrowserDialog();

            dlgBrowse.SelectedPath = this._FolderName;
            if(dlgBrowse.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                _FolderName = dlgBrowse.SelectedPath;
                TxtFolder.Text = _FolderName;
            }
        }

        /// <summary>
        /// _IsBtnClose must be set before Close, or Window_Closing cancels the close; MainWindow's
        /// reference to the dialog is dropped afterwards.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e) {
            _IsBtnClose = true;
            Facade._IsSelteRexMailBusy = false;
            this.Close();
            MainWindow._dataFolderDialog = null;
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e) {
            // Set before the unchanged-folder check, so after that message returns early the
            // window can still be closed.
            this._IsBtnClose = true;
            // Plain string equality, so "C:\Data" and "C:\Data\" count as different folders.
            if(MainWindow._LocalDataFolder == _FolderName) {
                MessageBox.Show("数据目录没有改变，请重新选择数据目录！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Created here on the UI thread, so every branch below starts with an existing target.
            if(!Directory.Exists(_FolderName)) {
                Directory.CreateDirectory(_FolderName);
            }

            if(this.RBtnCopy.IsChecked == true) {
                // 拷贝用户数据
                //显示正在运行等待对话框。
                this.IsEnabled = false;
                // All three branches use _RunCase 0 and differ in text and _UserIndex; the statics
                // are set before Show.
                RunningForm frm = new RunningForm();
                RunningForm._DisplayString = "拷贝用户数据文件夹";
                RunningForm._RunCase = 0;
                RunningForm._UserFlag = this.ChkSaveSettingsToNewDataFolder.IsChecked.Value;
                RunningForm._UserFolderName = _FolderName;
                RunningForm._UserIndex = 0;
                frm.Show();
                // Hidden, not closed, so the instance and its fields stay alive while the worker
                // runs.
                this.Hide();

                // Configurations, Messages, Notes and MarkDowns are copied in that order on a
                // worker thread, and _FinishedFlag is set only after the last copy returns.
                Thread th = new Thread(() => {
                    if(!Directory.Exists(_FolderName)) {
                        Directory.CreateDirectory(_FolderName);
                    }
                    FileSystem.CopyFolderTo(Path.Combine(MainWindow._LocalDataFolder, "Configurations"), Path.Combine(_FolderName, "Configurations"));
                    FileSystem.CopyFolderTo(Path.Combine(MainWindow._LocalDataFolder, "Messages"), Path.Combine(_FolderName, "Messages"));
                    FileSystem.CopyFolderTo(Path.Combine(MainWindow._LocalDataFolder, "Notes"), Path.Combine(_FolderName, "Notes"));
                    FileSystem.CopyFolderTo(Path.Combine(MainWindow._LocalDataFolder, "MarkDowns"), Path.Combine(_FolderName, "MarkDowns"));
                    frm._FinishedFlag = true;
                });
                th.Start();
            }

            if(this.RBtnMove.IsChecked == true) {
                // 移动用户数据
                //显示正在运行等待对话框。
                this.IsEnabled = false;
                RunningForm frm = new RunningForm();
                RunningForm._DisplayString = "移动用户数据文件夹";
                RunningForm._RunCase = 0;
                RunningForm._UserFlag = this.ChkSaveSettingsToNewDataFolder.IsChecked.Value;
                RunningForm._UserFolderName = _FolderName;
                RunningForm._UserIndex = 1;
                frm.Show();
                this.Hide();

                // Configurations and Messages are moved the same way for any source; only Notes
                // and MarkDowns depend on where the data lives.
                Thread th = new Thread(() => {
                    FileSystem.MoveFolderTo(Path.Combine(MainWindow._LocalDataFolder, "Configurations"), Path.Combine(_FolderName, "Configurations"));
                    FileSystem.MoveFolderTo(Path.Combine(MainWindow._LocalDataFolder, "Messages"), Path.Combine(_FolderName, "Messages"));
                    // A custom data folder is moved and then deleted as a whole. An error in that part
                    // stops it there, and the user is told that the old folder keeps what was not
                    // moved.
                    if(MainWindow._LocalDataFolder != GlobalParams._ApplicationPath) {
                        try {
                            FileSystem.MoveFolderTo(Path.Combine(MainWindow._LocalDataFolder, "Notes"), Path.Combine(_FolderName, "Notes"));
                            FileSystem.MoveFolderTo(Path.Combine(MainWindow._LocalDataFolder, "MarkDowns"), Path.Combine(_FolderName, "MarkDowns"));
                            FileSystem.DeleteFolder(MainWindow._LocalDataFolder);
                        } catch(Exception ex) {
                            MessageBox.Show("移动用户数据出错：" + ex.Message + "\n未移动的文件仍在 " + MainWindow._LocalDataFolder, "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                    // When the data sits in the application folder, that folder itself is kept.
                    // Only subfolders of Notes and MarkDowns and their two root-folder XML files
                    // are deleted after the move. Any exception in that cleanup is caught, and the
                    // move still reports finished.
                    if(MainWindow._LocalDataFolder == GlobalParams._ApplicationPath) {
                        FileSystem.MoveFolderTo(Path.Combine(MainWindow._LocalDataFolder, "Notes"), Path.Combine(_FolderName, "Notes"));
                        FileSystem.MoveFolderTo(Path.Combine(MainWindow._LocalDataFolder, "MarkDowns"), Path.Combine(_FolderName, "MarkDowns"));
                        try {
                            DirectoryInfo dir = new DirectoryInfo(Path.Combine(GlobalParams._ApplicationPath, "Notes"));
                            foreach(DirectoryInfo subDir in dir.GetDirectories()) {
                                FileSystem.DeleteFolder(subDir.FullName);
                            }
                            dir = new DirectoryInfo(Path.Combine(GlobalParams._ApplicationPath, "MarkDowns"));
                            foreach(DirectoryInfo subDir in dir.GetDirectories()) {
                                FileSystem.DeleteFolder(subDir.FullName);
                            }
                            File.Delete(Path.Combine(GlobalParams._ApplicationPath, @"MarkDowns\MarkDowns Root Folders.xml"));
                            File.Delete(Path.Combine(GlobalParams._ApplicationPath, @"Notes\Notes Root Folders.xml"));
                        } catch(Exception) {
                        }
                    }
                    frm._FinishedFlag = true;
                });
                th.Start();
            }

            if(this.RBtnRedirect.IsChecked == true) {
                //显示正在运行等待对话框。
                this.IsEnabled = false;
                RunningForm frm = new RunningForm();
                RunningForm._DisplayString = "重新定向用户数据文件夹";
                RunningForm._RunCase = 0;
                RunningForm._UserFlag = this.ChkSaveSettingsToNewDataFolder.IsChecked.Value;
                RunningForm._UserFolderName = _FolderName;
                RunningForm._UserIndex = 2;
                frm.Show();
                this.Hide();

                // Redirect moves no files here; the finished flag is set immediately.
                frm._FinishedFlag = true;
            }
        }

        /// <summary>
        /// Choosing Move also ticks the option to save settings to the new folder.
        /// </summary>
        private void RBtnMove_Checked(object sender, RoutedEventArgs e) {
            this.ChkSaveSettingsToNewDataFolder.IsChecked = this.RBtnMove.IsChecked;
        }

        /// <summary>
        /// Only a true DialogResult or a button that set _IsBtnClose lets the window close.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // 对话框确认
            // OR
            // 按钮关闭
            // 则关闭，否则取消关闭操作。
            if(this.DialogResult == true || this._IsBtnClose) {
                e.Cancel = false;
            } else {
                e.Cancel = true;
            }
        }
    }
}
