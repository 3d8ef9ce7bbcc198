/*
 * Lets the user edit client options in a modal window. The constructor copies values from
 * Facade._clientSettings into public fields and controls. The check box and password handlers
 * update only those fields, and BtnOK_Click writes them back and saves. The Closing handler
 * cancels every close unless DialogResult is true or the calling path set _IsRightClose first.
 * Theme changes, licence-code entry, export, import and reset act at once on the shared
 * Facade._clientSettings and save it, outside the OK/Cancel flow. Import and reset replace the
 * shared settings, carrying over NeedParam, and then restart the process.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System;
using SelteRex.DesktopClient.WPF.Properties;
using System.ComponentModel;
using System.Windows.Input;
using System.IO;
using System.Xml.Serialization;
using System.Text;

namespace SelteRex.DesktopClient.WPF
{
    public partial class OptionsDialog : Window
    {
        public bool _ManualReceiveMail = false;             //是否手动收取邮件
        public bool _NeedPassword = false;                  //是否需要密码才能打开
        public bool _NeedShowDataFolderForm = false;        //是否需要打开DataFolderDialog设置数据文件是否变更存储路径
        public string _Password = "";                       //打开密码
        public string _AppDataFolder = "";                  //程序数据文件存储路径
        private bool _IsRightClose = false;                 //判断是否关闭该表单
        private bool _PasswordSystemChar = true;
        public bool _NeedAnswerExit = true;                 //是否退出前要确认

        public OptionsDialog()
        {
            //初始化配置信息
            InitializeComponent();
            _IsRightClose = false;
            // Each option is copied once into a field and its control; later edits change only the
            // fields until BtnOK_Click writes them back.
            _ManualReceiveMail = Facade._clientSettings.ManualReceiveMail;
            ChkManualReceiveMail.IsChecked = _ManualReceiveMail;
            _NeedPassword = Facade._clientSettings.NeedPassword;
            ChkNeedPassword.IsChecked = _NeedPassword;
            _Password = Facade._clientSettings.Password;
            // _AppDataFolder is only displayed; BtnOK_Click does not write it back.
            _AppDataFolder = Facade._clientSettings.DefaultMailMessagesFolder;
            _NeedAnswerExit = Facade._clientSettings.NeedAnswerExit;
            // The check box shows the opposite of NeedAnswerExit: a stored true leaves ChkAnswer
            // unchecked, and a stored false checks it.
            ChkAnswer.IsChecked = (!_NeedAnswerExit);
            LabelDataFolder.Content = _AppDataFolder;
            txtPasswordbox.Password = _Password;
            //版权信息
            txtCopyRightText.Text = Encoding.ASCII.GetString(Convert.FromBase64String(Facade._clientSettings.CopyRightString));
            // Item order matters: index 0 is the light theme and index 1 the dark one, which
            // BtnOK_Click maps to "Light" and "Dark" and cmbboxTheme_SelectionChanged matches by
            // the first item's text.
            cmbboxTheme.Items.Add("浅色主题");
            cmbboxTheme.Items.Add("深色主题");
            // Any stored value other than exactly "Light", including null or "light", selects the
            // dark entry.
            if (Facade._clientSettings.Theme == "Light")
            {
                cmbboxTheme.SelectedIndex = 0;
            }
            else
            {
                cmbboxTheme.SelectedIndex = 1;
            }
        }

        /// <summary>
        /// 取消按钮
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // _IsRightClose is set before DialogResult because assigning DialogResult starts the
            // close, and _optionsDialog_Closing would cancel a close with DialogResult false
            // unless the flag is already true.
            _IsRightClose = true;
            this.DialogResult = false;
        }
        /// <summary>
        /// 确认按钮：确认以后则保存配置信息
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Copies the buffered fields into the shared settings, which they had not reached
            // before. The licence text is then stored as Base64 of its ASCII bytes: "ab" becomes
            // "YWI=", and any non-ASCII character is saved as "?". The constructor reverses this
            // with FromBase64String, which throws on null or malformed input.
            Facade._clientSettings.ManualReceiveMail = _ManualReceiveMail;
            Facade._clientSettings.NeedPassword = _NeedPassword;
            Facade._clientSettings.Password = _Password;
            Facade._clientSettings.NeedAnswerExit = _NeedAnswerExit;
            //保存授权信息
            Facade._clientSettings.CopyRightString = Convert.ToBase64String(Encoding.ASCII.GetBytes(txtCopyRightText.Text));
            // Index 0 maps to "Light"; anything else, including -1 when nothing is selected, maps
            // to "Dark".
            if (cmbboxTheme.SelectedIndex == 0)
            {
                Facade._clientSettings.Theme = "Light";
            }
            else
            {
                Facade._clientSettings.Theme = "Dark";
            }
            // Saves the client settings first, then mirrors the same unvalidated licence text into
            // the application Settings.
            Facade.GetInstance().SaveClientSettings();


            Settings.Default._AppCopyRight = txtCopyRightText.Text;
            Settings.Default.Save();
            //修改版本信息
            MainWindow._MainWindow.rightSpine.mailHtmlEditor._HaveVerifyCopyRight = false;
            // Both editors' _HaveVerifyCopyRight flags are reset after the new text is stored.
            MainWindow._MainWindow.rightSpine.noteHtmlEditor._HaveVerifyCopyRight = false;
            // Same ordering as cancel: the flag must be true before DialogResult closes the
            // window.
            _IsRightClose = true;
            this.DialogResult = true;
        }
        /// <summary>
        /// 打开BtnDataFolder对话框
        /// </summary>
        private void BtnDataFolder_Click(object sender, RoutedEventArgs e)
        {
            // Closes with DialogResult true without writing any option field to the shared
            // settings. The public _NeedShowDataFolderForm is what distinguishes this close from
            // OK.
            _NeedShowDataFolderForm = true;
            this.DialogResult = true;
        }

        #region 用户登录密码控制显示
        private void _optionsDialog_KeyUp(object sender, KeyEventArgs e)
        {
            // A released Return key runs the full OK path, saving every option and closing.
            if (e.Key == Key.Return)
            {
                BtnOK_Click(sender, e);
            }
        }
        private void ImgShowHide_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The password shows only while the mouse button is held on the icon; releasing it or
            // leaving the icon hides it again.
            ShowPassword();
        }
        private void ImgShowHide_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            HidePassword();
        }
        private void ImgShowHide_MouseLeave(object sender, MouseEventArgs e)
        {
            HidePassword();
        }
        private void ShowPassword()
        {
            // Swaps the plain text box in over the PasswordBox and copies the password into it.
            // Nothing is copied back, so txtPasswordbox stays the only source of _Password.
            ImgShowHide.Source = new BitmapImage(new Uri("/Resources/Images/Hide.jpg", UriKind.RelativeOrAbsolute));
            txtVisiblePasswordbox.Visibility = Visibility.Visible;
            txtPasswordbox.Visibility = Visibility.Hidden;
            txtVisiblePasswordbox.Text = txtPasswordbox.Password;
        }
        private void HidePassword()
        {
            ImgShowHide.Source = new BitmapImage(new Uri("/Resources/Images/Show.jpg", UriKind.RelativeOrAbsolute));
            txtVisiblePasswordbox.Visibility = Visibility.Hidden;
            txtPasswordbox.Visibility = Visibility.Visible;
            // Focus returns to the PasswordBox so typing continues in the masked field.
            txtPasswordbox.Focus();
        }
        private void txtPasswordbox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // The show icon appears only when there is something to show; the length is read
            // before the angle brackets are stripped.
            if (txtPasswordbox.Password.Length > 0)
            {
                ImgShowHide.Visibility = Visibility.Visible;
            }
            else
            {
                ImgShowHide.Visibility = Visibility.Hidden;
            }
            //密码验证，不允许出现下列特殊字符：<>
            if (txtPasswordbox.Password.Contains("<"))
            {
                // Each bracket is removed by rewriting the whole password, for example "a<b>"
                // becomes "ab>" here and then "ab" below.
                txtPasswordbox.Password = txtPasswordbox.Password.Replace("<", "");
            }
            if (txtPasswordbox.Password.Contains(">"))
            {
                txtPasswordbox.Password = txtPasswordbox.Password.Replace(">", "");
            }
            // _Password always holds the stripped text that BtnOK_Click saves.
            _Password = txtPasswordbox.Password;
        }
        #endregion
        private void ChkManualReceiveMail_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked.Value throws if the box is ever indeterminate, because IsChecked is then
            // null.
            _ManualReceiveMail = ChkManualReceiveMail.IsChecked.Value;
        }

        private void ChkNeedPassword_Click(object sender, RoutedEventArgs e)
        {
            _NeedPassword = ChkNeedPassword.IsChecked.Value;
            // The password box is editable only while a password is required; its text and
            // _Password are kept when it is disabled.
            txtPasswordbox.IsEnabled = _NeedPassword;
        }
        private void ChkAnswer_Click(object sender, RoutedEventArgs e)
        {
            // Inverted mapping: checking ChkAnswer sets _NeedAnswerExit to false, so the exit
            // confirmation is skipped once OK saves it.
            _NeedAnswerExit = !ChkAnswer.IsChecked.Value;
        }
        private void _optionsDialog_Closing(object sender, CancelEventArgs e)
        {
            // DialogResult is still null for a title-bar or Alt+F4 close, so such closes are
            // cancelled unless a handler set _IsRightClose first.
            if (DialogResult == true || _IsRightClose)
            {
                e.Cancel = false;
            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// 导出系统数据
        /// </summary>
        private void BtnOutputSetting_Click(object sender, RoutedEventArgs e)
        {
            // The dialog asks before overwriting. An existing file is then deleted first, and a
            // failed delete aborts with a message.
            System.Windows.Forms.SaveFileDialog m_fileDlg = new System.Windows.Forms.SaveFileDialog();
            m_fileDlg.Filter = "Setting File |*.xml";
            m_fileDlg.OverwritePrompt = true;
            if (m_fileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (File.Exists(m_fileDlg.FileName))
                {
                    try
                    {
                        File.Delete(m_fileDlg.FileName);
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("重复文件，无法覆盖！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                }
                ClientSettings t_ClientSetting = Facade._clientSettings;
                // NeedParam is blanked for the Save call and restored from t_CopyRight afterwards,
                // so the exported file gets an empty NeedParam while the running settings keep
                // theirs.
                string t_CopyRight = Facade._clientSettings.NeedParam;

                t_ClientSetting.NeedParam = "";
                ClientSettings.Save(m_fileDlg.FileName, t_ClientSetting);

                Facade._clientSettings.NeedParam = t_CopyRight;

                MessageBox.Show("设置文件导出成功！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // _IsRightClose lets the Closing handler allow this close; DialogResult is not set
                // on this path.
                _IsRightClose = true;
                this.Close();
            }
        }
        /// <summary>
        /// 初始化设置
        /// </summary>
        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            //保留授权信息
            Facade._clientSettings = new ClientSettings() { NeedParam = Facade._clientSettings.NeedParam };
            // The fresh defaults keep only NeedParam from the old settings and are saved before
            // the restart.
            Facade.GetInstance().SaveClientSettings();
            Facade._clientSettings.NeedPassword = false;

            MessageBox.Show("成功初始化设置！需要重启应用！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            // Starts a new instance from this executable's path and shuts this one down, so the
            // saved settings take effect in a fresh process.
            System.Diagnostics.Process.Start(Environment.ProcessPath);
            System.Windows.Application.Current.Shutdown();
        }
        /// <summary>
        /// 导入系统数据
        /// </summary>
        private void BtnImportSetting_Click(object sender, RoutedEventArgs e)
        {
            // Any exception while loading the file or copying NeedParam is reported as a bad file
            // format, and the settings stay unchanged.
            System.Windows.Forms.OpenFileDialog m_FileDlg = new System.Windows.Forms.OpenFileDialog();
            m_FileDlg.Multiselect = false;
            m_FileDlg.Filter = "Setting File |*.xml";
            if (m_FileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ClientSettings m_ClientSetting;
                try
                {
                    m_ClientSetting = ClientSettings.Load(m_FileDlg.FileName);
                    //保护private param的值
                    //不导入授权信息
                    m_ClientSetting.NeedParam = Facade._clientSettings.NeedParam;
                }
                catch (Exception)
                {
                    MessageBox.Show("文件格式不正确！请从新选择设置文件！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                // A Load that returns null without throwing leaves the settings untouched and
                // shows no message.
                if (m_ClientSetting != null)
                {
                    // The imported object replaces the shared settings outright, with NeedParam
                    // already taken from the current ones. It is saved, and the restart follows
                    // once the modal message is closed.
                    Facade._clientSettings = m_ClientSetting;
                    Facade.GetInstance().SaveClientSettings();

                    MessageBox.Show("成功导入设置！需要重启应用！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    Facade._clientSettings.NeedPassword = false;
                    System.Diagnostics.Process.Start(Environment.ProcessPath);
                    System.Windows.Application.Current.Shutdown();
                }
            }
        }
        /// <summary>
        /// 输入激活码
        /// </summary>
        private void btnInputCopyRight_Click(object sender, RoutedEventArgs e)
        {
            if (CopyRight.CheckCopyRight(txtCopyRightText.Text))
            {
                Settings.Default._AppCopyRight = txtCopyRightText.Text;
                Settings.Default.Save();

                //版本信息进行存储
                Facade._clientSettings.CopyRightString = Convert.ToBase64String(Encoding.ASCII.GetBytes(txtCopyRightText.Text));
                Facade.GetInstance().SaveClientSettings();

                //更改设置信息
                //若升级，则不需要验证激活码
                MainWindow._MainWindow.rightSpine.mailHtmlEditor._HaveVerifyCopyRight = false;
                MainWindow._MainWindow.rightSpine.noteHtmlEditor._HaveVerifyCopyRight = false;
            }
            else
            {
                MessageBox.Show("激活码不正确，请购买正式版激活码！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtCopyRightText.Text = "";
            }
        }
        /// <summary>
        /// CopyRight激活文本框
        /// </summary>
        private void txtCopyRightText_TextChanged(object sender, TextChangedEventArgs e)
        {
            
        }
        private void BtnCopyRighjt_Click(object sender, RoutedEventArgs e)
        {
            // Empty text goes straight to the purchase branch without calling CheckCopyRight. A
            // valid code is stored the same way as in btnInputCopyRight_Click and also refreshes
            // the main window title with true.
            if (!string.IsNullOrEmpty(txtCopyRightText.Text) && CopyRight.CheckCopyRight(txtCopyRightText.Text))
            {
                MessageBox.Show("激活成功，您可以使用所有正式版功能了！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Settings.Default._AppCopyRight = txtCopyRightText.Text;
                Settings.Default.Save();

                //版本信息进行存储
                Facade._clientSettings.CopyRightString = Convert.ToBase64String(Encoding.ASCII.GetBytes(txtCopyRightText.Text));
                Facade.GetInstance().SaveClientSettings();

                //更改设置信息
                //若升级，则不需要验证激活码
                MainWindow._MainWindow.rightSpine.mailHtmlEditor._HaveVerifyCopyRight = false;
                MainWindow._MainWindow.rightSpine.noteHtmlEditor._HaveVerifyCopyRight = false;
                MainWindow._MainWindow.ChangeMainWindowTitle(true);
            }
            else
            {
                // After the modal PayDlg closes, the code is cleared and the main window title is
                // updated with false.
                PayDlg payDlg = new PayDlg();
                payDlg.ShowDialog();
                txtCopyRightText.Text = "";
                MainWindow._MainWindow.ChangeMainWindowTitle(false);
            }
        }

        private void cmbboxTheme_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selecting a theme applies and saves it at once, whether the dialog later ends with
            // OK or Cancel. SelectedItem must not be null here, and any item whose text is not the
            // first entry's takes the dark branch.
            if (cmbboxTheme.SelectedItem.ToString() == "浅色主题")
            {
                REghZyFramework.Themes.ThemesController.SetTheme(REghZyFramework.Themes.ThemesController.ThemeTypes.Light);
                Facade._clientSettings.Theme = "Light";
                Facade.GetInstance().SaveClientSettings();
                Smith.WPF.HtmlEditor.HtmlEditor._DarkThemeFlag = false;
                MainWindow._MainWindow.rightSpine.markDownEditor.ThemeDark = false;
                // Besides the static HtmlEditor._DarkThemeFlag, the backgrounds of both HTML
                // documents and the Markdown editor are set directly, because the theme switch
                // alone does not change them.
                MainWindow._MainWindow.rightSpine.mailHtmlEditor._doc.body.style.setAttribute("background", "white", 0);
                MainWindow._MainWindow.rightSpine.noteHtmlEditor._doc.body.style.setAttribute("background", "white", 0);
                MainWindow._MainWindow.rightSpine.markDownEditor._editor.Background = System.Windows.Media.Brushes.White;
                MainWindow._MainWindow.rightSpine.markDownEditor._editor.EditorBackground = System.Windows.Media.Brushes.LightGray;
                // Each window in MainWindow.mailSenderFormList is asked to switch its theme as
                // well.
                foreach (var item in MainWindow.mailSenderFormList)
                {
                    item.ChangeTheme();
                }
            }
            else
            {
                REghZyFramework.Themes.ThemesController.SetTheme(REghZyFramework.Themes.ThemesController.ThemeTypes.Dark);
                Facade._clientSettings.Theme = "Dark";
                Facade.GetInstance().SaveClientSettings();
                Smith.WPF.HtmlEditor.HtmlEditor._DarkThemeFlag = true;
                MainWindow._MainWindow.rightSpine.markDownEditor.ThemeDark = true;
                // Dark mode uses light gray page backgrounds and a gray Markdown editor area.
                MainWindow._MainWindow.rightSpine.mailHtmlEditor._doc.body.style.setAttribute("background", "lightgray", 0);
                MainWindow._MainWindow.rightSpine.noteHtmlEditor._doc.body.style.setAttribute("background", "lightgray", 0);
                MainWindow._MainWindow.rightSpine.markDownEditor._editor.Background = System.Windows.Media.Brushes.LightGray;
                MainWindow._MainWindow.rightSpine.markDownEditor._editor.EditorBackground = System.Windows.Media.Brushes.Gray;
            }
        }
    }
}
