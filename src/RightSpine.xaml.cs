/*
 * Runs the right-hand pane that shows a mail message, an HTML note or a MarkDown note, together
 * with their tags and attachments. Note and MarkDown state lives in static fields plus
 * _needRefresh flags; whoever sets them then calls ShowNoteContent, LoadSelectedNoteSync or
 * ShowMarkDownContent, which reload only the flagged parts. Mail goes from LoadSelectedMessage to
 * the background worker, then to ShowMailContent, then to _GetMailMessage on the UI dispatcher.
 * That last step gets the message through GetMessage from a cache, an .eml file or the server,
 * renders it and lists its attachments. Editor callbacks wired in the constructor route new, save,
 * open and image actions back here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

using System.ComponentModel;
using System.IO;
using ActiveUp.Net.Mail;
using System.Threading;
using System.Windows.Threading;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// RightSpine.xaml 的交互逻辑
    /// </summary>
    public partial class RightSpine : UserControl
    {
        public static int _SpineWidth = 0;
        public static bool _HasClickedMessageList = false;
        /// <summary>
        /// Image and folder state of the note being edited. These fields are static, so every
        /// RightSpine instance shares them. LoadSelectedNote fills them through the ref parameters
        /// of OpenNoteContent, and RedirectImageSrc and UnRedirectImageSrc read them to map image
        /// sources between bare file names and full paths.
        /// </summary>
        public static List<String> _noteImagesList = new List<String>();
        public static String _noteImageFolderPath = "";
        public static String _noteFilesFolderPath = "";

        /// <summary>
        /// Describes the tag edit in progress: _tagText is the tag concerned and _isAddTagText says
        /// whether it is being added or removed. TagTextChanged and NoteInfo_PropertyChanged read
        /// both, and SaveNote copies _tagText into a note it creates.
        /// </summary>
        public static bool _isAddTagText = false;
        public static String _tagText = "";

        /// <summary>
        /// MarkDown counterpart of the note image and folder fields above; LoadSelectedMarkDown
        /// fills the two folder paths through the ref parameters of OpenMarkDownContent.
        /// </summary>
        public static List<String> _markDownImagesList = new List<String>();
        public static String _markDownImageFolderPath = "";
        public static String _markDownFilesFolderPath = "";

        /// <summary>
        /// MarkDown counterpart of _isAddTagText and _tagText, read by
        /// MarkDownInfo_PropertyChanged; NewMarkDown also copies _markDownTagText into a newly
        /// created MarkDown note unless its text argument is a single space.
        /// </summary>
        public static bool _isAddMarkDownTagText = false;
        public static String _markDownTagText = "";

        /// <summary>
        /// Dirty flags for the note view: LoadSelectedNote and LoadSelectedNoteSync redraw a part
        /// only when its flag is true, and the NeedRefresh helpers below set them in fixed
        /// combinations. The load methods never clear them, so a flag stays set until a helper such
        /// as RefreshNoRightNoteSpine changes it.
        /// </summary>
        public static bool _needRefreshTagListPanel = false;
        public static bool _needRefreshTxtTitle = false;
        public static bool _needRefreshHtmleditor = false;
        public static bool _needRefreshAttachmentsList = false;

        /// <summary>
        /// Dirty flags for the MarkDown view, read by LoadSelectedMarkDown; ShowMarkDownContent
        /// forces the editor flag on before it loads.
        /// </summary>
        public static bool _needRefreshMarkDownTagListPanel = false;
        public static bool _needRefreshMarkDownTxtTitle = false;
        public static bool _needRefreshMarkDownEditor = false;

        private string _namePrefix;

        bool _loaded;
        /// <summary>
        /// Builds the three editors before any content is shown: the mail editor is read-only, the
        /// note editor is editable, and both browsers are sent to about:blank. It then hooks the
        /// editor callbacks and the theme handlers so later commands and page loads come back into
        /// this control.
        /// </summary>
        public RightSpine()
        {
            this._isNotMailboxMailMessage = true;
            this.timerDoWork = new System.Windows.Threading.DispatcherTimer();
            this.MAILBOX = "";
            this.MailWebViewString = "";
            this._wbrTextString = "";
            this.CustomFolderPath = "";
            this.AttFileNames = new List<string>();
            this.EmbeddedNames = new List<string>();
            this.istAttachments = new Dictionary<string, Image>();
            this.AttachmentsFilePathDic = new List<string>();
            this.InitializeComponent();
            this.mailHtmlEditor.wb.Navigate("about:blank");
            this.mailHtmlEditor.ReadOnly = true;
            this.mailHtmlEditor._isNote = false;

            this.noteHtmlEditor.wb.Navigate("about:blank");
            this.noteHtmlEditor.ReadOnly = false;
            this.noteHtmlEditor._isNote = true;

            // Forced to false so that the toggle on the next line always collapses the attachment
            // column to zero width at start-up. Because the flag is static, this also overrides
            // whatever an earlier instance left in it.
            _Panel2Collapsed = false;

            BtnAttCollapse_Click(null, null);

            this.noteHtmlEditor._screenShotHideDelegateMethod += this.ScreenShotHide;
            this.noteHtmlEditor._screenShotFinishDelegateMethod += this.ScreenShotFinish;
            this.noteHtmlEditor._newNoteDelegateMethod += this.NewNoteMethod;
            this.noteHtmlEditor._saveNoteDelegateMethod += this.SaveNoteMethod;

            this.noteHtmlEditor._insertImageDelegateMethod += this.InsertImageMethod;
            this.noteHtmlEditor._hideContextDelegateMethod += this.HideContextMethod;
            this.noteHtmlEditor._applicationDoEventsDelegateMethod += this.ApplicationDoEvents;
            this.noteHtmlEditor._copyRightVerifyMethod += this.CopyRightVerify;

            //added for theme.
            this.noteHtmlEditor.wb.DocumentCompleted += noteHtmlEditor_Wb_DocumentCompleted;

            // The mail editor's open, new and save commands come back here; opening parses the
            // editor's _openedMessageString and saving writes CreateMessage output to
            // _saveMessageFileName.
            this.mailHtmlEditor._openMailDelegateMethod += this.OpenMailMethod;
            this.mailHtmlEditor._newMailDelegateMethod += this.NewMailMethod;
            this.mailHtmlEditor._saveMailDelegateMethod += this.SaveMailMethod;
            this.mailHtmlEditor._copyRightVerifyMethod += this.CopyRightVerify;

            //added for theme.
            this.mailHtmlEditor.wb.DocumentCompleted += mailHtmlEditor_Wb_DocumentCompleted;

            // The MarkDown editor's save callback ends in SaveMarkDown, which reads the editor
            // text itself; the editor starts with empty text.
            this.markDownEditor._saveNoteDelegateMethod += this.SaveMarkDownMethod;
            this.markDownEditor.Text = @"";
        }
        /// <summary>
        /// Reapplies the theme color to the mail body each time the browser finishes loading a
        /// document, because a newly loaded document has its own body element. The color is light
        /// gray when the theme setting is exactly "Dark" and white for any other value.
        /// </summary>
        void mailHtmlEditor_Wb_DocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            if (Facade._clientSettings.Theme == "Dark")
            {
                this.mailHtmlEditor._doc.body.style.setAttribute("background", "lightgray", 0);
            }
            else
            {
                this.mailHtmlEditor._doc.body.style.setAttribute("background", "white", 0);
            }
        }
        /// <summary>
        /// Same theme rule as the mail handler above, applied to the note editor's document after
        /// every completed load.
        /// </summary>
        void noteHtmlEditor_Wb_DocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            if (Facade._clientSettings.Theme == "Dark")
            {
                this.noteHtmlEditor._doc.body.style.setAttribute("background", "lightgray", 0);
            }
            else
            {
                this.noteHtmlEditor._doc.body.style.setAttribute("background", "white", 0);
            }
        }
        void MarkDownEditor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
        public bool CopyRightVerify()
        {
            bool bResult = CopyRight.CheckCopyRight(Encoding.UTF8.GetString(
                                 Convert.FromBase64String(Facade._clientSettings.CopyRightString)));

            MainWindow._MainWindow.ChangeMainWindowTitle(bResult);
            return bResult;
        }
        public void ApplicationDoEvents()
        {

        }
        /// <summary>
        /// Saves the main window state, minimizes the window, then blocks the calling thread for
        /// one second before returning to the editor's screenshot code.
        /// </summary>
        public void ScreenShotHide()
        {
            this._MainWindowState = MainWindow._MainWindow.WindowState;
            MainWindow._MainWindow.WindowState = WindowState.Minimized;
            Thread.Sleep(1000);
        }
        /// <summary>
        /// Restores the state saved by ScreenShotHide, but only while the window is still
        /// minimized; a window the user already brought back keeps its current state.
        /// </summary>
        public void ScreenShotFinish()
        {
            if (MainWindow._MainWindow.WindowState == WindowState.Minimized)
            {
                MainWindow._MainWindow.WindowState = this._MainWindowState;
            }
        }
        public void HideContextMethod()
        { }
        public void NewNoteMethod()
        {
            NewNote();
        }
        /// <summary>
        /// Adapter to the editor's save delegate; the HTML argument is ignored because SaveNote
        /// reads the body straight from noteHtmlEditor.
        /// </summary>
        public void SaveNoteMethod(String bodyHtml)
        {
            SaveNote();
        }
        /// <summary>
        /// Adapter to the MarkDown editor's save delegate; SaveMarkDown reads markDownEditor.Text
        /// itself, so the passed text is ignored.
        /// </summary>
        public void SaveMarkDownMethod(String text)
        {
            SaveMarkDown();
        }
        
        /// <summary>
        /// After the editor inserts an image, its image list becomes the shared static list, and
        /// every img src is remapped so that bare names listed there show as full paths.
        /// </summary>
        public void InsertImageMethod()
        {
            _noteImagesList = this.noteHtmlEditor._noteImagesList;
            RedirectImageSrc();
        }
        /// <summary>
        /// Opens a mail message supplied as raw text by the mail editor and shows it synchronously
        /// on the calling thread, rather than through the thread and dispatcher route used by
        /// ShowMailContent.
        /// </summary>
        public void OpenMailMethod()
        {
            // Makes the subject usable as a file name by replacing each character from
            // GetInvalidFileNameChars with an underscore; on Windows, "Re: plan/v2" becomes "Re_
            // plan_v2".
            String newStrSubject = this.mailHtmlEditor._mailMessageSubject;
            //检查文件名是否有效
            char[] invalidPathChars = System.IO.Path.GetInvalidFileNameChars();
            for (int i = 0; i < invalidPathChars.Length; i++)
            {
                newStrSubject = newStrSubject.Replace(invalidPathChars[i].ToString(), "_");
            }

            this.mailHtmlEditor._mailMessageSubject = newStrSubject;
            TreeNodeExt nod = MainWindow._MainWindow.GetSelectedFolderNode();

            // A selected folder node whose Name contains "__Custom_Folder_" passes its header text
            // as the folder name; any other selection, or none, passes null.
            if (nod != null && nod.Name.Contains("__Custom_Folder_"))
            {
                _GetMailMessage(null, nod._TreeNodeHeader.Text,
                    ActiveUp.Net.Mail.Parser.ParseMessage(mailHtmlEditor._openedMessageString));
            }
            else
            {
                _GetMailMessage(null, null,
                    ActiveUp.Net.Mail.Parser.ParseMessage(mailHtmlEditor._openedMessageString));
            }

            // Marks the displayed message as coming from the parsed text rather than the mailbox
            // list, so CreateMessage takes its headers from MSG.
            this._isNotMailboxMailMessage = true;

            if (Facade._clientSettings.Theme == "Dark")
            {
                this.mailHtmlEditor._doc.body.style.setAttribute("background", "lightgray", 0);
            }
            else
            {
                this.mailHtmlEditor._doc.body.style.setAttribute("background", "white", 0);
            }
        }
        public void NewMailMethod()
        {
            MainWindow._MainWindow.newMailMenuItem_Click(null, null);
        }
        /// <summary>
        /// Overwrites the target file: an existing file is deleted first, and if that delete
        /// throws, an error box is shown and nothing is written. After a successful write the
        /// target name is cleared and a success box is shown.
        /// </summary>
        public void SaveMailMethod(String bodyHtml)
        {
            if (System.IO.File.Exists(mailHtmlEditor._saveMessageFileName))
            {
                try
                {
                    System.IO.File.Delete(mailHtmlEditor._saveMessageFileName);
                }
                catch
                {
                    System.Windows.MessageBox.Show("文件已存在，无法保存！", "SelteRex Desktop Client",
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    return;
                }
            }
            SaveMessage(mailHtmlEditor._saveMessageFileName);

            this.mailHtmlEditor._saveMessageFileName = "";

            System.Windows.MessageBox.Show("邮件保存成功！", "SelteRex Desktop Client",
            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        }
        public MailMessage GetSelectedMessage()
        {
            return this._mailmessage;
        }
        /// <summary>
        /// Reads the mail browser's current document stream to the end; the result is an empty
        /// string when the browser has no document stream.
        /// </summary>
        public String GetSelectedMessageBody()
        {
            String body = String.Empty;
            System.IO.Stream docStream = this.mailHtmlEditor.wb.DocumentStream;
            if (docStream != null)
            {
                body = new StreamReader(docStream).ReadToEnd();
            }
            return body;
        }

        /// <summary>
        /// Static context of the note view: the open note, its folder and store, and the tag tree
        /// root. They are shared by every instance and changed by NewNote, SaveNote and the folder
        /// lookups in the load methods.
        /// </summary>
        public static NoteInfo _noteInfo = null;
        public static NotesFolderInfo _notesFolderInfo = null;
        public static NotesFolder _notesFolder = null;
        public static NotesStore _notesStore = null;
        public static AllTagsNode _allTagsNode = null;
        
        /// <summary>
        /// Static context of the MarkDown view, the counterpart of the note fields above;
        /// SaveMarkDown may switch _markDownsFolder to the selected subfolder before creating a
        /// MarkDown note.
        /// </summary>
        public static MarkDownInfo _markDownInfo = null;
        public static MarkDownsFolderInfo _markDownsFolderInfo = null;
        public static MarkDownsFolder _markDownsFolder = null;
        public static MarkDownsStore _markDownsStore = null;
        public static AllMarkDownTagsNode _allMarkDownTagsNode = null;

        /// <summary>
        /// Backing field of _mailMessage. GetSelectedMessage returns it, CreateMessage reads its
        /// header fields, and GetMessage passes it to the server fallback.
        /// </summary>
        MailMessage _mailmessage = null;
        System.IO.Stream _currentStream = null;
        Thread ThreadGetMailBody = null;
        /// <summary>
        /// Set by _GetMailMessage to the message just rendered.
        /// </summary>
        public Message _CurrentMessage = null;

        private BackgroundWorker bgWorker;
        /// <summary>
        /// Chooses where CreateMessage takes headers from: when false and a list header exists,
        /// from _mailmessage; otherwise from MSG, or empty values if MSG is null.
        /// </summary>
        public bool _isNotMailboxMailMessage = true;

        public System.Drawing.Font font;

        private DispatcherTimer timerDoWork = new DispatcherTimer();

        /// <summary>
        /// Assigning null is ignored, so the last non-null selection stays in place. A null
        /// SelectedMessage from the store therefore never clears the shown message.
        /// </summary>
        [DefaultValue(null)]
        public MailMessage _mailMessage
        {
            get
            {
                return this._mailmessage;
            }
            set
            {
                if (value != null)
                {
                    this._mailmessage = value;
                }
            }
        }
        /// <summary>
        /// Window state captured by ScreenShotHide and restored by ScreenShotFinish.
        /// </summary>
        public WindowState _MainWindowState = WindowState.Normal;

        /// <summary>
        /// Guards the background worker: LoadSelectedMessage starts a run only while this is false,
        /// and bgWorker_RunWorkerCompleted sets it back to false.
        /// </summary>
        public bool _LoadSelectedMessageBgWorkerIsBusy = false;
        /// <summary>
        /// The note whose files AttachmentsListPanel currently shows; RefreshNoteAttachments
        /// compares it with _noteInfo to know when the panel must be emptied first.
        /// </summary>
        private NoteInfo attUse_NoteInfo;
        /// <summary> 
        /// 展示邮件信息 
        /// </summary> 
        public void ShowMailContent(String mailbox, String FolderName = null,ActiveUp.Net.Mail.Message _fileMessage = null)
        {
            Thread newThread = new Thread(() => System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                new GetMailMessage(_GetMailMessage), mailbox, FolderName, _fileMessage));
            newThread.Start();
        }
        /// <summary>
        /// Picks the message, renders it into the read-only mail editor and rebuilds the attachment
        /// panel, then applies the theme color. It must run on the UI thread, because it touches
        /// the editors and the panels directly.
        /// </summary>
        public void _GetMailMessage(String mailbox, String FolderName, ActiveUp.Net.Mail.Message _fileMessage = null)
        {
            // A message passed in wins. Otherwise GetMessage is called only when a list header
            // exists and a mailbox or a folder name was given; with neither, MSG keeps whatever
            // message it held before.
            if (_fileMessage != null)
            {
                this.MSG = _fileMessage;
            }
            else if (((_mailMessage != null) && (mailbox != null)) || ((_mailMessage != null) && (FolderName != null)))
            {
                this.MSG = GetMessage(_mailMessage, mailbox, FolderName);
            }
            CustomFolderPath = "";
            if (this.MSG != null)
            {
                // The subject may be RFC 2047 encoded, for example =?UTF-8?B?...?=, so it is
                // decoded before the editor stores it.
                this.mailHtmlEditor._mailMessageSubject = Codec.RFC2047Decode(this.MSG.Subject);
                this._CurrentMessage = this.MSG;
                String TheMessage = null;
                String messageFolderPath = "";
                // Folder used when rendering: the current custom folder wins, then
                // MainWindow._MailMessageFolder plus the account for a header-based message, the
                // same layout GetMessage reads from. A parsed message with no custom folder gets
                // null.
                if (Facade._CurrentCustomFolder != null)
                {
                    messageFolderPath = Facade._CurrentCustomFolder._CustomFolderPath;
                }
                else if ((_fileMessage == null) && (_mailMessage != null))
                {
                    messageFolderPath = MainWindow._MailMessageFolder + "\\" + _mailMessage.AccountInfo;
                }
                else
                {
                    messageFolderPath = null;
                }

                // The control's current Width is passed through, so the HTML produced by
                // Facade.CreateBodyHtmlFromMessage is sized to the pane as it is at this moment.
                TheMessage = Facade.CreateBodyHtmlFromMessage(this.MSG, messageFolderPath,(int)this.Width,true);
                this.mailHtmlEditor._needDisplayedString = TheMessage;
                this.mailHtmlEditor.BodyHtml = TheMessage;
                // Copies the names from Facade's lists into this control's own lists, because
                // CreateMessage and MessageDisplayAttacment read these copies later.
                this.AttFileNames.Clear();
                this.EmbeddedNames.Clear();

                foreach (String tmpStr in Facade.AttFileNames)
                {
                    this.AttFileNames.Add(tmpStr);
                }

                foreach (String tmpStr in Facade.EmbeddedNames)
                {
                    this.EmbeddedNames.Add(tmpStr);
                }
                MessageDisplayAttacment();
            }

            if (Facade._clientSettings.Theme == "Dark")
            {
                this.mailHtmlEditor._doc.body.style.setAttribute("background", "lightgray", 0);
            }
            else
            {
                this.mailHtmlEditor._doc.body.style.setAttribute("background", "white", 0);
            }
        }
        public void ShowNoteContent()
        {
            Thread newThread = new Thread(() => System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                new GetNoteContent(LoadSelectedNote)));
            newThread.Start();
        }
        public void ShowMarkDownContent()
        {
            _needRefreshMarkDownEditor = true;
            this.LoadSelectedMarkDown();
        }
        private delegate void GetMailMessage(String mailbox, String FolderName, ActiveUp.Net.Mail.Message _fileMessage = null);
        private delegate void GetNoteContent();
        //-------------------------------------------------------------
        public void MessageDisplayAttacment()
        {
            UpdateAttachmentIcons(this.AttFileNames);
            int currentAttCount = 0;
            this.AttachmentsPanel.Children.Clear();
            foreach (String str in this.AttFileNames)
            {
                Image tmpImage = null;
                MailAttachmentItem itemAttachment = new MailAttachmentItem();
                FileInfo tmpFileInfo = new FileInfo(str);
                String fileName = tmpFileInfo.Name;
                String fileEx = System.IO.Path.GetFileNameWithoutExtension(fileName);
                // Shortens long names for display: a base name longer than 10 characters keeps its
                // first 10, then "..." and the extension. For example, meeting_minutes_final.docx
                // becomes meeting_mi....docx, because the extension already starts with a dot.
                if (fileEx.Length > 10)
                {
                    fileEx = fileEx.Substring(0, 10);
                    fileEx += "...";
                    fileEx += tmpFileInfo.Extension;
                    itemAttachment.AttachmentText.Content = fileEx;
                }
                else
                {
                    itemAttachment.AttachmentText.Content = tmpFileInfo.Name;
                }

                String tmpBaseName = System.IO.Path.GetFileName(str);
                // Icons are looked up by bare file name, matching the key UpdateAttachmentIcons
                // used; two attachments with the same name in different folders share one entry.
                this.istAttachments.TryGetValue(tmpBaseName,
                    out tmpImage);
                itemAttachment.AttachmentIcon.Source = tmpImage.Source;
                // The tooltip shows the full path of the local copy, while the Tag carries the
                // entry at the same index in Facade.AttFileNames.
                itemAttachment.Tag = Facade.AttFileNames[currentAttCount];
                itemAttachment.ToolTip = "附件文件名：" + tmpFileInfo.FullName;
                this.AttachmentsPanel.Children.Add(itemAttachment);
                currentAttCount++;
            }
        }
        /// <summary>
        /// Finds the parsed message for a list header. Without a folder name it looks for
        /// MainWindow._MailMessageFolder\account\id.eml, going through the account's IMAP or POP3
        /// cache when one exists. If nothing is found and an account facade exists, it downloads
        /// the message from the server. With a folder name it reads only from the current custom
        /// folder and returns null if that file is absent.
        /// </summary>
        public ActiveUp.Net.Mail.Message GetMessage(MailMessage mailMessage, String mailbox, String FolderName)
        {
            ActiveUp.Net.Mail.Message result = null;
            ActiveUp.Net.Mail.Message tmpMessage = null;
            String tmpFileFullName = "";
            if (FolderName == null)
            {
                // The id is turned into a file name by ToEmbeddedFileName before ".eml" is added;
                // the full path also serves as the cache key below.
                tmpFileFullName = MainWindow._MailMessageFolder + @"\"
                    + mailMessage.AccountInfo + @"\" + OneMailboxFacade.ToEmbeddedFileName(mailMessage.Id) + ".eml";

                OneMailboxFacade curOneMailboxFacade;
                // With _AccountInfo set, the current account's facade is used; otherwise the
                // facade is found by the header's AccountInfo and stays null when that account is
                // not registered.
                if (_AccountInfo != null)
                {
                    curOneMailboxFacade = Facade._CurrentOneFacade;
                }
                else
                {
                    Facade._DicOneMailboxFacade.TryGetValue(mailMessage.AccountInfo,
                        out curOneMailboxFacade);
                }

                // For IMAP, a parsed file is kept in the controller's _DicMessage, so later views
                // of the same message skip reading and parsing the file again.
                if (curOneMailboxFacade != null &&
                    curOneMailboxFacade._AccountInfo.MailAccountType == AccountType.IMAP &&
                    curOneMailboxFacade._imap4Controller != null)
                {
                    if (!curOneMailboxFacade._imap4Controller._DicMessage.ContainsKey(tmpFileFullName))
                    {
                        if (System.IO.File.Exists(tmpFileFullName))
                        {
                            FileStream msgFileStream = new FileStream(tmpFileFullName,
                                FileMode.Open, FileAccess.Read, FileShare.Read);
                            byte[] tmpByte = new byte[msgFileStream.Length];
                            msgFileStream.Read(tmpByte, 0, tmpByte.Length);
                            msgFileStream.Close();
                            tmpMessage = ActiveUp.Net.Mail.Parser.ParseMessage(tmpByte);
                            // Checked again just before Add, because Dictionary.Add throws on a
                            // key that is already present.
                            if (!curOneMailboxFacade._imap4Controller._DicMessage.ContainsKey(tmpFileFullName))
                            {
                                curOneMailboxFacade._imap4Controller._DicMessage.Add(tmpFileFullName, tmpMessage);
                            }
                        }
                    }
                    else
                    {
                        curOneMailboxFacade._imap4Controller._DicMessage.TryGetValue(
                            tmpFileFullName, out tmpMessage);
                    }
                }
                else if (curOneMailboxFacade != null &&
                    curOneMailboxFacade._AccountInfo.MailAccountType == AccountType.POP3 &&
                    curOneMailboxFacade._pop3Controller != null)
                {
                    if (!curOneMailboxFacade._pop3Controller._DicMessage.ContainsKey(tmpFileFullName))
                    {
                        if (System.IO.File.Exists(tmpFileFullName))
                        {
                            FileStream msgFileStream = new FileStream(tmpFileFullName,
                                    FileMode.Open, FileAccess.Read, FileShare.Read);
                            byte[] tmpByte = new byte[msgFileStream.Length];
                            msgFileStream.Read(tmpByte, 0, tmpByte.Length);
                            msgFileStream.Close();
                            tmpMessage = ActiveUp.Net.Mail.Parser.ParseMessage(tmpByte);
                            if (!curOneMailboxFacade._pop3Controller._DicMessage.ContainsKey(tmpFileFullName))
                            {
                                curOneMailboxFacade._pop3Controller._DicMessage.Add(tmpFileFullName, tmpMessage);
                            }
                        }
                    }
                    else
                    {
                        curOneMailboxFacade._pop3Controller._DicMessage.TryGetValue(
                            tmpFileFullName, out tmpMessage);
                    }
                }
                else
                {
                    if (System.IO.File.Exists(tmpFileFullName))
                    {
                        FileStream msgFileStream = new FileStream(tmpFileFullName,
                                            FileMode.Open, FileAccess.Read, FileShare.Read);
                        byte[] tmpByte = new byte[msgFileStream.Length];
                        msgFileStream.Read(tmpByte, 0, tmpByte.Length);
                        msgFileStream.Close();
                        tmpMessage = ActiveUp.Net.Mail.Parser.ParseMessage(tmpByte);
                    }
                }
                result = tmpMessage;
                // Falls back to the server only when neither the cache nor the file produced a
                // message. The connection is opened and closed around this single fetch, which
                // passes the _mailmessage field and the mailbox given.
                if (result == null && curOneMailboxFacade != null)
                {
                    curOneMailboxFacade.ConnectMailServer();
                    result = curOneMailboxFacade.GetMessage(this._mailmessage, mailbox);
                    curOneMailboxFacade.DisconnectMailServer();
                }
            }
            else
            {
                // A folder name only has an effect while Facade._CurrentCustomFolder is set;
                // otherwise the result stays null and no server lookup happens for this case.
                if (Facade._CurrentCustomFolder != null)
                {
                    if (mailMessage == null)
                        return null;

                    tmpFileFullName = System.IO.Path.Combine(Facade._CurrentCustomFolder._CustomFolderPath,
                        OneMailboxFacade.ToEmbeddedFileName(mailMessage.Id) + ".eml");
                    if (System.IO.File.Exists(tmpFileFullName))
                    {
                        FileStream msgFileStream = new FileStream(tmpFileFullName,
                                            FileMode.Open, FileAccess.Read, FileShare.Read);
                        byte[] tmpByte = new byte[msgFileStream.Length];
                        msgFileStream.Read(tmpByte, 0, tmpByte.Length);
                        msgFileStream.Close();
                        tmpMessage = ActiveUp.Net.Mail.Parser.ParseMessage(tmpByte);
                        result = tmpMessage;
                    }
                }
            }
            return result;
        }
        public MessageStore GetMessageStor()
        {
            return null;
        }
        /// <summary>
        /// Records the store's selected message and queues a background load. The store's
        /// PropertyChanged is subscribed only when it reports having no subscribers, so repeated
        /// calls on the same store don't stack handlers. A null store or a store with no selection
        /// does nothing.
        /// </summary>
        public void LoadSelectedMessage(MessageStore store, String FolderName)
        {
            this._store = store;

            if (this._store != null && this._store.SelectedMessage != null)
            {
                if (this._store.PropertyChangedISEmpty() == true)
                {
                    this._store.PropertyChanged += MessageStore_PropertyChanged;
                }

                // A null Path is replaced with an empty string before the message becomes the
                // current one.
                if (this._store.SelectedMessage.Path == null)
                {
                    this._store.SelectedMessage.Path = "";
                }
                this._mailMessage = this._store.SelectedMessage;
                // An explicit folder name goes to _FolderName_bgWorker and leaves
                // _Mailbox_bgWorker untouched. Otherwise the mailbox name is reduced to one of
                // five standard names.
                if (FolderName != null)
                {
                    _FolderName_bgWorker = FolderName;
                }
                else
                {
                    // The selected message's own mailbox.
                    String tmpStr = this._store.SelectedMessage.Mailbox ?? "";
                    // Checked in a fixed order, so the first match wins: "INBOX/Sent" maps to
                    // INBOX, "Sent Items" maps to Sent, and a name matching none of the five, or
                    // an empty name, also maps to INBOX.
                    if (tmpStr.Contains("INBOX"))
                    {
                        _Mailbox_bgWorker = "INBOX";
                    }
                    else if (tmpStr.Contains("Trash"))
                    {
                        _Mailbox_bgWorker = "Trash";
                    }
                    else if (tmpStr.Contains("Sent"))
                    {
                        _Mailbox_bgWorker = "Sent";
                    }
                    else if (tmpStr.Contains("Junk"))
                    {
                        _Mailbox_bgWorker = "Junk";
                    }
                    else if (tmpStr.Contains("Drafts"))
                    {
                        _Mailbox_bgWorker = "Drafts";
                    }
                    else
                    {
                        _Mailbox_bgWorker = "INBOX";
                    }
                }
                
                // A selection made while a run is in progress starts no new run. It only updates
                // _mailMessage and the mailbox and folder fields, which that run reads when it
                // calls ShowMailContent.
                if (!_LoadSelectedMessageBgWorkerIsBusy)
                {
                    _LoadSelectedMessageBgWorkerIsBusy = true;
                    this.bgWorker.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Maps a view code to a flag preset: 0 sets every note flag, 1 the note editor, 2 the tag
        /// list, 3 and 4 both the attachments, 5 every MarkDown flag, 6 the MarkDown tag list and 7
        /// the MarkDown editor. Any other value leaves all flags as they were.
        /// </summary>
        public static void NeedRefreshIndex(int index)
        {
            switch (index)
            {
                case 0:
                    {
                        NeedRefreshAllRightNoteSpine();
                        break;
                    }
                case 1:
                    {
                        NeedRefreshHtmleditor();
                        break;
                    }
                case 2:
                    {
                        NeedRefreshTagListPanel();
                        break;
                    }
                case 3:
                    {
                        NeedRefreshAttachmentsList();
                        break;
                    }
                case 4:
                    {
                        NeedRefreshAttachmentsList();
                        break;
                    }
                case 5:
                    {
                        NeedRefreshAllRightMarkDownSpine();
                        break;
                    }
                case 6:
                    {
                        NeedRefreshMarkDownTagListPanel();
                        break;
                    }
                case 7:
                    {
                        NeedRefreshMarkDownEditor();
                        break;
                    }
                default:
                    {
                        break;
                    }

            }
        }

        /// <summary>
        /// Marks every part of the note view for reload: tags, title, body and attachments.
        /// </summary>
        public static void NeedRefreshAllRightNoteSpine()
        {
            _needRefreshTagListPanel = true;
            _needRefreshTxtTitle = true;
            _needRefreshHtmleditor = true;
            _needRefreshAttachmentsList = true;
        }
        public static void NeedRefreshAllRightMarkDownSpine()
        {
            _needRefreshMarkDownTagListPanel = true;
            _needRefreshMarkDownTxtTitle = true;
            _needRefreshMarkDownEditor = true;
        }
        /// <summary>
        /// Reloads the body and the title only, and turns the tag and attachment flags off.
        /// </summary>
        public static void NeedRefreshHtmleditor()
        {
            _needRefreshTagListPanel = false;
            _needRefreshTxtTitle = true;
            _needRefreshHtmleditor = true;
            _needRefreshAttachmentsList = false;
        }
        public static void NeedRefreshMarkDownEditor()
        {
            _needRefreshMarkDownTagListPanel = false;
            _needRefreshMarkDownTxtTitle = true;
            _needRefreshMarkDownEditor = true;
        }
        /// <summary>
        /// Reloads only the tag list and turns the title, body and attachment flags off.
        /// </summary>
        public static void NeedRefreshTagListPanel()
        {
            _needRefreshTagListPanel = true;
            _needRefreshTxtTitle = false;
            _needRefreshHtmleditor = false;
            _needRefreshAttachmentsList = false;
        }
        /// <summary>
        /// Unlike the note preset, this MarkDown preset also reloads the title, and it turns only
        /// the editor flag off.
        /// </summary>
        public static void NeedRefreshMarkDownTagListPanel()
        {
            _needRefreshMarkDownTagListPanel = true;
            _needRefreshMarkDownTxtTitle = true;
            _needRefreshMarkDownEditor = false;
        }
        /// <summary>
        /// Reloads only the attachment panel and turns the other three note flags off.
        /// </summary>
        public static void NeedRefreshAttachmentsList()
        {
            _needRefreshTagListPanel = false;
            _needRefreshTxtTitle = false;
            _needRefreshHtmleditor = false;
            _needRefreshAttachmentsList = true;
        }
        /// <summary>
        /// Clears all four note flags, so the next LoadSelectedNote redraws nothing except the
        /// theme color.
        /// </summary>
        public static void RefreshNoRightNoteSpine()
        {
            _needRefreshTagListPanel = false;
            _needRefreshTxtTitle = false;
            _needRefreshHtmleditor = false;
            _needRefreshAttachmentsList = false;
        }
        /// <summary>
        /// Loads the note in _noteInfo into the editable editor, driven by the refresh flags.
        /// Reloading the body needs _notesFolder to be set, and when a tag node is selected it also
        /// needs _noteInfo. Title, tags and attachments are each redrawn only if flagged, and the
        /// theme color is applied last.
        /// </summary>
        public void LoadSelectedNote()
        {
            this.noteHtmlEditor._isNote = true;
            if (_noteInfo != null)
            {
                // Subscribes this control to the note's changes and records the registration by
                // handler name.
                _noteInfo.PropertyChanged += NoteInfo_PropertyChanged;
                _noteInfo.PropertyChangedRegister("NoteInfo_PropertyChanged");
            }

            if (_needRefreshHtmleditor)
            {
                // When the note was reached through a tag node, _notesFolder is replaced by the
                // folder whose name equals the note's FolderName. If no folder matches, the
                // previous folder stays in place.
                if (MainWindow._isTagNodeSeleted == true)
                {
                    foreach (NotesFolder tmpNotesFolder in NoteView._AllNotesFoldersNode._NotesFolderList)
                    {
                        if (tmpNotesFolder._NotesFolderInfo._FolderName == _noteInfo.FolderName)
                        {
                            _notesFolder = tmpNotesFolder;
                            _notesFolderInfo = tmpNotesFolder._NotesFolderInfo;
                            break;
                        }
                    }
                }

                // OpenNoteContent returns the HTML and fills the image list and the two folder
                // paths through its ref parameters. These are then copied into the editor, so the
                // editor and the static fields describe the same note.
                this.noteHtmlEditor.BodyHtml = _notesFolder.OpenNoteContent(ref _noteInfo,
                    ref _noteImagesList, ref _noteFilesFolderPath, ref _noteImageFolderPath);

                this.noteHtmlEditor._noteImageFolderPath = _noteImageFolderPath;
                this.noteHtmlEditor._noteFilesFolderPath = _noteFilesFolderPath;
                this.noteHtmlEditor._noteImagesList = _noteImagesList;
                // Remaps the img sources now that the image list belongs to this note.
                RedirectImageSrc();
            }
            if (_needRefreshTxtTitle)
            {
                if (_noteInfo != null)
                {
                    this.TxtNoteTitle.Text = _noteInfo.Title;
                }
            }
            if (_needRefreshTagListPanel)
            {
                RefreshTagListPanel();
            }

            if (_needRefreshAttachmentsList)
            {
                RefreshNoteAttachments();
            }
            // Applied after every load, because the body set above comes with its own style.
            if (Facade._clientSettings.Theme == "Dark")
            {
                this.noteHtmlEditor._doc.body.style.setAttribute("background", "lightgray", 0);
            }
            else
            {
                this.noteHtmlEditor._doc.body.style.setAttribute("background", "white", 0);
            }
        }
        /// <summary>
        /// MarkDown counterpart of LoadSelectedNote, running synchronously. When a MarkDown tag
        /// node is selected, the folder is resolved from the note's FolderName, then text, title
        /// and tag list are refreshed according to their flags. The editor colors follow the theme.
        /// </summary>
        public void LoadSelectedMarkDown()
        {
            if (_markDownInfo != null)
            {
                _markDownInfo.PropertyChanged += MarkDownInfo_PropertyChanged;
                _markDownInfo.PropertyChangedRegister("MarkDownInfo_PropertyChanged");
            }

            if (_needRefreshMarkDownEditor)
            {
                if (MainWindow._isMarkDownTagNodeSeleted == true)
                {
                    foreach (MarkDownsFolder tmpMarkDownsFolder in MarkDownView._AllMarkDownsFoldersNode._MarkDownsFolderList)
                    {
                        if (tmpMarkDownsFolder._MarkDownsFolderInfo._FolderName == _markDownInfo.FolderName)
                        {
                            _markDownsFolder = tmpMarkDownsFolder;
                            _markDownsFolderInfo = tmpMarkDownsFolder._MarkDownsFolderInfo;
                            break;
                        }
                    }
                }

                // OpenMarkDownContent returns the text and fills both folder paths through its ref
                // parameters; there is no image list step here.
                this.markDownEditor.Text = _markDownsFolder.OpenMarkDownContent(ref _markDownInfo,
                     ref _markDownFilesFolderPath, ref _markDownImageFolderPath);

            }
            if (_needRefreshMarkDownTxtTitle)
            {
                if (_markDownInfo != null)
                {
                    this.TxtMarkDownTitle.Text = _markDownInfo.Title;
                }
            }
            if (_needRefreshMarkDownTagListPanel)
            {
                RefreshMarkDownTagListPanel();
            }
            // Under the Dark theme the editor control gets a light gray background and a gray
            // editing surface; any other theme gets white and light gray.
            if (Facade._clientSettings.Theme == "Dark")
            {
                this.markDownEditor.ThemeDark = true;
                ((System.Windows.Controls.Control)this.markDownEditor._editor).Background = System.Windows.Media.Brushes.LightGray;
                this.markDownEditor._editor.EditorBackground = System.Windows.Media.Brushes.Gray;
            }
            else
            {
                this.markDownEditor.ThemeDark = false;
                ((System.Windows.Controls.Control)this.markDownEditor._editor).Background = System.Windows.Media.Brushes.White;
                this.markDownEditor._editor.EditorBackground = System.Windows.Media.Brushes.LightGray;
            }
        }
        /// <summary>
        /// Synchronous variant of LoadSelectedNote, run on the caller's thread. It subscribes to
        /// the note only when no handler is registered under "NoteInfo_PropertyChanged", and it
        /// sets no theme color.
        /// </summary>
        public void LoadSelectedNoteSync()
        {
            this.noteHtmlEditor._isNote = true;
            if ((_noteInfo != null) && (_noteInfo.PropertyChangedISEmpty("NoteInfo_PropertyChanged") == true))
            {
                _noteInfo.PropertyChanged += NoteInfo_PropertyChanged;
                _noteInfo.PropertyChangedRegister("NoteInfo_PropertyChanged");
            }

            if (_needRefreshHtmleditor)
            {
                // With a folder node selected, _notesFolder already belongs to the note and is
                // used as it is; with a tag node selected, the owning folder is found by name
                // first.
                if (MainWindow._isTagNodeSeleted == false)
                {
                    this.noteHtmlEditor.BodyHtml = _notesFolder.OpenNoteContent(ref _noteInfo,
                        ref _noteImagesList, 
                        ref _noteFilesFolderPath, 
                        ref _noteImageFolderPath);
                    this.noteHtmlEditor._noteImageFolderPath = _noteImageFolderPath;
                    this.noteHtmlEditor._noteFilesFolderPath = _noteFilesFolderPath;
                    this.noteHtmlEditor._noteImagesList = _noteImagesList;
                }
                else
                {
                    foreach (NotesFolder tmpNotesFolder in NoteView._AllNotesFoldersNode._NotesFolderList)
                    {
                        if (tmpNotesFolder._NotesFolderInfo._FolderName == _noteInfo.FolderName)
                        {
                            _notesFolder = tmpNotesFolder;
                            _notesFolderInfo = tmpNotesFolder._NotesFolderInfo;
                            break;
                        }
                    }
                }

                // Opens the note with _notesFolder as it stands after the branch above and hands
                // images and paths to the editor before remapping sources.
                this.noteHtmlEditor.BodyHtml = _notesFolder.OpenNoteContent(ref _noteInfo,
                    ref _noteImagesList, ref _noteFilesFolderPath, ref _noteImageFolderPath);

                this.noteHtmlEditor._noteImageFolderPath = _noteImageFolderPath;
                this.noteHtmlEditor._noteFilesFolderPath = _noteFilesFolderPath;
                this.noteHtmlEditor._noteImagesList = _noteImagesList;
                RedirectImageSrc();
            }
            // No null check here, so a set title flag needs _noteInfo to be non-null.
            if (_needRefreshTxtTitle)
            {
                this.TxtNoteTitle.Text = _noteInfo.Title;
            }
            if (_needRefreshTagListPanel)
            {
                RefreshTagListPanel();
            }
            if (_needRefreshAttachmentsList)
            {
                RefreshNoteAttachments();
            }
        }
        /// <summary>
        /// Brings TagListPanel in line with the '|' separated Tags of the note. With no note or an
        /// empty Tags string the panel is emptied; null Tags leave the panel untouched. Only one
        /// pass runs per call: if the panel has fewer items than split entries, missing tags are
        /// added; otherwise items whose text is not among the entries are removed.
        /// </summary>
        public void RefreshTagListPanel()
        {
            if ((_noteInfo == null) || (_noteInfo.Tags == ""))
            {
                this.TagListPanel.Children.Clear();
            }
            if (_noteInfo != null)
            {
                if (_noteInfo.Tags != null)
                {
                    if (_noteInfo.Tags != "")
                    {
                        // Split keeps empty entries, so "a|b|" gives three entries: "a", "b" and
                        // an empty one. The entry count decides which pass runs.
                        String[] tags = _noteInfo.Tags.Split('|');
                        if (tags.Length > 0)
                        {
                            bool bIsAddNew = false;
                            // Example: with Tags "a|b|c" and a panel showing [a], 1 is less than
                            // 3, so b and c are added. With Tags "a|b" and a panel showing [a, b,
                            // c], 3 is not less than 2, so c is removed.
                            if (this.TagListPanel.Children.Count < tags.Length)
                            {
                                bIsAddNew = true;
                            }

                            if (bIsAddNew == true)
                            {
                                foreach (String tag in tags)
                                {
                                    // Blank entries are skipped. The duplicate test and the new
                                    // item use the entry as it is, so " a" and "a" count as
                                    // different tags.
                                    if (tag.Trim() != "")
                                    {
                                        TagListItem tagListItem = new TagListItem();
                                        tagListItem.TagText(tag.Trim(), ref _noteInfo);
                                        bool bIsAlreadyInList = false;
                                        foreach (Control tmpTagListItem in this.TagListPanel.Children)
                                        {
                                            if (((TagListItem)tmpTagListItem)._tagText == tag)
                                            {
                                                bIsAlreadyInList = true;
                                                break;
                                            }
                                        }
                                        if (bIsAlreadyInList == false)
                                        {
                                            TagListItem DelTagListItem = new TagListItem();
                                            DelTagListItem.TagText(tag, ref _noteInfo);
                                            this.TagListPanel.Children.Add(DelTagListItem);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                //删除重复的
                                List<Control> tmpRemoveList = new List<Control>();
                                // Items to remove are collected first and removed afterwards,
                                // because removing children while enumerating the same collection
                                // would invalidate the loop.
                                foreach (Control ctr in this.TagListPanel.Children)
                                {
                                    bool bIsInTagList = false;
                                    TagListItem tagItem = (TagListItem)ctr;
                                    foreach (String tag in tags)
                                    {
                                        if (tag == tagItem._tagText)
                                        {
                                            bIsInTagList = true;
                                            break;
                                        }
                                    }
                                    if (bIsInTagList == false)
                                    {
                                        tmpRemoveList.Add(ctr);
                                    }
                                }
                                foreach (Control ctr in tmpRemoveList)
                                {
                                    this.TagListPanel.Children.Remove(ctr);
                                }
                            }
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Same reconciliation as RefreshTagListPanel, applied to MarkDownTagListPanel and
        /// _markDownInfo.Tags. For example, Tags "x|y" with a panel showing [x] adds y, and Tags
        /// "x" with a panel showing [x, y] removes y.
        /// </summary>
        public void RefreshMarkDownTagListPanel()
        {
            if ((_markDownInfo == null) || (_markDownInfo.Tags == ""))
            {
                this.MarkDownTagListPanel.Children.Clear();
            }
            if (_markDownInfo != null)
            {
                if (_markDownInfo.Tags != null)
                {
                    if (_markDownInfo.Tags != "")
                    {
                        String[] tags = _markDownInfo.Tags.Split('|');
                        if (tags.Length > 0)
                        {
                            bool bIsAddNew = false;
                            if (this.MarkDownTagListPanel.Children.Count < tags.Length)
                            {
                                bIsAddNew = true;
                            }

                            if (bIsAddNew == true)
                            {
                                foreach (String tag in tags)
                                {
                                    if (tag.Trim() != "")
                                    {
                                        MarkDownTagListItem tagListItem = new MarkDownTagListItem();
                                        tagListItem.TagText(tag.Trim(), ref _markDownInfo);
                                        bool bIsAlreadyInList = false;
                                        foreach (Control tmpTagListItem in this.MarkDownTagListPanel.Children)
                                        {
                                            if (((MarkDownTagListItem)tmpTagListItem)._tagText == tag)
                                            {
                                                bIsAlreadyInList = true;
                                                break;
                                            }
                                        }
                                        if (bIsAlreadyInList == false)
                                        {
                                            MarkDownTagListItem DelTagListItem = new MarkDownTagListItem();
                                            DelTagListItem.TagText(tag, ref _markDownInfo);
                                            this.MarkDownTagListPanel.Children.Add(DelTagListItem);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                //删除重复的
                                List<Control> tmpRemoveList = new List<Control>();
                                foreach (Control ctr in this.MarkDownTagListPanel.Children)
                                {
                                    bool bIsInTagList = false;
                                    MarkDownTagListItem tagItem = (MarkDownTagListItem)ctr;
                                    foreach (String tag in tags)
                                    {
                                        if (tag == tagItem._tagText)
                                        {
                                            bIsInTagList = true;
                                            break;
                                        }
                                    }
                                    if (bIsInTagList == false)
                                    {
                                        tmpRemoveList.Add(ctr);
                                    }
                                }
                                foreach (Control ctr in tmpRemoveList)
                                {
                                    this.MarkDownTagListPanel.Children.Remove(ctr);
                                }
                            }
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Applies a single tag edit to the panel without a full rebuild: when adding, _tagText is
        /// appended unless an item with that text exists; when removing, the first item with that
        /// text is taken out.
        /// </summary>
        public void TagTextChanged()
        {
            if (_isAddTagText == true)
            {
                TagListItem tagListItem = new TagListItem();
                tagListItem.TagText(_tagText, ref _noteInfo);
                bool bIsAlreadyInList = false;
                foreach (Control tmpTagListItem in this.TagListPanel.Children)
                {
                    if (((TagListItem)tmpTagListItem)._tagText == _tagText)
                    {
                        bIsAlreadyInList = true;
                        break;
                    }
                }
                if (bIsAlreadyInList == false)
                {
                    this.TagListPanel.Children.Add(tagListItem);
                }
            }
            else
            {
                // The loop stops right after the removal, because the Children collection has just
                // changed while being enumerated.
                foreach(Control tmpTagListItem in this.TagListPanel.Children)
                {
                    if (((TagListItem)tmpTagListItem)._tagText == _tagText)
                    {
                        this.TagListPanel.Children.Remove(tmpTagListItem);
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Keeps AttachmentsListPanel in line with the files in the note's directory, which is the
        /// folder path joined with the note's Id. When the note changes, the panel is emptied
        /// first. Then, as with tags, the panel grows by missing files when it has fewer items than
        /// files, and drops items with no matching file otherwise. If the directory does not exist,
        /// nothing else changes.
        /// </summary>
        public void RefreshNoteAttachments()
        {
            // Example: the panel shows x.pdf for note A and note B is selected. The panel is
            // cleared; if B's directory holds y.doc, 0 is less than 1, so y.doc is added.
            if ((attUse_NoteInfo != null && attUse_NoteInfo != _noteInfo) ||
                (attUse_NoteInfo == null))
            {
                attUse_NoteInfo = _noteInfo;
                this.AttachmentsListPanel.Children.Clear();
            }
            bool bIsAddNew = false;
            // Returns after the reset step, so a null note leaves the panel emptied and
            // attUse_NoteInfo set to null.
            if (_noteInfo == null)
            {
                return;
            }

            String NoteInfoPath = System.IO.Path.Combine(_notesFolderInfo._FolderPath, _noteInfo.Id);

            if (System.IO.Directory.Exists(NoteInfoPath))
            {
                DirectoryInfo di = new DirectoryInfo(NoteInfoPath);
                FileInfo[] fiArr = di.GetFiles();

                // An empty directory clears the panel; the removal pass then has nothing to check.
                if (fiArr.Length == 0)
                {
                    this.AttachmentsListPanel.Children.Clear();
                }
                if (this.AttachmentsListPanel.Children.Count < fiArr.Length)
                {
                    bIsAddNew = true;
                }

                if (bIsAddNew == true)
                {
                    foreach (FileInfo tmpFI in fiArr)
                    {
                        bool bIsAlreadyInList = false;
                        foreach (Control tmpAttachmentListItem in this.AttachmentsListPanel.Children)
                        {
                            if (((AttachmentListItem)tmpAttachmentListItem)._fileName == tmpFI.Name)
                            {
                                bIsAlreadyInList = true;
                                break;
                            }
                        }
                        if (bIsAlreadyInList == false)
                        {

                            String tmpAttFullName = System.IO.Path.Combine(NoteInfoPath, tmpFI.Name);
                            if (System.IO.File.Exists(tmpAttFullName))
                            {
                                // Files are listed only when GetAttachmentIcons returns an icon,
                                // so a file whose system icon lookup throws is left out of the
                                // panel.
                                if (GetAttachmentIcons(tmpAttFullName) != null)
                                {
                                    AttachmentListItem attListItem = new AttachmentListItem();
                                    attListItem.ShowListItem(tmpAttFullName);
                                    this.AttachmentsListPanel.Children.Add(attListItem);
                                }
                            }
                        }
                    }
                }
                else
                {
                    //删除重复的
                    List<Control> tmpRemoveList = new List<Control>();
                    // Removal compares file names only; an item whose file was deleted from the
                    // directory is dropped.
                    foreach (Control attListItem in this.AttachmentsListPanel.Children)
                    {
                        bool bIsInAttList = false;
                        AttachmentListItem tmpAttListItem = (AttachmentListItem)attListItem;
                        foreach (FileInfo tmpFI in fiArr)
                        {
                            if (tmpFI.Name == tmpAttListItem._fileName)
                            {
                                bIsInAttList = true;
                                break;
                            }
                        }
                        if (bIsInAttList == false)
                        {
                            tmpRemoveList.Add(attListItem);
                        }
                    }
                    foreach (Control ctr in tmpRemoveList)
                    {
                        this.AttachmentsListPanel.Children.Remove(ctr);
                    }
                }
            }
        }
        private MessageStore _store;

        /// <summary>
        /// Rewrites each img src from a bare file name to the full path of the matching entry in
        /// _noteImagesList, so the editor can display the images. It ensures both note folders
        /// exist before each image. _redirecting makes a nested call return at once.
        /// </summary>
        public void RedirectImageSrc()
        {
            if (_redirecting == false)
            {
                _redirecting = true;
                foreach (mshtml.IHTMLImgElement elementImg in this.noteHtmlEditor._doc.images)
                {
                    if (!Directory.Exists(_noteFilesFolderPath))
                    {
                        Directory.CreateDirectory(_noteFilesFolderPath);
                    }
                    if (!Directory.Exists(_noteImageFolderPath))
                    {
                        Directory.CreateDirectory(_noteImageFolderPath);
                    }

                    String newSrc = elementImg.src;
                    newSrc = newSrc.Replace("file:///", "");
                    newSrc = newSrc.Replace("/", "\\");
                    newSrc = newSrc.Replace("%20", " ");
                    newSrc = newSrc.Replace("about:", "");

                    // Errors while assigning src are swallowed, so a single failing image does not
                    // stop the loop over the remaining images.
                    try
                    {
                        foreach (String tmpStr in _noteImagesList)
                        {
                            if (System.IO.Path.GetFileName(tmpStr) == newSrc)
                            {
                                elementImg.src = tmpStr;
                            }
                        }

                    }
                    catch (Exception)
                    {

                    }
                }
                _redirecting = false;
            }
        }

        /// <summary>
        /// Re-entrancy guard shared by RedirectImageSrc and UnRedirectImageSrc; while either is
        /// running, the other returns without doing anything.
        /// </summary>
        bool _redirecting = false;
        /// <summary>
        /// Reverse of RedirectImageSrc: a src that normalizes to an existing file whose full path
        /// appears exactly in _noteImagesList is cut back to its bare file name. SaveNote runs this
        /// before writing, so the stored HTML keeps short names.
        /// </summary>
        public void UnRedirectImageSrc()
        {
            if (_redirecting == false)
            {
                _redirecting = true;
                foreach (mshtml.IHTMLImgElement elementImg in this.noteHtmlEditor._doc.images)
                {
                    if (!Directory.Exists(_noteFilesFolderPath))
                    {
                        Directory.CreateDirectory(_noteFilesFolderPath);
                    }
                    if (!Directory.Exists(_noteImageFolderPath))
                    {
                        Directory.CreateDirectory(_noteImageFolderPath);
                    }

                    String newSrc = elementImg.src;
                    newSrc = newSrc.Replace("file:///", "");
                    newSrc = newSrc.Replace("/", "\\");
                    newSrc = newSrc.Replace("%20", " ");
                    newSrc = newSrc.Replace("about:", "");

                    if (File.Exists(newSrc))
                    {
                        FileInfo tmpFileInfo = new FileInfo(newSrc);
                        foreach (String tmpStr in _noteImagesList)
                        {
                            if (tmpStr == newSrc)
                            {
                                elementImg.src = System.IO.Path.GetFileName(newSrc);
                            }
                        }

                    }
                }
                _redirecting = false;
            }
        }
        /// <summary>
        /// Creates an empty note in the current folder, saves it, and then reloads the note list
        /// and the view on it. This is refused with a message box while a tag node is selected,
        /// because a tag node has no folder to create the note in.
        /// </summary>
        public void NewNote()
        {
            if (MainWindow._isTagNodeSeleted == false)
            {
                _noteInfo = _notesFolder.CreateNewNote();

                this.TxtNoteTitle.Text = "";
                // The new body is a page holding one empty font element of size 5, so typing
                // starts in that font.
                this.noteHtmlEditor.BodyHtml = "<html><body><font size=5 face=微软雅黑></font></body></html>";
                _notesFolder.SaveNotesFolder();

                SaveNote();

                if (Facade._clientSettings.Theme == "Dark")
                {
                    this.noteHtmlEditor._doc.body.style.setAttribute("background", "lightgray", 0);
                }
                // Sets every note flag, lets the note list reload and focus the current index,
                // then sets the flags again before ShowNoteContent queues the load of the new
                // note.
                RightSpine.NeedRefreshAllRightNoteSpine();

                MainWindow._MainWindow.noteList.LoadNotesFolderNoteInfo();
                MainWindow._MainWindow.noteList._CurrTagNodeNoteInfoIndex = MainWindow._MainWindow.noteList._CurrNoteInfoIndex;
                MainWindow._MainWindow.noteList._focuseCurrNoteInfoPos = true;
                RightSpine.NeedRefreshAllRightNoteSpine();

                this.ShowNoteContent();
                MainWindow._MainWindow.noteView.noteTreeView.InvalidateVisual();
            }
            else
            {
                System.Windows.MessageBox.Show("不能在笔记标签下创建新笔记！", "SelteRex Desktop Client",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
        }
        /// <summary>
        /// Saves the current note. With a note loaded, image sources are cut back to bare names for
        /// the write and remapped afterwards. With none loaded, it tries to create one in the
        /// selected note subfolder and save that instead.
        /// </summary>
        public void SaveNote()
        {
            if (_noteInfo != null)
            {
                // Under the Dark theme the body background is switched to white for the write and
                // back to light gray afterwards, so the light gray is not on the body while it is
                // saved.
                if (Facade._clientSettings.Theme == "Dark")
                {
                    this.noteHtmlEditor._doc.body.style.setAttribute("background", "white", 0);
                }
                // The order matters: stripping the sources, then saving, then remapping keeps bare
                // names in the stored HTML and full paths in the editor.
                UnRedirectImageSrc();
                _notesFolder.SaveNoteContent(_noteInfo, this.noteHtmlEditor.BodyHtml);
                RedirectImageSrc();
                this.noteHtmlEditor.ReadOnly = false;

                if (Facade._clientSettings.Theme == "Dark")
                {
                    this.noteHtmlEditor._doc.body.style.setAttribute("background", "lightgray", 0);
                }
            }
            else
            {
                // Any exception in this block, such as no selected node or a header Tag that is
                // not a NotesFolderNode, ends in a message box asking the user to select or create
                // a note subfolder.
                try
                {
                    TreeNodeExt tmpTreeNodeExt = MainWindow._MainWindow.noteView.GetSelectedNotesViewNode();
                    // A note is created only when the selected node's Name is "NotesSubFolder". It
                    // takes the text in the title box and the current _tagText.
                    if ((NotesFolderNode)tmpTreeNodeExt._TreeNodeHeader.Tag != null &&
                        (MainWindow._MainWindow.noteView.GetSelectedNotesViewNode().Name == "NotesSubFolder"))
                    {
                        _noteInfo = _notesFolder.CreateNewNote();
                        _noteInfo._title = TxtNoteTitle.Text;
                        _noteInfo._tags = _tagText;

                        _notesFolder.SaveNotesFolder();

                        // The recursive call now finds _noteInfo set and takes the normal save
                        // path.
                        SaveNote();
                        RightSpine.NeedRefreshAllRightNoteSpine();

                        MainWindow._MainWindow.noteList.LoadNotesFolderNoteInfo();
                        MainWindow._MainWindow.noteList._CurrTagNodeNoteInfoIndex = MainWindow._MainWindow.noteList._CurrNoteInfoIndex;
                        MainWindow._MainWindow.noteList._focuseCurrNoteInfoPos = true;
                        RightSpine.NeedRefreshAllRightNoteSpine();

                        this.ShowNoteContent();
                        MainWindow._MainWindow.noteView.noteTreeView.InvalidateVisual();
                    }
                }
                catch (Exception)
                {
                    System.Windows.MessageBox.Show("请选择一个笔记子文件夹,\r\n保存笔记。" +
                        "\r\n如果没有笔记子文件夹,\r\n新建一个文件夹，并选择它,\r\n保存笔记。", "SelteRex Desktop Client",
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    return;
                }
            }
        }
        /// <summary>
        /// Rebuilds the folder's store entry for the current note, saves the folder, and reloads
        /// the note list focused on the current position.
        /// </summary>
        public void Rebuild_Save_NoteInfo()
        {
            _notesFolder.RebuildNotesStore(_noteInfo);
            _notesFolder.SaveNotesFolder();
            MainWindow._MainWindow.noteList._focuseCurrNoteInfoPos = true;
            MainWindow._MainWindow.noteList.LoadNotesFolderNoteInfo();
        }
        /// <summary>
        /// Returns null instead of throwing when the system icon cannot be read;
        /// RefreshNoteAttachments uses that null to leave a file out of the panel.
        /// </summary>
        private System.Drawing.Bitmap GetAttachmentIcons(String fileName)
        {
            try
            {
                return NativeMethods.GetSystemIcon(fileName);
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Reacts to changes on the loaded note. A Tags change updates the tag tree and reselects
        /// the tag node or the owning folder node before saving. A HasAttachments change rebuilds
        /// and saves the store entry, then marks attachments for reload. Title and RedFlag changes
        /// only refresh the note list.
        /// </summary>
        public void NoteInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Tags")
            {
                String selectedTagText = "";
                // The selected tag's text is read only when a tag node is selected; otherwise it
                // stays empty and the tag node search below stops at once.
                if (MainWindow._isTagNodeSeleted == true)
                {
                    selectedTagText = MainWindow._MainWindow.noteView.GetSelectedNotesViewNodeText();
                }

                // _isAddTagText tells the tag tree whether _tagText was added to the note or
                // removed from it.
                if (_isAddTagText == true)
                {
                    NoteView._AllTagsNode.NoteTagTextChangedProcess(_tagText, _noteInfo, true);
                }
                else
                {
                    NoteView._AllTagsNode.NoteTagTextChangedProcess(_tagText, _noteInfo, false);
                }
                
                TreeNodeExt nodeExt = null;
                foreach (TagNode tmpTagNode in NoteView._AllTagsNode.TagNodeList)
                {
                    if (selectedTagText == "")
                        break;
                    // On a match the tag node is reselected and the tag view index follows the
                    // current note. The store is rebuilt and saved, and the flags are chosen: a
                    // removal refreshes the whole note view, while an addition refreshes only the
                    // tag list. Then the tree and the list are reloaded.
                    if (tmpTagNode._tagText == selectedTagText)
                    {
                        nodeExt = tmpTagNode._Node;
                        if (nodeExt != null)
                        {
                            nodeExt.IsSelected = true;
                            if (MainWindow._isTagNodeSeleted == true)
                            {
                                MainWindow._MainWindow.noteList._CurrTagNodeNoteInfoIndex = MainWindow._MainWindow.noteList._CurrNoteInfoIndex;
                            }
                            MainWindow._MainWindow.noteList._focuseCurrNoteInfoPos = true;

                            _notesFolder.RebuildNotesStore(_noteInfo);
                            _notesFolder.SaveNotesFolder();
                            if (_isAddTagText == false)
                            {
                                RightSpine.NeedRefreshAllRightNoteSpine();
                            }
                            else
                            {
                                RightSpine.NeedRefreshTagListPanel();
                            }

                            RefreshTagListPanel();
                            MainWindow._MainWindow.noteView.NoteView_Reload();
                            MainWindow._MainWindow.noteList.LoadNotesFolderNoteInfo_Ext();

                            break;
                        }
                    }
                }

                // Reached when no tag node is selected, when no tag node carries the selected
                // text, or when the matching node has no tree node. The folder node whose name
                // equals the note's FolderName is selected instead.
                if (nodeExt == null)
                {
                    foreach (NotesFolderNode tmpFolderNode in NoteView._AllNotesFoldersNode.NotesFolderNodeList)
                    {
                        if (_noteInfo != null)
                        {
                            if (tmpFolderNode._NotesFolderInfo._FolderName == _noteInfo.FolderName)
                            {
                                nodeExt = tmpFolderNode._Node;
                                // tmpNoteInfo holds the reference taken before nodeExt.IsSelected
                                // is set, and that reference is what ProcessTreeNodeClick
                                // receives.
                                NoteInfo tmpNoteInfo = _noteInfo;
                                _notesFolder.RebuildNotesStore(_noteInfo);
                                _notesFolder.SaveNotesFolder();
                                nodeExt.IsSelected = true;
                                MainWindow._MainWindow.noteView.ProcessTreeNodeClick(tmpNoteInfo, 2);
                                MainWindow._MainWindow.noteList.LoadNotesFolderNoteInfo_Ext();

                                break;
                            }
                        }
                    }
                }
                // Every Tags change ends in a full SaveNote, including the image source round
                // trip.
                SaveNote();
            }
            // The tag panel is refreshed through the main window's rightSpine instance, and the
            // store entry is rebuilt only when a note is loaded, while the folder is saved either
            // way. Attachments are then marked for reload.
            if (e.PropertyName == "HasAttachments")
            {
                MainWindow._MainWindow.noteList._focuseCurrNoteInfoPos = true;
                MainWindow._MainWindow.noteList._CurrTagNodeNoteInfoIndex = MainWindow._MainWindow.noteList._CurrNoteInfoIndex;
                MainWindow._MainWindow.rightSpine.RefreshTagListPanel();
                if (_noteInfo != null)
                {
                    _notesFolder.RebuildNotesStore(_noteInfo);
                }
                _notesFolder.SaveNotesFolder();
                NeedRefreshAttachmentsList();

                MainWindow._MainWindow.noteList.LoadNotesFolderNoteInfo_Ext();
            }
            if (e.PropertyName == "Title")
            {
                MainWindow._MainWindow.noteList.LoadNotesFolderNoteInfo_Ext();
            }
            if (e.PropertyName == "RedFlag")
            {
                MainWindow._MainWindow.noteList.LoadNotesFolderNoteInfo_Ext();
            }
        }
        /// <summary>
        /// MarkDown counterpart of NoteInfo_PropertyChanged for Tags, Title and RedFlag changes.
        /// Each time it saves the store, it also writes the editor text with SaveMarkDownContent. A
        /// Tags change ends in SaveMarkDown.
        /// </summary>
        public void MarkDownInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Tags")
            {
                String selectedTagText = "";
                if (MainWindow._isMarkDownTagNodeSeleted == true)
                {
                    selectedTagText = MainWindow._MainWindow.markDownView.GetSelectedMarkDownsViewNodeText();
                }

                if (_isAddMarkDownTagText == true)
                {
                    MarkDownView._AllMarkDownTagsNode.MarkDownTagTextChangedProcess(_markDownTagText, _markDownInfo, true);
                }
                else
                {
                    MarkDownView._AllMarkDownTagsNode.MarkDownTagTextChangedProcess(_markDownTagText, _markDownInfo, false);
                }
                TreeNodeExt nodeMarkDownExt = null;
                foreach (MarkDownTagNode tmpMarkDownTagNode in MarkDownView._AllMarkDownTagsNode._markDownTagNodeList)
                {
                    if (selectedTagText == "")
                        break;
                    if (tmpMarkDownTagNode._tagText == selectedTagText)
                    {
                        nodeMarkDownExt = tmpMarkDownTagNode._Node;
                        if (nodeMarkDownExt != null)
                        {
                            nodeMarkDownExt.IsSelected = true;
                            // The MarkDown tag view index follows the current index only while a
                            // MarkDown tag node is selected; the focus flag is set in either case.
                            if (MainWindow._isMarkDownTagNodeSeleted == true)
                            {
                                MainWindow._MainWindow.markDownList._CurrTagNodeMarkDownInfoIndex = MainWindow._MainWindow.markDownList._CurrMarkDownInfoIndex;
                            }
                            MainWindow._MainWindow.markDownList._focuseCurrMarkDownInfoPos = true;

                            _markDownsFolder.RebuildMarkDownsStore(_markDownInfo);
                            _markDownsFolder.SaveMarkDownsFolder();
                            _markDownsFolder.SaveMarkDownContent(_markDownInfo, this.markDownEditor.Text);

                            // As with notes, a removed tag refreshes the whole MarkDown view and
                            // an added tag refreshes only its tag list.
                            if (_isAddMarkDownTagText == false)
                            {
                                RightSpine.NeedRefreshAllRightMarkDownSpine();
                            }
                            else
                            {
                                RightSpine.NeedRefreshMarkDownTagListPanel();
                            }

                            RefreshMarkDownTagListPanel();
                            MainWindow._MainWindow.markDownView.MarkDownView_Reload();
                            MainWindow._MainWindow.markDownList.LoadMarkDownsFolderMarkDownInfo_Ext();

                            break;
                        }
                    }
                }

                // Falls back to the folder node named by the note's FolderName when no MarkDown
                // tag node matched, with the reference captured in tmpMrkDownInfo before the node
                // is selected.
                if (nodeMarkDownExt == null)
                {
                    foreach (MarkDownsFolderNode tmpMarkDownsFolderNode in MarkDownView._AllMarkDownsFoldersNode.MarkDownsFolderNodeList)
                    {
                        if (_markDownInfo != null)
                        {
                            if (tmpMarkDownsFolderNode._MarkDownsFolderInfo._FolderName == _markDownInfo.FolderName)
                            {
                                nodeMarkDownExt = tmpMarkDownsFolderNode._Node;
                                MarkDownInfo tmpMrkDownInfo = _markDownInfo;
                                _markDownsFolder.RebuildMarkDownsStore(_markDownInfo);
                                _markDownsFolder.SaveMarkDownsFolder();
                                nodeMarkDownExt.IsSelected = true;
                                _markDownsFolder.SaveMarkDownContent(_markDownInfo, this.markDownEditor.Text);
                                MainWindow._MainWindow.markDownView.ProcessTreeNodeClick(tmpMrkDownInfo, 6);
                                MainWindow._MainWindow.markDownList.LoadMarkDownsFolderMarkDownInfo_Ext();

                                break;
                            }
                        }
                    }
                }
                SaveMarkDown();
            }
            if (e.PropertyName == "Title")
            {
                MainWindow._MainWindow.markDownList.LoadMarkDownsFolderMarkDownInfo_Ext();
            }
            if (e.PropertyName == "RedFlag")
            {
                MainWindow._MainWindow.markDownList.LoadMarkDownsFolderMarkDownInfo_Ext();
            }
        }
        /// <summary>
        /// Creates a MarkDown note in _markDownsFolder with the given text, saves it, and moves the
        /// list and the view to it. This is refused with a message box while a MarkDown tag node is
        /// selected.
        /// </summary>
        public void NewMarkDown(String text = "")
        {
            if (MainWindow._isMarkDownTagNodeSeleted == false)
            {
                _markDownInfo = null;
                _markDownInfo = _markDownsFolder.CreateNewMarkDown();
                // A single space is a marker: it clears the title box and leaves the new note's
                // title and tags as CreateNewMarkDown set them. Any other text, including the
                // default empty string, copies the title box and _markDownTagText into the note.
                if (text != " ")
                {
                    _markDownInfo._title = TxtMarkDownTitle.Text;
                    _markDownInfo._tags = _markDownTagText;
                }
                else
                {
                    TxtMarkDownTitle.Text = "";
                }
                this.markDownEditor.Text = text;
                // _markDownInfo is set at this point, so SaveMarkDown stores the content and the
                // folder instead of creating another note.
                SaveMarkDown();
                RightSpine.NeedRefreshAllRightMarkDownSpine();

                MainWindow._MainWindow.markDownList.LoadMarkDownsFolderMarkDownInfo();
                this.ShowMarkDownContent();
                // The list index is looked up again for the new note after the reload, and the tag
                // view index and focus follow it.
                MainWindow._MainWindow.markDownList._CurrMarkDownInfoIndex = MainWindow._MainWindow.markDownList.GotoMarkDownInfoIndex(_markDownInfo);
                MainWindow._MainWindow.markDownList._CurrTagNodeMarkDownInfoIndex = MainWindow._MainWindow.markDownList._CurrMarkDownInfoIndex;
                MainWindow._MainWindow.markDownList._focuseCurrMarkDownInfoPos = true;
                RightSpine.NeedRefreshAllRightMarkDownSpine();
                MainWindow._MainWindow.markDownView.markDownTreeView.InvalidateVisual();
                MainWindow._MainWindow.markDownList.markDownListView.InvalidateVisual();
            }
            else
            {
                System.Windows.MessageBox.Show("不能在MarkDown笔记标签下创建新笔记！", "SelteRex Desktop Client",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
        }
        /// <summary>
        /// Stores the title box and the editor text for the loaded MarkDown note and saves the
        /// folder. With no note loaded, it switches _markDownsFolder to the selected subfolder and
        /// calls NewMarkDown with the current text, so unsaved text becomes a new MarkDown note.
        /// </summary>
        public void SaveMarkDown()
        {
            if (_markDownInfo != null)
            {
                _markDownInfo._title = TxtMarkDownTitle.Text;
                _markDownsFolder.SaveMarkDownContent(_markDownInfo, this.markDownEditor.Text);
                _markDownsFolder.SaveMarkDownsFolder();
            }
            else
            {
                try
                {
                    TreeNodeExt tmpTreeNodeExt = MainWindow._MainWindow.markDownView.GetSelectedMarkDownsViewNode();
                    // The header Tag is cast before the check, so a node whose Tag is not a
                    // MarkDownsFolderNode, or no selected node at all, throws. The catch below
                    // then shows the hint to select a subfolder.
                    MarkDownsFolderNode tmpMarkDownsFolderNode = (MarkDownsFolderNode)tmpTreeNodeExt._TreeNodeHeader.Tag;
                    if (tmpMarkDownsFolderNode != null &&
                        (MainWindow._MainWindow.markDownView.GetSelectedMarkDownsViewNode().Name == "MarkDownsSubFolder"))
                    {
                        String tmpText = this.markDownEditor.Text;
                        _markDownsFolder = tmpMarkDownsFolderNode._MarkDownsFolder;
                        NewMarkDown(tmpText);
                    }
                }
                catch (Exception)
                {
                    System.Windows.MessageBox.Show("请选择一个MarkDown笔记子文件夹,\r\n保存MarkDown笔记。" +
                        "\r\n如果没有MarkDown笔记子文件夹,\r\n新建一个文件夹，并选择它,\r\n保存MarkDown笔记。", "SelteRex Desktop Client",
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    return;
                }
            }
        }
        private void TimerDoWork_Tick(object sender, EventArgs e)
        {
        }
        //下载邮件
        public void DownloadMailMessage(List<MailMessage> newMailMessages)
        {
            // Nothing happens for an empty list. Each header is fetched from the current account's
            // INBOX, its embedded parts are stored under the account folder named by the message
            // id, and its attachments are stored in a folder keyed by the account's e-mail
            // address. Files already on disk are not written again.
            if (newMailMessages.Count == 0)
            {
                return;
            }
            AccountSettings.AccountInfo _currentMailAccount = Facade._CurrentAccountInfo;
            foreach (MailMessage tmpMailMessage in newMailMessages)
            {
                // Each fetch overwrites the MSG field, so after the loop it holds the last message
                // fetched, or null if that fetch failed; CreateMessage and _GetMailMessage read
                // the same field.
                MSG = Facade._CurrentOneFacade.GetMessage(tmpMailMessage, "INBOX");
                if (MSG != null)
                {
                    // A message with an empty HTML body falls back to its plain text with line
                    // feeds turned into <br>, so "Hi\nBob" becomes "Hi<br>Bob".
                    String tmpMessageBody = MSG.BodyHtml.Text;
                    if (tmpMessageBody == "")
                    {
                        tmpMessageBody = MSG.BodyText.Text;
                        tmpMessageBody = tmpMessageBody.Replace("\n", "<br>");
                    }
                    foreach (ActiveUp.Net.Mail.MimePart mp in MSG.EmbeddedObjects)
                    {
                        String tmpFolderPath = MainWindow._MailMessageFolder + @"\"
                            + tmpMailMessage.AccountInfo + @"\" + OneMailboxFacade.ToEmbeddedFileName(MSG.MessageId);
                        if (!System.IO.Directory.Exists(tmpFolderPath))
                        {
                            System.IO.Directory.CreateDirectory(tmpFolderPath);
                        }
                        // The content name is split on double quotes into at most 10 pieces. A
                        // value such as name="pic.png" yields name=, pic.png and an empty piece,
                        // so piece 1 is used; a value with no quote stays whole.
                        String[] fileNameArr = mp.ContentName.Split(new char[] { '\"' }, 10, StringSplitOptions.None);
                        String fileFull = "";
                        String embeddedFileName = (fileNameArr.Length > 1) ? fileNameArr[1] : fileNameArr[0];
                        //检查文件名是否有效
                        char[] invalidEmbeddedChars = System.IO.Path.GetInvalidFileNameChars();
                        for (int i = 0; i < invalidEmbeddedChars.Length; i++)
                        {
                            embeddedFileName = embeddedFileName.Replace(invalidEmbeddedChars[i].ToString(), "_");
                        }
                        fileFull = tmpFolderPath + @"\" + embeddedFileName;
                        if (!System.IO.File.Exists(fileFull))
                        {
                            mp.StoreToFile(fileFull);
                        }
                        // Each embedded link followed by a quote is replaced with the stored file
                        // path plus a width attribute 50 pixels narrower than the control; with a
                        // Width of 850 the result ends in width=800.
                        int tmpWidth = (int)this.Width - 50;
                        tmpMessageBody = tmpMessageBody.Replace(mp.EmbeddedObjectLink + "\"", fileFull + "\" width=" + tmpWidth.ToString());
                    }
                    AttachmentCollection attList = MSG.Attachments; // 得到附件列表
                    // The mail attachment strip is emptied before this message's attachments are
                    // stored.
                    this.AttachmentsPanel.Children.Clear();
                    List<String> tmpAttPathList = new List<string>();

                    foreach (ActiveUp.Net.Mail.MimePart mp in attList)
                    {
                        String tmpFolderPath = MainWindow._MailMessageFolder + @"\"
                            + _currentMailAccount.EmailAddress + @"\" + OneMailboxFacade.ToEmbeddedFileName(MSG.MessageId);
                        if (!System.IO.Directory.Exists(tmpFolderPath))
                        {
                            System.IO.Directory.CreateDirectory(tmpFolderPath);
                        }

                        String tmpFileFullName = tmpFolderPath + @"\";
                        // A name with no dot has no extension.
                        String fileNameConvert = Codec.RFC2047Decode(mp.Filename.Contains(".") ? mp.Filename.Substring(0, mp.Filename.LastIndexOf(".")) : mp.Filename);
                        // The name is split at its last dot, so report.final.pdf gives the base
                        // report.final, which is RFC 2047 decoded, and the extension .pdf. A name
                        // without a dot keeps its whole text as the base and gets an empty
                        // extension.
                        String fileExt = mp.Filename.Contains(".") ? mp.Filename.Substring(mp.Filename.LastIndexOf("."), mp.Filename.Length - mp.Filename.LastIndexOf(".")) : "";

                        //检查文件名是否有效
                        char[] invalidPathChars = System.IO.Path.GetInvalidFileNameChars();
                        // Invalid file name characters are replaced with underscores in both
                        // parts, after the base has been decoded.
                        for (int i = 0; i < invalidPathChars.Length; i++)
                        {
                            fileNameConvert = fileNameConvert.Replace(invalidPathChars[i].ToString(), "_");
                            fileExt = fileExt.Replace(invalidPathChars[i].ToString(), "_");
                        }

                        tmpFileFullName += fileNameConvert;
                        tmpFileFullName += fileExt;
                        tmpAttPathList.Add(tmpFileFullName);
                        if (!System.IO.File.Exists(tmpFileFullName))
                        {
                            mp.StoreToFile(tmpFileFullName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles change notices from the message store. A null or empty property name counts as
        /// every property, so all three blocks run. The folder view is reloaded after every notice.
        /// </summary>
        public void MessageStore_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A new selection becomes the current message and clears the pending mark-as-read
            // flag.
            if ((String.IsNullOrEmpty(e.PropertyName)) || (e.PropertyName == "SelectedMessage"))
            {
                this._mailMessage = this._store.SelectedMessage;

                if (this._NeedMarkRead == true)
                {
                    this._NeedMarkRead = false;
                }
            }

            // With an empty property name this runs after the block above, so the flag ends up
            // true.
            if ((String.IsNullOrEmpty(e.PropertyName)) || (e.PropertyName == "MiddleSelectedMessage"))
            {
                this._NeedMarkRead = true;
            }

            if ((String.IsNullOrEmpty(e.PropertyName)) || (e.PropertyName == "Reply"))
            {
                ListView _mailView = MainWindow._MainWindow.mailList.mailListView;

                // ItemsSource is detached before Items.Clear, because WPF throws when Items is
                // modified directly while ItemsSource is in use.
                _mailView.ItemsSource = null;
                _mailView.Items.Clear();
                if (this._store.Messages.Count > 0)
                {
                    MailMessage tmp = this._store.Messages[0];
                }
                _mailView.ItemsSource = this._store.Messages;
                // The view is rebound to the store's messages and sorted newest first by SentDate.
                // The row count and repaint flags of the mail list follow the new item count.
                _mailView.Items.SortDescriptions.Clear();
                _mailView.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("SentDate",
                    System.ComponentModel.ListSortDirection.Descending));
                MainWindow._MainWindow.mailList._DGV_RowsCount = _mailView.Items.Count;
                MainWindow._MainWindow.mailList._needRePainting = true;
                MainWindow._MainWindow.mailList.InvalidateVisual();
                _mailView.InvalidateVisual();
            }
            MainWindow._MainWindow.folderView.FolderView_ReLoad();
        }

        private void MessageView_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds the icon map for the given files, keyed by bare file name, so a later file with
        /// the same name replaces the earlier entry.
        /// </summary>
        private void UpdateAttachmentIcons(List<string> files)
        {
            istAttachments.Clear();
            foreach (string file in files)
            {
                String tmpFileName = System.IO.Path.GetFileName(file);

                Image tmpImage = new Image();
                tmpImage.Source = FileIcon.BitmapToBitmapImage(
                    new System.Drawing.Bitmap(FileIcon.GetFileIcon(file)));
                istAttachments[System.IO.Path.GetFileName(file)] = tmpImage;
            }
        }

        /// <summary>
        /// Icon per attachment file name, filled by UpdateAttachmentIcons and read by
        /// MessageDisplayAttacment.
        /// </summary>
        private Dictionary<String, Image> istAttachments = new Dictionary<string, Image>();
        /// <summary>
        /// Folder and mailbox handed from LoadSelectedMessage to the worker's ShowMailContent call;
        /// bgWorker_RunWorkerCompleted resets both to null.
        /// </summary>
        public String _FolderName_bgWorker = null;
        public String _Mailbox_bgWorker = null;
        public List<String> AttachmentsFilePathDic;
        /// <summary>
        /// Raised for a MiddleSelectedMessage notice and cleared for a SelectedMessage notice in
        /// MessageStore_PropertyChanged.
        /// </summary>
        public bool _NeedMarkRead;

        /// <summary>
        /// The parsed message currently shown or last fetched; _GetMailMessage, DownloadMailMessage
        /// and CreateMessage all read or replace it.
        /// </summary>
        public ActiveUp.Net.Mail.Message MSG;
        private String MAILBOX = "";
        public String MailWebViewString = "";// 用于存放邮件的详细信息内容 
        public String _wbrTextString = "";
        public AccountSettings.AccountInfo _AccountInfo = null;
        public bool IsSentFolder = false;
        private void DownloadToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Local paths of the shown message's attachments and embedded objects, copied from Facade
        /// in _GetMailMessage and packed again by CreateMessage.
        /// </summary>
        public List<String> AttFileNames = new List<string>();
        public List<String> EmbeddedNames = new List<string>();
        private String CustomFolderPath = "";

        /// <summary>
        /// Writes the message built by CreateMessage to the given path; callers delete any existing
        /// file first.
        /// </summary>
        public void SaveMessage(String fileName)
        {
            CreateMessage().StoreToFile(fileName);
        }
        /// <summary>
        /// Builds a UTF-8 message from the shown mail: headers come from the list header or from
        /// MSG, and the body comes from the mail editor's HTML. Attachments, embedded objects and
        /// editor images are added only when their paths name existing files. Only .gif images get
        /// their src rewritten to a cid: reference.
        /// </summary>
        public ActiveUp.Net.Mail.Message CreateMessage()
        {
            ActiveUp.Net.Mail.Message msg = new ActiveUp.Net.Mail.Message();

            msg.Charset = "utf-8";
            if (this._isNotMailboxMailMessage == false && this._mailmessage != null)
            {
                msg.From.Name = Codec.CNStringEncodeing(Codec.GetEmailAddressName(this._mailMessage.From));
                msg.From.Email = Codec.GetEmailAddress(this._mailMessage.From);

                String[] tmpAddressTo = Codec.EncodingEmailAddress(this._mailMessage.To).Split(new String[] { ",", ";" },
                    StringSplitOptions.None);
                foreach (String tmpStr in tmpAddressTo)
                {
                    if (tmpStr.Trim() != "")
                    {
                        msg.To.Add(tmpStr.Trim());
                    }
                }

                String[] tmpAddressCc = Codec.EncodingEmailAddress(this._mailMessage.Cc).Split(new String[] { ",", ";" },
                    StringSplitOptions.None);
                foreach (String tmpStr in tmpAddressCc)
                {
                    if (tmpStr.Trim() != "")
                    {
                        msg.Cc.Add(tmpStr.Trim());
                    }
                }

                msg.Subject = Codec.RFC2047Encode(this._mailMessage.Subject, "UTF-8");
                msg.MessageId = this._mailMessage.Id;
            }
            else
            {
                // Without a usable list header, the headers of MSG are reused with its subject
                // encoded again; with no MSG at all, the message gets empty headers and an empty
                // subject and id.
                if (this.MSG != null)
                {
                    msg.From = this.MSG.From;
                    msg.To = this.MSG.To;
                    msg.Cc = this.MSG.Cc;

                    msg.Subject = Codec.RFC2047Encode(this.MSG.Subject, "UTF-8");
                    msg.MessageId = this.MSG.MessageId;
                }
                else
                {
                    msg.From = new Address();
                    msg.To = new AddressCollection();
                    msg.Cc = new AddressCollection();

                    msg.Subject = "";
                    msg.MessageId = "";
                }
            }
            String bodyHtml = this.mailHtmlEditor.BodyHtml;

            // Forward slashes become backslashes before the existence check, and a path that names
            // a directory is skipped.
            foreach (String tmpStr in AttFileNames)
            {
                String tmpfileFullName = tmpStr.Replace("/", "\\");
                if ((!Directory.Exists(tmpStr)) && (File.Exists(tmpfileFullName)))
                {

                    msg.Attachments.Add(tmpfileFullName, false);

                }
            }

            foreach (String tmpStr in EmbeddedNames)
            {
                String tmpfileFullName = tmpStr.Replace("/", "\\");

                if ((!Directory.Exists(tmpfileFullName)) && (File.Exists(tmpfileFullName)))
                {
                    FileInfo tmpFI = new FileInfo(tmpfileFullName);
                    // The extension check ignores case. A .gif is added with the true flag, and
                    // the returned id replaces the file path in matching src attributes; other
                    // types are added without changing the HTML.
                    if (tmpFI.Extension.ToLower() == ".gif")
                    {
                        String tmpFileID = msg.EmbeddedObjects.Add(tmpfileFullName, true);
                        // The angle brackets and spaces around the returned id are trimmed, so
                        // "<abc123@host>" becomes src="cid:abc123@host".
                        tmpFileID = tmpFileID.Trim("<> ".ToCharArray());
                        bodyHtml = bodyHtml.Replace("src=\"" + tmpfileFullName + "\"", "src=\"cid:" + tmpFileID + "\"");
                    }
                    else
                    {
                        msg.EmbeddedObjects.Add(tmpfileFullName, false);
                    }
                }
            }

            // Images inserted in the mail editor follow the same rules as the embedded files
            // above.
            foreach (String tmpStr in mailHtmlEditor.ImagePathList)
            {
                String tmpfileFullName = tmpStr.Replace("/", "\\");

                if ((!Directory.Exists(tmpfileFullName)) && (File.Exists(tmpfileFullName)))
                {
                    FileInfo tmpFI = new FileInfo(tmpfileFullName);
                    if (tmpFI.Extension.ToLower() == ".gif")
                    {
                        String tmpFileID = msg.EmbeddedObjects.Add(tmpfileFullName, true);
                        tmpFileID = tmpFileID.Trim("<> ".ToCharArray());
                        bodyHtml = bodyHtml.Replace("src=\"" + tmpfileFullName + "\"", "src=\"cid:" + tmpFileID + "\"");
                    }
                    else
                    {
                        msg.EmbeddedObjects.Add(tmpfileFullName, false);
                    }
                }
            }

            msg.BodyHtml.Text = bodyHtml;

            return msg;
        }

        /// <summary>
        /// Returns the width in pixels of an image file, or -1 when FileValidation.IsPicture
        /// rejects the path against GlobalClass._G_Pic_FileEx or the file cannot be loaded.
        /// </summary>
        public static int GetImageWidth(String filePath)
        {
            if (!FileValidation.IsPicture(filePath, GlobalClass._G_Pic_FileEx))
            {
                return -1;
            }

            System.Drawing.Image img = null;
            try
            {
                img = System.Drawing.Image.FromFile(filePath);
            }
            catch (Exception)
            {
                return -1;
            }
            System.Drawing.Size size = new System.Drawing.Size(img.Width, img.Height);
            // Disposed before returning, because System.Drawing.Image.FromFile keeps the file
            // locked until the image is disposed.
            img.Dispose();
            return size.Width;
        }

        /// <summary>
        /// Reads the first two bytes and joins their decimal values as text, so bytes 18 and 52
        /// give "1852". The result is compared with four fixed codes. A missing file, a file
        /// shorter than two bytes or any other read error returns false.
        /// </summary>
        public static bool IsPicture(String filePath)
        {
            try
            {
                FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);

                BinaryReader binR = new BinaryReader(fs);

                string filecode;
                filecode = binR.ReadByte().ToString();
                byte temp = binR.ReadByte();
                filecode += temp.ToString();
                binR.Close();
                fs.Close();
                if (filecode == "255216" || filecode == "7173" || filecode == "13780" || filecode == "6677")
                    return true;
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Sanitizes the subject for use as a file name on every tick, then saves when the editor
        /// has asked for it. If the old file cannot be deleted, an error box is shown and
        /// _needSaveMessage stays true, so the next tick tries again.
        /// </summary>
        private void timerSaveMessage_Tick(object sender, EventArgs e)
        {
            String newStrSubject = this.mailHtmlEditor._mailMessageSubject;
            //检查文件名是否有效
            char[] invalidPathChars = System.IO.Path.GetInvalidFileNameChars();
            for (int i = 0; i < invalidPathChars.Length; i++)
            {
                newStrSubject = newStrSubject.Replace(invalidPathChars[i].ToString(), "_");
            }

            this.mailHtmlEditor._mailMessageSubject = newStrSubject;

            if (mailHtmlEditor._needSaveMessage == true)
            {
                if (System.IO.File.Exists(mailHtmlEditor._saveMessageFileName))
                {
                    try
                    {
                        System.IO.File.Delete(mailHtmlEditor._saveMessageFileName);
                    }
                    catch
                    {
                        System.Windows.MessageBox.Show("文件已存在，无法保存！", "SelteRex Desktop Client",
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                        return;
                    }
                }

                SaveMessage(mailHtmlEditor._saveMessageFileName);

                mailHtmlEditor._needSaveMessage = false;
                mailHtmlEditor._saveMessageFileName = "";

                System.Windows.MessageBox.Show("邮件保存成功！", "SelteRex Desktop Client",
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
        }
        /// <summary>
        /// Shows the raw message held by the editor once its open flag is set, then clears the
        /// flag. The display itself is queued through ShowMailContent.
        /// </summary>
        private void timerOpenMessage_Tick(object sender, EventArgs e)
        {
            if (mailHtmlEditor._needOpenMessage == true)
            {
                this.ShowMailContent(null, null,
                    ActiveUp.Net.Mail.Parser.ParseMessage(mailHtmlEditor._openedMessageString));
                mailHtmlEditor._needOpenMessage = false;
            }
        }
        /// <summary>
        /// Same save flow as timerSaveMessage_Tick, except that _needSaveMessage is cleared before
        /// the attempt, so a failed delete shows its error once instead of on every tick.
        /// </summary>
        private void timerDoWork_Tick(object sender, EventArgs e)
        {
            String newStrSubject = this.mailHtmlEditor._mailMessageSubject;
            //检查文件名是否有效
            char[] invalidPathChars = System.IO.Path.GetInvalidFileNameChars();
            for (int i = 0; i < invalidPathChars.Length; i++)
            {
                newStrSubject = newStrSubject.Replace(invalidPathChars[i].ToString(), "_");
            }

            this.mailHtmlEditor._mailMessageSubject = newStrSubject;

            if (mailHtmlEditor._needSaveMessage == true)
            {
                mailHtmlEditor._needSaveMessage = false;
                if (System.IO.File.Exists(mailHtmlEditor._saveMessageFileName))
                {
                    try
                    {
                        System.IO.File.Delete(mailHtmlEditor._saveMessageFileName);
                    }
                    catch
                    {
                        System.Windows.MessageBox.Show("文件已存在，无法保存！", "SelteRex Desktop Client",
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                        return;
                    }
                }

                SaveMessage(mailHtmlEditor._saveMessageFileName);

                mailHtmlEditor._saveMessageFileName = "";
                System.Windows.MessageBox.Show("邮件保存成功！", "SelteRex Desktop Client",
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
        }

        private void openAttachmentToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Finishes a mail load: clears the hand-off fields, records the pane width in the Facade
        /// instance, rebuilds the attachment strip and word count, and releases the busy flag so
        /// LoadSelectedMessage can start the next run.
        /// </summary>
        private void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _FolderName_bgWorker = null;
            _Mailbox_bgWorker = null;
            Facade.GetInstance()._rightSpineWidth = (int)this.Width;
            this.MessageDisplayAttacment();
            this.mailHtmlEditor.WordCount();
            _LoadSelectedMessageBgWorkerIsBusy = false;
            if (Facade._clientSettings.Theme == "Dark")
            {
                this.mailHtmlEditor._doc.body.style.setAttribute("background", "lightgray", 0);
            }
            else
            {
                this.mailHtmlEditor._doc.body.style.setAttribute("background", "white", 0);
            }
        }

        /// <summary>
        /// Passes the mailbox and folder set by LoadSelectedMessage to ShowMailContent, which
        /// starts its own thread and returns without waiting for the message to be displayed.
        /// </summary>
        private void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            this.ShowMailContent(_Mailbox_bgWorker, _FolderName_bgWorker);
        }

        /// <summary>
        /// Forwards tab changes to the main window once it exists, so the main window decides what
        /// each tab selection means.
        /// </summary>
        private void tabControlRight_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((TabControl)sender == null)
                return;

            if (MainWindow._MainWindow != null)
            {
                MainWindow._MainWindow.tabControlRight_SelectionChanged(sender, e);
            }
        }
        /// <summary>
        /// Attachment column state; it is static, so every instance reads and flips the same value.
        /// </summary>
        public static bool _Panel2Collapsed = false;
        #region TextEditor react

        /// <summary>
        /// Toggles the attachment column between 0 and 125 pixels wide and swaps the arrow image to
        /// match.
        /// </summary>
        private void BtnAttCollapse_Click(object sender, RoutedEventArgs e)
        {
            if (RightSpine._Panel2Collapsed == false)
            {
                gridColumnAttachment.Width = new System.Windows.GridLength(0);
                RightSpine._Panel2Collapsed = true;
                this.BtnAttCollapse_BackgroundImage.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(@"/SelteRex.DesktopClient.WPF;component/Resources/Images/Notes/left_48.png", System.UriKind.Relative));
            }
            else
            {
                gridColumnAttachment.Width = new System.Windows.GridLength(125);
                RightSpine._Panel2Collapsed = false;
                this.BtnAttCollapse_BackgroundImage.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(@"/SelteRex.DesktopClient.WPF;component/Resources/Images/Notes/right_48.png", System.UriKind.Relative));
            }
        }
        #region TagListPanel
        /// <summary>
        /// Opens the add-tag popup below the clicked element for the loaded note. Nothing happens
        /// without a FrameworkElement sender, a context menu or a loaded note.
        /// </summary>
        private void BtnAddTag_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement dropDownMenu = sender as FrameworkElement;
            if ((dropDownMenu != null) && (this.addTagContextMenu != null)
                && (_noteInfo != null))
            {
                this.addTagControl._noteInfo = _noteInfo;
                this.addTagControl._parentContextMenu = this.addTagContextMenu;
                this.addTagContextMenu.PlacementTarget = dropDownMenu;
                this.addTagContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;

                // StaysOpen keeps the popup open while the user types in the tag control.
                this.addTagContextMenu.StaysOpen = true;

                this.addTagContextMenu.IsOpen = true;
                // _HasCloseMethod makes the Closed handler subscribe only once, however often the
                // button is clicked.
                if (this.addTagControl._HasCloseMethod == false)
                {
                    this.addTagControl._HasCloseMethod = true;
                    this.addTagContextMenu.Closed += AddTagContextMenu_Closed;
                }
            }
        }

        /// <summary>
        /// Takes the note back from the tag control and saves it, but only when the control reports
        /// _IsCloseOK.
        /// </summary>
        void AddTagContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            if (this.addTagControl._IsCloseOK == true)
            {
                _noteInfo = this.addTagControl._noteInfo;
                SaveNote();
            }
        }

        /// <summary>
        /// MarkDown version of the add-tag popup, bound to _markDownInfo and the MarkDown tag
        /// control.
        /// </summary>
        private void BtnAddMarkDownTag_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement dropDownMenu = sender as FrameworkElement;
            if ((dropDownMenu != null) && (this.addMarkDownTagContextMenu != null)
                && (_markDownInfo != null))
            {
                this.addMarkDownTagControl._markDownInfo = _markDownInfo;
                this.addMarkDownTagControl._parentContextMenu = this.addMarkDownTagContextMenu;
                this.addMarkDownTagContextMenu.PlacementTarget = dropDownMenu;
                this.addMarkDownTagContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;

                this.addMarkDownTagContextMenu.StaysOpen = true;

                this.addMarkDownTagContextMenu.IsOpen = true;
                if (this.addMarkDownTagControl._HasCloseMethod == false)
                {
                    this.addMarkDownTagControl._HasCloseMethod = true;
                    this.addMarkDownTagContextMenu.Closed += AddMarkDownTagContextMenu_Closed;
                }
            }
        }

        /// <summary>
        /// Saves the MarkDown note returned by the tag control once the popup closes with
        /// _IsCloseOK set.
        /// </summary>
        void AddMarkDownTagContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            if (this.addMarkDownTagControl._IsCloseOK == true)
            {
                _markDownInfo = this.addMarkDownTagControl._markDownInfo;
                SaveMarkDown();
            }
        }
        #endregion

        private void BtnAddAttachments_Click(object sender, RoutedEventArgs e)
        {
            // An attachment belongs to a note: with none selected there is nothing to add to.
            if (_noteInfo == null)
            {
                return;
            }
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            
            openFileDialog.Multiselect = false;
            openFileDialog.RestoreDirectory = true;
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (System.IO.File.Exists(openFileDialog.FileName))
                {
                    FileInfo tmpFI = new FileInfo(openFileDialog.FileName);
                    // Files larger than 104857600 bytes, which is 100 × 1024 × 1024, are rejected
                    // with a message.
                    if (tmpFI.Length > 104857600L)
                    {
                        System.Windows.MessageBox.Show("添加的附件文件超过100MB，超过文件大小限制！"
                                , "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }

                    String tmpNoteInfoPath = System.IO.Path.Combine(_notesFolderInfo._FolderPath, _noteInfo.Id);

                    if (!System.IO.Directory.Exists(tmpNoteInfoPath))
                    {
                        System.IO.Directory.CreateDirectory(tmpNoteInfoPath);
                    }

                    // The copy goes into the note's own directory with spaces in its name replaced
                    // by underscores, so "my file.pdf" is stored as my_file.pdf.
                    String tmpAttFile = System.IO.Path.Combine(tmpNoteInfoPath,
                        System.IO.Path.GetFileName(openFileDialog.FileName).Replace(" ", "_"));
                    // A file with the same stored name is never overwritten; in that case nothing
                    // is copied and nothing is refreshed.
                    if (!System.IO.File.Exists(tmpAttFile))
                    {
                        System.IO.File.Copy(openFileDialog.FileName, tmpAttFile);
                        
                        
                        AttachmentListItem tmpAttItem = new AttachmentListItem();
                        tmpAttItem.ShowListItem(tmpAttFile);
                        AttachmentsListPanel.Children.Add(tmpAttItem);

                        // The note is flagged as having attachments. Its store entry is rebuilt
                        // and the folder saved, and the list reloads focused on the current index.
                        _noteInfo.HasAttachments = true;
                        MainWindow._MainWindow.noteList._focuseCurrNoteInfoPos = true;
                        MainWindow._MainWindow.noteList._CurrTagNodeNoteInfoIndex = MainWindow._MainWindow.noteList._CurrNoteInfoIndex;

                        RefreshTagListPanel();
                        _notesFolder.RebuildNotesStore(_noteInfo);
                        _notesFolder.SaveNotesFolder();
                        MainWindow._MainWindow.noteList.LoadNotesFolderNoteInfo_Ext();
                    }

                }
            }
        }

        /// <summary>
        /// Copies the title box into the note and saves the folder only when the text differs.
        /// Setting the box from the note's own title therefore writes nothing.
        /// </summary>
        private void TxtNoteTitle_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_noteInfo != null)
            {
                if (_noteInfo.Title != TxtNoteTitle.Text)
                {
                    _noteInfo.Title = TxtNoteTitle.Text;
                    _notesFolder.SaveNotesFolder();
                }
            }
        }

        /// <summary>
        /// Same rule for the MarkDown title, saved through _markDownsFolder.
        /// </summary>
        private void TxtMarkDownTitle_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_markDownInfo != null)
            {
                if (_markDownInfo.Title != TxtMarkDownTitle.Text)
                {
                    _markDownInfo.Title = TxtMarkDownTitle.Text;
                    _markDownsFolder.SaveMarkDownsFolder();
                }
            }
        }

        /// <summary>
        /// Marks key releases on the add-tag button as handled, so they do not continue to the
        /// elements above it.
        /// </summary>
        private void BtnAddTag_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Copies the main window's _RunDaysWithoutCopyRight value into both HTML editors once the
        /// control has loaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.mailHtmlEditor._RunDaysWithoutCopyRight = MainWindow._MainWindow._RunDaysWithoutCopyRight;
            this.noteHtmlEditor._RunDaysWithoutCopyRight = MainWindow._MainWindow._RunDaysWithoutCopyRight;
        }
        #endregion
    }
}
