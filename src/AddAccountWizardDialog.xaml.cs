/*
 * Guides a user through adding a new mail account or editing an existing one on three screens:
 * address, password and name; server settings; and a connection test. btnNext_Click validates the
 * screen being left, advances m_CurrStep and copies control values into the shared _accInfo. On
 * the third screen it queues TryConnect onto the dispatcher from a short-lived thread. TryConnect
 * checks the incoming server and sends a test message to the account's own address. On success it
 * registers or updates the account in Facade and in the main window's folder tree, and sets
 * m_bFinish, which the Closing handler turns into DialogResult. To edit, assign NewAccountInfo and
 * set _propertiesChange to true before the window loads; otherwise Load creates a blank
 * AccountInfo.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using SelteRex.DesktopClient.WPF;

using static SelteRex.DesktopClient.WPF.AccountSettings;
using ActiveUp.Net.Mail;
using System.Windows.Threading;
using System.Windows.Interop;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// Interaction logic for AddAccountWizardDialog.xaml
    /// </summary>
    public partial class AddAccountWizardDialog : Window
    {
        #region Vars
        
        /// <summary>
        /// The account being added or edited. Every screen reads from and writes into this one
        /// object, and TryConnect registers it when the test passes. It stays null until
        /// NewAccountInfo is assigned or the Load handler creates a blank one.
        /// </summary>
        AccountInfo	_accInfo = null;
        
        /// <summary>
        /// The order of these values matters. btnNext_Click and btnBack_Click move between screens
        /// with ++ and -- and compare steps with &lt; and &gt;, so Finish must stay directly after
        /// Screen3.
        /// </summary>
        private enum Step { Screen1, Screen2, Screen3, Finish };

        /// <summary>
        /// Set to true only by TryConnect, after both the incoming connection and the test message
        /// succeed. The Closing handler turns it into DialogResult.
        /// </summary>
        bool m_bFinish = false;

        /// <summary>
        /// Animates the progress bar while the connection test runs. It is started on Screen3 and
        /// stopped by TryConnect and when the window closes.
        /// </summary>
        DispatcherTimer timer = new DispatcherTimer();
        public delegate string DelegateTryConnectAsynch();

        //公开AccountInfo以便外部获取修改的账户数据。
        public AccountSettings.AccountInfo NewAccountInfo
        {
            // Assigning this property pushes every field into the controls at once through
            // LoadFields, so it has to be set after the constructor has built the controls.
            get { return this._accInfo; }
            set 
            {
                this._accInfo = value;
                LoadFields();
            } 
        }

        private bool _IsExpand = false;
        /// <summary>
        /// When true, the dialog edits an existing account. The address box becomes read-only on
        /// load, and TryConnect gets the facade from Facade instead of creating one. The
        /// duplicate-address check and the registration of a new node are also skipped.
        /// </summary>
        public bool _propertiesChange = false;

        private Step m_CurrStep = Step.Screen1;

        /// <summary>
        /// Set after a successful test, so that going Back and then Next to Screen3 again neither
        /// repeats the test nor registers the account twice.
        /// </summary>
        private bool _hasAddAccount = false;

        #endregion


        #region INIT

        /// <summary>
        /// 初始化界面
        /// </summary>
        public AddAccountWizardDialog()
        {
            InitializeComponent();

            // TimeSpan(20) is 20 ticks of 100 nanoseconds, that is 2 microseconds, so the timer
            // fires as often as the dispatcher can run it.
            timer.Interval = new TimeSpan(20);
            timer.Tick += new EventHandler(timer_Tick);
        }

        /// <summary>
        /// 初始化信息
        /// </summary>
        private void LoadFields()
        {
            // Copies every stored account value into the controls. It is called from the
            // NewAccountInfo setter and from Load for a new account, and _accInfo must be non-null
            // by then.
            txtEmailAddress.Text = _accInfo.EmailAddress;
            txtPassword.Password = _accInfo.Password;
            txtName.Text = _accInfo.UserName;
            chkRememberPassword.IsChecked = _accInfo.RememberPassword;

            // fill server types
            ddlServerType.Items.Add("POP3服务器");
            // The item order must match the AccountType values, because the index is set by
            // casting the type to int. Screen3 and ddlServerType_SelectionChanged also map index 0
            // to POP3 and 1 to IMAP.
            ddlServerType.Items.Add("IMAP服务器");
            ddlServerType.SelectedIndex = ((int)_accInfo.MailAccountType);
            
            // Set after the server type on purpose. Changing the index above can raise
            // ddlServerType_SelectionChanged, which derives a name from the address; the stored
            // name assigned here replaces it.
            txtIncomingServer.Text = _accInfo.IncomingServerName;
            txtIncomingPort.Text = _accInfo.InPort.ToString();
            chkSSL.IsChecked = _accInfo.IncomingIsSSL;
            
            txtLogInID.Text = _accInfo.LoginName;
            txtOutgoingServer.Text = _accInfo.OutgoingServerName;
            txtOutgoingPort.Text = _accInfo.OutPort.ToString();
            chkOutgoingNeedsSSL.IsChecked = _accInfo.OutgoingIsSSL;
            chkOutgoingNeedsAuth.IsChecked = _accInfo.OutgoingServerNeedsAuthentication;
            // ddlAuthenticationType is filled only in the Load handler, so when the account is set
            // before the window loads this index is applied while the list is still empty; Load
            // applies it again once the list is filled.
            ddlAuthenticationType.SelectedIndex = ((int)_accInfo.EncType);

            chkInPort.IsChecked = _accInfo.InPortEnabled;
            chkOutPort.IsChecked = _accInfo.OutPortEnabled;

            // When a custom port is not enabled, its box is emptied and disabled, so the stored
            // port number is not shown. ValidateFields and Screen3 then ignore the box.
            if (chkInPort.IsChecked == false)
            {
                txtIncomingPort.Text = "";
                txtIncomingPort.IsEnabled = false;
            }
            else
            {
                txtIncomingPort.IsEnabled = true;
                txtIncomingPort.Text = _accInfo.InPort.ToString();
            }

            if (chkOutPort.IsChecked == false)
            {
                txtOutgoingPort.Text = "";
                txtOutgoingPort.IsEnabled = false;
            }
            else
            {
                txtOutgoingPort.IsEnabled = true;
                txtOutgoingPort.Text = _accInfo.OutPort.ToString();
            }

            _IsExpand = _accInfo.IsExpand;
        }
        #endregion

        #region EVENTS
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing raises the Closing handler, which asks for confirmation unless the wizard is
            // on its last screen.
            Close();
        }

        private void AddAccountWizardDialog_Load(object sender, RoutedEventArgs e)
        {
            // Resets to the first screen. For a new account, both custom ports are off, so the
            // port boxes start empty and disabled.
            panelScreen1.Visibility = Visibility.Visible;
            panelScreen2.Visibility = Visibility.Hidden;
            panelScreen3.Visibility = Visibility.Hidden;

            if (_accInfo == null)
            {
                _accInfo = new AccountInfo();
                _accInfo.OutPortEnabled = false;
                _accInfo.InPortEnabled = false;
                
                LoadFields();
            }

            //fill auth types
            ddlAuthenticationType.Items.Clear();
            // GetNames lists the enum names ordered by value. The index from casting EncType to
            // int therefore points at the right name only when the values run consecutively from
            // zero. Screen3 turns the selected name back into a value with Enum.Parse.
            foreach (string eType in Enum.GetNames(typeof(EncryptionType)))
                ddlAuthenticationType.Items.Add(eType);
            ddlAuthenticationType.SelectedIndex = ((int)_accInfo.EncType);
            //修改邮箱设置时邮箱地址不可修改
            if (_propertiesChange == true)
            {
                txtEmailAddress.IsReadOnly = true;
                
            }
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // Only the screen being left is validated. On failure, ValidateFields has already
            // shown a message and the step stays where it is.
            bool isValid = ValidateFields(m_CurrStep);
            if (isValid)
            {
                m_CurrStep++;

                // Close raises Closing, which on the last screen lets the window close; the
                // closed window runs no screen again.
                if (m_CurrStep == Step.Finish)
                {
                    Close();
                    return;
                }

                // The Closing handler compares the button text with this same last-screen label to
                // tell whether the wizard is on Screen3, so the two strings must stay identical.
                if (m_CurrStep < Step.Screen3)
                    btnNext.Content = "下一步 >";
                else
                {
                    
                    btnNext.Content = "完成";
                }


                if (m_CurrStep < Step.Screen1)
                    m_CurrStep = Step.Screen1;
                if (m_CurrStep > Step.Screen3)
                    m_CurrStep = Step.Screen3;

                // Any exception in the steps below sends the wizard back one screen through
                // btnBack_Click and shows its message. One example is Enum.Parse failing on a null
                // authentication selection on Screen3.
                try
                {
                    switch (m_CurrStep)
                    {
                        case Step.Screen1:
                            panelScreen1.Visibility = Visibility.Visible;
                            panelScreen2.Visibility = Visibility.Hidden;
                            panelScreen3.Visibility = Visibility.Hidden;
                            btnBack.Visibility = Visibility.Hidden;
                            break;
                        case Step.Screen2:

                            string[] addressParts = txtEmailAddress.Text.Split(new char[] { '@' });


                            // This runs only when the server list has a selection. Setting
                            // SelectedIndex here can also raise ddlServerType_SelectionChanged,
                            // which derives the same incoming name and account type.
                            if (!string.IsNullOrEmpty(ddlServerType.SelectedItem as string))
                            {
                                if (_accInfo.MailAccountType == AccountType.IMAP)
                                {

                                    ddlServerType.SelectedIndex = (int)AccountType.IMAP;
                                    if (addressParts.Length > 1)
                                    {
                                        txtIncomingServer.Text = "imap." + addressParts[1];
                                    }
                                }

                                else
                                {
                                    ddlServerType.SelectedIndex = (int)AccountType.POP3;
                                    _accInfo.MailAccountType = AccountType.POP3;
                                    if (addressParts.Length > 1)
                                    {
                                        txtIncomingServer.Text = "pop3." + addressParts[1];
                                    }
                                }

                            }
                            // Entering Screen2 replaces the outgoing server name, and the incoming
                            // one above, with names derived from the address. Values loaded from
                            // an existing account are therefore overwritten on every pass.
                            if (addressParts.Length > 1)
                            {
                                txtOutgoingServer.Text = "smtp." + addressParts[1];
                            }

                            // Whenever the authentication list has a selection, entering Screen2
                            // resets the encryption type to Plaintext and replaces the account's
                            // stored type.
                            if (!string.IsNullOrEmpty(ddlAuthenticationType.SelectedItem as string))
                            {
                                _accInfo.EncType = EncryptionType.Plaintext;
                                ddlAuthenticationType.SelectedIndex = (int)(_accInfo.EncType);
                            }

                            // The Screen1 values are saved into the account only here, on the way
                            // to Screen2.
                            _accInfo.EmailAddress = txtEmailAddress.Text;
                            _accInfo.Password = txtPassword.Password;
                            _accInfo.RememberPassword = (bool)chkRememberPassword.IsChecked;
                            _accInfo.UserName = txtName.Text;

                            panelScreen1.Visibility = Visibility.Hidden;
                            panelScreen2.Visibility = Visibility.Visible;
                            panelScreen3.Visibility = Visibility.Hidden;
                            btnBack.Visibility = Visibility.Visible;
                            break;
                        case Step.Screen3:
                            // Index 0 is the POP3 entry, which LoadFields adds first.
                            if (ddlServerType.SelectedIndex == 0)
                            {
                                _accInfo.MailAccountType = AccountType.POP3;
                            }
                            else
                            {
                                _accInfo.MailAccountType = AccountType.IMAP;
                            }

                            _accInfo.EncType = (EncryptionType)Enum.Parse(typeof(EncryptionType), ddlAuthenticationType.SelectedItem.ToString());
                            _accInfo.IncomingServerName = txtIncomingServer.Text;
                            _accInfo.IncomingIsSSL = (bool)chkSSL.IsChecked;
                            _accInfo.InPortEnabled = (bool)chkInPort.IsChecked;

                            // A port is read only when its box is enabled, and ValidateFields has
                            // already checked that it parses as int. Otherwise the account keeps
                            // its previous port number.
                            if (_accInfo.InPortEnabled)
                            {
                                _accInfo.InPort = int.Parse(txtIncomingPort.Text);
                            }
                            _accInfo.LoginName = txtLogInID.Text;
                            _accInfo.OutgoingServerName = txtOutgoingServer.Text;
                            _accInfo.OutgoingIsSSL = (bool)chkOutgoingNeedsSSL.IsChecked;
                            _accInfo.OutgoingServerNeedsAuthentication = (bool)chkOutgoingNeedsAuth.IsChecked;
                            _accInfo.OutPortEnabled = (bool)chkOutPort.IsChecked;

                            if (_accInfo.OutPortEnabled)
                            {
                                _accInfo.OutPort = int.Parse(txtOutgoingPort.Text);
                            }

                            panelScreen1.Visibility = Visibility.Hidden;
                            panelScreen2.Visibility = Visibility.Hidden;
                            panelScreen3.Visibility = Visibility.Visible;

                            progressBar.Visibility = Visibility.Visible;

                            timer.IsEnabled = true;
                            // Next stays disabled until TryConnect succeeds. After a failure, the
                            // user must press Back, which enables Next again, and then press Next
                            // to rerun the test.
                            btnNext.IsEnabled = false;

                            //如果没有添加账户，则需要尝试添加
                            //如果已经添加账户，则不需要重复添加，在WizardDialog 界面直接退出
                            if (_hasAddAccount == false)
                            {
                                // The thread only queues TryConnect onto the application
                                // dispatcher with Invoke and waits for it. The test itself runs on
                                // the UI thread at Background priority, which is why it may set
                                // controls directly.
                                Thread thread = new Thread(new ThreadStart(delegate()
                                {
                                    string str = "";
                                    Application.Current.Dispatcher.Invoke(new DoTask(TryConnect), DispatcherPriority.Background, str);
                                    return;

                                }));
                                thread.Start();
                                 
                            }
                           
                            btnBack.Visibility = Visibility.Visible;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // btnBack_Click steps back from the step just entered, so a failure on the way
                    // to Screen3 leaves the wizard on Screen2.
                    btnBack_Click(this, e);

                    MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        /// <summary>
        /// Matches TryConnect's signature so that it can be passed to Dispatcher.Invoke with one
        /// string argument.
        /// </summary>
        public delegate string DoTask(string msg);
        //Try To Connect To Server

        
        /// <summary>
        /// 尝试连接服务器，成功后保存邮箱账户并发送测试邮件
        /// </summary>
        public string TryConnect(string ret)
        {
            // Stages run in order: incoming connection, then a test message, then the
            // duplicate-address check for a new account, then registration. Each stage runs only
            // if the previous one succeeded, and the message from the last stage reached ends up
            // in labelStatus.
            labelStatus.Content = "验证邮箱设置......";

            bool isSuccess = true;

            string retMsg = "测试邮箱连接......";
            labelStatus.Content = retMsg;
            OneMailboxFacade _mailboxFacade;
            // A new account gets a fresh facade. When editing, the facade comes from
            // Facade.GetInstance().GetOneMailboxFacade for the edited account.
            if (_propertiesChange == false)
            {
               

                _mailboxFacade = new OneMailboxFacade(_accInfo);
               
            }
            else
            {
                _mailboxFacade = Facade.GetInstance().GetOneMailboxFacade(_accInfo);
            }
            try
            {
                _mailboxFacade.ConnectMailServer();
                // A connection failure can be reported through _ErrorInfoString instead of an
                // exception. A non-empty string is raised as an exception, so both failure kinds
                // reach the same catch and the same incoming-settings message.
                if (_mailboxFacade._ErrorInfoString != "")
                {
                    throw new Exception(_mailboxFacade._ErrorInfoString);
                }

                retMsg = "邮箱连接测试成功！";
                WpfApplication.DoEvents();
            }
            catch (Exception)
            {
                isSuccess = false;
                retMsg = "无效收信邮箱设置，请重新设置并验证！";
            }
            labelStatus.Content = retMsg;
            // 连接成功，测试发送邮件；发送成功才保存邮箱账户
            if (isSuccess == true)
            {
                labelStatus.Content = "发送测试邮件......";

                bool bSaveToSentBox = false;

                try
                {
                    // The test message is sent from the account to its own address, with two empty
                    // string arrays. The out flag must come back true; otherwise
                    // _SentMailMessageError is raised, and the outgoing settings are reported as
                    // invalid.
                    _mailboxFacade._smtpController.SendMessage(_accInfo,_accInfo.EmailAddress, "", Codec.CNStringEncodeing("SelteRex DesktopClient 发送邮件测试"), "SelteRex DesktopClient WPF 添加邮箱测试, 邮箱账户设置正确！", new string[0], new string[0], out bSaveToSentBox);
                    WpfApplication.DoEvents();
                    if (!bSaveToSentBox)
                    {
                        throw new Exception(_mailboxFacade._smtpController._SentMailMessageError);
                    }
                }
                catch (Exception)
                {
                    isSuccess = false;
                    retMsg = "无效发信邮箱设置，请重新设置并验证！";
                }



            }
            // Only a new account is added to Facade._DicOneMailboxFacade, keyed by email address;
            // an address that already has an account is refused here, and the address box is
            // read-only when editing.
            if (isSuccess == true && _propertiesChange == false && Facade._DicOneMailboxFacade.ContainsKey(_accInfo.EmailAddress))
            {
                isSuccess = false;
                retMsg = "邮箱账户已经存在！";
            }
            // Registration builds a node in the main window's folder view and links it to the
            // facade. It then adds the facade to the dictionary by address, makes the account
            // current and default, saves both settings stores, and reloads the tree. All of this
            // is saved before the user presses the final button.
            if (isSuccess == true && _propertiesChange == false)
            {

                _accInfo.IsExpand = true;
                OneMailboxNode _MailboxNode = new OneMailboxNode(MainWindow._MainWindow.folderView, _accInfo, _mailboxFacade);
                _mailboxFacade._MailboxNode = _MailboxNode;

                _mailboxFacade._AccountInfo = _accInfo;
                Facade._DicOneMailboxFacade.Add(_accInfo.EmailAddress, _mailboxFacade);
                Facade._CurrentAccountInfo = _accInfo;
                Facade._CurrentOneFacade = _mailboxFacade;
                Facade.GetInstance().AddAccountInfo(_accInfo);
                Facade.GetInstance().SetDefaultAccountInfo(_accInfo);
                //保存邮箱账户设置，添加默认邮箱账户到界面
                Facade.GetInstance().SaveClientSettings();
                Facade.GetInstance().SaveAllAccountSettings();

                MainWindow._MainWindow.folderView._MailboxNodes.Add(_MailboxNode);
                MainWindow._MainWindow.folderView.ReloadTree();

                retMsg = "成功添加邮箱！";
                WpfApplication.DoEvents();
            }
            else if (isSuccess == true && _propertiesChange == true)
            {
                _accInfo.IsExpand = true;
                _mailboxFacade._AccountInfo = _accInfo;
                Facade._CurrentAccountInfo = _accInfo;
                Facade._CurrentOneFacade = _mailboxFacade;
                //保存邮箱账户设置
                Facade.GetInstance().SaveClientSettings();
                MainWindow._MainWindow.folderView.ReloadTree();


                retMsg = "成功修改邮箱！";
                WpfApplication.DoEvents();
            }
            labelStatus.Content = retMsg;

            if (isSuccess == true && _propertiesChange == false)
            {
                retMsg = "恭喜您！成功添加邮箱！\n请选择【完成】按钮保存设置或者选择【取消】按钮取消设置！";
            }
            else if (isSuccess == true && _propertiesChange == true)
            {
                retMsg = "恭喜您！成功修改邮箱设置！\n请选择【完成】按钮保存设置或者选择【取消】按钮取消设置！";
            }

            if (isSuccess == true)
            {
                // On success, _hasAddAccount prevents a second run, Next is enabled again so the
                // user can finish, and the test connection is closed. m_bFinish then makes Closing
                // return DialogResult true. After a failure none of this happens, and Next stays
                // disabled.
                _hasAddAccount = true;
                btnNext.IsEnabled = true;
                _mailboxFacade.DisconnectMailServer();

                m_bFinish = true;


                WpfApplication.DoEvents();
            }
            labelStatus.Content = retMsg;

            // This runs in every outcome, so the progress animation stops whether or not the test
            // passed.
            progressBar.Visibility = Visibility.Hidden;
            timer.Stop();
            // The caller discards the return value. The result reaches the user only through
            // labelStatus.
            ret = retMsg;
            return "";
        }

        #endregion

        #region HELPERS

        private bool ValidateFields(Step step)
        {
            // Returns false and shows one message box when the given step's inputs are invalid.
            // Steps other than Screen1 and Screen2 always pass, so leaving Screen3 is never
            // blocked.
            bool isValid = true;
            string errString = string.Empty;

            switch (step)
            {
                case Step.Screen1:
                    // The address only has to be non-blank and contain '@'. Screen2 relies on this
                    // when it splits off the domain.
                    if (txtEmailAddress.Text.Trim().Equals(string.Empty) || !txtEmailAddress.Text.Contains("@"))
                        errString = "Enter a valid email address.";
                    else if (txtPassword.Password.Trim().Equals(string.Empty))
                        errString = "Enter a valid password.";	
                    else if (txtName.Text.Trim().Equals(string.Empty))
                        errString = "Enter a valid display name.";	
                    break;
                case Step.Screen2:
                    
                    // Each later check overwrites errString, so only the last failing check is
                    // reported. For example, with an empty incoming server and a bad outgoing
                    // port, the message names the incoming server. A port box is checked only when
                    // its checkbox is ticked.
                    int outPort = 0;
                    if (!(int.TryParse(txtOutgoingPort.Text, out outPort)))
                    {
                       
                        if (chkOutPort.IsChecked == true)
                        {
                            errString = "Enter a valid outgoing server port number.";
                          
                        }
                           
                    }
                    if (txtOutgoingServer.Text.Trim().Equals(string.Empty))
                        errString = "Enter a valid outgoing server.";

                    int inPort = 0;
                    if (!(int.TryParse(txtIncomingPort.Text, out inPort)))
                    {

                        if (chkInPort.IsChecked == true)
                        {
                            errString = "Enter a valid incoming server port number.";
                            
                        }

                    }
                    if (txtIncomingServer.Text.Trim().Equals(string.Empty))
                        errString = "Enter a valid incoming server.";
                    break;
            }

            if (!errString.Equals(string.Empty))
            {
                isValid = false;
                MessageBox.Show(errString, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            
            return isValid;
        }

        

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            btnNext.Content = "下一步 >";
            // Also called from btnNext_Click's catch. Next is enabled again because TryConnect may
            // have left it disabled, and stepping below Screen1 is clamped.
            btnNext.IsEnabled = true;
            
            m_CurrStep--;
            if (m_CurrStep < Step.Screen1)
                m_CurrStep = Step.Screen1;
            if (m_CurrStep > Step.Screen3)
                m_CurrStep = Step.Screen3;
            
            switch (m_CurrStep)
            {
                case Step.Screen1:
                    panelScreen1.Visibility = Visibility.Visible;
                    panelScreen2.Visibility = Visibility.Hidden;
                    panelScreen3.Visibility = Visibility.Hidden;
                    btnBack.Visibility = Visibility.Visible;
                    break;
                case Step.Screen2:
                    panelScreen1.Visibility = Visibility.Hidden;
                    panelScreen2.Visibility = Visibility.Visible;
                    panelScreen3.Visibility = Visibility.Hidden;
                    btnBack.Visibility = Visibility.Visible;
                    break;
                // Reached only when the step had already advanced to Finish. It returns the wizard
                // to Screen3 and restores the last-screen label.
                case Step.Screen3:
                    panelScreen1.Visibility = Visibility.Hidden;
                    panelScreen2.Visibility = Visibility.Hidden;
                    panelScreen3.Visibility = Visibility.Visible;
                    btnBack.Visibility = Visibility.Visible;
                    btnNext.Content = "完成";
                    break;
            }
            return;

        }
        #endregion

        

        

        private void AddAccountWizardDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Every close passes through here: Cancel, the window's close box, and btnNext_Click
            // on Finish. Before Screen3, closing asks for confirmation, and answering No cancels
            // it. On Screen3 there is no question, and DialogResult is true only after a
            // successful test, whichever button closed the window.
            if (btnNext.Content as string != "完成")
            {
                if (MessageBox.Show("你确定你要退出，添加/修改 邮件账户吗?", "SelteRex Desktop Client", MessageBoxButton.YesNo,
                                MessageBoxImage.Question) == MessageBoxResult.Yes)
                    DialogResult = false;
                else
                    e.Cancel = true;
                return;
            }
            if (m_bFinish)
                DialogResult = true;
            else
                DialogResult = false;

        }

        private void AddAccountWizardDialog_Closed(object sender, EventArgs e)
        {
            // Stops the progress timer so that it does not keep ticking after the window has
            // closed.
            timer.Stop();
        }

        private void chkInPort_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // Checked events can fire while InitializeComponent is still loading the XAML, before
            // both named fields are set, which is why they are checked for null. Only the enabled
            // state changes; the text is kept, and ValidateFields ignores it while the box is
            // unticked.
            if (txtIncomingPort != null && chkInPort != null)
            {
                txtIncomingPort.IsEnabled = (bool)chkInPort.IsChecked;
            }
        }

        private void chkOutPort_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (txtOutgoingPort != null && chkOutPort != null)
            {
                txtOutgoingPort.IsEnabled = (bool)chkOutPort.IsChecked;
            }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // The timer stops when the test ends; while the bar is hidden, a tick does nothing.
            if (this.progressBar.Visibility == Visibility.Hidden)
                return;

            // Each tick adds 25, so the bar runs 0, 25, 50, 75, 100 and returns to 0 on the next
            // tick. It loops until TryConnect hides it.
            if (this.progressBar.Value >= 100)
            {
                this.progressBar.Value = 0;
                return;
            }

            this.progressBar.Value += 25;
        }

        private void ddlServerType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            String[] addressParts = txtEmailAddress.Text.Split(new char[] { '@' });
            
            
            // Index 1 is the IMAP entry. Any other index, including -1 when nothing is selected,
            // counts as POP3. _accInfo is never null here, because the list only gets items in
            // LoadFields, after it has been set.
            if (ddlServerType.SelectedIndex == 1)
            {
                _accInfo.MailAccountType = AccountType.IMAP;
                if (addressParts.Length > 1)
                {
                    txtIncomingServer.Text = "imap." + addressParts[1];
                }
            }
            else
            {
                _accInfo.MailAccountType = AccountType.POP3;
                if (addressParts.Length > 1)
                {
                    txtIncomingServer.Text = "pop3." + addressParts[1];
                }
            }
           
        }

        private void ImgShowHide_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The password is shown only while the mouse button is held on the image. Releasing
            // the button or leaving the image hides it again.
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
            ImgShowHide.Source = new BitmapImage(new Uri("/Resources/Images/Hide.jpg", UriKind.RelativeOrAbsolute));
            txtVisiblePasswordbox.Visibility = Visibility.Visible;
            txtPassword.Visibility = Visibility.Hidden;
            // The visible box gets a fresh copy of the password each time it is shown.
            // HidePassword copies nothing back, so txtPassword stays the source of the password.
            txtVisiblePasswordbox.Text = txtPassword.Password;
        }

        private void HidePassword()
        {
            ImgShowHide.Source = new BitmapImage(new Uri("/Resources/Images/Show.jpg", UriKind.RelativeOrAbsolute));
            txtVisiblePasswordbox.Visibility = Visibility.Hidden;
            txtPassword.Visibility = Visibility.Visible;
            // Returns focus to the password box so that typing can continue after the reveal.
            txtPassword.Focus();
        }

        private void txtPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // The reveal image is shown only when there is a password to show.
            if (txtPassword.Password.Length > 0)
            {
                ImgShowHide.Visibility = Visibility.Visible;
            }
            else
            {
                ImgShowHide.Visibility = Visibility.Hidden;
            }
        }

    }
}
