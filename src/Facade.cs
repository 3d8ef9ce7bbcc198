/*
 * Acts as the shared entry point for mail work: one lazily created instance loads the account
 * settings, builds one OneMailboxFacade per account address and picks the current account. Most
 * per-account methods look up that account's OneMailboxFacade by e-mail address and forward the
 * call, so an account needs a dictionary entry before its stores or messages are used. Most state
 * sits in static fields shared by every caller. A separate group of static methods turns a message
 * opened from a file into editor HTML, extracting its parts to disk and listing their paths in
 * AttFileNames and EmbeddedNames.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ActiveUp.Net.Mail;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// 邮件部分的总入口：所有邮箱账户、当前账户和客户端设置
    /// Each account's work is done by its OneMailboxFacade; the accounts of all of them together
    /// by AllMailboxFacade.
    /// </summary>
    public class Facade
    {
        private static Facade _Instance;

        /// <summary>
        /// Starts as the initial settings; GetDefaultAccountInfo and SaveClientSettings use
        /// whatever object is stored here when they run.
        /// </summary>
        public static ClientSettings _clientSettings = new ClientSettings();
        public static AccountSettings _accSettings = new AccountSettings();

        /// <summary>
        /// 每个邮箱账户的OneMailboxFacade，以邮箱地址为键，按账户顺序排列
        /// </summary>
        public static Dictionary<string, OneMailboxFacade> _DicOneMailboxFacade = new Dictionary<string, OneMailboxFacade>();
        /// <summary>
        /// Null when no account exists; DeleteAccountInfo moves it together with
        /// _CurrentAccountInfo.
        /// </summary>
        public static OneMailboxFacade _CurrentOneFacade;
        public static AccountSettings.AccountInfo _CurrentAccountInfo;
        public static AllMailboxFacade _AllMailboxFacade;
        public static CustomFolder _CurrentCustomFolder;

        public static bool _IsSelteRexMailBusy = false;
        public static bool _UserInterrupte = false;
        public static bool _isSelteRexMailDeleteMessage = false;

        /// <summary>
        /// The attachment and inline files of the message CreateBodyHtmlFromMessage last wrote.
        /// </summary>
        public static List<string> AttFileNames = new List<string>();
        public static List<string> EmbeddedNames = new List<string>();

        public bool SendReceiveBtnClicked = false;
        public bool _isSaveingMailMessage = false;
        public int _rightSpineWidth = 0;

        /// <summary>
        /// The first call, made once the data folder is known, loads the accounts and makes the
        /// default account the current one.
        /// </summary>
        public static Facade GetInstance()
        {
            if (_Instance == null)
            {
                _Instance = new Facade();
            }
            return _Instance;
        }

        private Facade()
        {
            // MainWindow._ConfigurationFolder must already be set, since AccountSettingsFile is
            // built from it here; a missing file gives an empty account list.
            _accSettings = AccountSettings.Load(AccountSettingsFile);
            foreach (AccountSettings.AccountInfo accountInfo in _accSettings)
            {
                // Dictionary.Add throws ArgumentException if two saved accounts share an e-mail
                // address, which aborts the constructor before _Instance is assigned.
                _DicOneMailboxFacade.Add(accountInfo.EmailAddress, new OneMailboxFacade(accountInfo));
            }
            _AllMailboxFacade = AllMailboxFacade.GetInstance();
            // This is the same AccountSettings object, not a copy, so accounts added or removed
            // through Facade are seen by AllMailboxFacade too.
            AllMailboxFacade._AccountSettings = _accSettings;
            // The default account comes first and then its facade; both are null with no accounts,
            // because GetOneMailboxFacade passes null through.
            _CurrentAccountInfo = GetDefaultAccountInfo();
            _CurrentOneFacade = GetOneMailboxFacade(_CurrentAccountInfo);
        }

        private static string AccountSettingsFile
        {
            // Account settings live in the configuration folder, while SaveClientSettings writes
            // Client.Settings to the local application data folder.
            get { return Path.Combine(MainWindow._ConfigurationFolder, "Account.Settings"); }
        }

        #region Accounts and settings
        public IEnumerable<AccountSettings.AccountInfo> GetAllAccountInfo()
        {
            // Returns a copy of the list, so a caller may add or delete accounts while looping
            // over the result.
            return new List<AccountSettings.AccountInfo>(_accSettings);
        }

        /// <summary>
        /// The default account, else the first one; null when there is none.
        /// </summary>
        public AccountSettings.AccountInfo GetDefaultAccountInfo()
        {
            // Example: with accounts A and B and DefaultAccount equal to B's address, the loop
            // returns B. If DefaultAccount names no current account, the result is A.
            foreach (AccountSettings.AccountInfo accountInfo in _accSettings)
            {
                if (accountInfo.EmailAddress == _clientSettings.DefaultAccount)
                {
                    return accountInfo;
                }
            }
            return _accSettings.Count > 0 ? _accSettings[0] : null;
        }

        public void SetDefaultAccountInfo(AccountSettings.AccountInfo accountInfo)
        {
            // Only the in-memory settings change; the choice lasts past exit once
            // SaveClientSettings writes it.
            _clientSettings.DefaultAccount = accountInfo.EmailAddress;
        }

        public void AddAccountInfo(AccountSettings.AccountInfo accountInfo)
        {
            // _DicOneMailboxFacade is not touched here, so GetOneMailboxFacade returns null for
            // the new address until an entry is added for it.
            _accSettings.Add(accountInfo);
        }

        /// <summary>
        /// Removes the account from the settings; the caller removes its OneMailboxFacade. The
        /// current account moves to the default one.
        /// </summary>
        public void DeleteAccountInfo(AccountSettings.AccountInfo accountInfo)
        {
            _accSettings.Remove(accountInfo);
            // This is a reference comparison. If the deleted account was also the default,
            // GetDefaultAccountInfo falls back to the first remaining account, or to null.
            if (_CurrentAccountInfo == accountInfo)
            {
                _CurrentAccountInfo = GetDefaultAccountInfo();
                _CurrentOneFacade = GetOneMailboxFacade(_CurrentAccountInfo);
            }
        }

        public OneMailboxFacade GetOneMailboxFacade(AccountSettings.AccountInfo accountInfo)
        {
            return accountInfo == null ? null : GetOneMailboxFacade(accountInfo.EmailAddress);
        }

        public OneMailboxFacade GetOneMailboxFacade(string emailAddress)
        {
            OneMailboxFacade oneFacade;
            // A null address is looked up as "" because TryGetValue throws on a null key; a
            // missing key leaves oneFacade null.
            _DicOneMailboxFacade.TryGetValue(emailAddress ?? "", out oneFacade);
            return oneFacade;
        }

        public OneMailboxFacade GetDefaultOneMailboxFacade()
        {
            return GetOneMailboxFacade(GetDefaultAccountInfo());
        }

        public void SaveAllAccountSettings()
        {
            AccountSettings.Save(AccountSettingsFile, _accSettings);
        }

        public void SaveClientSettings()
        {
            ClientSettings.Save(Path.Combine(MainWindow._ApplicationDataLocal_APP_Folder, "Client.Settings"), _clientSettings);
        }
        #endregion

        #region Message stores of one account
        public MessageStore GetMessageStore(AccountSettings.AccountInfo accountInfo)
        {
            // Each store getter forwards to the account's OneMailboxFacade without a null check,
            // so the account must already have an entry in _DicOneMailboxFacade.
            return GetOneMailboxFacade(accountInfo).GetMessageStore();
        }

        public MessageStore GetMessageStoreSent(AccountSettings.AccountInfo accountInfo)
        {
            return GetOneMailboxFacade(accountInfo).GetMessageStoreSent();
        }

        public MessageStore GetMessageStoreDelete(AccountSettings.AccountInfo accountInfo)
        {
            return GetOneMailboxFacade(accountInfo).GetMessageStoreDelete();
        }

        public MessageStore GetMessageStoreCustom(AccountSettings.AccountInfo accountInfo)
        {
            return GetOneMailboxFacade(accountInfo).GetMessageStoreCustom();
        }

        public MessageStore GetMessageStoreJunkEmail(AccountSettings.AccountInfo accountInfo)
        {
            return GetOneMailboxFacade(accountInfo).GetMessageStoreJunkEmail();
        }

        public MessageStore GetMessageStoreDrafts(AccountSettings.AccountInfo accountInfo)
        {
            return GetOneMailboxFacade(accountInfo).GetMessageStoreDrafts();
        }

        public void LoadMessageStore(string mailbox, MessageStore messageStore, AccountSettings.AccountInfo accountInfo)
        {
            // Loading and saving by mailbox name are likewise passed straight to the account's
            // OneMailboxFacade.
            GetOneMailboxFacade(accountInfo).LoadMessageStore(mailbox, messageStore);
        }

        public void SaveMailMessages(string mailbox, BindingList<MailMessage> mailMessages, AccountSettings.AccountInfo accountInfo)
        {
            GetOneMailboxFacade(accountInfo).SaveMailMessages(mailbox, mailMessages);
        }

        public void SaveAllMailMessages()
        {
            foreach (OneMailboxFacade oneFacade in _DicOneMailboxFacade.Values)
            {
                oneFacade.SaveAllMailMessages();
            }
        }

        /// <summary>
        /// Receives the mailbox of the account; the caller has connected it.
        /// </summary>
        public void RetrieveMessages(string mailbox, AccountSettings.AccountInfo accountInfo)
        {
            GetOneMailboxFacade(accountInfo).RetrieveMessages(mailbox);
        }

        /// <summary>
        /// Deletes the messages on the server: POP3 messages by their unique id. IMAP messages
        /// stay on the server, as everywhere else in the program. A null account means each
        /// message's own account. The caller updates the local stores; a failure ends the run
        /// with its exception.
        /// </summary>
        public void DeleteMessage(List<MailMessage> mailMessages, string folderText, AccountSettings.AccountInfo accountInfo)
        {
            foreach (MailMessage mailMessage in mailMessages)
            {
                // With no account given, each message finds its own account, so one call can
                // delete messages of several accounts.
                OneMailboxFacade oneFacade = accountInfo != null ? GetOneMailboxFacade(accountInfo) : GetOneMailboxFacade(mailMessage.AccountInfo);
                if (oneFacade != null && oneFacade._AccountInfo.MailAccountType == AccountType.POP3)
                {
                    oneFacade._pop3Controller.DeleteMessage(mailMessage.Id);
                }
            }
        }
        #endregion

        #region Body of a message opened from a file
        /// <summary>
        /// Writes the message's inline parts and attachments to &lt;folderPath&gt;\&lt;MessageId&gt;\ (the
        /// temporary folder when folderPath is null), lists them in EmbeddedNames and
        /// AttFileNames, and returns the HTML for the editor with its images pointing at those
        /// files. With fitWidth, an image wider than width - 50 is shown that wide.
        /// </summary>
        public static string CreateBodyHtmlFromMessage(Message message, string folderPath, int width, bool fitWidth)
        {
            // Both lists are static and shared, so a caller must read them before the next call
            // replaces their contents.
            AttFileNames.Clear();
            EmbeddedNames.Clear();
            // Parts go into one folder per message, named from MessageId by
            // OneMailboxFacade.ToEmbeddedFileName, so opening the same message again reuses its
            // files.
            string partFolder = Path.Combine(folderPath ?? Path.GetTempPath(), OneMailboxFacade.ToEmbeddedFileName(message.MessageId));
            // Example: width 800 with fitWidth gives 750, so a 1024-pixel image is shown 750 wide.
            // Without fitWidth, int.MaxValue keeps LinkImage from adding a width to any real
            // image.
            int maxWidth = fitWidth ? width - 50 : int.MaxValue;

            string bodyHtml = message.BodyHtml.Text;
            if (bodyHtml == "")
            {
                // A message with no HTML body is shown as its plain text, each newline turned into
                // <br>.
                bodyHtml = "<html><body>" + message.BodyText.Text.Replace("\n", "<br>") + "</body></html>";
            }

            foreach (MimePart embed in message.EmbeddedObjects)
            {
                // A quoted name keeps only the text between the first pair of quotes:
                // name="logo.gif" splits into name=, logo.gif and an empty piece, and the second
                // piece is used.
                string[] names = (embed.ContentName ?? embed.Filename).Split('"');
                string name = ValidFileName(names.Length > 1 ? names[1] : names[0]);
                if (name == "")
                {
                    // A part with no usable name is neither stored, linked nor listed.
                    continue;
                }
                string file = ShownImage(StorePart(embed, partFolder, name));
                // The HTML refers to the part by its EmbeddedObjectLink, and that reference is
                // swapped for the stored file's path.
                bodyHtml = LinkImage(bodyHtml, embed.EmbeddedObjectLink, file, maxWidth);
                EmbeddedNames.Add(file);
            }

            foreach (MimePart attachment in message.Attachments)
            {
                string name = Codec.RFC2047Decode(attachment.Filename);
                // The extension is taken from the last dot, so report.v2.pdf keeps .pdf with stem
                // report.v2, and a name with no dot gets .eml.
                string extension = ValidFileName(name.Contains(".") ? name.Substring(name.LastIndexOf(".")) : ".eml");
                string stem = ValidFileName(name.Contains(".") ? name.Substring(0, name.LastIndexOf(".")) : name);
                name = stem + extension;
                // A name that an earlier attachment of this message took gets a number:
                // image.jpeg, image(2).jpeg, image(3).jpeg.
                for (int number = 2; AttFileNames.Exists(f => string.Equals(f, Path.Combine(partFolder, name), StringComparison.OrdinalIgnoreCase)); number++)
                {
                    name = stem + "(" + number + ")" + extension;
                }
                // Every attachment is listed in AttFileNames, but only a picture is also linked
                // into the HTML.
                string file = StorePart(attachment, partFolder, name);
                AttFileNames.Add(file);
                if (FileValidation.IsPicture(file, GlobalClass._G_Pic_FileEx))
                {
                    bodyHtml = LinkImage(bodyHtml, attachment.EmbeddedObjectLink, ShownImage(file), maxWidth);
                }
            }
            return bodyHtml;
        }

        private static string ValidFileName(string name)
        {
            // Each character that Path.GetInvalidFileNameChars reports becomes an underscore, so a
            // name like a:b.txt becomes a_b.txt.
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            return name;
        }

        private static string StorePart(MimePart part, string folder, string name)
        {
            // CreateDirectory does nothing when the folder exists, so it can run for every part.
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, name);
            // An existing file is kept, not overwritten, so a part extracted by an earlier call is
            // reused as it is.
            if (!File.Exists(file))
            {
                part.StoreToFile(file);
            }
            return file;
        }

        /// <summary>
        /// A .png picture is shown from a .jpg copy, as the mailboxes do.
        /// </summary>
        private static string ShownImage(string file)
        {
            if (Path.GetExtension(file).ToLower() == ".png" && FileValidation.IsPicture(file, GlobalClass._G_Pic_FileEx))
            {
                string jpeg = Path.ChangeExtension(file, ".jpg");
                // The .jpg copy is made once and reused on later calls.
                if (!File.Exists(jpeg))
                {
                    SaveAsJpeg(file, jpeg);
                }
                return jpeg;
            }
            return file;
        }

        private static void SaveAsJpeg(string file, string jpeg)
        {
            using (Bitmap bitmap = (Bitmap)Bitmap.FromFile(file))
            {
                bitmap.Save(jpeg, ImageFormat.Jpeg);
            }
        }

        private static string LinkImage(string bodyHtml, string link, string file, int maxWidth)
        {
            string source = "src=\"" + file + "\"";
            if (CustomFolder.GetImageWidth(file) >= maxWidth)
            {
                source += " width=" + maxWidth;
            }
            // Both the src= and SRC= spellings of the reference are replaced; any other casing is
            // left as it is.
            return bodyHtml.Replace("src=\"" + link + "\"", source).Replace("SRC=\"" + link + "\"", source);
        }
        #endregion
    }
}
