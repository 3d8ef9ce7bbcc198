/*
 * Compose-mail window that fills an HTML editor, the To/Cc/subject boxes and an attachment panel
 * for a new message, reply, reply-to-all or forward, then builds an ActiveUp message from those
 * controls to send or to store as an .eml file. LoadMessage stages body, subject and recipient
 * text in fields, and a dispatcher timer copies them into the controls through DisplayMailMessage
 * once _needDisplayMailMessage is set. The editor calls back into the window through delegates
 * hooked in the constructor for screenshots, opening, clearing and saving mail. Sending queues the
 * facade's SendMessage on the UI dispatcher; timerSending animates the button text and
 * timerFinished waits for _SentFinished, reports the result and closes. Each dialog adds itself to
 * MainWindow.mailSenderFormList when built and is removed on an accepted close; the screenshot
 * handlers minimise and restore every dialog in that list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Smith.WPF.HtmlEditor;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MessageBox = System.Windows.MessageBox;
using mshtml;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Net.NetworkInformation;
using ActiveUp.Net.Mail;
using System.Threading;
using Markdown.Wpf.Editor;
using System.Windows.Threading;
using System.Windows.Controls;
using Button = System.Windows.Controls.Button;
using System.Windows.Shell;
using System.Windows.Interop;
using System.ComponentModel;
using static SelteRex.DesktopClient.WPF.AccountSettings;


namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// MailSenderDialog.xaml 的交互逻辑
    /// </summary>
    public partial class MailSenderDialog : System.Windows.Window
    {
        /// <summary>
        /// Parameterless delegate that wraps the lambdas given to Dispatcher.Invoke, because the
        /// Invoke(Delegate, DispatcherPriority) overload needs a concrete delegate type rather than
        /// a bare lambda.
        /// </summary>
        public delegate void DoTask();

        /// <summary>
        /// Flat list of every Control under SendDialogGrid, filled once in the constructor by
        /// FindControl. GetActiveControl searches only this list, so a control created later is not
        /// found by the edit buttons.
        /// </summary>
        public List<System.Windows.Controls.Control> controls;

        /// <summary>
        /// Supplies the From name and address and the signature block. LoadMessage overwrites it
        /// from _OneFacade for every type except NewMessage.
        /// </summary>
        public AccountInfo _CurrentAccount;
        /// <summary>
        /// Fetches message bodies and embedded files and performs the send; sendBtn_Click only
        /// starts a send when both this and _CurrentAccount are set.
        /// </summary>
        public OneMailboxFacade _OneFacade;
        /// <summary>
        /// File paths of inline objects taken from the source message. CreateMessage embeds each
        /// existing file and rewrites matching src attributes to cid: references; NewMailMethod
        /// empties it.
        /// </summary>
        List<string> OriginalEmbeddeds = new List<string>();
        public bool _newMailMessage = false;

        /// <summary>
        /// Kind of compose in progress, stored by LoadMessage and passed on to SendMessage.
        /// </summary>
        public MailSenderType _SenderType;

        /// <summary>
        /// Source message for a reply or forward; it is null when the source came from a parsed
        /// file or when composing new mail.
        /// </summary>
        public MailMessage _MailMessage;
        /// <summary>
        /// Message built by CreateMessage just before sending and handed to SendMessage with the
        /// raw field texts.
        /// </summary>
        public ActiveUp.Net.Mail.Message _CurrentMessage;

        /// <summary>
        /// Recipient text placed in tbTo only when LoadMessage runs for a new message.
        /// </summary>
        public string _ToAddress = "";

        /// <summary>
        /// When set, LoadMessage reads the body and attachment names from this folder instead of
        /// from the facade.
        /// </summary>
        public CustomFolder _CustomFolder;

        /// <summary>
        /// Set by the queued send work; timerFinished_Tick polls it and reports only once it is
        /// true.
        /// </summary>
        public bool _SentFinished = false;
        /// <summary>
        /// Result of SendMessage, which picks the success or failure box in timerFinished_Tick.
        /// </summary>
        public bool _SentSuccess = false;
        /// <summary>
        /// Guards against a second send while one is in progress and enables the dot animation in
        /// timerSending_Tick.
        /// </summary>
        private bool _isSending = false;
        /// <summary>
        /// Error text copied from the facade after a send; timerFinished_Tick searches it for
        /// three-digit codes to pick a detail message.
        /// </summary>
        private string _SentMailMessageError = "";


        /// <summary>
        /// Routes AddContactAddress: true appends to tbTo, false to tbCc. The click and focus
        /// handlers of the two boxes set it.
        /// </summary>
        public bool _tbTo_or_tbCc = true;

        /// <summary>
        /// Picks the flag icon and tooltip shown by DisplayMailMessage.
        /// </summary>
        public bool _RedFlag = false;

        System.IO.StringReader mailMessageStringReader;

        /// <summary>
        /// Staged editor HTML. The timer ticks display staged values only when this is non-empty,
        /// so an empty body suppresses the whole display step.
        /// </summary>
        public string _BodyInnerHTML = "";
        /// <summary>
        /// Staged subject, already carrying its single reply or forward prefix.
        /// </summary>
        public string _SubjectText = "";
        /// <summary>
        /// Staged To text; Forward leaves whatever value it already held.
        /// </summary>
        public string _ToText = "";
        public string _FromText = "";
        public string _CCText = "";

        /// <summary>
        /// One-shot request for the timers to push the staged fields into the controls; the tick
        /// that acts on it clears it.
        /// </summary>
        public bool _needDisplayMailMessage = false;

        /// <summary>
        /// Dot counter for the sending animation, cycling through 0 to 9.
        /// </summary>
        private int counting = 0;

        /// <summary>
        /// Every file path whose icon must exist; addAttachmentBtn_Click rebuilds icons from the
        /// whole list so earlier attachments keep theirs after UpdateAttachmentIcons clears the
        /// dictionary.
        /// </summary>
        private List<string> _displayAttachmentIconList = new List<string>();

        /// <summary>
        /// Attachment paths shown in the panel; sendBtn_Click rebuilds it from only the checked
        /// panel items before sending.
        /// </summary>
        private List<string> attachments = new List<string>();

        /// <summary>
        /// Each timer gets TimeSpan(150), which is 150 ticks of 100 ns, that is 15 microseconds, so
        /// an enabled timer fires as often as the dispatcher gets to it.
        /// </summary>
        DispatcherTimer timerSending = new DispatcherTimer();
        DispatcherTimer timerFinished = new DispatcherTimer();
        DispatcherTimer timerDoWork = new DispatcherTimer();
        DispatcherTimer timerDisplayMailMessage = new DispatcherTimer();

        /// <summary>
        /// Set only once a send has finished; the Closing handler then skips the discard prompt and
        /// removes the dialog from the shared list.
        /// </summary>
        private bool _DialogResult = false;
        /// <summary>
        /// Main window state captured by ScreenShotHide and put back by ScreenShotFinish.
        /// </summary>
        private System.Windows.WindowState _MainWindowState;

        /// <summary>
        /// States of all dialogs at hide time, stored in mailSenderFormList order so
        /// ScreenShotFinish can restore each by position.
        /// </summary>
        private List<System.Windows.WindowState> _SendDialogStateList = new List<System.Windows.WindowState>();

        /// <summary>
        /// Position of this dialog in mailSenderFormList when ScreenShotHide ran.
        /// </summary>
        private int thisDialogIndex = 0;

        /// <summary>
        /// Icons keyed by bare file name, so two files with the same name in different folders
        /// share one entry and the last one built wins.
        /// </summary>
        private Dictionary<string, System.Windows.Controls.Image> attachmentIcons = new Dictionary<string, System.Windows.Controls.Image>();

        /// <summary>
        /// Registers the dialog, indexes its controls, prepares the editor and timers, and hooks
        /// the editor's callbacks; FindControl must follow InitializeComponent so SendDialogGrid
        /// exists.
        /// </summary>
        public MailSenderDialog()
        {
            InitializeComponent();

            // Joins the shared list used by the screenshot handlers; the Closing handler removes
            // it again.
            MainWindow.mailSenderFormList.Add(this);

            controls = new List<System.Windows.Controls.Control>();
            FindControl(this.SendDialogGrid, controls);

            htmlEditor.wb.Navigate("about:blank");
            htmlEditor.ReadOnly = false;
            htmlEditor._isNote = false;
            this._tbTo_or_tbCc = true;

            // All four timers share the same tiny interval and only differ in their tick handlers;
            // each still has to be enabled before it ticks.
            this.timerSending.Interval = new TimeSpan(150);
            this.timerSending.Tick += new EventHandler(timerSending_Tick);
            this.timerFinished.Interval = new TimeSpan(150);
            this.timerFinished.Tick += new EventHandler(timerFinished_Tick);
            this.timerDoWork.Interval = new TimeSpan(150);
            this.timerDoWork.Tick += new EventHandler(timerDoWork_Tick);
            this.timerDisplayMailMessage.Interval = new TimeSpan(150);
            this.timerDisplayMailMessage.Tick += new EventHandler(timerDisplayMailMessage_Tick);

            // The editor invokes these delegates for screenshot, open, new, save and licence
            // checks, so each handler below runs when the editor asks, not from this window's own
            // controls.
            htmlEditor._screenShotHideDelegateMethod += ScreenShotHide;
            htmlEditor._screenShotFinishDelegateMethod += ScreenShotFinish;
            htmlEditor._openMailDelegateMethod += OpenMailMethod;
            htmlEditor._newMailDelegateMethod += NewMailMethod;
            htmlEditor._saveMailDelegateMethod += SaveMailMethod;
            htmlEditor._copyRightVerifyMethod += CopyRightVerify;
        }

        public bool CopyRightVerify()
        {
            bool flag = CopyRight.CheckCopyRight(Encoding.UTF8.GetString(Convert.FromBase64String(Facade._clientSettings.CopyRightString)));
            MainWindow._MainWindow.ChangeMainWindowTitle(flag);
            return flag;
        }

        /// <summary>
        /// Records each dialog's state in list order, minimises every dialog including this one and
        /// notes this one's position, then minimises the main window and blocks the calling thread
        /// for one second before the editor continues.
        /// </summary>
        public void ScreenShotHide()
        {
            this._SendDialogStateList.Clear();
            int count = 0;
            foreach (MailSenderDialog mailSenderDialog in MainWindow.mailSenderFormList)
            {
                _SendDialogStateList.Add(mailSenderDialog.WindowState);
                mailSenderDialog.WindowState = WindowState.Minimized;
                if (mailSenderDialog == this)
                {
                    thisDialogIndex = count;
                }
                count++;
            }
            this._MainWindowState = MainWindow._MainWindow.WindowState;
            MainWindow._MainWindow.WindowState = WindowState.Minimized;
            System.Threading.Thread.Sleep(1000);
        }

        /// <summary>
        /// Restores the main window only if it is still minimised, then every other dialog that is
        /// still minimised to its saved state by list position, and this dialog last. With three
        /// dialogs and this one at position 1, dialogs 0 and 2 are restored inside the loop and
        /// dialog 1 after it.
        /// </summary>
        public void ScreenShotFinish()
        {
            if (MainWindow._MainWindow.WindowState == System.Windows.WindowState.Minimized)
            {
                MainWindow._MainWindow.WindowState = this._MainWindowState;
            }
            int count = 0;
            foreach (MailSenderDialog mailSenderDialog in MainWindow.mailSenderFormList)
            {
                // Skipping this dialog here keeps its restore for the final step, after the
                // others.
                if ((count != thisDialogIndex) && (mailSenderDialog.WindowState == System.Windows.WindowState.Minimized))
                {
                    mailSenderDialog.WindowState = this._SendDialogStateList[count];
                }
                count++;
            }
            if (this.WindowState == System.Windows.WindowState.Minimized)
            {
                this.WindowState = this._SendDialogStateList[thisDialogIndex];
            }
        }

        /// <summary>
        /// The new thread does no work itself: it queues the lambda on the application dispatcher
        /// at Background priority, so the right spine's CreateMessage, the parse and LoadMessage
        /// all run on the UI thread. Setting _needDisplayMailMessage last lets the display timer
        /// enabled by LoadMessage push the staged fields into the controls.
        /// </summary>
        public void OpenMailMethod()
        {           
            string mailMessageSubject = htmlEditor._mailMessageSubject;
            Thread thread = new Thread(new ThreadStart(() =>
            {                
                System.Windows.Application.Current.Dispatcher.Invoke(new DoTask(() =>
                {
                    MainWindow._MainWindow.rightSpine.CreateMessage();                                      
                    LoadMessage(null, this._SenderType, ActiveUp.Net.Mail.Parser.ParseMessage(htmlEditor._openedMessageString));
                    this._needDisplayMailMessage = true;
                }), DispatcherPriority.Background);
            }));
            thread.Start();
        }

        /// <summary>
        /// Clears the editor's flag first, then empties the attachment panel, inline object list,
        /// editor images, body and subject, and reapplies the background colour to the now blank
        /// document.
        /// </summary>
        public void NewMailMethod()
        {           
            htmlEditor._needNewMessage = false;
            attachmentsPanel.Children.Clear();
            OriginalEmbeddeds.Clear();
            htmlEditor.ImagePathList.Clear();
            htmlEditor.BodyHtml = "";
            tbSubject.Text = "";

            ChangeTheme();
        }

        /// <summary>
        /// An existing file at the editor's chosen path is deleted first; if deletion throws, a
        /// file-exists message is shown and nothing is saved. On success the editor's file name is
        /// reset to empty.
        /// </summary>
        public void SaveMailMethod(string bodyHtml)
        {           
            if (File.Exists(htmlEditor._saveMessageFileName))
            {
                try
                {
                    File.Delete(htmlEditor._saveMessageFileName);
                }
                catch
                {
                    System.Windows.MessageBox.Show("文件已存在，无法保存！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
            }
            this.SaveMessage(htmlEditor._saveMessageFileName);
            htmlEditor._saveMessageFileName = "";
            System.Windows.MessageBox.Show("邮件保存成功！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Its IAsyncResult parameter lets it serve as an asynchronous callback; it only shows a
        /// fixed success box.
        /// </summary>
        private void SendingDone(IAsyncResult ar)
        {
            MessageBox.Show("Message sent successfully.", "SelteRex Mail", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public void AddContactAddress(string address)
        {
            if (this._tbTo_or_tbCc)
            {
                if (tbTo.Text.Contains(address) == false)
                {
                    if ((this.tbTo.Text != "")
                        && (!this.tbTo.Text.Trim(" ".ToCharArray()).EndsWith(","))
                        && (!this.tbTo.Text.Trim(" ".ToCharArray()).EndsWith(";")))
                    {
                        this.tbTo.Text += (", " + address);
                    }
                    else
                    {
                        this.tbTo.Text += address;
                    }
                }
            }
            else
            {
                if (this.tbCc.Text.Contains(address) == false)
                {
                    if ((this.tbCc.Text != "")
                        && (!this.tbCc.Text.Trim(" ".ToCharArray()).EndsWith(","))
                        && (!this.tbCc.Text.Trim(" ".ToCharArray()).EndsWith(";")))
                    {
                        this.tbCc.Text += (", " + address);
                    }
                    else
                    {
                        this.tbCc.Text += address;
                    }
                }
            }
        }

        /// <summary>
        /// Closing still sees _DialogResult false, so a non-empty draft still gets the discard
        /// prompt.
        /// </summary>
        void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Only the To box is required; an empty or whitespace To shows a missing-recipient box and
        /// returns false. The send button is re-enabled on both outcomes, so sendBtn_Click disables
        /// it again after a pass.
        /// </summary>
        private bool ValidateFields()
        {
            bool valid = true;
            string sMessage = string.Empty;

            if (this.tbTo.Text.Trim().Equals(string.Empty))
            {
                sMessage = "缺少收信人地址，请输入至少一个收信人地址！";
            }

            if (!sMessage.Equals(string.Empty))
            {
                valid = false;
                MessageBox.Show(sMessage, "发送邮件失败", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            sendBtn.IsEnabled = true;
            return valid;
        }

        /// <summary>
        /// A draft counts as empty only when Cc, subject and To are blank, the attachment panel has
        /// no items and the editor's inner text is null or whitespace; any one filled part makes
        /// the Closing handler ask before discarding.
        /// </summary>
        private bool IsEmpty()
        {
            bool isEmpty = false;
            if ((this.tbCc.Text.Trim().Equals(string.Empty))
                && (this.tbSubject.Text.Trim().Equals(string.Empty))
                && (this.tbTo.Text.Trim().Equals(string.Empty))
                && (attachmentsPanel.Children.Count == 0))
            {
                if ((htmlEditor.BodyInnerText == null) || (htmlEditor.BodyInnerText.Trim().Equals(string.Empty)))
                {
                    isEmpty = true;
                }
            }
            return isEmpty;
        }

        private void mailMessageToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Records paths without building panel items: the panel is cleared here and refilled later
        /// when DisplayMailMessage calls AddAttachment with the attachments list.
        /// </summary>
        private void AddAttachmentList(List<string> FileNames)
        {
            this.attachmentsPanel.Children.Clear();
            foreach (string filename in FileNames)
            {
                if (!attachments.Contains(filename))
                {
                    attachments.Add(filename);
                }
                if (!(_displayAttachmentIconList.Contains(filename)))
                {
                    _displayAttachmentIconList.Add(filename);
                }
            }
        }

        /// <summary>
        /// Rebuilds the panel from FileNames; icons are created first because each item looks its
        /// icon up in attachmentIcons below.
        /// </summary>
        private void AddAttachment(List<string> FileNames)
        {
            this.attachmentsPanel.Children.Clear();
            UpdateAttachmentIcons(FileNames);

            foreach (string filename in FileNames)
            {
                if (!attachments.Contains(filename))
                {
                    attachments.Add(filename);
                }
                FileInfo fileInfo = new FileInfo(filename);

                MailAttachmentCheckItem mailAttachmentCheckItem = new MailAttachmentCheckItem();

                // Long names are cut to 10 characters plus "..." plus the extension, e.g.
                // "QuarterlyReportFinal.pdf" shows as "QuarterlyR....pdf". Replace removes every
                // occurrence of the extension text, not only the trailing one.
                var filenameNotext = fileInfo.Name.Replace(fileInfo.Extension, "");
                if (filenameNotext.Length > 10)
                {
                    filenameNotext = filenameNotext.Substring(0, 10);
                    filenameNotext += "...";
                    filenameNotext += fileInfo.Extension;
                    mailAttachmentCheckItem.attachmentText.Content = filenameNotext;
                }
                else
                {
                    mailAttachmentCheckItem.attachmentText.Content = (fileInfo.Name);
                }

                this.attachmentsPanel.Children.Add(mailAttachmentCheckItem);
                string iconName = System.IO.Path.GetFileName(filename);
                System.Windows.Controls.Image icFile;
                // The lookup key is the bare file name, matching how UpdateAttachmentIcons stored
                // it.
                attachmentIcons.TryGetValue(iconName, out icFile);
                mailAttachmentCheckItem.attachmentIcon.Source = icFile.Source;
                // Tag holds the full path; CreateMessage and sendBtn_Click read it to attach the
                // file.
                mailAttachmentCheckItem.Tag = filename;
                mailAttachmentCheckItem.IsChecked = true;
                mailAttachmentCheckItem.ToolTip = "附件文件名：" + fileInfo.FullName;
            }
        }

        /// <summary>
        /// Stages a compose: NewMessage fills To and the editor directly and returns, while the
        /// other types collect the source body, attachments and inline objects, derive recipients
        /// and subject, and enable timerDisplayMailMessage so the staged values appear once the
        /// caller sets _needDisplayMailMessage.
        /// </summary>
        public void LoadMessage(MailMessage mailMessage, MailSenderType type, ActiveUp.Net.Mail.Message _fileMessage = null)
        {
            _SenderType = type;
            _MailMessage = mailMessage;
            // The shared name lists are emptied before loading so the file-message branch below
            // only reads this message's attachment names.
            Facade.AttFileNames.Clear();
            Facade.EmbeddedNames.Clear();
            this._displayAttachmentIconList.Clear();
            attachments.Clear();

            if (type == MailSenderType.NewMessage)
            {
                tbTo.Text = _ToAddress;
                // Signature block with the account name, a mailto link to its address and the
                // current local time; &lt; and &gt; keep the angle brackets visible as text.
                string bodyHtml = "<font size=2 face=\"微软雅黑\">"
                    + "<br>"
                    + "<br>"
                    + "<br>"
                    + "--------------------- Send by SelteRex Email Client. ---------------------<br>"
                    + "发信邮箱 : \"" + _CurrentAccount.UserName + "\" &lt;"
                    + "<a href=\"mailto:" + _CurrentAccount.EmailAddress + "\">" + _CurrentAccount.EmailAddress + "</a>" + "&gt;"
                    + "<br>"
                    + System.DateTime.Now.ToString()
                    + "<br>";
                this._BodyInnerHTML = bodyHtml;
                htmlEditor.BodyHtml = this._BodyInnerHTML;
                return;
            }
            else
            {
                string Mailbox = "";

                // A message parsed from a file is treated as coming from "INBOX"; otherwise the
                // source message names its own mailbox.
                if (_fileMessage != null)
                {
                    Mailbox = "INBOX";
                }
                else
                {
                    Mailbox = mailMessage.Mailbox;
                }

                _CurrentAccount = _OneFacade._AccountInfo;

                string bodyString = "";
                string bodyHtml = "";

                // Three sources, chosen in order: the facade when there is no custom folder and no
                // parsed file, the custom folder when there is no parsed file, or the parsed file
                // when it has an HTML body. A parsed file without an HTML body matches none,
                // leaving bodyString empty.
                if (_OneFacade != null && _CustomFolder == null && _fileMessage == null)
                {
                    bodyHtml = _OneFacade.GetMessageBodyString(mailMessage, Mailbox);
                    // A null or empty body leads to one more identical request before continuing.
                    if ((bodyHtml == null) || (bodyHtml == ""))
                    {
                        bodyHtml = _OneFacade.GetMessageBodyString(mailMessage, Mailbox);
                    }
                    AddAttachmentList(_OneFacade.AttFileNames);
                    OriginalEmbeddeds = _OneFacade.GetMessageEmbeddeds(mailMessage, Mailbox, _CurrentAccount.EmailAddress, null, null);
                    bodyString = bodyHtml;
                }
                else if (_CustomFolder != null && _fileMessage == null)
                {
                    bodyString = _CustomFolder.CreateMessageBodyFile_Ext(mailMessage);
                    OriginalEmbeddeds = _OneFacade.GetMessageEmbeddeds(mailMessage, Mailbox, _CurrentAccount.EmailAddress, _CustomFolder._CustomFolderPath, null);
                    AddAttachmentList(_CustomFolder.AttFileNames);
                }
                else if (_fileMessage != null && _fileMessage.BodyHtml != null)
                {
                    // Inline files of a parsed message are looked up in the custom folder if set,
                    // otherwise in the account's folder under the main message folder.
                    string messageFolder = null;
                    if (_CustomFolder != null)
                    {
                        messageFolder = _CustomFolder._CustomFolderPath;
                    }
                    else
                    {
                        messageFolder = MainWindow._MailMessageFolder + "\\" + _CurrentAccount.EmailAddress;
                    }

                    bodyString = Facade.CreateBodyHtmlFromMessage(_fileMessage, messageFolder, (int)htmlEditor.Width, false);
                    OriginalEmbeddeds = _OneFacade.GetMessageEmbeddeds(null, null, _CurrentAccount.EmailAddress, messageFolder, _fileMessage);

                    AddAttachmentList(Facade.AttFileNames);
                }

                string mailMessageToAddressString = "";

                if (_fileMessage == null)
                {
                    if (type == MailSenderType.Reply)
                    {
                        // Reply addresses only the original sender.
                        _ToText = ActiveUp.Net.Mail.Codec.DecodingEmailAddress(mailMessage.From);
                    }
                    else if (type == MailSenderType.ReplyToAll)
                    {
                        // Reply-to-all starts with the sender and appends the original To list
                        // only when the sender text is non-empty; Forward sets no recipients here.
                        string newToString = mailMessage.From;
                        if (newToString.Length > 0)
                        {
                            newToString = newToString + ", " + mailMessage.To;
                        }

                        _ToText = ActiveUp.Net.Mail.Codec.DecodingEmailAddress(newToString);
                    }

                    string _CC = mailMessage.Cc;
                    _CCText = ActiveUp.Net.Mail.Codec.DecodingEmailAddress(_CC);

                    string subject = ActiveUp.Net.Mail.Codec.RFC2047Decode(mailMessage.Subject);
                    // Existing prefixes are stripped before one new prefix is added, so "回复: 转发:
                    // Hi" becomes "回复: Hi" on reply. "全部回复: " must be removed before "回复: ", since
                    // the shorter text is its tail and removing it first would leave "全部" stuck to
                    // the subject.
                    subject = subject.Replace("全部回复: ", "").Replace("回复: ", "").Replace("转发: ", "");
                    if (type == MailSenderType.Reply)
                    {
                        _SubjectText = "回复: " + subject;
                    }
                    else if (type == MailSenderType.ReplyToAll)
                    {
                        _SubjectText = "全部回复: " + subject;
                    }
                    else if (type == MailSenderType.Forward)
                    {
                        _SubjectText = "转发: " + subject;
                    }
                }
                else
                {
                    if (type == MailSenderType.Reply)
                    {
                        _ToText = ActiveUp.Net.Mail.Codec.DecodingEmailAddress(_fileMessage.From.Merged);
                    }
                    else if (type == MailSenderType.ReplyToAll)
                    {
                        string newToString = _fileMessage.From.Merged;
                        if (newToString.Length > 0)
                        {
                            foreach (ActiveUp.Net.Mail.Address address in _fileMessage.To)
                            {
                                newToString = newToString + ", " + address.Merged;
                            }
                        }

                        _ToText = ActiveUp.Net.Mail.Codec.DecodingEmailAddress(newToString);
                    }

                    // Each Cc and To address is prefixed with ", ", so the built string starts
                    // with a separator before decoding.
                    string _CC = "";
                    foreach (ActiveUp.Net.Mail.Address address in _fileMessage.Cc)
                    {
                        _CC = _CC + ", " + address.Merged;
                    }
                    _CCText = ActiveUp.Net.Mail.Codec.DecodingEmailAddress(_CC);

                    foreach (ActiveUp.Net.Mail.Address address in _fileMessage.To)
                    {
                        mailMessageToAddressString = mailMessageToAddressString + ", " + address.Merged;
                    }

                    string subject = ActiveUp.Net.Mail.Codec.RFC2047Decode(_fileMessage.Subject);
                    subject = subject.Replace("全部回复: ", "").Replace("回复: ", "").Replace("转发: ", "");
                    if (type == MailSenderType.Reply)
                    {
                        _SubjectText = "回复: " + subject;
                    }
                    else if (type == MailSenderType.ReplyToAll)
                    {
                        _SubjectText = "全部回复: " + subject;
                    }
                    else if (type == MailSenderType.Forward)
                    {
                        _SubjectText = "转发: " + subject;
                    }
                }

                // The editor uses this subject when it suggests a file name for saving.
                htmlEditor._mailMessageSubject = _SubjectText;
                string headerString = "";
                string newHeaderString = "";
                if (type == MailSenderType.Reply || type == MailSenderType.ReplyToAll)
                {
                    // The source body is parsed in a detached document and only the body's
                    // innerHTML is kept, dropping any head and html wrappers before quoting it
                    // under the header and rule.
                    string _bodyInnerHTML = this.CreateHTMLDoc(bodyString).body.innerHTML;

                    headerString = "<font size=2 face=\"微软雅黑\">"
                        + "<br>"
                        + "<br>"
                        + "<br>"
                        + "--------------------- Send by SelteRex Email Client. ---------------------<br>"
                        + "回信邮箱 : \"" + _CurrentAccount.UserName + "\" &lt;"
                        + "<a href=\"mailto:" + _CurrentAccount.EmailAddress + "\">" + _CurrentAccount.EmailAddress + "</a>" + "&gt;"
                        + "<br>"
                        + System.DateTime.Now.ToString()
                        + "<br>"
                        + "<hr>"
                        + "<br>"
                        + newHeaderString
                        + _bodyInnerHTML;
                    this._BodyInnerHTML = headerString;
                }
                else if (type == MailSenderType.Forward)
                {
                    // Same construction as the reply branch, plus a forwarded-message line above
                    // the quoted body.
                    string _bodyInnerHTML = this.CreateHTMLDoc(bodyString).body.innerHTML;

                    headerString = "<font size=2 face=\"微软雅黑\">"
                        + "<br>"
                        + "<br>"
                        + "<br>"
                        + "--------------------- Send by SelteRex Email Client. ---------------------<br>"
                        + "转发邮箱 : \"" + _CurrentAccount.UserName + "\" &lt;"
                        + "<a href=\"mailto:" + _CurrentAccount.EmailAddress + "\">" + _CurrentAccount.EmailAddress + "</a>" + "&gt;"
                        + "<br>"
                        + System.DateTime.Now.ToString()
                        + "<br>"
                        + "<hr>" + "<br>"
                        + "--------------------------- Forwarded message -----------------------------<br>"
                        + newHeaderString
                        + _bodyInnerHTML;

                    this._BodyInnerHTML = headerString;
                }
                // Displaying waits for the timer; callers such as OpenMailMethod set
                // _needDisplayMailMessage after this returns.
                this.timerDisplayMailMessage.IsEnabled = true;
            }
        }

        /// <summary>
        /// Displays the staged message once when requested and a body is staged, then reapplies the
        /// theme on this and every later tick while the timer stays enabled.
        /// </summary>
        void timerDisplayMailMessage_Tick(object sender, EventArgs e)
        {
            if (this._needDisplayMailMessage && this._BodyInnerHTML != "")
            {
                DisplayMailMessage();
                this._needDisplayMailMessage = false;
            }
            ChangeTheme();
        }

        /// <summary>
        /// Sets the editor body background to lightgray for the "Dark" theme and white for any
        /// other value; it does nothing until the editor has a document.
        /// </summary>
        public void ChangeTheme()
        {
            if (htmlEditor != null && htmlEditor._doc != null)
            {
                if (Facade._clientSettings.Theme == "Dark")
                {
                    htmlEditor._doc.body.style.setAttribute("background", "lightgray", 0);
                }
                else
                {
                    htmlEditor._doc.body.style.setAttribute("background", "white", 0);
                }
            }
        }

        /// <summary>
        /// Creates an HTMLDocument COM object from its class id, opens it for replacement and
        /// writes the HTML through late-bound "write", so callers can read the parsed body without
        /// showing anything.
        /// </summary>
        private mshtml.HTMLDocument CreateHTMLDoc(string htmlText)
        {
            HTMLDocument htmlDoc = null;
            htmlDoc = (HTMLDocument)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("25336920-03F9-11CF-8FD0-00AA00686F13")));
            ((mshtml.DispHTMLDocument)htmlDoc).open("text/html", "replace", null, null);
            htmlDoc.GetType().InvokeMember("write", BindingFlags.InvokeMethod, null, htmlDoc, new object[] { htmlText });
            return htmlDoc;
        }

        /// <summary>
        /// Pushes the staged body into the editor, refreshes its word count, copies subject, To and
        /// Cc into their boxes, sets the flag icon and rebuilds the attachment panel from the
        /// attachments list.
        /// </summary>
        public void DisplayMailMessage()
        {
            // The editor receives the same HTML in two properties, as the string to display and as
            // its body.
            htmlEditor._needDisplayedString = this._BodyInnerHTML;
            htmlEditor.BodyHtml = this._BodyInnerHTML;
            htmlEditor.WordCount();

            this.tbSubject.Text = this._SubjectText;
            this.tbTo.Text = this._ToText;
            this.tbCc.Text = this._CCText;

            if (_RedFlag)
            {
                this.picBoxRedFlag.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/Images/Email/red_flag_16_001.png", UriKind.RelativeOrAbsolute));
                this.picBoxRedFlag.ToolTip = "重要邮件";
            }
            else
            {
                this.picBoxRedFlag.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/Images/Email/no_image_16_001.png", UriKind.RelativeOrAbsolute));
                this.picBoxRedFlag.ToolTip = "普通邮件";
            }

            AddAttachment(attachments);
        }

        /// <summary>
        /// The help file is given as a relative name, so it is resolved against the current
        /// directory, which saveBtn_Click restores after its file dialog.
        /// </summary>
        private void toolStripButtonHelp_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process proc = new System.Diagnostics.Process();
            System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo();
            start.FileName = "Documentation.chm";
            proc.StartInfo = start;
            proc.Start();
        }

        private void printPreviewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            htmlEditor.wb.ShowPrintPreviewDialog();
        }

        /// <summary>
        /// Builds an outgoing message from the controls: UTF-8 charset, sender from the account
        /// when set, To and Cc split on commas and semicolons, an encoded subject, and the editor
        /// HTML with local image references replaced by cid: links to embedded objects and checked
        /// attachments.
        /// </summary>
        private ActiveUp.Net.Mail.Message CreateMessage()
        {
            ActiveUp.Net.Mail.Message message = new ActiveUp.Net.Mail.Message();
            message.Charset = "utf-8";

            if (_CurrentAccount != null)
            {
                message.From.Name = ActiveUp.Net.Mail.Codec.EncodingEmailAddress(_CurrentAccount.UserName);
                message.From.Email = _CurrentAccount.EmailAddress;
            }

            string emailMessageTo = ActiveUp.Net.Mail.Codec.EncodingEmailAddress(this.tbTo.Text);
            foreach (string addressStr in emailMessageTo.Split(new string[] { ",", ";" }, StringSplitOptions.None))
            {
                if (addressStr.Trim() != "")
                {
                    message.To.Add(addressStr.Trim());
                }
            }
            string emailMessageCc = ActiveUp.Net.Mail.Codec.EncodingEmailAddress(this.tbCc.Text);
            foreach (string addressStr in emailMessageCc.Split(new string[] { ",", ";" }, StringSplitOptions.None))
            {
                if (addressStr.Trim() != "")
                {
                    message.Cc.Add(addressStr.Trim());
                }
            }
            message.Subject = ActiveUp.Net.Mail.Codec.RFC2047Encode(this.tbSubject.Text, "UTF-8");

            string resultHtml = htmlEditor.BodyHtml;
            foreach (string item in OriginalEmbeddeds)
            {
                if (!Directory.Exists(item))
                {
                    if (File.Exists(item))
                    {
                        string cid = message.EmbeddedObjects.Add(item, true);
                        // The id comes back wrapped as "<id>"; trimming angle brackets and spaces
                        // gives the bare id a cid: URL needs.
                        cid = cid.Trim("<> ".ToCharArray());
                        resultHtml = resultHtml.Replace("src=\"" + item + "\"", "src=\"cid:" + cid + "\"");
                        resultHtml = resultHtml.Replace("src=\"file:///" + item + "\"", "src=\"cid:" + cid + "\"");
                    }
                }
            }
            foreach (string imagePath in htmlEditor.ImagePathList)
            {
                string itemUnEscaped = imagePath.Replace("file:///", "");
                itemUnEscaped = itemUnEscaped.Replace("/", "\\");
                itemUnEscaped = itemUnEscaped.Replace("%20", " ");
                string facadePath = imagePath.Replace("\\", "/");
                facadePath = facadePath.Replace(" ", "%20");
                facadePath = "file:///" + facadePath;
                if (!Directory.Exists(itemUnEscaped))
                {
                    if (File.Exists(itemUnEscaped))
                    {
                        string cid = message.EmbeddedObjects.Add(itemUnEscaped, true);
                        cid = cid.Trim("<> ".ToCharArray());
                        resultHtml = resultHtml.Replace("src=\"" + itemUnEscaped + "\"", "src=\"cid:" + cid + "\"");
                        resultHtml = resultHtml.Replace("src=\"file:///" + itemUnEscaped + "\"", "src=\"cid:" + cid + "\"");
                        resultHtml = resultHtml.Replace("src=\"" + facadePath + "\"", "src=\"cid:" + cid + "\"");
                    }
                }
            }
            // Every panel item is a MailAttachmentCheckItem; only checked items whose Tag path
            // exists are attached, and any src pointing at that path is rewritten too.
            foreach (MailAttachmentCheckItem mailAttachmentCheckItem in attachmentsPanel.Children)
            {
                if (mailAttachmentCheckItem.IsChecked && (File.Exists(mailAttachmentCheckItem.Tag.ToString())))
                {
                    string cid = message.Attachments.Add(mailAttachmentCheckItem.Tag.ToString(), true);
                    cid = cid.Trim("<> ".ToCharArray());
                    resultHtml = resultHtml.Replace("src=\"" + mailAttachmentCheckItem.Tag.ToString() + "\"", "src=\"cid:" + cid + "\"");
                    resultHtml = resultHtml.Replace("src=\"file:///" + mailAttachmentCheckItem.Tag.ToString() + "\"", "src=\"cid:" + cid + "\"");
                }
            }
            message.BodyHtml.Text = resultHtml;

            return message;
        }

        /// <summary>
        /// Encodes the text as gb2312 bytes, converts them to UTF-8 bytes and decodes those as
        /// UTF-8. Characters gb2312 can represent come back unchanged; others become whatever the
        /// gb2312 encoder substitutes.
        /// </summary>
        public static string GB2312_UTF8(string text)
        {
            Encoding gb = Encoding.GetEncoding("gb2312");
            Encoding utf8 = Encoding.GetEncoding("utf-8");
            byte[] temp = gb.GetBytes(text);
            temp = Encoding.Convert(gb, utf8, temp);
            string result = utf8.GetString(temp);
            return result;
        }

        /// <summary>
        /// Mirror of GB2312_UTF8: UTF-8 bytes are converted to gb2312 and decoded as gb2312, so
        /// characters without a gb2312 form are replaced during conversion.
        /// </summary>
        public static string UTF8_GB2312(string text)
        {
            Encoding utf8 = Encoding.GetEncoding("utf-8");
            Encoding gb = Encoding.GetEncoding("gb2312");
            byte[] temp = utf8.GetBytes(text);
            temp = Encoding.Convert(utf8, gb, temp);
            string result = gb.GetString(temp);
            return result;
        }

        /// <summary>
        /// Polls until the send work sets _SentFinished, then stops itself, restores the cursor,
        /// shows the outcome and closes.
        /// </summary>
        private void timerFinished_Tick(object sender, EventArgs e)
        {
            if (this._SentFinished)
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
                this.timerFinished.IsEnabled = false;

                string sentFailDetailMessage = "";

                // The first code found in the error text, tested in this order, picks the detail
                // text; an error containing both "550" and "554" gets the 550 text, and an error
                // with none of them gets no detail line.
                if (this._SentMailMessageError.Contains("421"))
                {
                    sentFailDetailMessage = "该IP发送行为异常，存在接收者大量不存在情况，被临时禁止连接。\n" +
                                "检查是否有用户发送病毒或者垃圾邮件，并核对发送列表有效性!";
                }
                else if (this._SentMailMessageError.Contains("451"))
                {
                    sentFailDetailMessage = "邮件正文带有垃圾邮件特征或发送环境缺乏规范性，被临时拒收。\n" +
                                "请保持邮件队列，两分钟后重投邮件。需调整邮件内容或优化发送环境！";
                }
                else if (this._SentMailMessageError.Contains("550"))
                {
                    sentFailDetailMessage = "邮件正文带有很多垃圾邮件特征或发送环境缺乏规范性。\n" +
                                "需调整邮件内容或优化发送环境!";
                }
                else if (this._SentMailMessageError.Contains("552"))
                {
                    sentFailDetailMessage = "不允许发送该类型的附件!\n" +
                                "发送的信件大小超过了网易邮箱允许接收的最大限制！";
                }
                else if (this._SentMailMessageError.Contains("553"))
                {
                    sentFailDetailMessage = "不允许发件人为空，请使用真实发件人发送！";
                }
                else if (this._SentMailMessageError.Contains("554"))
                {
                    sentFailDetailMessage = "发送的邮件内容包含了未被许可的信息，或被系统识别为垃圾邮件。" +
                                "\n请检查是否有用户发送病毒或者垃圾邮件！";
                }

                if (this._SentSuccess)
                {
                    System.Windows.MessageBox.Show("邮件发送成功！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    System.Windows.MessageBox.Show("邮件发送失败！已将邮件保存到草稿目录！\n\n" + sentFailDetailMessage, "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                // Setting _DialogResult before Close makes the Closing handler skip the discard
                // prompt and remove this dialog from the shared list, on failure as well as on
                // success.
                _DialogResult = true;
                this.Close();
            }
        }

        /// <summary>
        /// Rewrites the button text with one more dot per tick: counting 0 gives one dot, counting
        /// 9 gives ten, and the next tick resets to 0, so the text cycles through one to ten dots.
        /// </summary>
        private void timerSending_Tick(object sender, EventArgs e)
        {
            if (this._isSending)
            {
                if (this.counting == 10)
                {
                    this.counting = 0;
                }
                this.mailSendingBtnText.Text = "邮件发送中";
                for (int i = 0; i <= this.counting; i++)
                {
                    this.mailSendingBtnText.Text += ".";
                }
                this.counting++;
            }
        }

        /// <summary>
        /// Makes the subject usable as a file name by replacing each invalid file-name character
        /// with "_", e.g. "Re: plan?" becomes "Re_ plan_", then saves on request as SaveMailMethod
        /// does. The save flag is cleared only after a successful save, so a failed delete leaves
        /// the request pending for the next tick.
        /// </summary>
        private void timerSaveMessage_Tick(object sender, EventArgs e)
        {
            string subject = ActiveUp.Net.Mail.Codec.RFC2047Decode(this.tbSubject.Text);

            string filterStr = new string(System.IO.Path.GetInvalidFileNameChars());
            for (int i = 0; i < filterStr.Length; i++)
            {
                char c = filterStr[i];
                subject = subject.Replace(c.ToString(), "_");
            }
            this.htmlEditor._mailMessageSubject = subject;

            if (htmlEditor._needSaveMessage)
            {
                if (File.Exists(htmlEditor._saveMessageFileName))
                {
                    try
                    {
                        System.IO.File.Delete(htmlEditor._saveMessageFileName);
                    }
                    catch
                    {
                        System.Windows.MessageBox.Show("文件已存在，无法保存！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                }
                this.SaveMessage(htmlEditor._saveMessageFileName);
                htmlEditor._needSaveMessage = false;
                htmlEditor._saveMessageFileName = "";
                System.Windows.MessageBox.Show("邮件保存成功！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Builds a fresh message from the current controls through CreateMessage, so the saved
        /// file matches what a send would use, and stores it at fileName.
        /// </summary>
        public void SaveMessage(string fileName)
        {
            ActiveUp.Net.Mail.Message messageToSave = this.CreateMessage();
            messageToSave.StoreToFile(fileName);
        }

        /// <summary>
        /// A pending open is loaded as a reply-to-all and marked for display, then the editor's
        /// request flag is cleared.
        /// </summary>
        private void timerOpenMessage_Tick(object sender, EventArgs e)
        {
            if (htmlEditor._needOpenMessage)
            {
                LoadMessage(null, MailSenderType.ReplyToAll, ActiveUp.Net.Mail.Parser.ParseMessage(htmlEditor._openedMessageString));
                this._needDisplayMailMessage = true;
                htmlEditor._needOpenMessage = false;
            }
        }

        /// <summary>
        /// Combined handler for save, display, open and new-mail requests, followed by the theme
        /// colour. It sanitises _SubjectText rather than the subject box. Each request flag is
        /// cleared before its work runs, so a failed save is not retried.
        /// </summary>
        private void timerDoWork_Tick(object sender, EventArgs e)
        {
            string subject = ActiveUp.Net.Mail.Codec.RFC2047Decode(this._SubjectText);
            string filterStr = new string(System.IO.Path.GetInvalidFileNameChars());
            for (int i = 0; i < filterStr.Length; i++)
            {
                char c = filterStr[i];
                subject = subject.Replace(c.ToString(), "_");
            }
            this.htmlEditor._mailMessageSubject = subject;

            if (htmlEditor._needSaveMessage)
            {
                htmlEditor._needSaveMessage = false;
                if (File.Exists(htmlEditor._saveMessageFileName))
                {
                    try
                    {
                        System.IO.File.Delete(htmlEditor._saveMessageFileName);
                    }
                    catch
                    {
                        System.Windows.MessageBox.Show("文件已存在，无法保存！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                }
                this.SaveMessage(htmlEditor._saveMessageFileName);
                htmlEditor._saveMessageFileName = "";
                System.Windows.MessageBox.Show("邮件保存成功！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            // Display is checked before open, so a message opened on this tick is displayed on a
            // later tick.
            if (this._needDisplayMailMessage && this._BodyInnerHTML != "")
            {
                this._needDisplayMailMessage = false;
                DisplayMailMessage();
            }

            if (htmlEditor._needOpenMessage)
            {              
                htmlEditor._needOpenMessage = false;
                LoadMessage(null, MailSenderType.ReplyToAll, ActiveUp.Net.Mail.Parser.ParseMessage(htmlEditor._openedMessageString));
                this._needDisplayMailMessage = true;
            }

            // LoadMessage fills the editor and To box for a new message, but the staged fields are
            // then cleared and DisplayMailMessage pushes those empty values, so the body and boxes
            // end up empty.
            if (htmlEditor._needNewMessage)
            {
                htmlEditor._needNewMessage = false;
                LoadMessage(null, MailSenderType.NewMessage, null);
                this._BodyInnerHTML = "";
                this._SubjectText = "";
                this._ToText = "";
                this._FromText = "";
                this._CCText = "";
                this.DisplayMailMessage();
            }

            if (Facade._clientSettings.Theme == "Dark")
            {
                htmlEditor._doc.body.style.setAttribute("background", "lightgray", 0);
            }
            else
            {
                htmlEditor._doc.body.style.setAttribute("background", "white", 0);
            }
        }

        /// <summary>
        /// Clears and rebuilds the icon dictionary for exactly the given files, keyed by bare file
        /// name so that later files with the same name overwrite earlier ones.
        /// </summary>
        private void UpdateAttachmentIcons(List<string> files)
        {
            attachmentIcons.Clear();

            foreach (string file in files)
            {
                System.Windows.Controls.Image icFile = new System.Windows.Controls.Image();
                // The file's system icon is turned into a Bitmap and then into a BitmapImage
                // usable as a WPF image source.
                icFile.Source = FileIcon.BitmapToBitmapImage(new System.Drawing.Bitmap(FileIcon.GetFileIcon(file)));
                attachmentIcons[System.IO.Path.GetFileName(file)] = icFile;
            }
        }

        private void MailSenderForm_LocationChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Clicking Cc sends the next contact picked into the Cc box.
        /// </summary>
        private void tbCc_Click(object sender, EventArgs e)
        {
            this._tbTo_or_tbCc = false;
        }

        /// <summary>
        /// Clicking To sends the next contact picked into the To box.
        /// </summary>
        private void tbTo_Click(object sender, EventArgs e)
        {
            this._tbTo_or_tbCc = true;
        }

        /// <summary>
        /// Breadth-first walk of the visual tree from root; the list is cleared first and then
        /// receives every Control met, root included, in level order.
        /// </summary>
        public void FindControl(System.Windows.DependencyObject root, List<System.Windows.Controls.Control> controls)
        {
            controls.Clear();
            Queue<System.Windows.DependencyObject> queue = new Queue<System.Windows.DependencyObject>();
            queue.Enqueue(root);
            while (queue.Count > 0)
            {
                System.Windows.DependencyObject current = queue.Dequeue();
                System.Windows.Controls.Control control = current as System.Windows.Controls.Control;
                if (control != null)
                {
                    controls.Add(control);
                }
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(current); i++)
                {
                    System.Windows.DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child != null)
                    {
                        queue.Enqueue(child);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first control in the constructor's list whose own IsFocused is true, or null
        /// when none is. The edit buttons treat null as a request for the HTML editor.
        /// </summary>
        public System.Windows.Controls.Control GetActiveControl()
        {
            for (int i = 0; i < controls.Count; i++)
            {
                System.Windows.Controls.Control control = controls[i];
                if (control.IsFocused)
                {
                    return control;
                }
            }
            return null;
        }

        /// <summary>
        /// The type filter is this window's runtime type, so only descendants whose exact type
        /// equals it are tested for focus.
        /// </summary>
        public System.Windows.Controls.Control GetFocusedControl()
        {
            List<System.Windows.Controls.Control> list = this.GetChildObjects<System.Windows.Controls.Control>(this, this.GetType());
            foreach (System.Windows.Controls.Control control in list)
            {
                if (control.IsFocused)
                {
                    return control;
                }
            }
            return null;
        }

        /// <summary>
        /// Depth-first search of all visual descendants; a child is added when it is a T whose
        /// exact runtime type equals typename, and its own subtree is always searched too, so
        /// nested matches are also listed.
        /// </summary>
        public List<T> GetChildObjects<T>(DependencyObject obj, Type typename) where T : FrameworkElement
        {
            DependencyObject child = null;
            List<T> list = new List<T>();
            for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);
                if ((child is T) && (((T)child).GetType() == typename))
                {
                    list.Add((T)child);
                }
                list.AddRange(GetChildObjects<T>(child, typename));
            }
            return list;
        }

        /// <summary>
        /// Same walk, matching by name; a null or empty name matches every T. The single "|"
        /// evaluates both sides, which here only affects speed.
        /// </summary>
        public List<T> GetChildObjects<T>(DependencyObject obj, string name) where T : FrameworkElement
        {
            DependencyObject child = null;
            List<T> list = new List<T>();
            for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);
                if ((child is T && (((T)child).Name == name | string.IsNullOrEmpty(name))))
                {
                    list.Add((T)child);
                }
                list.AddRange(GetChildObjects<T>(child, name));
            }
            return list;
        }

        /// <summary>
        /// Returns the first match in pre-order, a child before that child's descendants and those
        /// before the next sibling, or null when nothing matches.
        /// </summary>
        public T GetChildObject<T>(DependencyObject obj, string name) where T : FrameworkElement
        {
            DependencyObject child = null;
            T grandChild = null;
            for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);
                if ((child is T && (((T)child).Name == name | string.IsNullOrEmpty(name))))
                {
                    return (T)child;
                }
                else
                {
                    grandChild = GetChildObject<T>(child, name);
                    if (grandChild != null)
                    {
                        return grandChild;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Walks visual parents upward from obj, excluding obj itself, and returns the nearest T
        /// with that name, or any T when name is null or empty.
        /// </summary>
        public T GetParentObject<T>(DependencyObject obj, string name) where T : FrameworkElement
        {
            DependencyObject parent = VisualTreeHelper.GetParent(obj);
            while (parent != null)
            {
                if ((parent is T && (((T)parent).Name == name | string.IsNullOrEmpty(name))))
                {
                    return (T)parent;
                }
                parent = VisualTreeHelper.GetParent(parent);
            }
            return null;
        }

        /// <summary>
        /// A focused TextBox undoes its own edit; with nothing focused in the list the HTML editor
        /// undoes; any other focused control gets no action. The four buttons below use the same
        /// routing.
        /// </summary>
        private void undoBtn_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Control activeControl = this.GetActiveControl();
            if (activeControl != null && activeControl is System.Windows.Controls.TextBox)
            {
                (activeControl as System.Windows.Controls.TextBox).Undo();
            }
            else if (activeControl == null)
            {
                this.htmlEditor.Undo();
            }
        }

        /// <summary>
        /// Routing as in undoBtn_Click, applied to cut.
        /// </summary>
        private void cutBtn_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Control activeControl = this.GetActiveControl();
            if (activeControl != null && activeControl is System.Windows.Controls.TextBox)
            {
                (activeControl as System.Windows.Controls.TextBox).Cut();
            }
            else if (activeControl == null)
            {
                this.htmlEditor.Cut();
            }
        }

        /// <summary>
        /// Routing as in undoBtn_Click, applied to copy.
        /// </summary>
        private void copyBtn_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Control activeControl = this.GetActiveControl();
            if (activeControl != null && activeControl is System.Windows.Controls.TextBox)
            {
                (activeControl as System.Windows.Controls.TextBox).Copy();
            }
            else if (activeControl == null)
            {
                this.htmlEditor.Copy();
            }
        }

        /// <summary>
        /// Routing as in undoBtn_Click, applied to paste.
        /// </summary>
        private void pasteBtn_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Control activeControl = this.GetActiveControl();
            if (activeControl != null && activeControl is System.Windows.Controls.TextBox)
            {
                (activeControl as System.Windows.Controls.TextBox).Paste();
            }
            else if (activeControl == null)
            {
                this.htmlEditor.Paste();
            }
        }

        /// <summary>
        /// Routing as in undoBtn_Click, applied to select-all.
        /// </summary>
        private void selectAllBtn_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Control activeControl = this.GetActiveControl();
            if (activeControl != null && activeControl is System.Windows.Controls.TextBox)
            {
                (activeControl as System.Windows.Controls.TextBox).SelectAll();
            }
            else if (activeControl == null)
            {
                this.htmlEditor.SelectAll();
            }
        }

        /// <summary>
        /// The button is disabled first so repeated clicks do nothing while checks run; each early
        /// exit re-enables it.
        /// </summary>
        private void sendBtn_Click(object sender, RoutedEventArgs e)
        {
            sendBtn.IsEnabled = false;

            if (!System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
            {
                System.Windows.MessageBox.Show("无网络连接，请检查网络！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                sendBtn.IsEnabled = true;
                return;
            }

            if (this._isSending)
            {
                System.Windows.MessageBox.Show("正在发送邮件，请等待...", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                sendBtn.IsEnabled = true;
                return;
            }

            // ValidateFields re-enables the button on success too, so it is disabled again
            // straight away.
            if (ValidateFields())
            {
                sendBtn.IsEnabled = false;

                // The window is unpinned and shows the unpinned icon while the send proceeds.
                this.Topmost = false;

                lockDialogBtnImage.Source = new BitmapImage(new Uri("Resources/Images/ThumbtackPin/Thumbtack_pin_48_unlock_001.png", UriKind.RelativeOrAbsolute));

                _isSending = true;

                this.timerSending.IsEnabled = true;

                // Only checked panel items are sent, each path once.
                attachments.Clear();
                foreach (MailAttachmentCheckItem mailAttachmentCheckItem in attachmentsPanel.Children)
                {
                    if (mailAttachmentCheckItem.IsChecked)
                    {
                        if (!attachments.Contains(mailAttachmentCheckItem.Tag.ToString()))
                        {
                            attachments.Add(mailAttachmentCheckItem.Tag.ToString());
                        }
                    }
                }

                // Inline files are the source message's objects plus the editor's images, the
                // latter converted from file URLs to Windows paths as in CreateMessage, with
                // duplicates skipped.
                List<string> embeddeds = new List<string>();
                foreach (string item in OriginalEmbeddeds)
                {
                    if (!embeddeds.Contains(item))
                    {
                        embeddeds.Add(item);
                    }
                }

                foreach (string imagePath in htmlEditor.ImagePathList)
                {
                    string itemUnEscaped = imagePath.Replace("file:///", "");
                    itemUnEscaped = itemUnEscaped.Replace("/", "\\");
                    itemUnEscaped = itemUnEscaped.Replace("%20", " ");
                    if (!embeddeds.Contains(itemUnEscaped))
                    {
                        embeddeds.Add(itemUnEscaped);
                    }
                }
                // The built message is kept in _CurrentMessage and passed to SendMessage along
                // with the raw field texts.
                this._CurrentMessage = this.CreateMessage();
                if (_CurrentAccount != null && _OneFacade != null)
                {
                    string strHtml = htmlEditor.BodyHtml;
                    _SentMailMessageError = "";
                    // The worker thread only queues the send at Background priority, so
                    // SendMessage runs on the UI thread and may read tbTo and the other boxes
                    // directly; the wait cursor and timerFinished below are set before it runs.
                    Thread thread = new Thread(new ThreadStart(() =>
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(new DoTask(() =>
                        {
                            _SentSuccess = _OneFacade.SendMessage(tbTo.Text, tbCc.Text, tbSubject.Text, strHtml, attachments.ToArray(), embeddeds.ToArray(), _SenderType, _MailMessage, _CurrentMessage, _CustomFolder);

                            _SentFinished = true;
                            _SentMailMessageError = _OneFacade._SentMailMessageError;
                        }), DispatcherPriority.Background);
                    }));
                    thread.Start();
                    this.Cursor = System.Windows.Input.Cursors.Wait;
                    this.timerFinished.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Suggests a file name from the editor's subject, or from the opened file's name when the
        /// subject is empty, with invalid file-name characters replaced by "_", then saves the
        /// composed message to the chosen .eml path. The current directory is captured before the
        /// dialog and restored afterwards, whether or not the user saves.
        /// </summary>
        private void saveBtn_Click(object sender, RoutedEventArgs e)
        {
            string suggestedFileName = "";
            if (htmlEditor._mailMessageSubject != "")
            {
                suggestedFileName = htmlEditor._mailMessageSubject;
            }
            else
            {
                suggestedFileName = htmlEditor._openMessageFileName;
            }

            string filterStr = new string(System.IO.Path.GetInvalidFileNameChars());
            for (int i = 0; i < filterStr.Length; i++)
            {
                char c = filterStr[i];
                suggestedFileName = suggestedFileName.Replace(c.ToString(), "_");
            }
            htmlEditor._mailMessageSubject = suggestedFileName;

            string bakCurrentDirectory = System.IO.Directory.GetCurrentDirectory();

            SaveFileDialog saveDlg = new SaveFileDialog();
            saveDlg.Filter = "SelteRex Email Files (eml)|*.eml";
            // The dialog itself asks before overwriting an existing file.
            saveDlg.OverwritePrompt = true;
            saveDlg.FileName = suggestedFileName;

            if (saveDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {               
                ActiveUp.Net.Mail.Message message = this.CreateMessage();
                message.StoreToFile(saveDlg.FileName);

                System.Windows.MessageBox.Show("保存邮件成功！！！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            System.IO.Directory.SetCurrentDirectory(bakCurrentDirectory);
        }

        /// <summary>
        /// Same call as printPreviewToolStripMenuItem_Click.
        /// </summary>
        private void printBtn_Click(object sender, RoutedEventArgs e)
        {
             htmlEditor.wb.ShowPrintPreviewDialog();
        }

        /// <summary>
        /// Toggles Topmost and swaps the pin icon; the label is changed only when unpinning.
        /// </summary>
        private void lockDialogBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.Topmost)
            {
                lockDialogBtnImage.Source = new BitmapImage(new Uri("/Resources/Images/ThumbtackPin/Thumbtack_pin_48_unlock_001.png", UriKind.RelativeOrAbsolute));
                this.lockDialogBtnText.Text = "按下图钉顶置窗口";
                this.Topmost = false;
            }
            else
            {
                lockDialogBtnImage.Source = new BitmapImage(new Uri("/Resources/Images/ThumbtackPin/Thumbtack_pin_48_lock_001.png", UriKind.RelativeOrAbsolute));
                this.Topmost = true;
            }
        }

        /// <summary>
        /// Picked files are added to both lists without duplicates, icons are rebuilt for every
        /// displayed file, and panel items are appended only for the files just picked. Picking an
        /// already listed file again still adds a second panel item.
        /// </summary>
        private void addAttachmentBtn_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Multiselect = true;

            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                foreach (string fileName in openFileDialog.FileNames)
                {
                    if (!_displayAttachmentIconList.Contains(fileName))
                    {
                        _displayAttachmentIconList.Add(fileName);
                    }
                    if (!attachments.Contains(fileName))
                    {
                        attachments.Add(fileName);
                    }
                }
                UpdateAttachmentIcons(_displayAttachmentIconList);

                foreach (string filename in openFileDialog.FileNames)
                {
                    FileInfo fileInfo = new FileInfo(filename);

                    MailAttachmentCheckItem mailAttachmentCheckItem = new MailAttachmentCheckItem();

                    var filenameNotext = fileInfo.Name.Replace(fileInfo.Extension, "");
                    if (filenameNotext.Length > 10)
                    {
                        filenameNotext = filenameNotext.Substring(0, 10);
                        filenameNotext += "...";
                        filenameNotext += fileInfo.Extension;

                        mailAttachmentCheckItem.attachmentText.Content = (filenameNotext);
                    }
                    else
                    {
                        mailAttachmentCheckItem.attachmentText.Content = (fileInfo.Name);
                    }

                    this.attachmentsPanel.Children.Add(mailAttachmentCheckItem);
                    string iconName = System.IO.Path.GetFileName(filename);

                    System.Windows.Controls.Image icFile;
                    attachmentIcons.TryGetValue(iconName, out icFile);

                    mailAttachmentCheckItem.attachmentIcon.Source = icFile.Source;
                    mailAttachmentCheckItem.Tag = filename;
                    mailAttachmentCheckItem.IsChecked = true;
                    mailAttachmentCheckItem.ToolTip = "附件文件名：" + fileInfo.FullName;
                }
            }
        }

        /// <summary>
        /// An unsent draft with content asks for confirmation: No cancels the close, Yes removes
        /// the dialog from the shared list. An empty unsent draft closes without a prompt. After a
        /// finished send the dialog is removed and closes.
        /// </summary>
        private void MailSenderDialog_Closing(object sender, CancelEventArgs e)
        {
            if (!_DialogResult)
            {
                if (!IsEmpty())
                {
                    if(System.Windows.MessageBox.Show("邮件没有发送！ 撤销你的邮件吗?", "确认", MessageBoxButton.YesNo, MessageBoxImage.Question) == System.Windows.MessageBoxResult.No)
                    {
                        e.Cancel = true;
                    }
                    else
                    {
                        MainWindow.mailSenderFormList.Remove(this);
                        e.Cancel = false;
                    }
                }
            }
            if (_DialogResult)
            {
                MainWindow.mailSenderFormList.Remove(this);
                e.Cancel = false;
            }
        }

        /// <summary>
        /// The closed window's timers stop, so that they no longer tick against its editor.
        /// </summary>
        private void MailSenderDialog_Closed(object sender, EventArgs e)
        {
            this.timerSending.Stop();
            this.timerFinished.Stop();
            this.timerDoWork.Stop();
            this.timerDisplayMailMessage.Stop();
        }

        /// <summary>
        /// Focus on To sends the next contact picked into the To box.
        /// </summary>
        private void tbTo_GotFocus(object sender, RoutedEventArgs e)
        {
            _tbTo_or_tbCc = true;
        }

        /// <summary>
        /// Focus on Cc sends the next contact picked into the Cc box.
        /// </summary>
        private void tbCc_GotFocus(object sender, RoutedEventArgs e)
        {
            _tbTo_or_tbCc = false;
        }

        /// <summary>
        /// The editor gets the main window's count of days run without a licence when the window
        /// loads.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            htmlEditor._RunDaysWithoutCopyRight = MainWindow._MainWindow._RunDaysWithoutCopyRight;
        }
    }
}
