namespace SelteRex.DesktopClient.WPF
{
    using ActiveUp.Net.Mail;
    using SelteRex.DesktopClient.WPF.Properties;
    using Smith.WPF.HtmlEditor;
    using System;
    using System.CodeDom;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Net.NetworkInformation;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using System.Windows.Forms;
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Set by the constructor to the first window. Code that needs the panes without a
        /// reference to this instance goes through it, for example the switch methods' title text
        /// and the note and Markdown branches of btnSave_Click.
        /// </summary>
        public static MainWindow _MainWindow;
        /// <summary>
        /// Native window handle, taken in MainForm_Loaded. It stays IntPtr.Zero until then, because
        /// WindowInteropHelper only has a handle once the window's source exists.
        /// </summary>
        public static IntPtr _Handle;
        public App _App;
        public bool IsActivated;
        /// <summary>
        /// The last find criteria for mail. btnFind_Click passes it to the dialog and then replaces
        /// it with the dialog's settings, whether the dialog was accepted or cancelled.
        /// </summary>
        private FindSettings _findSettings;
        /// <summary>
        /// The same as _findSettings, but for the note list. Each mode keeps its own criteria, so
        /// switching modes does not lose a search.
        /// </summary>
        private FindNoteSettings _findNoteSettings;
        /// <summary>
        /// The last find criteria for the Markdown list, kept and replaced the same way as the
        /// other two.
        /// </summary>
        private FindMarkDownSettings _findMarkDownSettings;
        private bool loadFirstMessageFlag = false;
        public bool ReceiveSendBtnClicked = false;
        private StringReader mailMessageStringReader;
        /// <summary>
        /// Progress or error text set by the receive workers on their background threads. Each
        /// DoWork sets it to "" as its last step, so an error text set in a catch is cleared right
        /// after.
        /// </summary>
        public string _CurrentMailboxSendReceiveString = "";
        /// <summary>
        /// The current mode. Every toolbar handler branches on it to decide whether it acts on
        /// mail, notes or Markdown. It is changed through the Switch methods so that the panes
        /// follow.
        /// </summary>
        private MainWindow.ActionInterFace _isActionInterFace = MainWindow.ActionInterFace.MailInterFace;
        public bool _isContactViewOneClicked = false;
        /// <summary>
        /// Error text for the archive thread. It is set to "" before each archive starts and to a
        /// message when copying, deleting an old zip or zipping fails.
        /// </summary>
        public string _archiveDataFileError = "";
        /// <summary>
        /// A copy of the folder tree's selected text, taken on the UI thread before a receive
        /// worker starts. DoWork reads this copy instead of the tree, which it must not touch from
        /// its own thread.
        /// </summary>
        public string _SelectedFolderName = "";
        /// <summary>
        /// Non-null while a receive dialog is open. A second receive click sees it and returns.
        /// Completion handlers close it and set it back to null.
        /// </summary>
        public static ReceiveMailsDialog _receivemaildialog = null;
        /// <summary>
        /// Set by AppExitOpt after every save succeeds. It stops the auto-receive loop and makes
        /// OperationShowFinished skip its view refresh.
        /// </summary>
        public bool _formClose = false;
        /// <summary>
        /// Re-entrancy guard for OperationShowFinished. It is true while a refresh runs, so a call
        /// arriving during that time (from the timer or a completion handler) only clears the busy
        /// flag.
        /// </summary>
        public bool _AutoReceiveShowFlag = false;
        /// <summary>
        /// The mail list's row count, captured just before each automatic poll starts.
        /// </summary>
        public int _AutoMessageListOldCount = 0;
        /// <summary>
        /// Whole days since the stored first-run time, for example 2 for 2 days 23 hours, because
        /// TimeSpan.Days drops the rest. It is 0 when the timestamp is written fresh and is handed
        /// to both HTML editors in MainForm_Loaded.
        /// </summary>
        public int _RunDaysWithoutCopyRight = 0;
        /// <summary>
        /// Started in MainForm_Loaded. Each tick refreshes _IsVIP and closes the app when
        /// _PiracyApp is set.
        /// </summary>
        private DispatcherTimer timerCopyRight = new DispatcherTimer();
        public static AliPay _aliPay = null;
        public static Wechat _wechat = null;
        /// <summary>
        /// Set when NeedParam is already "Piracy" or when working out the trial days throws. It
        /// makes closing skip the exit question and makes timerCopyRight close the window.
        /// </summary>
        private bool _PiracyApp = false;
        public bool _isLoadingDeleteItems = false;
        /// <summary>
        /// Guard flags for SwitchMailInterFace and its siblings. While a tab control's own handler
        /// is running, its flag is true, so the Switch method does not set that control's selection
        /// again and the event does not come back in.
        /// </summary>
        private bool _rightSwitch = false;
        private bool _middleSwitch = false;
        private bool _leftSwitch = false;
        /// <summary>
        /// Read by mailboxAccountComboBox_SelectionChanged. When it is false, a combo change only
        /// switches to mail mode without selecting the account's tree node. The handler sets it
        /// back to true after every change.
        /// </summary>
        public bool _needSelectFolderViewNode = true;
        /// <summary>
        /// Created the first time the current-folder receive runs and then reused. The null check
        /// stops DoWork and RunWorkerCompleted being attached twice.
        /// </summary>
        private BackgroundWorker bgWorkerReceive = null;
        private string _currentSelectedFolderString = "";
        private bool reloadinbox = false;
        public string _CurrentSelectFolderNodeName;
        /// <summary>
        /// Receive worker for every folder of the selected account. Like bgWorkerReceive, it is
        /// created once on first use.
        /// </summary>
        private BackgroundWorker bgWorkerReceiveCurrent;
        /// <summary>
        /// Receive worker for every account, created once on first use.
        /// </summary>
        private BackgroundWorker bgWorkerReceiveAllMails;
        /// <summary>
        /// Copied from IsFocused on every timerDoWork tick. The auto-receive loop and the poll
        /// worker check it and stop while it is true.
        /// </summary>
        public bool _mainFormFocused = false;
        /// <summary>
        /// Started in MainForm_Loaded. Each tick refreshes the error label and turns a pending
        /// new-mail handoff into a tray balloon.
        /// </summary>
        private DispatcherTimer timerDoWork = new DispatcherTimer();
        /// <summary>
        /// A Windows Forms tray icon used from this WPF window. It is disposed in exitApp_Click and
        /// MainForm_Closed so the icon leaves the tray.
        /// </summary>
        private NotifyIcon notifyIcon = new NotifyIcon();
        /// <summary>
        /// The long-running loop started in MainForm_Loaded. Every 20 seconds it decides whether to
        /// start bgWorkerAutoReceiveOne.
        /// </summary>
        private BackgroundWorker bgWorkerAutoReceive = null;
        /// <summary>
        /// One polling pass over every account's inbox. It is created once in MainForm_Loaded and
        /// started again by the loop.
        /// </summary>
        private BackgroundWorker bgWorkerAutoReceiveOne = null;
        /// <summary>
        /// Set true in the poll worker's DoWork and false in its completion handler. The loop does
        /// not start another pass while it is true.
        /// </summary>
        public bool _AutoReceiveOneWorkFinished = false;
        public bool _AutoReceiveOneWorkDoing = false;
        public bool _AutoReceiveNoOneWork = true;
        /// <summary>
        /// Handoff from the poll worker to timerDoWork_Tick. The worker sets it together with
        /// _AutoReceiveOneFacade when an account has new mail, and the tick clears it when it shows
        /// the balloon.
        /// </summary>
        public bool _AutoReceiveOneWorkHaveNewEmail = false;
        /// <summary>
        /// The account whose inbox gave new mail in the last poll. The poll worker sets it to null
        /// before each retrieve and sets it to that account's facade when new messages arrived.
        /// </summary>
        public OneMailboxFacade _AutoReceiveOneFacade = null;
        /// <summary>
        /// Subscribed to new_Email_Notify in MainForm_Loaded.
        /// </summary>
        public MainWindow.NewEmailNotify newemailnotify;
        public bool _NeedActiveSmallDialog;
        /// <summary>
        /// Which pane last lost focus. btnDelete_Click does not read it.
        /// </summary>
        public MainWindow.FOCUSE_CONTROL _LastLostFocuseControl;
        /// <summary>
        /// Which pane last got focus. btnDelete_Click uses it to choose between deleting a folder
        /// and deleting the selected items.
        /// </summary>
        public MainWindow.FOCUSE_CONTROL _LastGotFocuseControl;
        /// <summary>
        /// Set on every timerCopyRight tick to the opposite of HtmlEditor._IsExpire. DoNothing
        /// returns it to gate the archive, data-folder, find and print features.
        /// </summary>
        public static bool _IsVIP = false;
        public static bool IsConnected = false;
        public static string ErrorInfoStr = "";
        /// <summary>
        /// Every compose window opened from this window is added here.
        /// contactComboBox_SelectionChanged appends the chosen contact to those whose Topmost is
        /// set.
        /// </summary>
        public static List<MailSenderDialog> mailSenderFormList = new List<MailSenderDialog>();
        /// <summary>
        /// The Configurations subfolder of the data folder. The constructor sets it, and
        /// ChangeLocalDataFolder sets it again. Contacts are saved here.
        /// </summary>
        public static string _ConfigurationFolder = "";
        /// <summary>
        /// The Messages subfolder. Custom folder paths and the .eml paths in btnSave_Click are
        /// built from it.
        /// </summary>
        public static string _MailMessageFolder = "";
        public static string _NotesFolder = "";
        public static string _MarkDownsFolder = "";
        /// <summary>
        /// The root data folder, which holds the four subfolders. It is shown in the window title.
        /// </summary>
        public static string _LocalDataFolder = "";
        public static bool SaveAllSettingsToNewDataFolder = false;
        public static string _MessageBoxTitle = "SelteRex Email Client";
        /// <summary>
        /// Set to false by btnDelete_Click right before the mail list deletes the selected
        /// messages.
        /// </summary>
        public static bool _DestroySelectedMessage = false;
        public static bool _isTagNodeSeleted = false;
        public static bool _isMarkDownTagNodeSeleted = false;
        public static bool _IsReceiveMailDialogShowing = false;
        /// <summary>
        /// A per-user folder under LocalApplicationData. If a Client.Settings file exists there,
        /// the constructor uses it instead of the copy in the working directory.
        /// </summary>
        public static string _ApplicationDataLocal_APP_Folder = "";
        /// <summary>
        /// Non-null once btnDataFolderSetting_Click has opened the data-folder dialog. A later
        /// click opens no second dialog.
        /// </summary>
        public static DataFolderManagementDialog _dataFolderDialog = null;
        /// <summary>
        /// A plain wrapper over _isActionInterFace. Setting it changes no tab or page; only the
        /// Switch methods move the panes.
        /// </summary>
        public MainWindow.ActionInterFace _ActionInterFace
        {
            get
            {
                return this._isActionInterFace;
            }
            set
            {
                this._isActionInterFace = value;
            }
        }
        public MainWindow()
        {
            // Only the first MainWindow does this setup. A later instance skips the whole body,
            // InitializeComponent included, and App._RootMainWindow keeps pointing at the first
            // one.
            if (App._RootMainWindow == null)
            {
                App._RootMainWindow = this;
                _MainWindow = this;
                // A default only; it is replaced below by the folder from the settings or the
                // first-run dialog.
                _LocalDataFolder = AppDomain.CurrentDomain.BaseDirectory;
                _ApplicationDataLocal_APP_Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SelteRexDesktopClient");
                // When the per-user folder exists, its settings file wins and is also copied to
                // "Client.Settings" in the working directory, so both copies match.
                if (Directory.Exists(_ApplicationDataLocal_APP_Folder))
                {
                    Facade._clientSettings = ClientSettings.Load(Path.Combine(_ApplicationDataLocal_APP_Folder, "Client.Settings"));
                    ClientSettings.Save("Client.Settings", Facade._clientSettings);
                }
                else
                {
                    // First start for this user: the folder is created, the settings are read from
                    // the working directory and then saved into the new folder. If any of these
                    // steps throws, the exception is dropped and the settings stay as they were.
                    try
                    {
                        Directory.CreateDirectory(_ApplicationDataLocal_APP_Folder);
                        Facade._clientSettings = ClientSettings.Load("Client.Settings");
                        ClientSettings.Save(Path.Combine(_ApplicationDataLocal_APP_Folder, "Client.Settings"), Facade._clientSettings);
                    }
                    catch (Exception ex)
                    {
                    }
                }
                // The window is hidden while the modal password dialog is open. Returning false
                // shuts the application down and leaves the constructor before any folder is
                // prepared.
                if (Facade._clientSettings.NeedPassword)
                {
                    this.Visibility = Visibility.Hidden;
                    PasswordDialog passwdFrm = new PasswordDialog();
                    if (!passwdFrm.ShowDialog().Value)
                    {
                        System.Windows.Application.Current.Shutdown();
                        return;
                    }
                    this.Visibility = Visibility.Visible;
                }
                // Keeps the status bar current. The handler moves the update onto the window's
                // thread.
                NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(this.NetworkChange_NetworkAvailabilityChanged);
                // On first run the user picks the data folder. It becomes the default messages
                // folder and FirstRun is cleared in memory; the settings are saved later, for
                // example by the trial-date branch below or by AppExitOpt.
                if (Facade._clientSettings.FirstRun)
                {
                    LocalUserDataFolder locDF = new LocalUserDataFolder();
                    locDF.ShowDialog();
                    _LocalDataFolder = locDF._LocalFolder;
                    Facade._clientSettings.DefaultMailMessagesFolder = _LocalDataFolder;
                    Facade._clientSettings.FirstRun = false;
                }
                else
                {
                    _LocalDataFolder = Facade._clientSettings.DefaultMailMessagesFolder;
                }
                // For a folder such as D:\Data this creates D:\Data\Configurations,
                // D:\Data\Messages, D:\Data\Notes and D:\Data\MarkDowns if they are missing. An
                // empty or null setting falls back to the application's base directory in the else
                // branch.
                if (_LocalDataFolder != "" && _LocalDataFolder != null)
                {
                    if (!Directory.Exists(_LocalDataFolder))
                    {
                        Directory.CreateDirectory(_LocalDataFolder);
                    }
                    _ConfigurationFolder = Path.Combine(_LocalDataFolder, "Configurations");
                    if (!Directory.Exists(_ConfigurationFolder))
                    {
                        Directory.CreateDirectory(_ConfigurationFolder);
                    }
                    _MailMessageFolder = Path.Combine(_LocalDataFolder, "Messages");
                    if (!Directory.Exists(_MailMessageFolder))
                    {
                        Directory.CreateDirectory(_MailMessageFolder);
                    }
                    _NotesFolder = Path.Combine(_LocalDataFolder, "Notes");
                    if (!Directory.Exists(_NotesFolder))
                    {
                       Directory.CreateDirectory(_NotesFolder);
                    }
                    _MarkDownsFolder = Path.Combine(_LocalDataFolder, "MarkDowns");
                    if (!Directory.Exists(_MarkDownsFolder))
                    {
                        Directory.CreateDirectory(_MarkDownsFolder);
                    }
                }
                else
                {
                    _LocalDataFolder = AppDomain.CurrentDomain.BaseDirectory;
                    _ConfigurationFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configurations");
                    if (!Directory.Exists(_ConfigurationFolder))
                    {
                        Directory.CreateDirectory(_ConfigurationFolder);
                    }
                    _MailMessageFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Messages");
                    if (!Directory.Exists(_MailMessageFolder))
                    {
                        Directory.CreateDirectory(_MailMessageFolder);
                    }
                    _NotesFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Notes");
                    if (!Directory.Exists(_NotesFolder))
                    {
                        Directory.CreateDirectory(_NotesFolder);
                    }
                    _MarkDownsFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MarkDowns");
                    if (!Directory.Exists(_MarkDownsFolder))
                    {
                        Directory.CreateDirectory(_MarkDownsFolder);
                    }
                }
                // The facade singleton is created here, after the folder paths are set and before
                // the loading thread below uses it.
                Facade facade = Facade.GetInstance();
                TimeSpan dt = new TimeSpan();
                try
                {
                    // The first-run time is stored as Base64 of the ASCII text of
                    // DateTime.ToString. If decoding fails, the raw setting is parsed as a plain
                    // date. If it equals the 1900/01/01 placeholder, a fresh timestamp is needed.
                    // If that parse also fails, the outer catch marks the application as pirated.
                    bool _NeedSetFirstDateTime = false;
                    try
                    {
                        DateTime.Parse(Encoding.ASCII.GetString(Convert.FromBase64String(Settings.Default._AppFirstRunDateTime)));
                    }
                    catch (Exception ex)
                    {
                        if (DateTime.Parse(Settings.Default._AppFirstRunDateTime) == DateTime.Parse("1900/01/01"))
                        {
                            _NeedSetFirstDateTime = true;
                        }
                    }
                    // A value of "Piracy", already stored from an earlier run, sets the flag and
                    // skips the day count.
                    if (Facade._clientSettings.NeedParam == "Piracy")
                    {
                        this._PiracyApp = true;
                    }
                    else if (Facade._clientSettings.NeedParam == Convert.ToBase64String(Encoding.ASCII.GetBytes(DateTime.Parse("1900/1/1").ToString())) | _NeedSetFirstDateTime)
                    {
                        // Writes the current time into both the application setting and NeedParam
                        // and saves both, so later runs take the final else branch and count days
                        // from now. The trial starts at 0 days. The | operator evaluates both
                        // sides, but only the combined result decides the branch.
                        Settings.Default._AppFirstRunDateTime = Convert.ToBase64String(Encoding.ASCII.GetBytes(DateTime.Now.ToString()));
                        Facade._clientSettings.NeedParam = Convert.ToBase64String(Encoding.ASCII.GetBytes(DateTime.Now.ToString()));
                        Settings.Default.Save();
                        Facade.GetInstance().SaveClientSettings();
                        _RunDaysWithoutCopyRight = 0;
                    }
                    else if (Facade._clientSettings.NeedParam == Convert.ToBase64String(Encoding.ASCII.GetBytes(GlobalParams.AppCreateDateTime().ToString())))
                    {
                        // When NeedParam holds the encoded application creation time, that time
                        // also becomes the stored first-run time, and the days are counted from
                        // it.
                        Settings.Default._AppFirstRunDateTime = Convert.ToBase64String(Encoding.ASCII.GetBytes(GlobalParams.AppCreateDateTime().ToString()));
                        Settings.Default.Save();
                        dt = DateTime.Now - DateTime.Parse(Encoding.ASCII.GetString(Convert.FromBase64String(Settings.Default._AppFirstRunDateTime)));
                        _RunDaysWithoutCopyRight = dt.Days;
                    }
                    else
                    {
                        // The normal path: days since the stored first run. The stored text is
                        // compared and parsed with the current culture's DateTime.ToString format,
                        // so it has to be read back under the same format it was written in.
                        dt = DateTime.Now - DateTime.Parse(Encoding.ASCII.GetString(Convert.FromBase64String(Settings.Default._AppFirstRunDateTime)));
                        _RunDaysWithoutCopyRight = dt.Days;
                    }
                }
                catch(Exception ex)
                {
                    // Any exception while reading or writing these values marks the application as
                    // pirated and saves that at once, so later runs take the "Piracy" branch.
                    Facade._clientSettings.NeedParam = "Piracy";
                    Facade.GetInstance().SaveClientSettings();
                    this._PiracyApp = true;
                }
                // The combined-store singletons are created here on the UI thread, before the
                // loading thread uses them.
                AllMailboxFacade allfacade = AllMailboxFacade.GetInstance();
                AllNotesFacade allnotesfacade = AllNotesFacade.GetInstance();
                AllMarkDownsFacade allmarkdownfacade = AllMarkDownsFacade.GetInstance();
                // Loads six stores for each account and then the five combined stores, on a
                // separate thread. The combined stores load only after every account's stores.
                // Nothing in the constructor waits for this thread, so it runs while
                // InitializeComponent builds the controls.
                Thread InboxThread = new Thread(delegate()
                {
                    foreach (AccountSettings.AccountInfo accountInfo in facade.GetAllAccountInfo())
                    {
                        facade.LoadMessageStore("INBOX", facade.GetMessageStore(accountInfo), accountInfo);
                        facade.LoadMessageStore("Sent", facade.GetMessageStoreSent(accountInfo), accountInfo);
                        facade.LoadMessageStore("Trash", facade.GetMessageStoreDelete(accountInfo), accountInfo);
                        facade.LoadMessageStore("Custom Folders", facade.GetMessageStoreCustom(accountInfo), accountInfo);
                        facade.LoadMessageStore("Junk", facade.GetMessageStoreJunkEmail(accountInfo), accountInfo);
                        facade.LoadMessageStore("Drafts", facade.GetMessageStoreDrafts(accountInfo), accountInfo);
                    }
                    allfacade.LoadMessageStore("INBOX", allfacade.GetMessageStore());
                    allfacade.LoadMessageStore("Trash", allfacade.GetMessageStoreDelete());
                    allfacade.LoadMessageStore("Sent", allfacade.GetMessageStoreSent());
                    allfacade.LoadMessageStore("Junk", allfacade.GetMessageStoreJunkEmail());
                    allfacade.LoadMessageStore("Drafts", allfacade.GetMessageStoreDrafts());
                    
                });
                InboxThread.Start();
                this.loadFirstMessageFlag = true;
                this.FontFamily = System.Windows.SystemFonts.IconFontFamily;
                this._findSettings = new FindSettings();
                this._findNoteSettings = new FindNoteSettings();
                this._findMarkDownSettings = new FindMarkDownSettings();
                // Must run before the theme code below, because rightSpine and its Markdown editor
                // exist only after the XAML is loaded.
                this.InitializeComponent();
                // Any theme value other than "Light" gets the dark theme. Each branch also sets
                // the HTML editor flag and the Markdown editor colours so they match.
                if (Facade._clientSettings.Theme == "Light")
                {
                    REghZyFramework.Themes.ThemesController.SetTheme(REghZyFramework.Themes.ThemesController.ThemeTypes.Light);
                    HtmlEditor._DarkThemeFlag = false;
                    this.rightSpine.markDownEditor.ThemeDark = false;
                    this.rightSpine.markDownEditor._editor.Background = System.Windows.Media.Brushes.White;
                    this.rightSpine.markDownEditor._editor.EditorBackground = System.Windows.Media.Brushes.LightGray;
                }
                else
                {
                    REghZyFramework.Themes.ThemesController.SetTheme(REghZyFramework.Themes.ThemesController.ThemeTypes.Dark);
                    HtmlEditor._DarkThemeFlag = true;
                    this.rightSpine.markDownEditor.ThemeDark = true;
                    this.rightSpine.markDownEditor._editor.Background = System.Windows.Media.Brushes.LightGray;
                    this.rightSpine.markDownEditor._editor.EditorBackground = System.Windows.Media.Brushes.Gray;
                }
                // The window is 100 units smaller than the work area in each direction; for
                // example, a 1920×1040 work area gives a 1820×940 window.
                int screen_height = (int)SystemParameters.WorkArea.Height;
                int screen_width = (int)SystemParameters.WorkArea.Width;
                this.Height = screen_height - 100;
                this.Width = screen_width - 100;
                this._isActionInterFace = MainWindow.ActionInterFace.MailInterFace;
                // One combo entry per account. The default account gets the " (默认账户)" suffix,
                // which ChangeCurrentAccount and SelectCurrAccountComboBoxItem remove before they
                // compare addresses.
                foreach (AccountSettings.AccountInfo accountInfo in Facade._accSettings)
                {
                    string strName = "";
                    if (accountInfo.EmailAddress == Facade.GetInstance().GetDefaultAccountInfo().EmailAddress)
                    {
                        strName = accountInfo.EmailAddress + " (默认账户)";
                    }
                    else
                    {
                        strName = accountInfo.EmailAddress;
                    }
                    this.mailboxAccountComboBox.Items.Add(strName);
                }
                this.folderView.FolderView_ReLoad();
                this.UpdateStatusBar();
                CopyRight.CheckCopyRight(Encoding.UTF8.GetString(Convert.FromBase64String(Facade._clientSettings.CopyRightString)));
            }
        }
        public void ChangeMainWindowTitle(bool Activated = false)
        {
            // Activated picks the title for the full edition; otherwise the trial title is used.
            // Both titles show the current data folder.
            if (Activated)
            {
                this.Title = "SelteRex Desktop Client 工具集 (正式版）-- 数据缓存目录: { " + _LocalDataFolder + " }";
            }
            else
            {
                this.Title = "SelteRex Desktop Client 工具集 （试用版）-- 数据缓存目录: { " + _LocalDataFolder + " }";
            }
        }
        public void ChangeLocalDataFolder(string folder)
        {
            // Points every static folder path at the new root and creates any missing subfolder.
            // No existing files are moved; only the paths change.
            _LocalDataFolder = folder;
            _ConfigurationFolder = Path.Combine(folder, "Configurations");
            if (!Directory.Exists(_ConfigurationFolder))
            {
                Directory.CreateDirectory(_ConfigurationFolder);
            }
            _MailMessageFolder = Path.Combine(folder, "Messages");
            if (!Directory.Exists(_MailMessageFolder))
            {
                Directory.CreateDirectory(_MailMessageFolder);
            }
            _NotesFolder = Path.Combine(folder, "Notes");
            if (!Directory.Exists(_NotesFolder))
            {
                Directory.CreateDirectory(_NotesFolder);
            }
            _MarkDownsFolder = Path.Combine(folder, "MarkDowns");
            if (!Directory.Exists(_MarkDownsFolder))
            {
                Directory.CreateDirectory(_MarkDownsFolder);
            }
            // Custom folder paths are rebuilt under the new Messages folder. With root E:\Mail, a
            // folder named Work becomes E:\Mail\Messages\Custom Folders\Work, and the stored
            // FolderPath is updated to match.
            this.folderView._AllCustomFolderNodes._AllCustomFolderCfgFileName = _MailMessageFolder + @"\Custom Folders\All Custom Folders.xml";
            this.folderView._AllCustomFolderNodes._AllCustomFolderCfgPath = _MailMessageFolder + @"\Custom Folders\";
            for (int i = 0; i < this.folderView._AllCustomFolderNodes._CustomFolderList.Count; i++)
            {
                this.folderView._AllCustomFolderNodes._CustomFolderList[i]._CustomFolderPath = this.folderView._AllCustomFolderNodes._AllCustomFolderCfgPath + this.folderView._AllCustomFolderNodes._CustomFolderList[i]._CustomFolderInfo._FolderName;
                this.folderView._AllCustomFolderNodes._CustomFolderList[i]._CustomFolderInfo._FolderPath = this.folderView._AllCustomFolderNodes._CustomFolderList[i]._CustomFolderPath;
            }
            // A tree not loaded yet (its tab not shown) reads the new folder when it loads.
            if (NoteView._AllNotesFoldersNode != null)
            {
                // Note folders are repointed under the new Notes folder the same way, each at
                // Notes root plus folder name.
                NoteView._AllNotesFoldersNode._AllNotesFolderCfgFileName = _NotesFolder + @"\Notes Root Folders.xml";
                NoteView._AllNotesFoldersNode._AllNotesFolderCfgPath = _NotesFolder + @"\";
                for (int i = 0; i < NoteView._AllNotesFoldersNode._NotesFolderList.Count; i++)
                {
                    NoteView._AllNotesFoldersNode._NotesFolderList[i]._NotesFolderPath = NoteView._AllNotesFoldersNode._AllNotesFolderCfgPath + NoteView._AllNotesFoldersNode._NotesFolderList[i]._NotesFolderInfo._FolderName;
                    NoteView._AllNotesFoldersNode._NotesFolderList[i]._NotesFolderInfo._FolderPath = NoteView._AllNotesFoldersNode._NotesFolderList[i]._NotesFolderPath;
                }
            }
            if (MarkDownView._AllMarkDownsFoldersNode != null)
            {
                // Markdown folders are repointed under the new MarkDowns folder the same way.
                MarkDownView._AllMarkDownsFoldersNode._AllMarkDownsFolderCfgFileName = _MarkDownsFolder + @"\MarkDowns Root Folders.xml";
                MarkDownView._AllMarkDownsFoldersNode._AllMarkDownsFolderCfgPath = _MarkDownsFolder + @"\";
                for (int i = 0; i < MarkDownView._AllMarkDownsFoldersNode._MarkDownsFolderList.Count; i++)
                {
                    MarkDownView._AllMarkDownsFoldersNode._MarkDownsFolderList[i]._MarkDownsFolderPath = MarkDownView._AllMarkDownsFoldersNode._AllMarkDownsFolderCfgPath + MarkDownView._AllMarkDownsFoldersNode._MarkDownsFolderList[i]._MarkDownsFolderInfo._FolderName;
                    MarkDownView._AllMarkDownsFoldersNode._MarkDownsFolderList[i]._MarkDownsFolderInfo._FolderPath = MarkDownView._AllMarkDownsFoldersNode._MarkDownsFolderList[i]._MarkDownsFolderPath;
                }
            }
        }
        /// <summary>
        /// These wrappers forward to the middle mail list, the folder tree or the reading pane, so
        /// callers only need this window.
        /// </summary>
        public void LoadMessages(MessageListType messageListType, AccountSettings.AccountInfo accountInfo)
        {
            this.mailList.LoadMessages(messageListType, accountInfo);
        }
        public void LoadAllMessages(MessageListType messageListType)
        {
            this.mailList.LoadAllMessages(messageListType);
        }
        public void LoadCustomFolderMessages(string FolderName)
        {
            this.mailList.LoadCustomFolderMessages(FolderName);
        }
        public string GetSelectedMailbox()
        {
            return this.folderView.GetSelectedMailbox();
        }
        public string GetSelectedMailboxConstants()
        {
            return this.folderView.GetSelectedMailboxConstants();
        }
        public TreeNodeExt GetSelectedFolderNode()
        {
            return this.folderView.GetSelectedFolderNode();
        }
        public void SetSelectFolder(TreeNodeExt treenode)
        {
            this.folderView.SetSelectedFolder(treenode);
        }
        public string GetSelectedFolder()
        {
            return this.folderView.GetSelectedFolder();
        }
        public void LoadSelectedMessage(MessageStore store, string foldername)
        {
            this.rightSpine.LoadSelectedMessage(store, foldername);
        }
        /// <summary>
        /// In mail mode the count is the list's visible rows, so a find filter lowers it. Any mode
        /// other than mail and note counts Markdown notes.
        /// </summary>
        public void UpdateMessageCountLabel()
        {
            int num = 0;
            if (_isActionInterFace == MainWindow.ActionInterFace.MailInterFace)
            {
                num = this.mailList.GetVisibleRowsCount();
                this.itemCountLabel.Text = string.Format("{0} 封邮件", num);
                return;
            }
            else if (_isActionInterFace == MainWindow.ActionInterFace.NoteInterFace)
            {
                num = this.noteList.GetNotesCount();
                this.itemCountLabel.Text = string.Format("{0} 篇笔记", num);
                return;
            }
            else
            {
                num = this.markDownList.GetMarkDownsCount();
                this.itemCountLabel.Text = string.Format("{0} 篇Markdown笔记", num);
                return;
            }
        }
        /// <summary>
        /// Each pane is changed only if its own guard flag is clear. For example, a click on the
        /// right mail tab sets _rightSwitch and calls this method. This method selects the left
        /// mail tab, which raises tabControlLeft_SelectionChanged and calls this method again under
        /// _leftSwitch; _rightSwitch is still set, so the right tab is not touched again.
        /// </summary>
        public void SwitchMailInterFace()
        {
            _isActionInterFace = MainWindow.ActionInterFace.MailInterFace;
            if (!_leftSwitch)
            {
                this.tabControlLeft.SelectedItem = this.mailLeftTabItem;
            }
            if (!_middleSwitch)
            {
                // The middle pane is made of three stacked pages, not tabs, so switching means
                // showing one page and hiding the other two.
                this.mailListPage.Visibility = Visibility.Visible;
                this.noteListPage.Visibility = Visibility.Hidden;
                this.markDownListPage.Visibility = Visibility.Hidden;
                this.treeViewSelectedImage.Source = new BitmapImage(new Uri("/Resources/Images/Email/mail_48_001.png", UriKind.RelativeOrAbsolute));
            }
            if (!_rightSwitch)
            {
                this.rightSpine.tabControlRight.SelectedItem = this.rightSpine.mailRightTabItem;
            }
            // The label is set through _MainWindow, which is this instance for the first window.
            _MainWindow.treeViewSelectedText.Text = "[=====邮件=====]";
        }
        /// <summary>
        /// Mail mode with the contacts tab on the left. The middle and right panes are the same as
        /// in SwitchMailInterFace, and the mode value is still MailInterFace.
        /// </summary>
        public void SwitchMailInterFaceExt()
        {
            _isActionInterFace = MainWindow.ActionInterFace.MailInterFace;
            if (!_leftSwitch)
            {
                this.tabControlLeft.SelectedItem = this.contactLeftTabItem;
            }
            if (!_middleSwitch)
            {
                this.mailListPage.Visibility = Visibility.Visible;
                this.noteListPage.Visibility = Visibility.Hidden;
                this.markDownListPage.Visibility = Visibility.Hidden;
                this.treeViewSelectedImage.Source = new BitmapImage(new Uri("/Resources/Images/Email/mail_48_001.png", UriKind.RelativeOrAbsolute));
            }
            if (!_rightSwitch)
            {
                this.rightSpine.tabControlRight.SelectedItem = this.rightSpine.mailRightTabItem;
            }
            _MainWindow.treeViewSelectedText.Text = "[=====联系人=====]";
        }
        /// <summary>
        /// The same three-pane switch as SwitchMailInterFace, for notes. The guard flags work the
        /// same way.
        /// </summary>
        public void SwitchNoteInterFace()
        {
            _isActionInterFace = MainWindow.ActionInterFace.NoteInterFace;
            if (!this._leftSwitch)
            {
                this.tabControlLeft.SelectedItem = this.noteLeftTabItem;
            }
            if (!this._middleSwitch)
            {
                this.mailListPage.Visibility = Visibility.Hidden;
                this.noteListPage.Visibility = Visibility.Visible;
                this.markDownListPage.Visibility = Visibility.Hidden;
                this.treeViewSelectedImage.Source = new BitmapImage(new Uri("/Resources/Images/Notes32.png", UriKind.RelativeOrAbsolute));
            }
            if (!this._rightSwitch)
            {
                this.rightSpine.tabControlRight.SelectedItem = this.rightSpine.noteRightTabItem;
            }
            _MainWindow.treeViewSelectedText.Text = "[-----笔记-----]";
        }
        /// <summary>
        /// The same three-pane switch, for Markdown notes.
        /// </summary>
        public void SwitchMarkDownInterFace()
        {
            _isActionInterFace = MainWindow.ActionInterFace.MarkDownInterFace;
            if (!this._leftSwitch)
            {
                this.tabControlLeft.SelectedItem = this.markDownLeftTabItem;
            }
            if (!this._middleSwitch)
            {
                this.mailListPage.Visibility = Visibility.Hidden;
                this.noteListPage.Visibility = Visibility.Hidden;
                this.markDownListPage.Visibility = Visibility.Visible;
                this.treeViewSelectedImage.Source = new BitmapImage(new Uri("/Resources/Images/markDown_64.png", UriKind.RelativeOrAbsolute));
            }
            if (!this._rightSwitch)
            {
                this.rightSpine.tabControlRight.SelectedItem = this.rightSpine.markDownRightTabItem;
            }
            _MainWindow.treeViewSelectedText.Text = "[+++MarkDown笔记+++]";
        }
        public void tabControlRight_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // While this handler is running, it ignores the selection events that its own Switch
            // calls raise on this control.
            if (this._rightSwitch)
            {
                return;
            }
            this._rightSwitch = true;
            if ((this.rightSpine != null) && (this.rightSpine.tabControlRight != null) && ((TabItem)this.rightSpine.tabControlRight.SelectedItem != null))
            {
                if (this.rightSpine.tabControlRight.Items.Count <= 0)
                {
                    return;
                }
                // Dispatch goes by the TabItem's Name, so renaming a tab in XAML breaks the switch
                // for that tab.
                if (((TabItem)this.rightSpine.tabControlRight.SelectedItem).Name == "mailRightTabItem")
                {
                    this.SwitchMailInterFace();
                }
                if (((TabItem)this.rightSpine.tabControlRight.SelectedItem).Name == "noteRightTabItem")
                {
                    this.SwitchNoteInterFace();
                }
                if (((TabItem)this.rightSpine.tabControlRight.SelectedItem).Name == "markDownRightTabItem")
                {
                    this.SwitchMarkDownInterFace();
                }
            }
            this._rightSwitch = false;
        }
        private void tabControlLeft_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Guard against re-entry, like the right-hand handler. The left control also has a
            // contacts tab, which switches to mail mode with the contacts list.
            if (this._leftSwitch)
            {
                return;
            }
            this._leftSwitch = true;
            if (this.tabControlLeft.Items.Count <= 0)
            {
                return;
            }
            if ((this.tabControlLeft != null) && ((TabItem)this.tabControlLeft.SelectedItem != null))
            {
                if (((TabItem)this.tabControlLeft.SelectedItem).Name == "mailLeftTabItem")
                {
                    this.SwitchMailInterFace();
                }
                if (((TabItem)this.tabControlLeft.SelectedItem).Name == "contactLeftTabItem")
                {
                    this.SwitchMailInterFaceExt();
                }
                if (((TabItem)this.tabControlLeft.SelectedItem).Name == "noteLeftTabItem")
                {
                    this.SwitchNoteInterFace();
                }
                if (((TabItem)this.tabControlLeft.SelectedItem).Name == "markDownLeftTabItem")
                {
                    this.SwitchMarkDownInterFace();
                }
            }
            this._leftSwitch = false;
        }
        private void btnEditHtmlEditor_Click(object sender, RoutedEventArgs e)
        {
            // Toggles read-only on the editor for the current mode. In Markdown mode the button
            // does nothing.
            if (_isActionInterFace == MainWindow.ActionInterFace.MailInterFace)
            {
                if (!this.rightSpine.mailHtmlEditor.ReadOnly)
                {
                    this.rightSpine.mailHtmlEditor.ReadOnly = true;
                }
                else
                {
                    this.rightSpine.mailHtmlEditor.ReadOnly = false;
                }
            }
            else if (_isActionInterFace == MainWindow.ActionInterFace.NoteInterFace)
            {
                if (!this.rightSpine.noteHtmlEditor.ReadOnly)
                {
                    this.rightSpine.noteHtmlEditor.ReadOnly = true;
                }
                else
                {
                    this.rightSpine.noteHtmlEditor.ReadOnly = false;
                }
            }
        }
        private void UpdateStatusBar()
        {
            // GetIsNetworkAvailable is true when any network interface is up. The text includes
            // today's short date.
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                this.connectedStatusLabel.Text = "所有的邮箱目录都已更新！" + DateTime.Now.ToShortDateString();
                this.connectedText.Text = " 网络连通";
                this.connectedIcon.Source = new BitmapImage(new Uri("/Resources/Images/new/connect_24_001.png", UriKind.Relative));
            }
            else
            {
                this.connectedStatusLabel.Text = "所有的邮箱目录都没有更新！" + DateTime.Now.ToShortDateString();
                this.connectedText.Text = " 网络中断";
                this.connectedIcon.Source = new BitmapImage(new Uri("/Resources/Images/new/disconnect_24_001.png", UriKind.Relative));
            }
        }
        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            // NetworkAvailabilityChanged is raised off the UI thread, so the update is run through
            // the dispatcher. The Windows Forms MethodInvoker serves as the parameterless delegate
            // type.
            this.Dispatcher.Invoke(new MethodInvoker(this.UpdateStatusBar));
        }
        private void mailboxAccountComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing Items or removing the selection raises this event with index -1, which is
            // ignored.
            if (this.mailboxAccountComboBox.SelectedIndex < 0)
            {
                return;
            }
            if ((this.mailboxAccountComboBox.SelectedIndex >= 0) && this._needSelectFolderViewNode)
            {
                string fromEmail = this.ChangeCurrentAccount(this.mailboxAccountComboBox.Items[this.mailboxAccountComboBox.SelectedIndex] as string);
                foreach (TreeNodeExt selectionnode in this.folderView.folderTreeView.Items)
                {
                    if (selectionnode._TreeNodeHeader.Name == "MailboxHome_" + fromEmail.Replace("@", "_").Replace(".", "_"))
                    {
                        selectionnode.IsSelected = true;
                        break;
                    }
                }
            }
            this.SwitchMailInterFace();
            this._needSelectFolderViewNode = true;
        }
        public string ChangeCurrentAccount(string accountStr)
        {
            accountStr = accountStr.Replace("(默认账户)", "").Trim();
            return accountStr;
        }
        public void AddEmailAccountToComboBox(AccountSettings.AccountInfo accountInfo)
        {
            // Adds the bare address, without the default marker, even when the account is the
            // default.
            this.mailboxAccountComboBox.Items.Add(accountInfo.EmailAddress);
        }
        /// <summary>
        /// Rebuilds the combo from Facade._DicOneMailboxFacade in the dictionary's order and
        /// selects the entry of the current account. If there is no current account, the first
        /// entry is selected. Setting SelectedIndex then raises the combo handler, which selects
        /// the tree node because the flag was set to true.
        /// </summary>
        public void RefreshCurrAccountComboBox()
        {
            string accountEmailMark = "";
            OneMailboxFacade currOneFacade = Facade._CurrentOneFacade;
            this.mailboxAccountComboBox.Items.Clear();
            int tabcount = 0;
            int selectedIndex = 0;
            foreach (KeyValuePair<string, OneMailboxFacade> pair in Facade._DicOneMailboxFacade)
            {
                accountEmailMark = pair.Value._AccountInfo.EmailAddress;
                if (currOneFacade != null && currOneFacade._AccountInfo.EmailAddress == accountEmailMark)
                {
                    selectedIndex = tabcount;
                }
                if (pair.Value._AccountInfo.EmailAddress == Facade.GetInstance().GetDefaultAccountInfo().EmailAddress)
                {
                    accountEmailMark += " (默认账户)";
                }
                this.mailboxAccountComboBox.Items.Add(accountEmailMark);
                tabcount++;
            }
            _needSelectFolderViewNode = true;
            this.mailboxAccountComboBox.SelectedIndex = selectedIndex;
        }
        public void SelectCurrAccountComboBoxItem(AccountSettings.AccountInfo accountInfo, bool needSelectNode)
        {
            // A null account means the default account.
            if (accountInfo == null)
            {
                accountInfo = Facade.GetInstance().GetDefaultAccountInfo();
            }
            try
            {
                string accountDisplay = "";
                int tabcount = 0;
                int selectedIndex = 0;
                // Each entry is compared after the default marker is removed. If no entry matches,
                // index 0 is selected and the mode is not switched. If the new index equals the
                // current one, no SelectionChanged fires and needSelectNode stays in the field
                // until the next change.
                foreach (Object accountObj in this.mailboxAccountComboBox.Items)
                {
                    accountDisplay = accountObj as string;
                    accountDisplay = accountDisplay.Replace("(默认账户)", "").Trim();
                    if (accountInfo.EmailAddress == accountDisplay)
                    {
                        selectedIndex = tabcount;
                        SwitchMailInterFace();
                        break;
                    }
                    tabcount++;
                }
                this._needSelectFolderViewNode = needSelectNode;
                this.mailboxAccountComboBox.SelectedIndex = selectedIndex;
            }
            catch (Exception ex)
            {
                ex.Message.ToString();
            }
        }
        private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A pirated copy saves its data and closes without asking.
            if (this._PiracyApp)
            {
                AppExitOpt();
                return;
            }
            if (Facade._clientSettings.NeedAnswerExit)
            {
                // Any result other than true cancels the close, so the window stays open and
                // nothing is saved.
                AppExitDialog appexitdlg = new AppExitDialog();
                bool? signal = appexitdlg.ShowDialog();
                if (signal == true)
                {
                    AppExitOpt();
                }
                else
                {
                    e.Cancel = true;
                    return;
                }
            }
            else
            {
                AppExitOpt();
            }
        }
        private void AppExitOpt()
        {
            // The timers are stopped first so their ticks cannot run against state that is being
            // saved.
            timerDoWork.IsEnabled = false;
            timerCopyRight.IsEnabled = false;
            try
            {
                Facade facade = Facade.GetInstance();
                // Accounts, messages, client settings and custom-folder data are saved in this
                // order. If any step throws, the rest are skipped, an error box is shown,
                // _formClose stays false and the close still goes on.
                facade.SaveAllAccountSettings();
                facade.SaveAllMailMessages();
                facade.SaveClientSettings();
                MainWindow._MainWindow.folderView._AllCustomFolderNodes.SaveAllCustomFolderMessage();
                AllCustomFoldersInfo.Save(MainWindow._MainWindow.folderView._AllCustomFolderNodes._AllCustomFolderCfgFileName, MainWindow._MainWindow.folderView._AllCustomFolderNodes._AllCustomFoldersInfo);
                if (NoteList.busyForm != null)
                {
                    NoteList.busyForm.Close();
                }
                _formClose = true;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("保存数据失败：" + ex.Message, "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        public void newMailFolderMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // A custom folder can only be created while the "All_Custom_Folders" node is selected
            // in the tree.
            if ((this.folderView.GetSelectedFolderNode() != null) && (this.folderView.GetSelectedFolderNode()._TreeNodeHeader.Name == "All_Custom_Folders"))
            {
                NewFolderDialog nfDialog = new NewFolderDialog();
                nfDialog.ShowDialog();
            }
        }
        public void newMailMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Without any account the user is offered the account setup first. If none exists
            // afterwards, nothing is composed.
            if (!this.NeedAddEmailAccount())
            {
                return;
            }
            MailSenderDialog MailSenderForm = new MailSenderDialog();
            string accountDisplayEmail = "";
            if (Facade._CurrentAccountInfo == null || Facade._CurrentOneFacade == null)
            {
                accountDisplayEmail = "\"" + Facade.GetInstance().GetDefaultAccountInfo().UserName.Trim() + "\"";
                MailSenderForm._CurrentAccount = Facade.GetInstance().GetDefaultAccountInfo();
                OneMailboxFacade oneobj = null;
                Facade._DicOneMailboxFacade.TryGetValue(Facade.GetInstance().GetDefaultAccountInfo().EmailAddress, out oneobj);
                MailSenderForm._OneFacade = oneobj;
                MailSenderForm.Title = "发信地址 : " + accountDisplayEmail + " <" + Facade.GetInstance().GetDefaultAccountInfo().EmailAddress + ">";
            }
            else
            {
                accountDisplayEmail = "\"" + Facade._CurrentAccountInfo.UserName.Trim() + "\"";
                MailSenderForm._CurrentAccount = Facade._CurrentAccountInfo;
                MailSenderForm._OneFacade = Facade._CurrentOneFacade;
                MailSenderForm.Title = "发信地址 : " + accountDisplayEmail + " <" + Facade._CurrentAccountInfo.EmailAddress + ">";
            }
            mailSenderFormList.Add(MailSenderForm);
            // The thread only posts LoadMessage to the dispatcher at Background priority. Show
            // returns first, so the window appears before its content is loaded.
            Thread loadmailthread = new Thread(delegate()
            {
                this.Dispatcher.Invoke((DoTask)delegate()
                {
                    MailSenderForm.LoadMessage(null, MailSenderType.NewMessage, null);
                    MailSenderForm._needDisplayMailMessage = true;
                }, DispatcherPriority.Background);
            });
            loadmailthread.Start();
            MailSenderForm.Show();
        }
        /// <summary>
        /// Returns true when at least one account exists. Otherwise it asks, shows the reminder and
        /// then the account dialog, and returns true only if an account exists after that. Any
        /// refusal returns false.
        /// </summary>
        public bool NeedAddEmailAccount()
        {
            if (Facade._DicOneMailboxFacade.Count == 0)
            {
                if (System.Windows.MessageBox.Show("没有设置任何邮箱账号，无法发送邮件！\n进行邮箱账号设置吗？", "SelteRex Desktop Client",
                    MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                {
                    SettingsReminderDialog remindersettingsdlg = new SettingsReminderDialog();
                    bool? signal = remindersettingsdlg.ShowDialog();
                    if (signal == true)
                    {
                        AccountSettingsDialog accountdlg = new AccountSettingsDialog();
                        accountdlg.ShowDialog();
                        if (Facade._DicOneMailboxFacade.Count > 0)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }
        public void forwardBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_isActionInterFace != MainWindow.ActionInterFace.MailInterFace)
            {
                return;
            }
            if (!this.NeedAddEmailAccount())
            {
                return;
            }
            MailSenderDialog MailSenderForm = new MailSenderDialog();
            // The selected message in a selected custom folder comes first. Otherwise the reading
            // pane's message is used. A custom-folder message also sets _CustomFolder to the
            // folder whose name equals its ParentFolder.
            MailMessage mailItem = this.GetCustomFolderSelectedMailMessage();
            if (mailItem == null)
            {
                mailItem = this.GetSelectedMailMessage();
            }
            else
            {
                foreach (CustomFolder customfolder in this.folderView._AllCustomFolderNodes._CustomFolderList)
                {
                    if (customfolder._CustomFolderInfo._FolderName == mailItem.ParentFolder)
                    {
                        MailSenderForm._CustomFolder = customfolder;
                        break;
                    }
                }
            }
            if (mailItem != null)
            {
                MailSenderForm._RedFlag = mailItem.RedFlag;
            }
            string accountDisplayEmail = "";
            // The sending account is chosen in order: the message's own account when the pane
            // shows mailbox mail; otherwise the current account, unless a custom folder was found;
            // otherwise the default account, whenever no facade has been chosen yet.
            if (!this.rightSpine._isNotMailboxMailMessage && (mailItem != null))
            {
                OneMailboxFacade currOneFacade = Facade.GetInstance().GetOneMailboxFacade(mailItem.AccountInfo);
                accountDisplayEmail = "\"" + currOneFacade._AccountInfo.UserName.Trim() + "\"";
                MailSenderForm._CurrentAccount = currOneFacade._AccountInfo;
                MailSenderForm._OneFacade = currOneFacade;
            }
            else if (MailSenderForm._CustomFolder == null && Facade._CurrentOneFacade != null)
            {
                MailSenderForm._OneFacade = Facade._CurrentOneFacade;
                accountDisplayEmail = "\"" + MailSenderForm._OneFacade._AccountInfo.UserName.Trim() + "\"";
                MailSenderForm._CurrentAccount = MailSenderForm._OneFacade._AccountInfo;
            }
            if (MailSenderForm._OneFacade == null)
            {
                OneMailboxFacade defaultOneFacade = Facade.GetInstance().GetDefaultOneMailboxFacade();
                MailSenderForm._OneFacade = defaultOneFacade;
                accountDisplayEmail = "\"" + defaultOneFacade._AccountInfo.UserName.Trim() + "\"";
                MailSenderForm._CurrentAccount = defaultOneFacade._AccountInfo;
            }
            MailSenderForm.Title = "发信地址 : " + accountDisplayEmail + " <" + MailSenderForm._OneFacade._AccountInfo.EmailAddress + ">";
            mailSenderFormList.Add(MailSenderForm);
            Thread loadmailthread = new Thread(delegate()
            {
                // Runs on the UI thread at Background priority, after Show. If there is neither a
                // stored message nor a message built from the pane, the compose window stays open
                // empty.
                this.Dispatcher.Invoke((DoTask)delegate()
                {
                    ActiveUp.Net.Mail.Message currmessage = this.rightSpine.CreateMessage();
                    if ((mailItem == null) && (currmessage == null))
                    {
                        return;
                    }
                    MailSenderForm.LoadMessage(mailItem, MailSenderType.Forward, currmessage);
                    MailSenderForm._needDisplayMailMessage = true;
                }, DispatcherPriority.Background);
            });
            loadmailthread.Start();
            MailSenderForm.Show();
        }
        public void replyBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_isActionInterFace != MainWindow.ActionInterFace.MailInterFace)
            {
                return;
            }
            if (!this.NeedAddEmailAccount())
            {
                return;
            }
            // The same account and message selection as forwardBtn_Click; the only difference is
            // that the message is loaded with MailSenderType.Reply.
            MailSenderDialog MailSenderForm = new MailSenderDialog();
            MailMessage mailItem = this.GetCustomFolderSelectedMailMessage();
            if (mailItem == null)
            {
                mailItem = this.GetSelectedMailMessage();
            }
            else
            {
                foreach (CustomFolder customfolder in this.folderView._AllCustomFolderNodes._CustomFolderList)
                {
                    if (customfolder._CustomFolderInfo._FolderName == mailItem.ParentFolder)
                    {
                        MailSenderForm._CustomFolder = customfolder;
                        break;
                    }
                }
            }
            if (mailItem != null)
            {
                MailSenderForm._RedFlag = mailItem.RedFlag;
            }
            string accountDisplayEmail = "";
            if (!this.rightSpine._isNotMailboxMailMessage && (mailItem != null))
            {
                OneMailboxFacade currOneFacade = Facade.GetInstance().GetOneMailboxFacade(mailItem.AccountInfo);
                accountDisplayEmail = "\"" + currOneFacade._AccountInfo.UserName.Trim() + "\"";
                MailSenderForm._CurrentAccount = currOneFacade._AccountInfo;
                MailSenderForm._OneFacade = currOneFacade;
            }
            else if (MailSenderForm._CustomFolder == null && Facade._CurrentOneFacade != null)
            {
                MailSenderForm._OneFacade = Facade._CurrentOneFacade;
                accountDisplayEmail = "\"" + MailSenderForm._OneFacade._AccountInfo.UserName.Trim() + "\"";
                MailSenderForm._CurrentAccount = MailSenderForm._OneFacade._AccountInfo;
            }
            if (MailSenderForm._OneFacade == null)
            {
                OneMailboxFacade defaultOneFacade = Facade.GetInstance().GetDefaultOneMailboxFacade();
                MailSenderForm._OneFacade = defaultOneFacade;
                accountDisplayEmail = "\"" + defaultOneFacade._AccountInfo.UserName.Trim() + "\"";
                MailSenderForm._CurrentAccount = defaultOneFacade._AccountInfo;
            }
            MailSenderForm.Title = "发信地址 : " + accountDisplayEmail + " <" + MailSenderForm._OneFacade._AccountInfo.EmailAddress + ">";
            mailSenderFormList.Add(MailSenderForm);
            Thread loadmailthread = new Thread(delegate()
            {
                this.Dispatcher.Invoke((DoTask)delegate()
                {
                    ActiveUp.Net.Mail.Message currmessage = this.rightSpine.CreateMessage();
                    if ((mailItem == null) && (currmessage == null))
                    {
                        return;
                    }
                    MailSenderForm.LoadMessage(mailItem, MailSenderType.Reply, currmessage);
                    MailSenderForm._needDisplayMailMessage = true;
                }, DispatcherPriority.Background);
            });
            loadmailthread.Start();
            MailSenderForm.Show();
        }
        public void replyAllBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_isActionInterFace != MainWindow.ActionInterFace.MailInterFace)
            {
                return;
            }
            if (!this.NeedAddEmailAccount())
            {
                return;
            }
            // The same as replyBtn_Click, except that the message is loaded with
            // MailSenderType.ReplyToAll.
            MailSenderDialog MailSenderForm = new MailSenderDialog();
            MailMessage mailItem = this.GetCustomFolderSelectedMailMessage();
            if (mailItem == null)
            {
                mailItem = this.GetSelectedMailMessage();
            }
            else
            {
                foreach (CustomFolder customfolder in this.folderView._AllCustomFolderNodes._CustomFolderList)
                {
                    if (customfolder._CustomFolderInfo._FolderName == mailItem.ParentFolder)
                    {
                        MailSenderForm._CustomFolder = customfolder;
                        break;
                    }
                }
            }
            if (mailItem != null)
            {
                MailSenderForm._RedFlag = mailItem.RedFlag;
            }
            string accountDisplayEmail = "";
            if (!this.rightSpine._isNotMailboxMailMessage && (mailItem != null))
            {
                OneMailboxFacade currOneFacade = Facade.GetInstance().GetOneMailboxFacade(mailItem.AccountInfo);
                accountDisplayEmail = "\"" + currOneFacade._AccountInfo.UserName.Trim() + "\"";
                MailSenderForm._CurrentAccount = currOneFacade._AccountInfo;
                MailSenderForm._OneFacade = currOneFacade;
            }
            else if (MailSenderForm._CustomFolder == null && Facade._CurrentOneFacade != null)
            {
                MailSenderForm._OneFacade = Facade._CurrentOneFacade;
                accountDisplayEmail = "\"" + MailSenderForm._OneFacade._AccountInfo.UserName.Trim() + "\"";
                MailSenderForm._CurrentAccount = MailSenderForm._OneFacade._AccountInfo;
            }
            if (MailSenderForm._OneFacade == null)
            {
                OneMailboxFacade defaultOneFacade = Facade.GetInstance().GetDefaultOneMailboxFacade();
                MailSenderForm._OneFacade = defaultOneFacade;
                accountDisplayEmail = "\"" + defaultOneFacade._AccountInfo.UserName.Trim() + "\"";
                MailSenderForm._CurrentAccount = defaultOneFacade._AccountInfo;
            }
            MailSenderForm.Title = "发信地址 : " + accountDisplayEmail + " <" + MailSenderForm._OneFacade._AccountInfo.EmailAddress + ">";
            mailSenderFormList.Add(MailSenderForm);
            Thread loadmailthread = new Thread(delegate()
            {
                this.Dispatcher.Invoke((DoTask)delegate()
                {
                    ActiveUp.Net.Mail.Message currmessage = this.rightSpine.CreateMessage();
                    if ((mailItem == null) && (currmessage == null))
                    {
                        return;
                    }
                    MailSenderForm.LoadMessage(mailItem, MailSenderType.ReplyToAll, currmessage);
                    MailSenderForm._needDisplayMailMessage = true;
                }, DispatcherPriority.Background);
            });
            loadmailthread.Start();
            MailSenderForm.Show();
        }
        public MailMessage GetCustomFolderSelectedMailMessage()
        {
            TreeNodeExt selectedFolderNode = this.GetSelectedFolderNode();
            AllCustomFolderNodes AllCFolders = this.folderView._AllCustomFolderNodes;
            MessageStore store = null;
            // A custom folder is found by matching its name to the node's header text. Its store's
            // SelectedMessage is returned. Anything else gives null, and the callers then fall
            // back to the reading pane.
            if (selectedFolderNode != null && selectedFolderNode.Name.Contains("__Custom_Folder_"))
            {
                foreach (CustomFolder cfolder in AllCFolders._CustomFolderList)
                {
                    if (cfolder._CustomFolderInfo._FolderName == selectedFolderNode._TreeNodeHeader.Text)
                    {
                        store = cfolder._store;
                        break;
                    }
                }
                if (store != null)
                {
                    return store.SelectedMessage;
                }
            }
            return null;
        }
        public MailMessage GetSelectedMailMessage()
        {
            // The message currently shown in the reading pane, which can be null.
            return this.rightSpine._mailMessage;
        }
        public void Refresh_findContactToolStripComboBox()
        {
            try
            {
                // Clears the entries and the typed text before rebuilding the list from the
                // contacts.
                this.contactComboBox.Items.Clear();
                this.contactComboBox.Text = "";
            }
            catch (Exception ex)
            {
                ex.Message.ToString();
            }
            // The combo index is used as the contact list index in
            // contactComboBox_SelectionChanged, so entries are added in _Contacts order. A contact
            // with an empty name gets an asterisk placeholder instead of a blank entry.
            foreach (Contact contact in this.contactView._contacts._Contacts)
            {
                if (contact.UserName != null)
                {
                    try
                    {
                        if (contact.UserName == "")
                        {
                            this.contactComboBox.Items.Add("**********");
                        }
                        else
                        {
                            this.contactComboBox.Items.Add(contact.UserName);
                        }
                    }
                    catch (Exception ex)
                    {
                        ex.Message.ToString();
                    }
                }
            }
        }
        private void MainForm_Loaded(object sender, RoutedEventArgs e)
        {
            // Taken here rather than in the constructor, because a native handle exists only once
            // the window's source has been created.
            MainWindow._Handle = new WindowInteropHelper(this).Handle;
            this.notifyIcon.Visible = true;
            // The icon file is loaded by relative path, so the working directory must contain
            // _SelteRexDesktopClient.ico.
            this.notifyIcon.Icon = new Icon("_SelteRexDesktopClient.ico", new System.Drawing.Size(16, 16));
            this.notifyIcon.Text = "SelteRex Desktop Client";
            this.notifyIcon.Tag = "SelteRex Desktop Client";
            this.notifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(this.NotifyIcon_MouseClick);
            this.notifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.NotifyIcon_MouseDoubleClick);
            // A TimeSpan built from a single number counts 100-nanosecond ticks, so 600000 ticks
            // is 60 ms: the new-mail check runs about 16 times a second.
            this.timerDoWork.Interval = new TimeSpan(600000);
            this.timerDoWork.Tick += new EventHandler(this.timerDoWork_Tick);
            this.timerDoWork.IsEnabled = true;
            this.timerCopyRight.Interval = new TimeSpan(100);
            this.timerCopyRight.Tick += new EventHandler(this.timerCopyRight_Tick);
            this.timerCopyRight.IsEnabled = true;
            // The auto-receive workers are created and wired once. The loop worker starts below
            // only when there is a current account.
            if (this.bgWorkerAutoReceive == null)
            {
                this.bgWorkerAutoReceive = new BackgroundWorker();
                this.bgWorkerAutoReceive.DoWork += new DoWorkEventHandler(bgWorkerAutoReceive_DoWork);
                this.bgWorkerAutoReceive.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgWorkerAutoReceive_Completed);
                this.bgWorkerAutoReceive.ProgressChanged += new ProgressChangedEventHandler(bgWorkerAutoReceive_ProgressChanged);
            }
            if (this.bgWorkerAutoReceiveOne == null)
            {
                this.bgWorkerAutoReceiveOne = new BackgroundWorker();
                this.bgWorkerAutoReceiveOne.DoWork += new DoWorkEventHandler(bgWorkerAutoReceiveOne_DoWork);
                this.bgWorkerAutoReceiveOne.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgWorkerAutoReceiveOne_Completed);
            }
            // With a current account, the reading pane gets the inbox store and the 20-second
            // auto-receive loop starts. With no account, no automatic receiving runs.
            if (Facade._CurrentOneFacade != null)
            {
                MessageStore store = Facade._CurrentOneFacade.GetMessageStore();
                NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(this.NetworkChange_NetworkAvailabilityChanged);
                this.UpdateStatusBar();
                this.LoadSelectedMessage(Facade._CurrentOneFacade.GetMessageStore(), null);
                this.bgWorkerAutoReceive.RunWorkerAsync();
            }
            // Selects the default account in the combo and lets the combo handler select its tree
            // node.
            this.SelectCurrAccountComboBoxItem(Facade.GetInstance().GetDefaultAccountInfo(), true);
            // Fills the contact combo the same way as Refresh_findContactToolStripComboBox,
            // without clearing it first.
            foreach (Contact contact in this.contactView._contacts._Contacts)
            {
                if (contact.UserName != null)
                {
                    try
                    {
                        if (contact.UserName == "")
                        {
                            this.contactComboBox.Items.Add("**********");
                        }
                        else
                        {
                            this.contactComboBox.Items.Add(contact.UserName);
                        }
                    }
                    catch (Exception ex)
                    {
                        ex.Message.ToString();
                    }
                }
            }
            this.newemailnotify += new NewEmailNotify(new_Email_Notify);
            // Both HTML editors get the trial day count that the constructor worked out.
            this.rightSpine.mailHtmlEditor._RunDaysWithoutCopyRight = _RunDaysWithoutCopyRight;
            this.rightSpine.noteHtmlEditor._RunDaysWithoutCopyRight = _RunDaysWithoutCopyRight;
        }
        private void timerCopyRight_Tick(object sender, EventArgs e)
        {
            // _IsVIP follows the editor's expiry state on every tick, so DoNothing sees a change
            // almost at once.
            _IsVIP = !HtmlEditor._IsExpire;
            if (this._PiracyApp)
            {
                // The timer is stopped first so that Close, which goes through MainForm_Closing
                // and saves without asking, runs only once before the shutdown.
                this.timerCopyRight.IsEnabled = false;
                this.Close();
                GlobalParams.ShutDownApplication();
            }
        }
        private void NotifyIcon_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Setting Topmost to true and then false brings the window to the front without
            // leaving it always on top.
            this.WindowState = WindowState.Maximized;
            this.Topmost = true;
            this.Topmost = false;
        }
        private void NotifyIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // A right click opens the context menu stored as the resource "NotifyIconContextMenu".
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                ((System.Windows.Controls.ContextMenu)base.FindResource("NotifyIconContextMenu")).IsOpen = true;
            }
        }
        private void contactComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.contactComboBox.SelectedIndex < 0)
            {
                return;
            }
            // Shows the contacts tab and selects the contact at the same index as the combo entry.
            this.SwitchMailInterFaceExt();
            this.contactView.contactListView.SelectedIndex = this.contactComboBox.SelectedIndex;
            string emailStr = "";
            Contact currContact = this.contactView.contactListView.SelectedItem as Contact;
            if (currContact.UserName != "")
            {
                emailStr = emailStr + "\"" + currContact.UserName + "\"" + " <" + currContact.EmailAddress + ">" + ", ";
            }
            else
            {
                emailStr = emailStr + currContact.EmailAddress + ", ";
            }
            // Only compose windows whose Topmost is set receive the address.
            foreach (MailSenderDialog msform in MainWindow.mailSenderFormList)
            {
                if (msform.Topmost)
                {
                    msform.AddContactAddress(emailStr);
                }
            }
            this._isContactViewOneClicked = false;
        }
        private void newNoteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The note mode is shown first, so the note pane is visible before its handler runs.
            // The three handlers below do the same.
            this.SwitchNoteInterFace();
            this.noteView.newNoteMenuItem_Click(sender, e);
        }
        private void newNoteFolderMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.SwitchNoteInterFace();
            this.noteView.newFolderMenuItem_Click(sender, e);
        }
        private void newMarkDownMenuItem_Clicked(object sender, RoutedEventArgs e)
        {
            this.SwitchMarkDownInterFace();
            this.markDownView.newMarkDownMenuItem_Click(sender, e);
        }
        private void newMarkDownFolderMenuItem_Clicked(object sender, RoutedEventArgs e)
        {
            this.SwitchMarkDownInterFace();
            this.markDownView.newFolderMenuItem_Click(sender, e);
        }
        /// <summary>
        /// Clears the busy and interrupt flags and tells the receive dialog to finish. It runs on
        /// the receive worker, so it leaves the window alone: the worker's completion handler
        /// refreshes it on the window's thread.
        /// </summary>
        public void UserInterrupteReceive()
        {
            if (_receivemaildialog != null)
            {
                // Sets the dialog's static finish flag and drops the reference, without calling
                // Close from this background thread.
                ReceiveMailsDialog._ISFinishedReceiveMails = true;
                _receivemaildialog = null;
            }
            // Both flags are cleared here so the next receive is not blocked. The completion
            // handler clears them again.
            Facade._IsSelteRexMailBusy = false;
            Facade._UserInterrupte = false;
        }
        /// <summary>
        /// This runs after every receive path. It is skipped while the window is closing or while a
        /// refresh is already in progress. Facade._IsSelteRexMailBusy is cleared in every case.
        /// </summary>
        public void OperationShowFinished()
        {
            if (!_formClose && !this._AutoReceiveShowFlag)
            {
                // For each account, new contacts are merged in, and each contact whose address
                // equals a new message's sender gets that message's subject as
                // LastSentMailSubject. The contacts are saved and the combo rebuilt inside the
                // loop, so with three accounts that happens three times.
                foreach (KeyValuePair<string, OneMailboxFacade> oneobj in Facade._DicOneMailboxFacade)
                {
                    if (oneobj.Value._newcontacts.Count > 0 && this.contactView != null)
                    {
                        this.contactView._contacts.AddNewContacts(oneobj.Value._newcontacts);
                        oneobj.Value._newcontacts.Clear();
                    }
                    foreach (MailMessage newmailmessageobj in oneobj.Value.newMailMessages)
                    {
                        for (int i = 0; i < this.contactView._contacts.ContactsList.Count; i++)
                        {
                            string fromemail = Codec.GetEmailAddress(newmailmessageobj.From);
                            if (this.contactView._contacts.ContactsList[i].EmailAddress == fromemail)
                            {
                                this.contactView._contacts.ContactsList[i].LastSentMailSubject = newmailmessageobj.Subject;
                            }
                        }
                    }

                    if (this.contactView != null)
                    {
                        Contacts.Save(Path.Combine(_ConfigurationFolder, this.contactView.ContactsFileName), this.contactView._contacts);
                    }
                    this.Refresh_findContactToolStripComboBox();
                }
                this._AutoReceiveShowFlag = true;
                AccountSettings.AccountInfo currAccountInfo = Facade._CurrentAccountInfo;
                string currselectedfoldername = this.GetSelectedFolder();
                TreeNodeExt currselectednode = this.GetSelectedFolderNode();
                // A folder text containing "所有" means the combined view. The first matching
                // substring picks the list type. The combined branch looks for "发送" for sent mail,
                // while the per-account branch below looks for "已发".
                if (currselectedfoldername.Contains("所有") && (!currselectednode.Name.Contains("__Custom_Folder_")))
                {
                    AllMailboxFacade AllFacade = Facade._AllMailboxFacade;
                    if (currselectedfoldername.Contains("收件箱") || currselectedfoldername.Contains("邮箱"))
                    {
                        this.LoadAllMessages(MessageListType.Inbox);
                    }
                    else if (currselectedfoldername.Contains("删除"))
                    {
                        this.LoadAllMessages(MessageListType.DeletedItems);
                    }
                    else if (currselectedfoldername.Contains("发送"))
                    {
                        this.LoadAllMessages(MessageListType.SentItems);
                    }
                    else if (currselectedfoldername.Contains("草稿"))
                    {
                        this.LoadAllMessages(MessageListType.Drafts);
                    }
                    else if (currselectedfoldername.Contains("垃圾"))
                    {
                        this.LoadAllMessages(MessageListType.JunkEmail);
                    }
                    else if (currselectedfoldername.Contains("已读"))
                    {
                        this.LoadAllMessages(MessageListType.Read);
                    }
                    else if (currselectedfoldername.Contains("未读"))
                    {
                        this.LoadAllMessages(MessageListType.Unread);
                    }
                }
                else if (currselectednode != null && currselectednode.Name.Contains("__Custom_Folder_"))
                {
                    this.LoadCustomFolderMessages(currselectednode._TreeNodeHeader.Text);
                }
                else if (!currselectedfoldername.Contains("所有"))
                {
                    // Text containing "@" is an account's root node, which shows that account's
                    // inbox.
                    if (currselectedfoldername.Contains("收件箱") || currselectedfoldername.Contains("@"))
                    {
                        this.LoadMessages(MessageListType.Inbox, currAccountInfo);
                    }
                    else if (currselectedfoldername.Contains("删除"))
                    {
                        this.LoadMessages(MessageListType.DeletedItems, currAccountInfo);
                    }
                    else if (currselectedfoldername.Contains("未读"))
                    {
                        this.LoadMessages(MessageListType.Unread, currAccountInfo);
                    }
                    else if (currselectedfoldername.Contains("已读"))
                    {
                        this.LoadMessages(MessageListType.Read, currAccountInfo);
                    }
                    else if (currselectedfoldername.Contains("垃圾"))
                    {
                        this.LoadMessages(MessageListType.JunkEmail, currAccountInfo);
                    }
                    else if (currselectedfoldername.Contains("草稿"))
                    {
                        this.LoadMessages(MessageListType.Drafts, currAccountInfo);
                    }
                    else if (currselectedfoldername.Contains("已发"))
                    {
                        this.LoadMessages(MessageListType.SentItems, currAccountInfo);
                    }
                }
                // After the list reload, the count label, list, folder tree and read marks are
                // refreshed, and _AutoReceiveShowFlag is cleared just before the marking step.
                this.UpdateMessageCountLabel();
                if (this.mailList.mailListView.Items.Count != 0)
                {
                    this.mailList.mailListView.InvalidateVisual();
                }

                this.folderView.FolderView_ReLoad();

                this._AutoReceiveShowFlag = false;
                this.mailList.MarkAllMessage();
            }

            Facade._IsSelteRexMailBusy = false;
        }
        private void receiveCurrMailboxMailsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Receiving runs only in mail mode, when no other receive or delete is in progress and
            // the network is up.
            if (_isActionInterFace != MainWindow.ActionInterFace.MailInterFace)
            {
                return;
            }
            if (Facade._IsSelteRexMailBusy || Facade._isSelteRexMailDeleteMessage)
            {
                return;
            }
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                System.Windows.MessageBox.Show("无网络连接，请检查网络！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // Busy is set before the tree is read. Custom folders have no server copy, so for them
            // it is released again and nothing is received.
            Facade._IsSelteRexMailBusy = true;
            // Snapshots of the tree's selection for the worker thread, which reads these fields
            // instead of the tree.
            this._CurrentSelectFolderNodeName = this.GetSelectedFolderNode()._TreeNodeHeader.Name;
            this._SelectedFolderName = this.GetSelectedFolder();
            this._currentSelectedFolderString = folderView.GetSelectedFolder();

            if (_CurrentSelectFolderNodeName.Contains("__Custom_Folder_") || _CurrentSelectFolderNodeName.Contains("All_Custom_Folders"))
            {
                Facade._IsSelteRexMailBusy = false;
                return;
            }
            // An open receive dialog means a receive is already running, so this click does
            // nothing more.
            if (_receivemaildialog == null)
            {
                Facade._UserInterrupte = false;
                _receivemaildialog = new ReceiveMailsDialog();
                _receivemaildialog.Show();
            }
            else
            {
                return;
            }
            // A second guard: if SendReceiveBtnClicked is already set, nothing is started. The
            // completion handler clears it.
            if (!Facade.GetInstance().SendReceiveBtnClicked)
            {
                Facade.GetInstance().SendReceiveBtnClicked = true;
            }
            else
            {
                return;
            }
            if (this.bgWorkerReceive == null)
            {
                this.bgWorkerReceive = new BackgroundWorker();
                this.bgWorkerReceive.DoWork += new DoWorkEventHandler(bgWorkerReceive_DoWork);
                this.bgWorkerReceive.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgWorkerReceive_RunWorkerCompleted);
            }
            this.bgWorkerReceive.RunWorkerAsync();
        }
        private void bgWorkerReceive_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // A combined folder receives that folder for every account. Otherwise only the
                // current account is connected.
                if (_SelectedFolderName.Contains("所有") && (!_CurrentSelectFolderNodeName.Contains("__Custom_Folder_")))
                {
                    this.AllMailboxOneBgWork();
                }
                else
                {
                    AccountSettings.AccountInfo accountInfo = Facade._CurrentAccountInfo;
                    this._CurrentMailboxSendReceiveString = "正在连接" + " {" + Facade._CurrentAccountInfo.EmailAddress + "} " + "的邮件服务器 . . . . . . ";
                    Facade._CurrentOneFacade.ConnectMailServer();
                    // A non-empty error string after connecting ends the work. The completion
                    // handler still runs, closes the dialog and clears the flags.
                    if (Facade._CurrentOneFacade._ErrorInfoString != "")
                    {
                        _CurrentMailboxSendReceiveString = "请检查网络，无法连接邮件服务器！";
                        Facade._IsSelteRexMailBusy = false;
                        return;
                    }
                    // The inbox is received for any account type. Junk, Trash, Sent and Drafts are
                    // received only for IMAP accounts; other accounts go straight to disconnect.
                    if ((_SelectedFolderName.Contains("收件箱") || (_SelectedFolderName.Contains("@"))) && (!_CurrentSelectFolderNodeName.Contains("__Custom_Folder_")))
                    {
                        // The interrupt is checked once per branch, just before retrieving, and
                        // the connection is closed before returning.
                        if (Facade._UserInterrupte)
                        {
                            Facade._CurrentOneFacade.DisconnectMailServer();
                            this.UserInterrupteReceive();
                            return;
                        }
                        this._CurrentMailboxSendReceiveString = "正在收取" + " {" + Facade._CurrentOneFacade._AccountInfo.EmailAddress + "} " + "Inbox 的邮件 . . . . . .";
                        Facade._CurrentOneFacade.RetrieveMessages("INBOX");
                        // After each retrieve, the matching combined store is reloaded so the "所有"
                        // views include the new mail.
                        Facade._AllMailboxFacade.LoadMessageStore("INBOX", Facade._AllMailboxFacade.GetMessageStore());
                    }
                    else if (_SelectedFolderName.Contains("垃圾") && (!_CurrentSelectFolderNodeName.Contains("__Custom_Folder_")))
                    {
                        if (Facade._CurrentAccountInfo.MailAccountType == AccountType.IMAP)
                        {
                            if (Facade._UserInterrupte)
                            {
                                Facade._CurrentOneFacade.DisconnectMailServer();
                                this.UserInterrupteReceive();
                                return;
                            }
                            this._CurrentMailboxSendReceiveString = "正在收取" + " {" + Facade._CurrentOneFacade._AccountInfo.EmailAddress + "} " + "Junk E-mail 的邮件 . . . . . .";
                            Facade._CurrentOneFacade.RetrieveMessages("Junk");
                            Facade._AllMailboxFacade.LoadMessageStore("Junk", Facade._AllMailboxFacade.GetMessageStoreJunkEmail());
                        }
                    }
                    else if (_SelectedFolderName.Contains("删除") && (!_CurrentSelectFolderNodeName.Contains("__Custom_Folder_")))
                    {
                        if (Facade._CurrentAccountInfo.MailAccountType == AccountType.IMAP)
                        {
                            if (Facade._UserInterrupte)
                            {
                                Facade._CurrentOneFacade.DisconnectMailServer();
                                this.UserInterrupteReceive();
                                return;
                            }
                            this._CurrentMailboxSendReceiveString = "正在收取" + " {" + Facade._CurrentOneFacade._AccountInfo.EmailAddress + "} " + "Deleted Items 的邮件 . . . . . .";
                            Facade._CurrentOneFacade.RetrieveMessages("Trash");
                            Facade._AllMailboxFacade.LoadMessageStore("Trash", Facade._AllMailboxFacade.GetMessageStoreDelete());
                        }
                    }
                    else if (_SelectedFolderName.Contains("已发") && (!_CurrentSelectFolderNodeName.Contains("__Custom_Folder_")))
                    {
                        if (Facade._CurrentAccountInfo.MailAccountType == AccountType.IMAP)
                        {
                            if (Facade._UserInterrupte)
                            {
                                Facade._CurrentOneFacade.DisconnectMailServer();
                                this.UserInterrupteReceive();
                                return;
                            }
                            this._CurrentMailboxSendReceiveString = "正在收取" + " {" + Facade._CurrentOneFacade._AccountInfo.EmailAddress + "} " + "Sent Items 的邮件 . . . . . .";
                            Facade._CurrentOneFacade.RetrieveMessages("Sent");
                            Facade._AllMailboxFacade.LoadMessageStore("Sent", Facade._AllMailboxFacade.GetMessageStoreSent());
                        }
                    }
                    else if (_SelectedFolderName.Contains("草稿") && (!_CurrentSelectFolderNodeName.Contains("__Custom_Folder_")))
                    {
                        if (Facade._CurrentAccountInfo.MailAccountType == AccountType.IMAP)
                        {
                            if (Facade._UserInterrupte)
                            {
                                Facade._CurrentOneFacade.DisconnectMailServer();
                                this.UserInterrupteReceive();
                                return;
                            }
                            this._CurrentMailboxSendReceiveString = "正在收取" + " {" + Facade._CurrentOneFacade._AccountInfo.EmailAddress + "} " + "Drafts 的邮件 . . . . . .";
                            Facade._CurrentOneFacade.RetrieveMessages("Drafts");
                            Facade._AllMailboxFacade.LoadMessageStore("Drafts", Facade._AllMailboxFacade.GetMessageStoreDrafts());
                        }
                    }
                    Facade._CurrentOneFacade.DisconnectMailServer();
                }
            }
            catch (Exception ex)
            {
                // Any exception's message replaces the progress text; the line after the catch
                // then clears it.
                this._CurrentMailboxSendReceiveString = ex.Message.ToString();
            }
            this._CurrentMailboxSendReceiveString = "";
        }
        private void bgWorkerReceive_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // BackgroundWorker raises this on the thread that started it, here the UI thread, so
            // the refresh and the dialog close are safe to run. The refresh runs before the flags
            // are cleared.
            this.OperationShowFinished();
            if (_receivemaildialog != null)
            {
                _receivemaildialog.Close();
                _receivemaildialog = null;
            }
            Facade._UserInterrupte = false;
            Facade._IsSelteRexMailBusy = false;
            Facade.GetInstance().SendReceiveBtnClicked = false;
        }
        /// <summary>
        /// Receives one folder across every account, chosen by the combined folder's text. The
        /// inbox is received for all accounts; the other folders skip POP3 accounts. The matching
        /// combined store is reloaded once after the loop.
        /// </summary>
        private void AllMailboxOneBgWork()
        {
            if ((this._SelectedFolderName.Contains("所有收件箱") || (this._SelectedFolderName.Contains("所有邮箱"))) && (!_CurrentSelectFolderNodeName.Contains("__Custom_Folder_")))
            {
                foreach (KeyValuePair<string, OneMailboxFacade> oneobj in Facade._DicOneMailboxFacade)
                {
                    // The interrupt is checked before and after each connect. On interrupt the
                    // flag is cleared and the receive is reset through UserInterrupteReceive.
                    if (Facade._UserInterrupte)
                    {
                        Facade._UserInterrupte = false;
                        this.UserInterrupteReceive();
                        return;
                    }
                    this._CurrentMailboxSendReceiveString = "正在连接" + " {" + oneobj.Value._AccountInfo.EmailAddress + "} " + "的邮件服务器 . . . . . . ";
                    oneobj.Value.ConnectMailServer();
                    // A failed connection ends the whole pass. Accounts later in the loop are
                    // skipped and the combined store is not reloaded.
                    if (oneobj.Value._ErrorInfoString != "")
                    {
                        _CurrentMailboxSendReceiveString = "请检查网络，无法连接邮件服务器！";
                        Facade._IsSelteRexMailBusy = false;
                        return;
                    }
                    if (Facade._UserInterrupte)
                    {
                        Facade._UserInterrupte = false;
                        oneobj.Value.DisconnectMailServer();
                        this.UserInterrupteReceive();
                        return;
                    }
                    this._CurrentMailboxSendReceiveString = "正在收取" + " {" + oneobj.Value._AccountInfo.EmailAddress + "} " + "Inbox 的邮件 . . . . . .";
                    oneobj.Value.RetrieveMessages("INBOX");
                    oneobj.Value.DisconnectMailServer();
                }
                Facade._AllMailboxFacade.LoadMessageStore("INBOX", AllMailboxFacade.GetInstance().GetMessageStore());
            }
            else if ((this._SelectedFolderName.Contains("所有已删除")) && (!_CurrentSelectFolderNodeName.Contains("__Custom_Folder_")))
            {
                foreach (KeyValuePair<string, OneMailboxFacade> oneobj in Facade._DicOneMailboxFacade)
                {
                    if (Facade._UserInterrupte)
                    {
                        Facade._UserInterrupte = false;
                        this.UserInterrupteReceive();
                        return;
                    }
                    // POP3 accounts are skipped for every folder except the inbox.
                    if (oneobj.Value._AccountInfo.MailAccountType != AccountType.POP3)
                    {
                        this._CurrentMailboxSendReceiveString = "正在连接" + " {" + oneobj.Value._AccountInfo.EmailAddress + "} " + "的邮件服务器 . . . . . . ";
                        oneobj.Value.ConnectMailServer();
                        if (oneobj.Value._ErrorInfoString != "")
                        {
                            _CurrentMailboxSendReceiveString = "请检查网络，无法连接邮件服务器！";
                            Facade._IsSelteRexMailBusy = false;
                            return;
                        }
                        if (Facade._UserInterrupte)
                        {
                            Facade._UserInterrupte = false;
                            oneobj.Value.DisconnectMailServer();
                            this.UserInterrupteReceive();
                            return;
                        }
                        this._CurrentMailboxSendReceiveString = "正在收取" + " {" + oneobj.Value._AccountInfo.EmailAddress + "} " + "Deleted Items 的邮件 . . . . . .";
                        oneobj.Value.RetrieveMessages("Trash");
                        oneobj.Value.DisconnectMailServer();
                    }
                }
                Facade._AllMailboxFacade.LoadMessageStore("Trash", AllMailboxFacade.GetInstance().GetMessageStoreDelete());
            }
            else if ((this._SelectedFolderName.Contains("所有已发送")) && (!_CurrentSelectFolderNodeName.Contains("__Custom_Folder_")))
            {
                foreach (KeyValuePair<string, OneMailboxFacade> oneobj in Facade._DicOneMailboxFacade)
                {
                    if (Facade._UserInterrupte)
                    {
                        Facade._UserInterrupte = false;
                        this.UserInterrupteReceive();
                        return;
                    }
                    if (oneobj.Value._AccountInfo.MailAccountType != AccountType.POP3)
                    {
                        this._CurrentMailboxSendReceiveString = "正在连接" + " {" + oneobj.Value._AccountInfo.EmailAddress + "} " + "的邮件服务器 . . . . . . ";
                        oneobj.Value.ConnectMailServer();
                        if (oneobj.Value._ErrorInfoString != "")
                        {
                            _CurrentMailboxSendReceiveString = "请检查网络，无法连接邮件服务器！";
                            Facade._IsSelteRexMailBusy = false;
                            return;
                        }
                        if (Facade._UserInterrupte)
                        {
                            Facade._UserInterrupte = false;
                            oneobj.Value.DisconnectMailServer();
                            this.UserInterrupteReceive();
                            return;
                        }
                        this._CurrentMailboxSendReceiveString = "正在收取" + " {" + oneobj.Value._AccountInfo.EmailAddress + "} " + "Sent Items 的邮件 . . . . . .";
                        oneobj.Value.RetrieveMessages("Sent");
                        oneobj.Value.DisconnectMailServer();
                    }
                }
                Facade._AllMailboxFacade.LoadMessageStore("Sent", AllMailboxFacade.GetInstance().GetMessageStoreSent());
            }
            else if ((this._SelectedFolderName.Contains("所有草稿")) && (!_CurrentSelectFolderNodeName.Contains("__Custom_Folder_")))
            {
                foreach (KeyValuePair<string, OneMailboxFacade> oneobj in Facade._DicOneMailboxFacade)
                {
                    if (Facade._UserInterrupte)
                    {
                        Facade._UserInterrupte = false;
                        this.UserInterrupteReceive();
                        return;
                    }
                    if (oneobj.Value._AccountInfo.MailAccountType != AccountType.POP3)
                    {
                        this._CurrentMailboxSendReceiveString = "正在连接" + " {" + oneobj.Value._AccountInfo.EmailAddress + "} " + "的邮件服务器 . . . . . . ";
                        oneobj.Value.ConnectMailServer();
                        if (oneobj.Value._ErrorInfoString != "")
                        {
                            _CurrentMailboxSendReceiveString = "请检查网络，无法连接邮件服务器！";
                            Facade._IsSelteRexMailBusy = false;
                            return;
                        }
                        if (Facade._UserInterrupte)
                        {
                            Facade._UserInterrupte = false;
                            oneobj.Value.DisconnectMailServer();
                            this.UserInterrupteReceive();
                            return;
                        }
                        this._CurrentMailboxSendReceiveString = "正在收取" + " {" + oneobj.Value._AccountInfo.EmailAddress + "} " + "Drafts 的邮件 . . . . . .";
                        oneobj.Value.RetrieveMessages("Drafts");
                        oneobj.Value.DisconnectMailServer();
                    }
                }
                Facade._AllMailboxFacade.LoadMessageStore("Drafts", AllMailboxFacade.GetInstance().GetMessageStoreDrafts());
            }
            else if ((this._SelectedFolderName.Contains("所有垃圾")) && (!_CurrentSelectFolderNodeName.Contains("__Custom_Folder_")))
            {
                foreach (KeyValuePair<string, OneMailboxFacade> oneobj in Facade._DicOneMailboxFacade)
                {
                    if (Facade._UserInterrupte)
                    {
                        Facade._UserInterrupte = false;
                        this.UserInterrupteReceive();
                        return;
                    }
                    if (oneobj.Value._AccountInfo.MailAccountType != AccountType.POP3)
                    {
                        this._CurrentMailboxSendReceiveString = "正在连接" + " {" + oneobj.Value._AccountInfo.EmailAddress + "} " + "的邮件服务器 . . . . . . ";
                        oneobj.Value.ConnectMailServer();
                        if (oneobj.Value._ErrorInfoString != "")
                        {
                            _CurrentMailboxSendReceiveString = "请检查网络，无法连接邮件服务器！";
                            Facade._IsSelteRexMailBusy = false;
                            return;
                        }
                        if (Facade._UserInterrupte)
                        {
                            Facade._UserInterrupte = false;
                            oneobj.Value.DisconnectMailServer();
                            this.UserInterrupteReceive();
                            return;
                        }
                        this._CurrentMailboxSendReceiveString = "正在收取" + " {" + oneobj.Value._AccountInfo.EmailAddress + "} " + "Junk E-mail 的邮件 . . . . . .";
                        oneobj.Value.RetrieveMessages("Junk");
                        oneobj.Value.DisconnectMailServer();
                    }
                }
                Facade._AllMailboxFacade.LoadMessageStore("Junk", AllMailboxFacade.GetInstance().GetMessageStoreJunkEmail());
            }
        }
        private void receiveCurrAccountAllMailsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (_isActionInterFace != MainWindow.ActionInterFace.MailInterFace)
            {
                return;
            }
            // The same guards as receiveCurrMailboxMailsMenuItem_Click. Here the node's own Name
            // is what is checked for custom folders.
            if (Facade._IsSelteRexMailBusy || Facade._isSelteRexMailDeleteMessage)
            {
                return;
            }
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                System.Windows.MessageBox.Show("无网络连接，请检查网络！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            Facade._IsSelteRexMailBusy = true;
            this._CurrentSelectFolderNodeName = this.GetSelectedFolderNode().Name;
            this._SelectedFolderName = this.GetSelectedFolder();
            if (_CurrentSelectFolderNodeName.Contains("__Custom_Folder_") || _CurrentSelectFolderNodeName.Contains("All_Custom_Folders"))
            {
                Facade._IsSelteRexMailBusy = false;
                return;
            }
            if (_receivemaildialog == null)
            {
                Facade._UserInterrupte = false;
                _receivemaildialog = new ReceiveMailsDialog();
                _receivemaildialog.Show();
            }
            else
            {
                return;
            }
            if (!Facade.GetInstance().SendReceiveBtnClicked)
            {
                Facade.GetInstance().SendReceiveBtnClicked = true;
            }
            else
            {
                return;
            }
            if (this.bgWorkerReceiveCurrent == null)
            {
                this.bgWorkerReceiveCurrent = new BackgroundWorker();
                this.bgWorkerReceiveCurrent.DoWork += new DoWorkEventHandler(bgWorkerReceiveCurrent_DoWork);
                this.bgWorkerReceiveCurrent.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgWorkerReceiveCurrent_RunWorkCompleted);
            }
            this.bgWorkerReceiveCurrent.RunWorkerAsync();
        }
        private void bgWorkerReceiveCurrent_DoWork(object sender, DoWorkEventArgs e)
        {
            // Only a folder text containing the Latin "All" takes the combined path, through
            // AllMailboxOneBgWork. Any other non-custom folder receives the current account in
            // full.
            if (_SelectedFolderName.Contains("All") && (!_CurrentSelectFolderNodeName.Contains("__Custom_Folder_")))
            {
                try
                {
                    AllMailboxOneBgWork();
                }
                catch (Exception ex)
                {
                    this._CurrentMailboxSendReceiveString = ex.Message.ToString();
                }
            }
            else if (!_CurrentSelectFolderNodeName.Contains("__Custom_Folder_"))
            {
                // An interrupt is honoured before connecting, after connecting and after each
                // folder. Every return after a successful connect disconnects first.
                if (Facade._UserInterrupte)
                {
                    Facade._UserInterrupte = false;
                    this.UserInterrupteReceive();
                    return;
                }
                AccountSettings.AccountInfo accountInfo = Facade._CurrentAccountInfo;
                this._CurrentMailboxSendReceiveString = " " + "正在连接" + " {" + accountInfo.EmailAddress + "} " + "的邮件服务器 . . . . . . ";
                Facade._CurrentOneFacade.ConnectMailServer();
                if (Facade._CurrentOneFacade._ErrorInfoString != "")
                {
                    _CurrentMailboxSendReceiveString = "请检查网络，无法连接邮件服务器！";
                    Facade._IsSelteRexMailBusy = false;
                    return;
                }
                if (Facade._UserInterrupte)
                {
                    Facade._UserInterrupte = false;
                    Facade._CurrentOneFacade.DisconnectMailServer();
                    this.UserInterrupteReceive();
                    return;
                }
                try
                {
                    this._CurrentMailboxSendReceiveString = "正在收取" + " {" + accountInfo.EmailAddress + "} " + "Inbox 的邮件 . . . . . .";
                    // The inbox comes first for every account type. For IMAP accounts, Junk,
                    // Trash, Sent and Drafts follow, each one reloading its combined store before
                    // the next interrupt check.
                    Facade.GetInstance().RetrieveMessages("INBOX", accountInfo);
                    Facade._AllMailboxFacade.LoadMessageStore("INBOX", Facade._AllMailboxFacade.GetMessageStore());
                    if (Facade._UserInterrupte)
                    {
                        Facade._CurrentOneFacade.DisconnectMailServer();
                        this.UserInterrupteReceive();
                        return;
                    }
                    if (Facade._CurrentAccountInfo.MailAccountType == AccountType.IMAP)
                    {
                        this._CurrentMailboxSendReceiveString = "正在收取" + " {" + accountInfo.EmailAddress + "} " + "Junk E-mail 的邮件 . . . . . .";
                        Facade.GetInstance().RetrieveMessages("Junk", accountInfo);
                        Facade._AllMailboxFacade.LoadMessageStore("Junk", Facade._AllMailboxFacade.GetMessageStoreJunkEmail());
                        if (Facade._UserInterrupte)
                        {
                            Facade._CurrentOneFacade.DisconnectMailServer();
                            this.UserInterrupteReceive();
                            return;
                        }
                        this._CurrentMailboxSendReceiveString = "正在收取" + " {" + accountInfo.EmailAddress + "} " + "Deleted Items 的邮件 . . . . . .";
                        Facade.GetInstance().RetrieveMessages("Trash", accountInfo);
                        Facade._AllMailboxFacade.LoadMessageStore("Trash", Facade._AllMailboxFacade.GetMessageStoreDelete());
                        if (Facade._UserInterrupte)
                        {
                            Facade._CurrentOneFacade.DisconnectMailServer();
                            this.UserInterrupteReceive();
                            return;
                        }
                        this._CurrentMailboxSendReceiveString = "正在收取" + " {" + accountInfo.EmailAddress + "} " + "Sent Items 的邮件 . . . . . .";
                        Facade.GetInstance().RetrieveMessages("Sent", accountInfo);
                        Facade._AllMailboxFacade.LoadMessageStore("Sent", Facade._AllMailboxFacade.GetMessageStoreSent());
                        if (Facade._UserInterrupte)
                        {
                            Facade._CurrentOneFacade.DisconnectMailServer();
                            this.UserInterrupteReceive();
                            return;
                        }
                        this._CurrentMailboxSendReceiveString = "正在收取" + " {" + accountInfo.EmailAddress + "} " + "Drafts 的邮件 . . . . . .";
                        Facade.GetInstance().RetrieveMessages("Drafts", accountInfo);
                        Facade._AllMailboxFacade.LoadMessageStore("Drafts", Facade._AllMailboxFacade.GetMessageStoreDrafts());
                        if (Facade._UserInterrupte)
                        {
                            Facade._CurrentOneFacade.DisconnectMailServer();
                            this.UserInterrupteReceive();
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    this._CurrentMailboxSendReceiveString = ex.Message.ToString();
                }
                // Placed after the catch, so the connection is also closed when a retrieve throws.
                Facade._CurrentOneFacade.DisconnectMailServer();
            }
            this._CurrentMailboxSendReceiveString = "";
        }
        private void bgWorkerReceiveCurrent_RunWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The same order as the other completion handlers: refresh, close the dialog, then
            // clear the busy, interrupt and clicked flags.
            this.OperationShowFinished();
            if (_receivemaildialog != null)
            {
                _receivemaildialog.Close();
                _receivemaildialog = null;
            }
            Facade._IsSelteRexMailBusy = false;
            Facade._UserInterrupte = false;
            Facade.GetInstance().SendReceiveBtnClicked = false;
        }
        private void receiveAllAccountMailsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (_isActionInterFace != MainWindow.ActionInterFace.MailInterFace)
            {
                return;
            }
            if (Facade._IsSelteRexMailBusy || Facade._isSelteRexMailDeleteMessage)
            {
                return;
            }
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                System.Windows.MessageBox.Show("无网络连接，请检查网络！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            Facade._IsSelteRexMailBusy = true;
            // The dialog is opened before the folder is read. Receiving every account does not
            // depend on the selected folder, so custom folders are not refused here.
            if (_receivemaildialog == null)
            {
                Facade._UserInterrupte = false;
                _receivemaildialog = new ReceiveMailsDialog();
                _receivemaildialog.Show();
            }
            else
            {
                return;
            }
            this._CurrentSelectFolderNodeName = this.GetSelectedFolderNode().Name;
            this._SelectedFolderName = this.GetSelectedFolder();
            if (!Facade.GetInstance().SendReceiveBtnClicked)
            {
                Facade.GetInstance().SendReceiveBtnClicked = true;
            }
            else
            {
                return;
            }
            if (this.bgWorkerReceiveAllMails == null)
            {
                this.bgWorkerReceiveAllMails = new BackgroundWorker();
                this.bgWorkerReceiveAllMails.DoWork += new DoWorkEventHandler(bgWorkerReceiveAllMails_DoWork);
                this.bgWorkerReceiveAllMails.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgWorkerReceiveAllMails_Completed);
            }
            this.bgWorkerReceiveAllMails.RunWorkerAsync();
        }
        private void bgWorkerReceiveAllMails_DoWork(object sender, DoWorkEventArgs e)
        {
            // Unlike the other paths, a failed connection only skips that account. With three
            // accounts and the second failing, the first and third are still received.
            foreach (KeyValuePair<string, OneMailboxFacade> oneobj in Facade._DicOneMailboxFacade)
            {
                if (Facade._UserInterrupte)
                {
                    Facade._UserInterrupte = false;
                    this.UserInterrupteReceive();
                    return;
                }
                this._CurrentMailboxSendReceiveString = " " + "正在连接" + " {" + oneobj.Value._AccountInfo.EmailAddress + "} " + "的邮件服务器 . . . . . . ";
                oneobj.Value.ConnectMailServer();
                if (oneobj.Value._ErrorInfoString != "")
                {
                    _CurrentMailboxSendReceiveString = "请检查网络，无法连接邮件服务器！";
                    continue;
                }
                if (Facade._UserInterrupte)
                {
                    Facade._UserInterrupte = false;
                    oneobj.Value.DisconnectMailServer();
                    this.UserInterrupteReceive();
                    return;
                }
                try
                {
                    this._CurrentMailboxSendReceiveString = "正在收取" + " {" + oneobj.Value._AccountInfo.EmailAddress + "} " + "Inbox 的邮件 . . . . . .";
                    Facade.GetInstance().RetrieveMessages("INBOX", oneobj.Value._AccountInfo);
                    if (Facade._UserInterrupte)
                    {
                        oneobj.Value.DisconnectMailServer();
                        this.UserInterrupteReceive();
                        return;
                    }
                    // POP3 accounts get only the inbox. IMAP accounts also get Junk, Trash, Sent
                    // and Drafts, with an interrupt check after each.
                    if (oneobj.Value._AccountInfo.MailAccountType == AccountType.IMAP)
                    {
                        this._CurrentMailboxSendReceiveString = "正在收取" + " {" + oneobj.Value._AccountInfo.EmailAddress + "} " + "Junk E-mail 的邮件 . . . . . .";
                        Facade.GetInstance().RetrieveMessages("Junk", oneobj.Value._AccountInfo);
                        if (Facade._UserInterrupte)
                        {
                            oneobj.Value.DisconnectMailServer();
                            this.UserInterrupteReceive();
                            return;
                        }
                        this._CurrentMailboxSendReceiveString = "正在收取" + " {" + oneobj.Value._AccountInfo.EmailAddress + "} " + "Deleted Items 的邮件 . . . . . .";
                        Facade.GetInstance().RetrieveMessages("Trash", oneobj.Value._AccountInfo);
                        if (Facade._UserInterrupte)
                        {
                            oneobj.Value.DisconnectMailServer();
                            this.UserInterrupteReceive();
                            return;
                        }
                        this._CurrentMailboxSendReceiveString = "正在收取" + " {" + oneobj.Value._AccountInfo.EmailAddress + "} " + "Sent Items 的邮件 . . . . . .";
                        Facade.GetInstance().RetrieveMessages("Sent", oneobj.Value._AccountInfo);
                        if (Facade._UserInterrupte)
                        {
                            oneobj.Value.DisconnectMailServer();
                            this.UserInterrupteReceive();
                            return;
                        }
                        this._CurrentMailboxSendReceiveString = "正在收取" + " {" + oneobj.Value._AccountInfo.EmailAddress + "} " + "Drafts 的邮件 . . . . . .";
                        Facade.GetInstance().RetrieveMessages("Drafts", oneobj.Value._AccountInfo);
                    }
                    oneobj.Value.DisconnectMailServer();
                }
                catch (Exception ex)
                {
                    this._CurrentMailboxSendReceiveString = ex.Message.ToString();
                }
            }
            // All five combined stores are rebuilt once at the end, after every account. An
            // interrupt return skips this step.
            Facade._AllMailboxFacade.LoadMessageStore("INBOX", Facade._AllMailboxFacade.GetMessageStore());
            Facade._AllMailboxFacade.LoadMessageStore("Sent", Facade._AllMailboxFacade.GetMessageStoreSent());
            Facade._AllMailboxFacade.LoadMessageStore("Trash", Facade._AllMailboxFacade.GetMessageStoreDelete());
            Facade._AllMailboxFacade.LoadMessageStore("Junk", Facade._AllMailboxFacade.GetMessageStoreJunkEmail());
            Facade._AllMailboxFacade.LoadMessageStore("Drafts", Facade._AllMailboxFacade.GetMessageStoreDrafts());
            this._CurrentMailboxSendReceiveString = "";
        }
        private void bgWorkerReceiveAllMails_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            this.OperationShowFinished();
            if (_receivemaildialog != null)
            {
                _receivemaildialog.Close();
                _receivemaildialog = null;
            }
            Facade._IsSelteRexMailBusy = false;
            Facade._UserInterrupte = false;
            Facade.GetInstance().SendReceiveBtnClicked = false;
        }
        private void timerDoWork_Tick(object sender, EventArgs e)
        {
            // IsFocused is true only when the window element itself has focus, not one of its
            // child controls.
            this._mainFormFocused = this.IsFocused;
            // Shows the failure count and the account that failed, with "Null" when no account is
            // named.
            this.errorsCountLabel.Text = "错误数: " + GlobalParams._Max_Failure_Restart_Count.ToString() + " | 收取失败的邮箱名: < " + (GlobalParams._Failure_Mail_Account == "" ? "Null" : GlobalParams._Failure_Mail_Account) + " >";
            if (_AutoReceiveOneWorkHaveNewEmail)
            {
                OneMailboxFacade onefacade = this._AutoReceiveOneFacade;
                // The flag is cleared before the count is checked, so one handoff shows at most
                // one balloon.
                this._AutoReceiveOneWorkHaveNewEmail = false;
                if (onefacade.newMailMessages.Count > 0)
                {
                    this.notifyIcon.Icon = new Icon("_SelteRexDesktopClient.ico", new System.Drawing.Size(128, 128));
                    this.notifyIcon.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
                    this.notifyIcon.BalloonTipTitle = "新邮件提醒";
                    // More than one message shows the count; a single message shows its RFC
                    // 2047-decoded subject. The list is cleared before the balloon appears, which
                    // stays up for 2000 ms.
                    if (onefacade.newMailMessages.Count > 1)
                    {
                        this.notifyIcon.BalloonTipText = onefacade._AccountInfo.EmailAddress + "\n新收到 " + onefacade.newMailMessages.Count.ToString() + " 封电子邮件！";
                    }
                    else
                    {
                        this.notifyIcon.BalloonTipText = onefacade._AccountInfo.EmailAddress + "收到新邮件\n" + Codec.RFC2047Decode(onefacade.newMailMessages[0].Subject);
                    }
                    onefacade.newMailMessages.Clear();
                    this.notifyIcon.ShowBalloonTip(2000);
                    // The refresh after the balloon brings the new mail into the current list.
                    this.OperationShowFinished();
                }
            }
        }
        /// <summary>
        /// Same notification as in timerDoWork_Tick, but it uses SelteRexDesktopClient.ico without
        /// the leading underscore.
        /// </summary>
        public void new_Email_Notify()
        {
            // The same handoff as timerDoWork_Tick, raised through the newemailnotify delegate
            // field.
            OneMailboxFacade onefacade = this._AutoReceiveOneFacade;
            this._AutoReceiveOneWorkHaveNewEmail = false;
            if (onefacade.newMailMessages.Count > 0)
            {
                this.notifyIcon.Icon = new Icon("SelteRexDesktopClient.ico", new System.Drawing.Size(128, 128));
                this.notifyIcon.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
                this.notifyIcon.BalloonTipTitle = "新邮件提醒";
                if (onefacade.newMailMessages.Count > 1)
                {
                    this.notifyIcon.BalloonTipText = onefacade._AccountInfo.EmailAddress + "\n新收到 " + onefacade.newMailMessages.Count.ToString() + " 封电子邮件！";
                }
                else
                {
                    this.notifyIcon.BalloonTipText = onefacade._AccountInfo.EmailAddress + "收到新邮件\n" + Codec.RFC2047Decode(onefacade.newMailMessages[0].Subject);
                }
                onefacade.newMailMessages.Clear();
                this.notifyIcon.ShowBalloonTip(2000);
                this.OperationShowFinished();
            }
        }
        private void bgWorkerAutoReceive_DoWork(object sender, DoWorkEventArgs e)
        {
            int i = 0;
            while (true)
            {
                // In manual mode the loop only sleeps one second at a time and starts no pass.
                if (Facade._clientSettings.ManualReceiveMail)
                {
                    Thread.Sleep(1000);
                    continue;
                }
                i++;
                // Waits 20 seconds, then starts a pass only if none is running, the window is not
                // closing, no user receive or delete is busy, and the window was not focused at
                // the last timer tick.
                Thread.Sleep(20000);
                if ((!this._AutoReceiveOneWorkDoing && !_formClose) && (((!Facade._IsSelteRexMailBusy && !Facade._isSelteRexMailDeleteMessage) && (!this._mainFormFocused)) && !this._AutoReceiveOneWorkDoing))
                {
                    // The current row count is stored before the pass starts.
                    this._AutoMessageListOldCount = this.mailList._DGV_RowsCount;
                    this.bgWorkerAutoReceiveOne.RunWorkerAsync();
                }
                // _formClose is checked after the wait, so the loop can still run up to 20 seconds
                // after closing begins.
                if (_formClose)
                {
                    break;
                }
            }
        }
        private void bgWorkerAutoReceive_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs when the loop ends. Because _formClose is set by then, OperationShowFinished
            // only clears the busy flag.
            this.OperationShowFinished();
            if (_receivemaildialog != null)
            {
                _receivemaildialog.Close();
                _receivemaildialog = null;
            }
            Facade._UserInterrupte = false;
            Facade.GetInstance().SendReceiveBtnClicked = false;
        }
        private void bgWorkerAutoReceiveOne_DoWork(object sender, DoWorkEventArgs e)
        {
            // The flag is set first, so even the early return below counts as a pass; the
            // completion handler clears it.
            this._AutoReceiveOneWorkDoing = true;
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return;
            }
            if ((!Facade._IsSelteRexMailBusy && !Facade._isSelteRexMailDeleteMessage) && (!this._mainFormFocused))
            {
                // The pass walks a copy of the account dictionary, so accounts added or removed
                // meanwhile cannot break the enumeration.
                Dictionary<string, OneMailboxFacade> hashtable = new Dictionary<string, OneMailboxFacade>();
                foreach (KeyValuePair<string, OneMailboxFacade> oneobj in Facade._DicOneMailboxFacade)
                {
                    hashtable.Add(oneobj.Key, oneobj.Value);
                }
                foreach (KeyValuePair<string, OneMailboxFacade> oneobj in hashtable)
                {
                    try
                    {
                        oneobj.Value.ConnectMailServer();
                        // Once a user receive, a delete or window focus is seen after connecting,
                        // the pass disconnects and ends.
                        if (Facade._IsSelteRexMailBusy || Facade._isSelteRexMailDeleteMessage || this._mainFormFocused)
                        {
                            oneobj.Value.DisconnectMailServer();
                            return;
                        }
                        this._AutoReceiveOneFacade = null;
                        oneobj.Value.RetrieveMessages("INBOX");
                        // Five seconds pass between retrieving and disconnecting. Together with
                        // the 10-second gap below, two accounts take at least 30 seconds plus the
                        // retrieve time.
                        Thread.Sleep(5000);
                        oneobj.Value.DisconnectMailServer();
                    }
                    catch (Exception ex)
                    {
                        // A failure for one account is dropped, and the pass goes on to the checks
                        // and the next account.
                        ex.Message.ToString();
                    }
                    if (Facade._IsSelteRexMailBusy || Facade._isSelteRexMailDeleteMessage)
                    {
                        break;
                    }
                    if (this._mainFormFocused)
                    {
                        return;
                    }
                    // The combined inbox is reloaded after each account, so "所有" views stay
                    // current between accounts.
                    Facade._AllMailboxFacade.LoadMessageStore("INBOX", Facade._AllMailboxFacade.GetMessageStore());
                    if (Facade._IsSelteRexMailBusy || Facade._isSelteRexMailDeleteMessage)
                    {
                        break;
                    }
                    if (this._mainFormFocused)
                    {
                        return;
                    }
                    // New mail hands this account to timerDoWork_Tick. If a later account also has
                    // new mail before the tick runs, it replaces this one.
                    if (oneobj.Value.newMailMessages.Count > 0)
                    {
                        this._AutoReceiveOneFacade = oneobj.Value;
                        this._AutoReceiveOneWorkHaveNewEmail = true;
                    }
                    if (Facade._IsSelteRexMailBusy || Facade._isSelteRexMailDeleteMessage)
                    {
                        break;
                    }
                    if (this._mainFormFocused)
                    {
                        return;
                    }
                    Thread.Sleep(10000);
                }
            }
        }
        private void bgWorkerAutoReceiveOne_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // Clears the pass flag and the clicked flag, so the loop can start the next pass.
            this._AutoReceiveOneWorkDoing = false;
            Facade.GetInstance().SendReceiveBtnClicked = false;
        }
        private void bgWorkerAutoReceive_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }
        private void btnOptions_Click(object sender, RoutedEventArgs e)
        {
            OptionsDialog optdlg = new OptionsDialog();
            bool? signal = optdlg.ShowDialog();
            // The data-folder dialog opens only when the options dialog is accepted and asks for
            // it. This path is not gated by DoNothing and does not use _dataFolderDialog.
            if (signal == true)
            {
                if (optdlg._NeedShowDataFolderForm)
                {
                    DataFolderManagementDialog dataForm = new DataFolderManagementDialog();
                    dataForm._FolderName = _LocalDataFolder;
                    dataForm.Show();
                }
            }
        }
        private void btnDataFolderSetting_Click(object sender, RoutedEventArgs e)
        {
            // Available only to the full edition; DoNothing shows the refusal itself.
            if (!this.DoNothing())
            {
                return;
            }
            if (_dataFolderDialog == null)
            {
                _dataFolderDialog = new DataFolderManagementDialog();
                _dataFolderDialog._FolderName = _LocalDataFolder;
                _dataFolderDialog.Show();
            }
        }
        /// <summary>
        /// Resolves the store from substrings of the folder tree's text. A custom folder matches
        /// by name. "所有" names map to the combined stores. Any other name falls back to the
        /// current account's inbox.
        /// </summary>
        public MessageStore GetSelectedMessageStor()
        {
            string selectedMailbox = this.GetSelectedFolder();
            Facade facade = Facade.GetInstance();
            MessageStore store = null;
            string content = string.Empty;
            TreeNodeExt selectedFolderNode = this.GetSelectedFolderNode();
            AllMailboxFacade AllFacade = AllMailboxFacade.GetInstance();
            // No custom folder matching the header text leaves the store null. A "所有" text without
            // a known folder word also returns null.
            if (selectedFolderNode._TreeNodeHeader.Name.Contains("__Custom_Folder_"))
            {
                foreach (CustomFolder cfolder in this.folderView._AllCustomFolderNodes._CustomFolderList)
                {
                    if (cfolder._CustomFolderInfo._FolderName == selectedFolderNode._TreeNodeHeader.Text)
                    {
                        store = cfolder._store;
                        break;
                    }
                }
            }
            else if (selectedMailbox.Contains("所有"))
            {
                // "已读" and "未读" are filtered views of the inbox, so they use the inbox store.
                if (selectedMailbox.Contains("收件箱") || (selectedMailbox.Contains("已读") || (selectedMailbox.Contains("未读"))) || selectedMailbox.Contains("邮箱"))
                {
                    store = AllFacade.GetMessageStore();
                }
                else if (selectedMailbox.Contains("删除"))
                {
                    store = AllFacade.GetMessageStoreDelete();
                }
                else if (selectedMailbox.Contains("发送"))
                {
                    store = AllFacade.GetMessageStoreSent();
                }
                else if (selectedMailbox.Contains("垃圾"))
                {
                    store = AllFacade.GetMessageStoreJunkEmail();
                }
                else if (selectedMailbox.Contains("草稿"))
                {
                    store = AllFacade.GetMessageStoreDrafts();
                }
            }
            else if (selectedMailbox.Contains("收件箱") || (selectedMailbox.Contains("已读") || (selectedMailbox.Contains("未读"))) || selectedMailbox.Contains("@"))
            {
                store = Facade._CurrentOneFacade.GetMessageStore();
            }
            else if (selectedMailbox.Contains("发送"))
            {
                store = Facade._CurrentOneFacade.GetMessageStoreSent();
            }
            else if (selectedMailbox.Contains("删除"))
            {
                store = Facade._CurrentOneFacade.GetMessageStoreDelete();
            }
            else if (selectedMailbox.Contains("垃圾"))
            {
                store = Facade._CurrentOneFacade.GetMessageStoreJunkEmail();
            }
            else if (selectedMailbox.Contains("草稿"))
            {
                store = Facade._CurrentOneFacade.GetMessageStoreDrafts();
            }
            else
            {
                store = Facade._CurrentOneFacade.GetMessageStore();
            }
            return store;
        }
        private void MainForm_LostFocus(object sender, RoutedEventArgs e)
        {
        }
        private void MainForm_GotFocus(object sender, RoutedEventArgs e)
        {
        }
        private void MainForm_Activated(object sender, EventArgs e)
        {
            // Set whenever the window is activated.
            this._NeedActiveSmallDialog = true;
        }
        private void MainForm_Deactivated(object sender, EventArgs e)
        {
        }
        private void btnArchiveFile_Click(object sender, RoutedEventArgs e)
        {
            // Archiving is available only to the full edition.
            if (!this.DoNothing())
            {
                return;
            }
            _archiveDataFileError = "";
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            fbd.Description = "将要压缩数据目录\n请选择压缩文件的存放目录";
            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                RunningForm frm = new RunningForm();
                RunningForm._DisplayString = "压缩用户数据文件夹到文件";
                RunningForm._RunCase = 1;
                RunningForm._UserFlag = true;
                RunningForm._UserFolderName = fbd.SelectedPath;
                RunningForm._UserIndex = 0;
                frm.Show();
                Thread msgsessionthread = new Thread(delegate()
                {
                    string newpath = "";
                    // The zip is named "FSMail_DataFolder_" plus the current short date, with "/"
                    // and "\" turned into "-" so the name is a valid file name.
                    string fbdtime = System.DateTime.Now.ToShortDateString().Replace("\\", "-").Replace("/", "-");
                    newpath = System.IO.Path.Combine(fbd.SelectedPath, "FSMail_DataFolder_" + fbdtime + ".zip");
                    string wait_zip_path = "";
                    bool copy_to_disk_flag = false;

                    // With no default folder set, the four data subfolders under the application
                    // path are first copied to a staging folder, and that staging folder is
                    // zipped.
                    if (Facade._clientSettings.DefaultMailMessagesFolder == "")
                    {
                        if (Directory.Exists(@"C:\"))
                        {
                            int disk_count = 0;
                            string defdisk = @"C:\FSDC_TempFolder";
                            string excdisk = @"D:\FSDC_TempFolder";
                            string choicedisk = @"E:\FSDC_TempFolder";

                            // The staging folder is created on E: if that drive exists and has no
                            // staging folder yet, otherwise on D: on the same terms, otherwise on
                            // C:. If every candidate already exists, disk_count stays 0 and the
                            // existing C:\FSDC_TempFolder is used.
                            if (Directory.Exists(@"E:\") && !Directory.Exists(choicedisk))
                            {
                                try
                                {
                                    Directory.CreateDirectory(choicedisk);
                                    disk_count = 2;
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                            else if (Directory.Exists(@"D:\") && !Directory.Exists(excdisk))
                            {
                                try
                                {
                                    Directory.CreateDirectory(excdisk);
                                    disk_count = 1;
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                            else if (Directory.Exists(@"C:\") && !Directory.Exists(defdisk))
                            {
                                Directory.CreateDirectory(defdisk);
                                disk_count = 0;
                            }

                            string wait_zip_disk = "";
                            switch (disk_count)
                            {
                                case 0:
                                    wait_zip_disk = defdisk;
                                    break;
                                case 1:
                                    wait_zip_disk = excdisk;
                                    break;
                                case 2:
                                    wait_zip_disk = choicedisk;
                                    break;
                                default:
                                    break;
                            }
                            // A copy that fails ends the archive with its error, as the zip does.
                            try
                            {
                                FileSystem.CopyFolderTo(Path.Combine(GlobalParams._ApplicationPath, "Messages"), System.IO.Path.Combine(wait_zip_disk, "Messages"));
                                FileSystem.CopyFolderTo(Path.Combine(GlobalParams._ApplicationPath, "Notes"), System.IO.Path.Combine(wait_zip_disk, "Notes"));
                                FileSystem.CopyFolderTo(Path.Combine(GlobalParams._ApplicationPath, "MarkDowns"), System.IO.Path.Combine(wait_zip_disk, "MarkDowns"));
                                FileSystem.CopyFolderTo(Path.Combine(GlobalParams._ApplicationPath, "Configurations"), System.IO.Path.Combine(wait_zip_disk, "Configurations"));
                            }
                            catch (Exception)
                            {
                                _archiveDataFileError = "压缩数据目录失败！";
                                frm._FinishedFlag = true;
                                return;
                            }
                            // Only a staging copy is deleted after zipping; the real data folder
                            // is never deleted here.
                            wait_zip_path = wait_zip_disk;
                            copy_to_disk_flag = true;
                        }
                    }
                    else
                    {
                        // With a default folder set, that folder is zipped directly, with no copy.
                        wait_zip_path = Facade._clientSettings.DefaultMailMessagesFolder;
                    }
                    // An older zip of the same name is deleted first. If that fails, the archive
                    // ends with an error.
                    if (File.Exists(newpath))
                    {
                        try
                        {
                            File.Delete(newpath);
                        }
                        catch (Exception ex)
                        {
                            ex.Message.ToString();
                            _archiveDataFileError = "存在重名文件！";
                            frm._FinishedFlag = true;
                            return;
                        }
                    }
                    try
                    {
                        ZipOneCode.ZipProvider.ZipHelper.CreateZip(wait_zip_path, newpath);
                        if (copy_to_disk_flag)
                        {
                            FileSystem.DeleteFolder(wait_zip_path);
                        }
                    }
                    catch (Exception ex)
                    {
                        ex.Message.ToString();
                        _archiveDataFileError = "压缩数据目录失败！";
                        frm._FinishedFlag = true;
                        return;
                    }
                    // _FinishedFlag is set on every exit path, so the running form always learns
                    // that the work has ended.
                    frm._FinishedFlag = true;
                });
                msgsessionthread.Start();
            }
        }
        private void btnAbout_Click(object sender, RoutedEventArgs e)
        {
            AboutDialog aboutdlg = new AboutDialog();
            aboutdlg.Show();
        }
        private void btnEmailAccountSetting_Click(object sender, RoutedEventArgs e)
        {
            AccountSettingsDialog accountsettingsform = new AccountSettingsDialog();
            // Opened as a modal dialog, so the account combo and tree are refreshed only by
            // whatever that dialog calls.
            accountsettingsform.ShowDialog();
        }
        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            // Find is available only to the full edition.
            if (!this.DoNothing())
            {
                return;
            }
            if (_isActionInterFace == MainWindow.ActionInterFace.MailInterFace)
            {
                FindDialog finddlg = new FindDialog();
                finddlg.LoadFindSettings(this._findSettings);
                bool? signal = finddlg.ShowDialog();
                // On acceptance, the tree's selection handler is run again to reload the list for
                // the selected folder, and the new filter is then applied. On cancel, the dialog's
                // settings are still kept and the list is reloaded without a filter.
                if (signal == true)
                {
                    this._findSettings = finddlg.FindSettings;
                    this.folderView.folderTreeView_SelectedItemChanged(sender, null);
                    this.mailList.FilterMessages(this._findSettings, Facade._CurrentAccountInfo);
                }
                else
                {
                    this._findSettings = finddlg.FindSettings;
                    this.folderView.folderTreeView_SelectedItemChanged(sender, null);
                }
            }
            else if (_isActionInterFace == MainWindow.ActionInterFace.NoteInterFace)
            {
                FindNoteDialog finddlg = new FindNoteDialog();
                finddlg.LoadFindNoteSettings(this._findNoteSettings);
                bool? signal = finddlg.ShowDialog();
                if (signal == true)
                {
                    this._findNoteSettings = finddlg.FindNoteSettings;
                    this.noteView.noteTreeView_SelectedItemChanged(sender, null);
                    this.noteList.FilterMessages(this._findNoteSettings);
                }
                else
                {
                    this._findNoteSettings = finddlg.FindNoteSettings;
                    this.noteView.noteTreeView_SelectedItemChanged(sender, null);
                }
            }
            else
            {
                FindMarkDownDialog finddlg = new FindMarkDownDialog();
                finddlg.LoadFindMarkDownSettings(this._findMarkDownSettings);
                bool? signal = finddlg.ShowDialog();
                if (signal == true)
                {
                    this._findMarkDownSettings = finddlg.FindMarkDownSettings;
                    this.markDownView.markDownTreeView_SelectedItemChanged(sender, null);
                    this.markDownList.FilterMessages(this._findMarkDownSettings);
                }
                else
                {
                    this._findMarkDownSettings = finddlg.FindMarkDownSettings;
                    this.markDownView.markDownTreeView_SelectedItemChanged(sender, null);
                }
            }
            // The count follows the filter, because in mail mode it counts visible rows.
            this.UpdateMessageCountLabel();
        }
        private void btnDeleteAllMessage_Click(object sender, RoutedEventArgs e)
        {
            if (_isActionInterFace == MainWindow.ActionInterFace.MailInterFace)
            {
                this.mailList.DeleteAllMessages();
            }
            else if (_isActionInterFace == MainWindow.ActionInterFace.NoteInterFace)
            {
                this.noteList.DeleteAllNotes();
            }
            else
            {
                this.markDownList.DeleteAllMarkDowns();
            }
        }
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (_isActionInterFace == MainWindow.ActionInterFace.MailInterFace)
            {
                MailMessage selectedMessage = this.rightSpine._mailMessage;
                if (selectedMessage == null)
                {
                    return;
                }
                else
                {
                    System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                    // The decoded subject becomes the suggested file name, with each invalid
                    // file-name character replaced by "_"; for example, "Q1: plan?" becomes "Q1_
                    // plan_".
                    string fname = Codec.RFC2047Decode(selectedMessage.Subject);
                    string strInvalidFileNameChars = new string(Path.GetInvalidFileNameChars());
                    for (int i = 0; i < strInvalidFileNameChars.Length; i++)
                    {
                        char c = strInvalidFileNameChars[i];
                        fname = fname.Replace(c.ToString(), "_");
                    }
                    saveFileDialog.FileName = fname;
                    saveFileDialog.Filter = "SelteRex Email Files (eml)|*.eml";
                    saveFileDialog.OverwritePrompt = true;
                    if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        string origMessageFileName = "";
                        TreeNodeExt currentNode = this.GetSelectedFolderNode();
                        // The source .eml is looked up in the custom folder's directory or under
                        // Messages\<account>\, named from the message id through
                        // ToEmbeddedFileName. The account part is the string form of the message's
                        // AccountInfo.
                        if (currentNode.Name.Contains("__Custom_Folder_"))
                        {
                            string origfolderpath = "";
                            foreach (CustomFolder cfobj in this.folderView._AllCustomFolderNodes._CustomFolderList)
                            {
                                if (cfobj._CustomFolderInfo._FolderName == currentNode._TreeNodeHeader.Text)
                                {
                                    origfolderpath = cfobj._CustomFolderInfo._FolderPath;
                                    break;
                                }
                            }
                            if (System.IO.Directory.Exists(origfolderpath))
                            {
                                origMessageFileName = System.IO.Path.Combine(origfolderpath, OneMailboxFacade.ToEmbeddedFileName(selectedMessage.Id) + ".eml");
                            }
                        }
                        else
                        {
                            origMessageFileName = _MailMessageFolder + @"\" + selectedMessage.AccountInfo + @"\" + OneMailboxFacade.ToEmbeddedFileName(selectedMessage.Id) + ".eml";
                        }
                        if (System.IO.File.Exists(origMessageFileName))
                        {
                            // The save dialog has already confirmed the overwrite, so an existing
                            // target is deleted. If the delete fails, an error box is shown and
                            // nothing is copied.
                            if (File.Exists(saveFileDialog.FileName))
                            {
                                try
                                {
                                    File.Delete(saveFileDialog.FileName);
                                }
                                catch
                                {
                                    System.Windows.MessageBox.Show("文件已存在，无法保存！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Hand);
                                    return;
                                }
                            }
                            File.Copy(origMessageFileName, saveFileDialog.FileName);
                            System.Windows.MessageBox.Show("邮件保存成功！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("邮件保存失败！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Information);
                            return;
                        }
                    }
                }
            }
            else if (_isActionInterFace == MainWindow.ActionInterFace.NoteInterFace)
                 {
                     _MainWindow.rightSpine.SaveNote();
                 }
                 else
                 {
                     _MainWindow.rightSpine.SaveMarkDown();
                 }
        }
        private void btnMove_Click(object sender, RoutedEventArgs e)
        {
            if (_isActionInterFace == MainWindow.ActionInterFace.MailInterFace)
            {
                // With nothing selected there is nothing to move.
                if (this.mailList.GetSelectedMailMessages().Count == 0)
                {
                    return;
                }
                // With no custom folders, the user is offered to create one. If the user declines,
                // the move dialog still opens.
                if (this.folderView._AllCustomFolderNodes._CustomFolderList.Count == 0)
                {
                    if (System.Windows.MessageBox.Show("没有创建用户目录，请创建用户目录！", "SelteRex Desktop Client", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        NewFolderDialog newfdlg = new NewFolderDialog();
                        newfdlg.ShowDialog();
                        return;
                    }
                }
                // Combined read and unread views are filters, not folders, so mail cannot be moved
                // out of them.
                if (this.GetSelectedFolder().Contains("所有") && (this.GetSelectedFolder().Contains("已读") || this.GetSelectedFolder().Contains("未读")) && (!this.GetSelectedFolderNode().Name.Contains("__Custom_Folder_")))
                {
                    System.Windows.MessageBox.Show("不能从这个目录里移动邮件！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                MoveMailToMailsFolderDialog movemaildlg = new MoveMailToMailsFolderDialog();
                bool? signal = movemaildlg.ShowDialog();
                if (signal == true)
                {
                    string passiveSelected = movemaildlg.SelectedFolder;
                    // Moving into the folder that is already selected does nothing.
                    if (this.GetSelectedFolderNode()._TreeNodeHeader.Text == passiveSelected)
                    {
                        return;
                    }
                    SortableBindingList<MailMessage> moveMailMessages = this.mailList.GetSelectedMailMessages();
                    string origFolder = null;
                    // origFolder names the source only when the source is a custom folder; it is
                    // null for mailbox folders.
                    if (this.GetSelectedFolderNode().Name.Contains("__Custom_Folder_"))
                    {
                        origFolder = this.GetSelectedFolderNode()._TreeNodeHeader.Text;
                    }
                    foreach (CustomFolder cfobj in this.folderView._AllCustomFolderNodes._CustomFolderList)
                    {
                        if (cfobj._CustomFolderInfo._FolderName == passiveSelected)
                        {
                            // The reading pane is cleared before the move, because the message it
                            // shows may be one of those being moved. The mail leaves its source
                            // store while its Mailbox still names that store.
                            this.rightSpine._mailMessage = null;
                            this.rightSpine.mailHtmlEditor.BodyHtml = "<html><body></body></html>";
                            this.mailList.DeleteSelectedMessageForMove();
                            cfobj.AddNewMailMessages(moveMailMessages, origFolder, true);
                            cfobj.SaveMailMessages();
                            break;
                        }
                    }
                    // The list and tree are refreshed after the move. If no folder matched the
                    // chosen name, nothing was moved.
                    this.OperationShowFinished();
                }
            }
            else if (_isActionInterFace == MainWindow.ActionInterFace.NoteInterFace)
                 {
                     this.noteList.MoveSelectedNote(null);
                 }
                 else
                 {
                     this.markDownList.MoveSelectedMarkDown(null);
                 }
        }
        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            if (_isActionInterFace == MainWindow.ActionInterFace.MailInterFace)
            {
                // The same custom-folder check as btnMove_Click, but no selection check comes
                // first.
                if (this.folderView._AllCustomFolderNodes._CustomFolderList.Count == 0)
                {
                    if (System.Windows.MessageBox.Show("没有创建用户目录，请创建用户目录！", "SelteRex Desktop Client", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        NewFolderDialog newfdlg = new NewFolderDialog();
                        newfdlg.ShowDialog();
                        return;
                    }
                }
                if (this.GetSelectedFolder().Contains("All") && this.GetSelectedFolder().Contains("Read") && this.GetSelectedFolder().Contains("Unread") && (!this.GetSelectedFolderNode().Name.Contains("__Custom_Folder_")))
                {
                    System.Windows.MessageBox.Show("不能从这个目录里拷贝邮件！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                MoveMailToMailsFolderDialog movemaildlg = new MoveMailToMailsFolderDialog();
                movemaildlg.Title = "拷贝邮件到指定的用户目录";
                movemaildlg.lblName.Content = "拷贝邮件到选择的用户目录";
                bool? signal = movemaildlg.ShowDialog();
                if (signal == true)
                {
                    string passiveSelected = movemaildlg.SelectedFolder;
                    if (this.GetSelectedFolderNode()._TreeNodeHeader.Text == passiveSelected)
                    {
                        return;
                    }
                    SortableBindingList<MailMessage> copyMailMessages = this.mailList.GetSelectedMailMessages();
                    AllCustomFolderNodes AllCFolders = this.folderView._AllCustomFolderNodes;
                    // The source custom folder's name is passed along, or null when copying from a
                    // mailbox folder.
                    if (this.GetSelectedFolderNode().Name.Contains("__Custom_Folder_"))
                    {
                        AllCFolders.CopyMessagesToCustomFolder(copyMailMessages, passiveSelected, this.GetSelectedFolderNode()._TreeNodeHeader.Text);
                    }
                    else
                    {
                        AllCFolders.CopyMessagesToCustomFolder(copyMailMessages, passiveSelected, null);
                    }
                    this.OperationShowFinished();
                }
            }
            else if (_isActionInterFace == MainWindow.ActionInterFace.NoteInterFace)
                 {
                     this.noteList.CopySelectedNote();
                 }
                 else
                 {
                     this.markDownList.CopySelectedMarkDown();
                 }
        }
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (_isActionInterFace == MainWindow.ActionInterFace.MailInterFace)
            {
                // In mail mode, the last focused pane decides the action: a focused folder tree
                // deletes the selected folder, and a focused mail list deletes the selected
                // messages.
                if (this._LastGotFocuseControl == MainWindow.FOCUSE_CONTROL.FolderView)
                {
                    if (System.Windows.MessageBox.Show("确定要删除邮件目录吗？", "SelteRex Desktop Client", MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.OK)
                    {
                        this.folderView.DeleteSelectedFolder();
                    }
                }
                else if (_LastGotFocuseControl == MainWindow.FOCUSE_CONTROL.MailList)
                     {
                         if (System.Windows.MessageBox.Show("确定要删除选择的邮件吗？", "SelteRex Desktop Client", MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.OK)
                         {
                             MainWindow._DestroySelectedMessage = false;
                             this.mailList.DeleteSelectedMessage();
                         }
                     }
            }
            else if (_isActionInterFace == MainWindow.ActionInterFace.NoteInterFace)
            {
                if (_LastGotFocuseControl == MainWindow.FOCUSE_CONTROL.NoteView)
                {
                    // Only a node named "NotesSubFolder" can be deleted, and only after the user
                    // confirms.
                    TreeNodeExt selectedNode = this.noteView.GetSelectedNotesViewNode();
                    if ((selectedNode.Name == "NotesSubFolder") && (System.Windows.MessageBox.Show("确定要删除笔记文件夹吗？", "SelteRex Desktop Client", MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.OK))
                    {
                        NoteView._AllNotesFoldersNode.DeleteNotesFolder(selectedNode._TreeNodeHeader.Text);
                    }
                }
                else if (_LastGotFocuseControl == MainWindow.FOCUSE_CONTROL.NoteList)
                     {
                         if (System.Windows.MessageBox.Show("确定要删除选择的笔记吗？", "SelteRex Desktop Client", MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.OK)
                         {
                             this.noteList.DeleteSelectedNote();
                         }
                     }
            }
            else if (_LastGotFocuseControl == MainWindow.FOCUSE_CONTROL.MarkDownView)
            {
                TreeNodeExt selectedNode = this.markDownView.GetSelectedMarkDownsViewNode();
                if ((selectedNode.Name == "MarkDownsSubFolder") && (System.Windows.MessageBox.Show("确定要删除MarkDown笔记文件夹吗？", "SelteRex Desktop Client", MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.OK))
                {
                    MarkDownView._AllMarkDownsFoldersNode.DeleteMarkDownsFolder(selectedNode._TreeNodeHeader.Text);
                }
            }
            else if (_LastGotFocuseControl == MainWindow.FOCUSE_CONTROL.MarkDownList)
                 {
                     if (System.Windows.MessageBox.Show("确定要删除选择的MarkDown笔记吗？", "SelteRex Desktop Client", MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.OK)
                     {
                         this.markDownList.DeleteSelectedMarkDown();
                     }
                 }
        }
        public void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            // Printing is available only to the full edition.
            if (!this.DoNothing())
            {
                return;
            }
            if (_isActionInterFace == MainWindow.ActionInterFace.MailInterFace)
            {
                // The mail and note editors open a print preview from their browser control;
                // Markdown goes through the editor's own print.
                this.rightSpine.mailHtmlEditor.wb.ShowPrintPreviewDialog();
            }
            else if (_isActionInterFace == MainWindow.ActionInterFace.NoteInterFace)
                 {
                     this.rightSpine.noteHtmlEditor.wb.ShowPrintPreviewDialog();
                 }
                 else
                 {
                     this.rightSpine.markDownEditor.PrintMarkDown();
                 }
        }
        private ActiveUp.Net.Mail.Message CreateSelectedMessage()
        {
            ActiveUp.Net.Mail.Message mm = new ActiveUp.Net.Mail.Message();
            MailMessage currMessage = this.rightSpine.GetSelectedMessage();
            if (currMessage != null)
            {
                mm.From.Email = Codec.GetEmailAddress(currMessage.From);
                mm.From.Name = Codec.GetEmailAddressName(currMessage.From);
                string[] separator = { "," };
                string[] strArray = currMessage.To.Split(separator, StringSplitOptions.None);
                foreach (string str in strArray)
                {
                    mm.To.Add(str);
                }
                mm.Subject = currMessage.Subject;
                mm.BodyText.Text = this.rightSpine.GetSelectedMessageBody();
            }
            return mm;
        }
        /// <summary>
        /// Returns true for the full edition, so callers go on only when it is true. For a trial
        /// past its limit it shows the refusal box and returns false.
        /// </summary>
        public bool DoNothing()
        {
            if (!MainWindow._IsVIP)
            {
                System.Windows.MessageBox.Show("您不能使用此功能，试用期已经过期，请输入授权码，解锁正式版！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            return _IsVIP;
        }
        private void openMainWindow_Click(object sender, RoutedEventArgs e)
        {
            // Does the same as a double-click on the tray icon.
            this.WindowState = WindowState.Maximized;
            this.Topmost = true;
            this.Topmost = false;
        }
        private void exitApp_Click(object sender, RoutedEventArgs e)
        {
            // Close runs MainForm_Closing, which may ask the user and cancel.
            _MainWindow.Close();
            // A close that MainForm_Closing cancelled leaves the window in the application's list.
            foreach (Window window in System.Windows.Application.Current.Windows)
            {
                if (window == _MainWindow)
                {
                    return;
                }
            }
            this.notifyIcon.Dispose();   // 隐藏notifyIcon
            System.Windows.Application.Current.Shutdown();
        }
        /// <summary>
        /// The three modes. _isActionInterFace holds the current one, and every toolbar handler
        /// branches on it.
        /// </summary>
        public enum ActionInterFace
        {
            MailInterFace,
            NoteInterFace,
            MarkDownInterFace
        }
        /// <summary>
        /// Parameterless delegate type. The anonymous methods are cast to it because
        /// Dispatcher.Invoke needs a concrete delegate type.
        /// </summary>
        private delegate void DoTask();
        /// <summary>
        /// The pane that last gained or lost focus. btnDelete_Click reads the last focused one to
        /// choose what to delete.
        /// </summary>
        public enum FOCUSE_CONTROL
        {
            FolderView,
            NoteView,
            MarkDownView,
            MailList,
            NoteList,
            MarkDownList
        }
        private void MainForm_Closed(object sender, EventArgs e)
        {
            // Closing the window by any route removes the tray icon and ends the application, not
            // only exitApp_Click.
            this.notifyIcon.Dispose();
            System.Windows.Application.Current.Shutdown();
        }
        /// <summary>
        /// New Email notification
        /// </summary>
        public delegate void NewEmailNotify();
    }
}
