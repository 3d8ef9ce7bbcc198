/*
 * Holds one mail account's message lists in memory, moves messages between them and the account's
 * POP3 or IMAP server and its SMTP sender, and keeps them on disk under a folder named after the
 * account's email address. Retrieval asks the server for a count, fetches the messages, writes
 * their embedded parts and attachments, merges the new ones into the mailbox's list and saves that
 * list as XML, which LoadMessageStore later reads back. Message bodies become .mlb HTML files that
 * point at local image files, and sent or unsent messages are kept as .eml files that
 * GetLocalMessage parses on demand. The Read and Unread lists are derived from the INBOX list and
 * are not saved. Static state on Facade, MainWindow and RightSpine, such as
 * Facade._UserInterrupte, the mail folder root and the RightSpine width, steers several steps.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using ActiveUp.Net.Mail;
using System.Text;
using System.Drawing.Imaging;
using System.Net.NetworkInformation;
using System.Data;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Drawing;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// Each instance serves the one account passed to its constructor. Methods choose their POP3 or
    /// IMAP branch from _AccountInfo.MailAccountType, and the constructor fills only the controller
    /// field for that type.
    /// </summary>
    public class OneMailboxFacade
    {
        /// <summary>
        /// Matches the signature of RetrieveMessagesAsynch, a mailbox name in and a string out, so
        /// that method can be wrapped in this delegate.
        /// </summary>
        public delegate string DelegateRetrieveMessagesAsynch(string mailbox);

        /// <summary>
        /// Reads the IMAP controller's count when that controller exists, else the POP3
        /// controller's, else 0. Writing sets the value on whichever controllers exist.
        /// </summary>
        public int _FailureCount
        {
            get
            {
                if (_imap4Controller != null)
                    return _imap4Controller._FailureCount;

                if (_pop3Controller != null)
                    return _pop3Controller._FailureCount;
                else
                    return 0;
            }
            set
            {
                if (_imap4Controller != null)
                    _imap4Controller._FailureCount = value;

                if (_pop3Controller != null)
                    _pop3Controller._FailureCount = value;
            }
        }

        /// <summary>
        /// Emptied at the start of ConnectMailServer and DisconnectMailServer and set to the
        /// exception message when either fails, so an empty value after such a call means the call
        /// raised nothing.
        /// </summary>
        public string _ErrorInfoString = "";
        public AccountSettings.AccountInfo _AccountInfo;
        /// <summary>
        /// Emptied at the start of each CreateMessageBodyFile_Ext call, together with AttFileNames
        /// and EmbeddedNames.
        /// </summary>
        public List<string> EmbeddedsList = new List<string>();
        /// <summary>
        /// Filled by AddContact while messages are retrieved, with at most one entry per exact
        /// email address string.
        /// </summary>
        public List<Contact> _newcontacts = new List<Contact>();

        /// <summary>
        /// Copied from the SMTP controller after a send attempt and emptied first, so it reflects
        /// only the latest SendMessage call.
        /// </summary>
        public string _SentMailMessageError = "";
        /// <summary>
        /// Names the same folder that the constructor creates by string concatenation: the mail
        /// folder root joined with the account's email address.
        /// </summary>
        public string _AccountPath = "";

        /// <summary>
        /// LoadMessageStore("INBOX") sets it to the highest BaseIndex it read, or 0 if it read
        /// nothing. RetrieveMessages sets it to the server's message count for whichever mailbox it
        /// fetched.
        /// </summary>
        public int _OldInboxMessageCount = 1;
        /// <summary>
        /// Emptied at the start of each RetrieveMessages call that gets past its early returns, and
        /// then holds only the messages that call found to be new.
        /// </summary>
        public List<MailMessage> newMailMessages = new List<MailMessage>();
        /// <summary>
        /// Set to true by RetrieveMessages when it adds a message that the list did not yet
        /// contain.
        /// </summary>
        public bool _newMailComing;

        /// <summary>
        /// The INBOX list. GetMessageStoreRead and GetMessageStoreUnread derive their lists from
        /// it, and each of the other holders keeps the list for one mailbox name.
        /// </summary>
        private MessageStore _store;
        private MessageStore _storeRead;
        private MessageStore _storeUnread;
        private MessageStore _storeSent;
        private MessageStore _storeDelete;
        private MessageStore _storeCustom;
        private MessageStore _storeJunkEmail;
        private MessageStore _storeDrafts;

        /// <summary>
        /// Set only for IMAP accounts, with its _OneFacade pointing back at this instance.
        /// </summary>
        public Imap4Controller _imap4Controller;
        /// <summary>
        /// Set only for POP3 accounts, with its _OneFacade pointing back at this instance.
        /// </summary>
        public Pop3Controller _pop3Controller;
        /// <summary>
        /// Created for every account, whatever its type.
        /// </summary>
        public SmtpController _smtpController;

        /// <summary>
        /// Filled by CreateMessageBodyFile_Ext with the local path of every attachment of the last
        /// message it processed.
        /// </summary>
        public List<string> AttFileNames = new List<string>();
        /// <summary>
        /// Filled by CreateMessageBodyFile_Ext with the local path of each embedded object of the
        /// last message that exists on disk; for a .png this is its .jpg copy.
        /// </summary>
        public List<string> EmbeddedNames = new List<string>();
        /// <summary>
        /// Guard for SaveMailMessages. While it is true, a further save returns without writing,
        /// and the finally block there sets it back to false.
        /// </summary>
        public bool _isSaveingMailMessage = false;

        public OneMailboxNode _MailboxNode;

        /// <summary>
        /// Replaced by a new, empty holder at the start of each RetrieveMessagesAsynch call and
        /// exposed through StoreRetrieved.
        /// </summary>
        private MessageStore _storeRetrieved;
        /// <summary>
        /// Set to true by RetrieveMessagesAsynch after each page of messages it fetches.
        /// </summary>
        public bool reload;

        public bool SendReceiveBtnClicked = false;
        public Action SendReceiveBtnAction;

        /// <summary>
        /// Rebuilt by RetrieveMessages from the existing list plus the new messages, then installed
        /// as that mailbox's Messages list.
        /// </summary>
        public SortableBindingList<MailMessage> tempList;
        /// <summary>
        /// The messages that the last RetrieveMessages call got from the server, after
        /// DownloadMailMessage has processed them.
        /// </summary>
        public List<MailMessage> mailMessages;

        public int _rightSpineWidth = 0;
        /// <summary>
        /// Set by GetMessageBodyString when the body it read is empty, and cleared when
        /// CreateMessageBodyFile_Ext writes a body file.
        /// </summary>
        public bool mlbFileIsEmpty = false;

        #region constructor
        /// <summary>
        /// Stores the account, creates one list holder per mailbox, creates the controller that
        /// matches the account type and makes sure the account folder exists.
        /// </summary>
        public OneMailboxFacade(AccountSettings.AccountInfo account)
        {
            _AccountInfo = account;
            _AccountPath = Path.Combine(MainWindow._MailMessageFolder, _AccountInfo.EmailAddress);

            // The GetMessageStore methods create a list in any of these holders whose Messages is
            // still null.
            _store = new MessageStore();
            _storeRead = new MessageStore();
            _storeUnread = new MessageStore();
            _storeSent = new MessageStore();
            _storeDelete = new MessageStore();
            _storeCustom = new MessageStore();
            _storeJunkEmail = new MessageStore();
            _storeDrafts = new MessageStore();

            // The two tests are separate, but an account has one type, so at most one controller
            // is created. An account of any other type gets neither controller, and the IMAP and
            // POP3 branches elsewhere are skipped for it.
            if (_AccountInfo.MailAccountType == AccountType.IMAP)
            {
                _imap4Controller = new Imap4Controller(_AccountInfo);
                _imap4Controller._OneFacade = this;
            }
            if (_AccountInfo.MailAccountType == AccountType.POP3)
            {
                _pop3Controller = new Pop3Controller(_AccountInfo);
                _pop3Controller._OneFacade = this;
            }

            // The SMTP controller needs no account here; SendMessage passes the account with every
            // send.
            _smtpController = new SmtpController();

            // Built by concatenation with a trailing backslash, it names the same folder as
            // _AccountPath. CreateDirectory also creates any missing parent folder.
            string mailFolder = MainWindow._MailMessageFolder + "\\" + _AccountInfo.EmailAddress + "\\";
            if (!Directory.Exists(mailFolder))
            {
                Directory.CreateDirectory(mailFolder);
            }
        }
        #endregion constructor

        #region Connect and Disconnect mail server
        /// <summary>
        /// Connect mail server.
        /// </summary>
        public void ConnectMailServer()
        {
            // A client is reconnected when it does not exist yet, when it carries an error text
            // (DisconnectMailServer leaves "Closed" there), or when it reports no connection. A
            // connected client with no error text is reused, and for IMAP the mailbox list is read
            // again on every call.
            _ErrorInfoString = "";

            try
            {
                if (_AccountInfo.MailAccountType == AccountType.IMAP)
                {
                    if (_imap4Controller._imap4Client == null)
                    {
                        _imap4Controller.Connect(_AccountInfo);
                    }
                    else if (_imap4Controller._imap4Client != null && _imap4Controller._imap4Client._ErrorInfoString != "")
                    {
                        _imap4Controller.Connect(_AccountInfo);
                    }
                    else if (_imap4Controller._imap4Client != null && !_imap4Controller._imap4Client.IsConnected)
                    {
                        _imap4Controller.Connect(_AccountInfo);
                    }

                    // create mail boxs
                    _imap4Controller.GetAllMailbox("INBOX");

                }
                // For POP3 only the connection is checked; no mailbox list is read.
                if (_AccountInfo.MailAccountType == AccountType.POP3)
                {
                    if (_pop3Controller._pop3Client == null)
                    {
                        _pop3Controller.Connect(_AccountInfo);
                    }
                    else if (_pop3Controller._pop3Client != null && _pop3Controller._pop3Client._ErrorInfoString != "")
                    {
                        _pop3Controller.Connect(_AccountInfo);
                    }
                    else if (_pop3Controller._pop3Client != null && !_pop3Controller._pop3Client.IsConnected)
                    {
                        _pop3Controller.Connect(_AccountInfo);
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception from connecting or from reading the mailbox list ends here, so
                // callers test _ErrorInfoString instead of catching.
                _ErrorInfoString = ex.Message;
            }
        }

        /// <summary>
        /// Disconnect mail server.
        /// </summary>
        public void DisconnectMailServer()
        {
            // Only a client that reports a live connection is closed; a client with no connection
            // keeps its error text as it was.
            _ErrorInfoString = "";

            try
            {
                if (_AccountInfo.MailAccountType == AccountType.IMAP && _imap4Controller._imap4Client != null && _imap4Controller._imap4Client.IsConnected)
                {
                    _imap4Controller.Disconnect();
                    // Leaving "Closed" in the client's error text sends the next ConnectMailServer
                    // into its reconnect branch.
                    _imap4Controller._imap4Client._ErrorInfoString = "Closed";
                }
                if (_AccountInfo.MailAccountType == AccountType.POP3 && _pop3Controller._pop3Client != null && _pop3Controller._pop3Client.IsConnected)
                {
                    _pop3Controller.Disconnect();
                    _pop3Controller._pop3Client._ErrorInfoString = "Closed";
                }
            }
            catch (Exception ex)
            {
                _ErrorInfoString = ex.Message;
            }
        }
        #endregion Connect and Disconnect mail server

        #region Get Message Store [Inbox/Read/Unread/Sent/Delete/JunkEmail/Drafts]
        /// <summary>
        /// Creates the INBOX list on first use so that callers can bind to it without a null test,
        /// and returns the same holder every time.
        /// </summary>
        public MessageStore GetMessageStore()
        {
            if (_store.Messages == null)
                _store.Messages = new SortableBindingList<MailMessage>();

            return _store;
        }
        /// <summary>
        /// Collects the read messages of the INBOX list into a scratch list and brings _storeRead
        /// toward it only when the two counts differ: a longer _storeRead loses entries that the
        /// scratch list lacks, a shorter one gains the missing ones, and equal counts leave it
        /// untouched. For example, INBOX with A and B read and C unread, and _storeRead holding
        /// only A, gives a scratch list of A and B, so B is added. The same holder is returned, so
        /// views bound to it see the change.
        /// </summary>
        public MessageStore GetMessageStoreRead()
        {
            if (_storeRead.Messages == null)
                _storeRead.Messages = new SortableBindingList<MailMessage>();

            MessageStore _storetemp = new MessageStore();
            _storetemp.Messages.Clear();

            if (_store != null && _store.Messages != null && _storeRead.Messages != null)
            {
                foreach (MailMessage item in _store.Messages)
                {
                    if (item.Read)
                    {
                        _storetemp.Messages.Add(item);                      
                    }
                }
                if (_storeRead.Messages.Count > _storetemp.Messages.Count)
                {
                    for (int i = 0; i < _storeRead.Messages.Count; i++)
                    {
                        if (!_storetemp.Messages.Contains(_storeRead.Messages[i]))
                        {
                            _storeRead.Messages.Remove(_storeRead.Messages[i]);
                        }
                    }
                }
                else if (_storeRead.Messages.Count < _storetemp.Messages.Count)
                {
                    for (int i = 0; i < _storetemp.Messages.Count; i++)
                    {
                        if (!_storeRead.Messages.Contains(_storetemp.Messages[i]))
                        {
                            _storeRead.Messages.Add(_storetemp.Messages[i]);
                        }
                    }
                }
            }

            // Only the scratch list is emptied; the messages themselves stay in the INBOX list and
            // in _storeRead.
            _storetemp.Messages.Clear();

            return _storeRead; 
        }
        /// <summary>
        /// Follows the same steps as GetMessageStoreRead, but over the INBOX messages whose Read
        /// flag is false.
        /// </summary>
        public MessageStore GetMessageStoreUnread()
        {
            if (_storeUnread.Messages == null)
                _storeUnread.Messages = new SortableBindingList<MailMessage>();

            MessageStore _storetemp = new MessageStore();
            _storetemp.Messages.Clear();

            if (_store != null && _store.Messages != null && _storeUnread.Messages != null)
            {
                foreach (MailMessage item in _store.Messages)
                {
                    if (!item.Read)
                    {
                        _storetemp.Messages.Add(item);
                    }
                }
                if (_storeUnread.Messages.Count > _storetemp.Messages.Count)
                {
                    for (int i = 0; i < _storeUnread.Messages.Count; i++)
                    {
                        if (!_storetemp.Messages.Contains(_storeUnread.Messages[i]))
                        {
                            _storeUnread.Messages.Remove(_storeUnread.Messages[i]);
                        }
                    }
                }
                else if (_storeUnread.Messages.Count < _storetemp.Messages.Count)
                {
                    for (int i = 0; i < _storetemp.Messages.Count; i++)
                    {
                        if (!_storeUnread.Messages.Contains(_storetemp.Messages[i]))
                        {
                            _storeUnread.Messages.Add(_storetemp.Messages[i]);
                        }
                    }
                }
            }

            _storetemp.Messages.Clear();

            return _storeUnread; 
        }
        /// <summary>
        /// Like GetMessageStore, these getters only make sure the list exists and return the same
        /// holder; they read neither disk nor server.
        /// </summary>
        public MessageStore GetMessageStoreSent()
        {
            if (_storeSent.Messages == null)
                _storeSent.Messages = new SortableBindingList<MailMessage>();
          
            return _storeSent; 
        }
        public MessageStore GetMessageStoreDelete()
        {
            if (_storeDelete.Messages == null)
                _storeDelete.Messages = new SortableBindingList<MailMessage>();          
           
            return _storeDelete; 
        }
        public MessageStore GetMessageStoreCustom()
        {
            if (_storeCustom.Messages == null)
                _storeCustom.Messages = new SortableBindingList<MailMessage>();
           
            return _storeCustom; 
        }
        public MessageStore GetMessageStoreJunkEmail()
        {
            if (_storeJunkEmail.Messages == null)
                _storeJunkEmail.Messages = new SortableBindingList<MailMessage>();

            return _storeJunkEmail;
        }
        public MessageStore GetMessageStoreDrafts()
        {
            if (_storeDrafts.Messages == null)
                _storeDrafts.Messages = new SortableBindingList<MailMessage>();

            return _storeDrafts;
        }
        /// <summary>
        /// Get a message store.
        /// </summary>
        public MessageStore GetMessageStore(string mailbox)
        {
            // Names are matched exactly, case included. "Trash" gives the deleted items list,
            // while a null or empty name, "Custom Folders" or any other name gives null, so
            // callers must test the result.
            if (mailbox == null || mailbox == "")
                return null;
            else if (mailbox == "INBOX")
                return GetMessageStore();
            else if (mailbox == "Read")
                return GetMessageStoreRead();
            else if (mailbox == "Unread")
                return GetMessageStoreUnread();
            else if (mailbox == "Sent")
                return GetMessageStoreSent();
            else if (mailbox == "Trash")
                return GetMessageStoreDelete();
            else if (mailbox == "Drafts")
                return GetMessageStoreDrafts();
            else if (mailbox == "Junk")
                return GetMessageStoreJunkEmail();
            else
                return null;
        }
        #endregion Get Message Store [Inbox/Read/Unread/Sent/Delete/JunkEmail/Drafts]

        #region Save and Load
        /// <summary>
        /// Writes six lists, each to its own XML file. Read and Unread are not written because
        /// LoadMessageStore rebuilds them from the INBOX file. A save that finds another save
        /// running returns without writing, so a list can be left unwritten.
        /// </summary>
        public void SaveAllMailMessages()
        {
            SaveMailMessages("INBOX", GetMessageStore().Messages);
            SaveMailMessages("Sent", GetMessageStoreSent().Messages);
            SaveMailMessages("Trash", GetMessageStoreDelete().Messages);
            SaveMailMessages("Custom Folders", GetMessageStoreCustom().Messages);
            SaveMailMessages("Junk", GetMessageStoreJunkEmail().Messages);
            SaveMailMessages("Drafts", GetMessageStoreDrafts().Messages);
        }

        /// <summary>
        /// Serialises the whole list to the mailbox's XML file, replacing what the file held.
        /// "Junk" maps to Junk E-mail.xml, "Trash" to Deleted Items.xml, "Sent" to Sent Items.xml,
        /// "INBOX" to Inbox.xml, "Drafts" to Drafts.xml and "Custom Folders" to Custom Folders.xml.
        /// Any other name leaves the path empty, the StreamWriter constructor throws, and the
        /// exception reaches the caller after the finally block.
        /// </summary>
        public void SaveMailMessages(string mailbox ,BindingList<MailMessage> mailMessages)
        {

            if (!_isSaveingMailMessage) // This is Important, can not del this. 
            {
                // Set before any file work, so a second call made while this one is still running
                // returns at once without writing.
                _isSaveingMailMessage = true;
                // A failed save lets go of the file and of the flag, so that later saves run.
                StreamWriter sw = null;
                try
                {
                    // The account folder is created here if it is missing, so the StreamWriter
                    // below has a folder to write into.
                    string myMailBoxPath = MainWindow._MailMessageFolder + "\\" + _AccountInfo.EmailAddress;

                    if (!Directory.Exists(myMailBoxPath))
                    {
                        Directory.CreateDirectory(myMailBoxPath);
                    }

                    string sSaveXmlFile = "";

                    if (mailbox == "Junk")
                    {
                        sSaveXmlFile = Path.Combine(myMailBoxPath, "Junk E-mail.xml");
                    }
                    else if (mailbox == "Trash")
                    {
                        sSaveXmlFile = Path.Combine(myMailBoxPath, "Deleted Items.xml");
                    }
                    else if (mailbox == "Sent")
                    {
                        sSaveXmlFile = Path.Combine(myMailBoxPath, "Sent Items.xml");
                    }
                    else if (mailbox == "INBOX")
                    {
                        sSaveXmlFile = Path.Combine(myMailBoxPath, "Inbox.xml");
                    }
                    else if (mailbox == "Drafts")
                    {
                        sSaveXmlFile = Path.Combine(myMailBoxPath, "Drafts.xml");
                    }
                    else if (mailbox == "Custom Folders")
                    {
                        sSaveXmlFile = Path.Combine(myMailBoxPath, "Custom Folders.xml");
                    }

                    // Opening the file this way truncates it, so the XML holds only the list
                    // passed in.
                    sw = new StreamWriter(sSaveXmlFile);
                    XmlSerializer xs = new XmlSerializer(typeof(BindingList<MailMessage>));

                    // An empty prefix mapped to an empty namespace stops XmlSerializer from
                    // writing the xsi and xsd namespace declarations on the root element.
                    XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                    ns.Add(string.Empty, string.Empty);

                    xs.Serialize(sw, mailMessages, ns);
                }
                finally
                {
                    if (sw != null)
                    {
                        sw.Close();
                    }
                    _isSaveingMailMessage = false;
                }
            }
        }

        /// <summary>
        /// load message store from local file
        /// </summary>
        public void LoadMessageStore(string mailbox, MessageStore messageStore)
        {
            #region intial _store
            // Replaces the holder's list with a new one, so entries added earlier are dropped and
            // anything bound to the old list keeps the old list. A missing file, or a name with no
            // file mapping such as "Read", leaves the new list empty and the unread count
            // unchanged.
            messageStore.Messages = new SortableBindingList<MailMessage>();
            #endregion

            System.Reflection.Assembly assembly = GetType().Assembly;
            MailMessage mailMessage;
            DataSet dataSet = new DataSet();
            int unreadCount = 0;
            int FeedCountNo = 0;

            // The schema is an embedded resource whose name is the namespace followed directly by
            // "Mail.Inbox.xsd". It is read before the data so that the DataSet gets its tables and
            // columns from the schema.
            string xsdResourceName = GetType().Namespace + "Mail.Inbox.xsd";
            dataSet.ReadXmlSchema(assembly.GetManifestResourceStream(xsdResourceName));

            string sXmlFileName = "";
            string MyAccountPath = MainWindow._MailMessageFolder + "\\" + _AccountInfo.EmailAddress;

            if (mailbox == "Junk")
            {
                sXmlFileName = Path.Combine(MyAccountPath, "Junk E-mail.xml");
            }
            else if (mailbox == "Trash")
            {
                sXmlFileName = Path.Combine(MyAccountPath, "Deleted Items.xml");
            }
            else if (mailbox == "Sent")
            {
                sXmlFileName = Path.Combine(MyAccountPath, "Sent Items.xml");
            }
            else if (mailbox == "INBOX")
            {
                sXmlFileName = Path.Combine(MyAccountPath, "Inbox.xml");
                // For INBOX the Read and Unread lists are emptied here and refilled row by row
                // below, so after this call they mirror the file without going through
                // GetMessageStoreRead or GetMessageStoreUnread.
                _storeRead.Messages.Clear();
                _storeUnread.Messages.Clear();
            }
            else if (mailbox == "Drafts")
            {
                sXmlFileName = Path.Combine(MyAccountPath, "Drafts.xml");
            }
            else if (mailbox == "Custom Folders")
            {
                sXmlFileName = Path.Combine(MyAccountPath, "Custom Folders.xml");
            }

            if (Directory.Exists(MyAccountPath))
            {
                if (File.Exists(sXmlFileName))
                {
                    dataSet.ReadXml(sXmlFileName);

                    // A file that yields no table gives an empty list and an unread count of 0.
                    if (dataSet.Tables.Count == 0)
                    {
                        messageStore.Messages.Clear();
                        messageStore.UnreadCount = 0;
                        return;
                    }

                    // Rows are taken in the order of the table's default view, which becomes the
                    // order of the list.
                    foreach (DataRowView row in dataSet.Tables[0].DefaultView)
                    {
                        mailMessage = new MailMessage();

                        // Fields are set in order and one exception ends the block, so a bad field
                        // leaves it and every later field at the MailMessage default, yet the
                        // message is still added. For example, a SentDate that DateTime.Parse
                        // rejects leaves Subject through HasAttachment unset.
                        try
                        {
                            mailMessage.Id = row["Id"] as string;
                            mailMessage.Cc = Codec.DecodingEmailAddress(row["Cc"] as string);
                            mailMessage.From = Codec.DecodingEmailAddress(row["From"] as string);
                            mailMessage.To = Codec.DecodingEmailAddress(row["To"] as string); 
                            mailMessage.SentDate = DateTime.Parse(row["SentDate"] as string);
                            mailMessage.Subject = Codec.RFC2047Decode(row["Subject"] as string);
                            mailMessage.Path = row["Path"] as string;
                            mailMessage.Read = bool.Parse(row["Read"] as string);
                            mailMessage.BaseIndex = int.Parse(row["BaseIndex"] as string);
                            // Unlike the "as string" reads, this cast throws InvalidCastException
                            // when the column holds DBNull, so a row without ParentFolder also
                            // loses AccountInfo, Mailbox, Reply, RedFlag and HasAttachment.
                            mailMessage.ParentFolder = (string)row["ParentFolder"];
                            mailMessage.AccountInfo = row["AccountInfo"] as string;
                            mailMessage.Mailbox = row["Mailbox"] as string; 
                            mailMessage.Reply = row["Reply"] as string; 
                            mailMessage.RedFlag = bool.Parse(row["RedFlag"] as string);
                            mailMessage.HasAttachment = bool.Parse(row["HasAttachment"] as string);
                        }
                        catch (Exception) { }

                        messageStore.Messages.Add(mailMessage);

                        // Tracks the highest BaseIndex seen; with BaseIndex values 3, 7 and 5 it
                        // ends at 7.
                        if (mailMessage.BaseIndex > FeedCountNo)
                        {
                            FeedCountNo = mailMessage.BaseIndex;
                        }

                        if (!mailMessage.Read)
                        {
                            unreadCount++;
                        }

                        // Each INBOX message also goes into exactly one of the Read and Unread
                        // lists, chosen by its Read flag.
                        if (mailbox == "INBOX")
                        {
                            if (!mailMessage.Read)
                            {
                                _storeUnread.Messages.Add(mailMessage);
                            }
                            else
                            {
                                _storeRead.Messages.Add(mailMessage);
                            }
                        }
                    }

                    messageStore.UnreadCount = unreadCount;
                }

            }

            // Runs even when the folder or file is missing, in which case the INBOX baseline
            // becomes 0.
            if (mailbox == "INBOX")
            {
                _OldInboxMessageCount = FeedCountNo;
            }
        }

        /// <summary>
        /// messages retrieved from server.
        /// </summary>
        public MessageStore StoreRetrieved
        {
            // Returns the holder that the last RetrieveMessagesAsynch call created, or null before
            // the first call.
            get
            {
                return this._storeRetrieved;
            }
        }
        #endregion

        #region Retrieve Emails
        /// <summary>
        /// Fetches one mailbox's messages from the server, downloads their parts, merges those not
        /// yet present into the matching list and saves that list. Only "INBOX", "Junk", "Trash",
        /// "Sent" and "Drafts" select a list; with any other name _messageStore stays null, which
        /// the merge step below does not allow. Without a network connection the call clears
        /// Facade._IsSelteRexMailBusy and returns; when Facade._UserInterrupte is already set it
        /// returns without touching that flag.
        /// </summary>
        public void RetrieveMessages(string mailbox)
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                Facade._IsSelteRexMailBusy = false;
                return;
            }

            if (Facade._UserInterrupte)
            {
                return;
            }
            mailMessages = new List<MailMessage>();

            AccountSettings.AccountInfo _currentaccount = _AccountInfo;
            tempList = new SortableBindingList<MailMessage>();
            newMailMessages.Clear();

            MessageStore _messageStore = null;
            if (mailbox == "INBOX")
            {
                _messageStore = _store;
            }
            else if (mailbox == "Junk")
            {
                _messageStore = _storeJunkEmail;
            }
            else if (mailbox == "Trash")
            {
                _messageStore = _storeDelete;
            }
            else if (mailbox == "Sent")
            {
                _messageStore = _storeSent;
            }
            else if (mailbox == "Drafts")
            {
                _messageStore = _storeDrafts;
            }

            if (_currentaccount != null)
            {
                int numberOfMessages = 0;//if numberOfMessages is zero, pop3 will retrieve nothing.

                string _mailbox_name = "";

                #region Get message count
                try
                {
                    if (_AccountInfo.MailAccountType == AccountType.IMAP)
                    {
                        // IMAP mailboxes are looked up under the upper-cased name, so "Junk" is
                        // found under "JUNK". A name with no entry ends the call before anything
                        // is fetched or saved.
                        _imap4Controller._imap4Client._DicMailBoxs.TryGetValue(mailbox.ToUpper(), out _mailbox_name);
                        if (_mailbox_name == null || _mailbox_name == "")
                        {
                            return;
                        }
                    }

                    // For POP3 _mailbox_name is still empty here, and GetMessageCount does not use
                    // it because the POP3 count takes no mailbox.
                    numberOfMessages = GetMessageCount(_mailbox_name);
                }
                catch (Exception)
                {
                    // A failed count leads to a reconnect but no retry; numberOfMessages stays 0,
                    // so this round asks for a range that ends at 0.
                    if (_currentaccount.MailAccountType == AccountType.POP3)
                    {
                        _pop3Controller.Connect(_currentaccount);
                    }
                    else if (_currentaccount.MailAccountType == AccountType.IMAP)
                    {
                        _imap4Controller.Connect(_currentaccount);
                    }
                }
                #endregion Get message count

                // Set for every mailbox, not just INBOX, to the count just read, or 0 if that read
                // failed.
                _OldInboxMessageCount = numberOfMessages;

                if (_currentaccount.MailAccountType == AccountType.POP3)
                {
                    // The active controller's failure counter and stream failure flag are cleared
                    // so that this fetch starts with none recorded.
                    _pop3Controller._FailureCount = 0;
                    _pop3Controller._pop3Client._GetStreamFailure = false;
                    mailMessages = _pop3Controller.RetrieveMessages(1, numberOfMessages);
                }
                else if (_currentaccount.MailAccountType == AccountType.IMAP)
                {
                    if (_mailbox_name != null && _mailbox_name != "")
                    {
                        _imap4Controller._FailureCount = 0;
                        _imap4Controller._imap4Client._GetStreamFailure = false;

                        // Messages 1 through numberOfMessages are requested, and IMAP is also
                        // handed the mailbox's current list holder.
                        mailMessages = _imap4Controller.RetrieveMessages(_messageStore, _mailbox_name, 1, numberOfMessages);
                    }
                }

                // Writes the parts of each fetched message and sets HasAttachment; the list that
                // comes back is the same list.
                mailMessages = DownloadMailMessage(mailbox, mailMessages);

                // What was fetched before a stop is still stored: the controllers hand it back once.
                if (Facade._UserInterrupte)
                {
                    // If the client is still connected it is closed and marked "Closed", so the
                    // next ConnectMailServer reconnects.
                    DisconnectMailServer();
                }
                
                // Existing entries are copied first so that duplicates are found with Contains,
                // which uses the equality of MailMessage. Each fetched message not found is tagged
                // with this account and mailbox, given Reply "None", recorded in newMailMessages
                // and _newcontacts, and counted as unread.
                if (_messageStore.Messages != null)
                {
                    foreach (MailMessage item in _messageStore.Messages)
                    {
                        tempList.Add(item);
                    }

                    foreach (MailMessage item in mailMessages)
                    {
                        if (!tempList.Contains(item))
                        {
                            item.AccountInfo = _currentaccount.EmailAddress;
                            item.Mailbox = mailbox;
                            item.Reply = "None";
                            newMailMessages.Add(item);
                            AddContact(item.From,Codec.RFC2047Decode(item.Subject));
                            tempList.Add(item);

                            _newMailComing = true;

                            _messageStore.UnreadCount++;
                        }
                    }

                    // The new list object replaces the old one, which is left unchanged, so a view
                    // must read Messages again after this call; ResetBindings then raises a reset
                    // on the new list.
                    _messageStore.Messages = tempList;
                    _messageStore.Messages.ResetBindings(); 
                }
                else
                {
                    // With no list yet, every fetched message is taken without a duplicate test or
                    // a Reply value, and the unread count becomes the number fetched, whatever
                    // each Read flag says.
                    _messageStore.Messages = new SortableBindingList<MailMessage>();

                    foreach (MailMessage item in mailMessages)
                    {
                        item.AccountInfo = _currentaccount.EmailAddress;
                        item.Mailbox = mailbox;
                        AddContact(item.From,Codec.RFC2047Decode(item.Subject));
                        _messageStore.Messages.Add(item);
                    }

                    _messageStore.Messages.ResetBindings();

                    _messageStore.UnreadCount = mailMessages.Count;
                }

                // _messageStore was read from this same field above, so the assignment keeps the
                // same holder; the reset and the save then publish and store the merged list. For
                // Drafts the drafts count is also set to the list length.
                if (mailbox == "INBOX")
                {
                    _store = _messageStore;
                    _store.Messages.ResetBindings();
                    SaveMailMessages(mailbox, _store.Messages);
                }
                else if (mailbox == "Junk")
                {
                    _storeJunkEmail = _messageStore;
                    _storeJunkEmail.Messages.ResetBindings();
                    SaveMailMessages(mailbox, _storeJunkEmail.Messages);
                }
                else if (mailbox == "Trash")
                {
                    _storeDelete = _messageStore;
                    _storeDelete.Messages.ResetBindings();
                    SaveMailMessages(mailbox, _storeDelete.Messages);
                }
                else if (mailbox == "Sent")
                {
                    _storeSent = _messageStore;
                    _storeSent.Messages.ResetBindings();
                    SaveMailMessages(mailbox, _storeSent.Messages);
                }
                else if (mailbox == "Drafts")
                {
                    _storeDrafts = _messageStore;
                    _storeDrafts.Messages.ResetBindings();

                    _storeDrafts.DraftsCount = _storeDrafts.Messages.Count;

                    SaveMailMessages(mailbox, _storeDrafts.Messages);
                }
            }
        }

        /// <summary>
        /// Returns the RFC 2047 decoded text between the first two double quotes, or an empty
        /// string when the input has no quote. For "\"Name\" &lt;addr&gt;" the split gives "",
        /// "Name" and " &lt;addr&gt;", so "Name" is returned. A null input throws.
        /// </summary>
        public string GetFromUsername(string input)
        {
            string userName = "";
            string[] output = input.Split("\"".ToCharArray());
            if (output.Length > 1)
            {
                userName = Codec.RFC2047Decode(output[1]);
            }
            return userName;
        }

        /// <summary>
        /// Splits on angle brackets and returns the second part, or the whole input when it has
        /// neither bracket. For "\"Name\" &lt;addr&gt;" the parts are "\"Name\" ", "addr" and "",
        /// so "addr" is returned; an empty input gives an empty string.
        /// </summary>
        public string GetFromEmailAddress(string input)
        {
            string emailAddress = "";
            string[] output = input.Split("<>".ToCharArray());
            if (output.Length > 1)
            {
                emailAddress = output[1];
            }
            else if (output.Length == 1)
            {
                emailAddress = output[0];
            }
            return emailAddress;
        }

        /// <summary>
        /// Builds a contact from a From header and keeps it only if no contact in _newcontacts has
        /// the same address string. The comparison is exact, so addresses that differ only in case
        /// count as two, and the first subject seen for an address is the one kept.
        /// </summary>
        public void AddContact(string input,string subject)
        {
            Contact contact = new Contact();

            contact.UserName = GetFromUsername(input);
            contact.EmailAddress = GetFromEmailAddress(input);
            contact.IsMan = true;
            contact.LastSentMailSubject = subject;

            bool contain = false;
            foreach (Contact item in _newcontacts)
            {
                if (item.EmailAddress == contact.EmailAddress)
                {
                    contain = true;
                    break;
                }
            }

            if (!contain)
            {
                _newcontacts.Add(contact);
            }
        }

        /// <summary>
        /// For each message, fetches the full message from the server and writes its embedded
        /// objects and attachments into a folder under the account folder named after the fetched
        /// MessageId; files that already exist are kept. Facade._UserInterrupte is checked before
        /// the loop and before each message, so an interrupt leaves the later messages without
        /// parts. The same list is returned, with HasAttachment set where attachments were found.
        /// </summary>
        public List<MailMessage> DownloadMailMessage(string mailbox,List<MailMessage> newMailMessages)
        {
            if (newMailMessages.Count == 0)
            {
                return newMailMessages;
            }

            if (Facade._UserInterrupte)
            {
                return newMailMessages;
            }

            AccountSettings.AccountInfo accountInfo = _AccountInfo;

            foreach (MailMessage item in newMailMessages)
            {
                if (Facade._UserInterrupte)
                {
                    break;
                }

                // For a POP3 account GetMessage connects again on each call; a null result skips
                // the message.
                Message message = GetMessage(item, mailbox);

                if (message != null)
                {
                    if (message.BodyHtml.Text == "")
                    {
                        message.BodyText.Text.Replace("\n", "<br>");
                    }

                    // The folder name comes from the MessageId of the fetched message, passed
                    // through ToEmbeddedFileName, not from the list entry's Id.
                    foreach (MimePart embed in message.EmbeddedObjects)
                    {
                        string strFilePath = MainWindow._MailMessageFolder + "\\" + accountInfo.EmailAddress + "\\" + ToEmbeddedFileName(message.MessageId);

                        if (!Directory.Exists(strFilePath))
                        {
                            Directory.CreateDirectory(strFilePath);
                        }

                        string sFileName = "";
                        if (embed.ContentName != null)
                        {
                            sFileName = embed.ContentName;
                        }
                        else
                        {
                            sFileName = embed.Filename;
                        }

                        // A name given as a quoted value is cut out from between its first pair of
                        // quotes: name="logo.png" splits into "name=", "logo.png" and "", so the
                        // file is logo.png. An unquoted name is used whole.
                        string[] nameParts = sFileName.Split('"');

                        string file = "";
                        if (nameParts.Length > 1)
                        {
                            file = strFilePath + "\\" + ToEmbeddedFileName(nameParts[1]);
                        }
                        else
                        {
                            file = strFilePath + "\\" + ToEmbeddedFileName(nameParts[0]);
                        }

                        // An empty name writes nothing, though the folder has already been made.
                        if (!File.Exists(file) && sFileName != "")
                        {
                            embed.StoreToFile(file);
                        }
                    }

                    // HasAttachment is only set to true here; a message without attachments keeps
                    // whatever value it had.
                    CollectionBase attList = message.Attachments;
                    if (attList.Count > 0)
                    {
                        item.HasAttachment = true;
                    }

                    List<string> attFileNames = new List<string>();
                    foreach (MimePart att in attList)
                    {
                        string strFilePath = MainWindow._MailMessageFolder + "\\" + accountInfo.EmailAddress + "\\" + ToEmbeddedFileName(message.MessageId);

                        if (!Directory.Exists(strFilePath))
                        {
                            Directory.CreateDirectory(strFilePath);
                        }

                        string fileName = strFilePath + "\\";

                        string attFileNameWithoutEx = "";
                        string attFileEx = "";

                        // A name with a dot is split at its last dot, so "report.final.pdf" gives
                        // "report.final" and ".pdf". Only a name with no raw dot is RFC 2047
                        // decoded first and then split the same way.
                        if (att.Filename.Contains("."))
                        {
                            attFileNameWithoutEx = att.Filename.Substring(0, att.Filename.LastIndexOf("."));
                            attFileEx = att.Filename.Substring(att.Filename.LastIndexOf("."), att.Filename.Length - att.Filename.LastIndexOf("."));
                        }
                        else
                        {
                            attFileNameWithoutEx = Codec.RFC2047Decode(att.Filename);
                            if (attFileNameWithoutEx.Contains("."))
                            {
                                attFileEx = attFileNameWithoutEx.Substring(attFileNameWithoutEx.LastIndexOf("."), attFileNameWithoutEx.Length - attFileNameWithoutEx.LastIndexOf("."));
                                attFileNameWithoutEx = attFileNameWithoutEx.Substring(0, attFileNameWithoutEx.LastIndexOf("."));
                            }
                        }

                        // Each character that a file name cannot hold becomes "_" in the base
                        // name; the extension is kept as it was.
                        string invalidFile = new string(Path.GetInvalidFileNameChars());
                        for (int i = 0; i < invalidFile.Length; i++)
                        {
                            char c = invalidFile[i];
                            attFileNameWithoutEx = attFileNameWithoutEx.Replace(c.ToString(), "_");
                        }

                        fileName = fileName + attFileNameWithoutEx;

                        // A name with no extension is saved with ".eml", so "notes" becomes
                        // notes.eml.
                        if (attFileEx == "")
                        {
                            attFileEx = ".eml";
                        }

                        fileName = fileName + attFileEx;
                        attFileNames.Add(fileName);

                        // An existing file of the same name is left as it is, so of two
                        // attachments with the same name only the first one's contents are
                        // written.
                        if (!File.Exists(fileName))
                        {
                            att.StoreToFile(fileName);
                        }
                    }
                }
            }
            return newMailMessages;
        }

        /// <summary>
        /// Fetches the mailbox's messages in pages of 10, appends each message that the INBOX list
        /// lacks to that list and counts it as unread, then saves the INBOX list under the given
        /// mailbox name and returns an empty string. For 25 messages the pages start at 1, 11 and
        /// 21. Unlike RetrieveMessages, the name is not looked up in the IMAP mailbox map and no
        /// parts are downloaded.
        /// </summary>
        public string RetrieveMessagesAsynch(string mailbox)
        {
            _storeRetrieved = new MessageStore();
            _storeRetrieved.Messages = new SortableBindingList<MailMessage>();

            List<MailMessage> MailMessages = new List<MailMessage>();

            AccountSettings.AccountInfo _currentaccount = _AccountInfo;

            if (_currentaccount != null)
            {
                int numberForRetrieve = 10;

                int numberOfMessages = GetMessageCount(mailbox);

                for (int i = 1; i <= numberOfMessages; i += numberForRetrieve)
                {
                    if (_currentaccount.MailAccountType == AccountType.POP3)
                    {
                        MailMessages = _pop3Controller.RetrieveMessages(i, numberForRetrieve);
                    }
                    else if (_currentaccount.MailAccountType == AccountType.IMAP)
                    {
                        MailMessages = _imap4Controller.RetrieveMessages(mailbox, i, numberForRetrieve);
                    }

                    // Set after every page, whether or not the page added anything.
                    reload = true;

                    // With no INBOX list yet, the fetched pages are dropped.
                    if (_store.Messages != null)
                    {
                        foreach (MailMessage item in MailMessages)
                        {
                            if (!_store.Messages.Contains(item))
                            {
                                _store.UnreadCount++;                          
                                _store.Messages.Add(item);
                            }
                        }
                    }
                }
            }

            SaveMailMessages(mailbox, _store.Messages);

            return string.Empty;
        }
        #endregion Retrieve Emails

        #region Message task [Save,GetMessage,GetLocalMessage,CreateBodyFile,GetBodyString,GetBodyStream]
        /// <summary>
        /// Goes to CreateMessageBodyFile_Ext, not to the overload below, so the body file is
        /// rebuilt with local image paths on every call.
        /// </summary>
        public void CreateMessageBodyFile(MailMessage mailMessage, string mailbox)
        {
            CreateMessageBodyFile_Ext(mailMessage, null, mailbox);
        }

        /// <summary>
        /// Writes the message's HTML body as it is to &lt;Id&gt;.mlb in the account folder, but
        /// only when that file does not exist yet; a missing message is fetched from the server
        /// only in that case. The path is stored on the entry even when nothing could be written,
        /// so readers must check that the file exists.
        /// </summary>
        public void CreateMessageBodyFile(MailMessage mailMessage, Message message, string mailbox)
        {
            #region Create body file
            string mailBoxFolder = MainWindow._MailMessageFolder + "\\" + this._AccountInfo.EmailAddress;

            if (!Directory.Exists(mailBoxFolder))
            {
                Directory.CreateDirectory(mailBoxFolder);
            }

            string fileName = ToEmbeddedFileName(mailMessage.Id) + ".mlb";
            string filePath = Path.Combine(mailBoxFolder, fileName);

            if (!File.Exists(filePath))
            {
                if (message == null)
                {
                    message = GetMessage(mailMessage, mailbox);
                }

                if (message != null)
                {
                    // Only BodyHtml.Text is written, so a message whose HTML part is empty gives
                    // an empty file.
                    StreamWriter sw = new StreamWriter(File.Create(filePath));
                    Encoding encoding = Encoding.GetEncoding(message.BodyHtml.Charset);
                    sw.Write(message.BodyHtml.Text);
                    sw.Close();
                }
            }

            mailMessage.Path = filePath;
            #endregion Create body file
        }

        #region Create file and get string.

        /// <summary>
        /// Rebuilds &lt;Id&gt;.mlb in the account folder for one message and records the local file
        /// names in AttFileNames and EmbeddedNames. The message comes from the argument, else from
        /// the local .eml file, else from the server. An HTML body has its embedded and picture
        /// attachment references pointed at local files, while a plain text body is wrapped in a
        /// minimal HTML page. If no message is found the file is left as it is, but the path is
        /// still stored on the entry.
        /// </summary>
        public void CreateMessageBodyFile_Ext(MailMessage mailMessage, Message message, string mailbox)
        {
            // These lists describe only the message of the current call, so they are emptied
            // first.
            AttFileNames.Clear();
            EmbeddedNames.Clear();
            EmbeddedsList.Clear();

            AccountSettings.AccountInfo accountInfo = _AccountInfo;

            #region Create body file
            string mailBoxFolder = MainWindow._MailMessageFolder + "\\" + this._AccountInfo.EmailAddress;

            if (!Directory.Exists(mailBoxFolder))
            {
                Directory.CreateDirectory(mailBoxFolder);
            }

            string fileName = ToEmbeddedFileName(mailMessage.Id) + ".mlb";
            string filePath = Path.Combine(mailBoxFolder, fileName);

            if (message == null)
            {
                message = GetLocalMessage(mailMessage);

                if (message == null)
                {
                    message = GetMessage(mailMessage, mailbox);
                }
            }

            if (message != null)
            {
                string bodyHtml = message.BodyHtml.Text;

                // An empty HTML part sends the message to the plain text branch below, and its
                // embedded objects and attachments are not written.
                if (bodyHtml != "")
                {
                    foreach (MimePart embed in message.EmbeddedObjects)
                    {
                        string strFilePath = MainWindow._MailMessageFolder + "\\" + accountInfo.EmailAddress + "\\" + ToEmbeddedFileName(message.MessageId);
                        if (!Directory.Exists(strFilePath))
                        {
                            Directory.CreateDirectory(strFilePath);
                        }

                        string sFileName = "";
                        if (embed.ContentName != null)
                        {
                            sFileName = embed.ContentName;
                        }
                        else
                        {
                            sFileName = embed.Filename;
                        }

                        // Quoted names are cut out the same way as in DownloadMailMessage, so both
                        // methods use the same file.
                        string[] nameParts = sFileName.Split('"');

                        string file = "";
                        if (nameParts.Length > 1)
                        {
                            file = strFilePath + "\\" + ToEmbeddedFileName(nameParts[1]);
                        }
                        else
                        {
                            file = strFilePath + "\\" + ToEmbeddedFileName(nameParts[0]);
                        }

                        // Existing files are kept, so a later call reuses what an earlier one
                        // wrote.
                        if (sFileName != "" && !File.Exists(file))
                        {
                            embed.StoreToFile(file);
                        }

                        string newFile = "";
                        // A .png embed gets a .jpg copy beside it, which the body then uses; an
                        // existing .jpg is reused. The bitmap is disposed after saving because an
                        // image loaded with FromFile keeps its file locked until then.
                        if (Path.GetExtension(file).ToLower() == ".png")
                        {
                            Bitmap bmp = (Bitmap)Bitmap.FromFile(file);

                            string tempFilePath = Path.GetDirectoryName(file);
                            newFile = Path.GetFileNameWithoutExtension(file);
                            newFile = tempFilePath + "\\" + newFile + ".jpg";
                            if (!File.Exists(newFile))
                                bmp.Save(newFile, ImageFormat.Jpeg);
                            bmp.Dispose();
                        }

                        // Images at least this wide get a width attribute: with a spine width of
                        // 650 the limit is 600, so an 800 pixel image gets width=600 and a 400
                        // pixel one keeps its own size.
                        int tempRightSpineWidth = RightSpine._SpineWidth - 50;

                        if (newFile != "")
                        {
                            if (File.Exists(newFile))
                            {
                                if (RightSpine.GetImageWidth(newFile) < tempRightSpineWidth)
                                {
                                    // String.Replace matches case, so the lower and upper case
                                    // attribute spellings are handled one after the other, and
                                    // both are written back as lower case src; a spelling such as
                                    // "Src=" keeps its link.
                                    bodyHtml = bodyHtml.Replace("src=\"" + embed.EmbeddedObjectLink + "\"", "src=\"" + newFile + "\"");
                                    bodyHtml = bodyHtml.Replace("SRC=\"" + embed.EmbeddedObjectLink + "\"", "src=\"" + newFile + "\"");
                                }
                                else
                                {
                                    bodyHtml = bodyHtml.Replace("src=\"" + embed.EmbeddedObjectLink + "\"", "src=\"" + newFile + "\" width=" + tempRightSpineWidth.ToString());
                                    bodyHtml = bodyHtml.Replace("SRC=\"" + embed.EmbeddedObjectLink + "\"", "src=\"" + newFile + "\" width=" + tempRightSpineWidth.ToString());
                                }

                                // Only files that exist on disk are listed, and for a .png it is
                                // the .jpg copy that is listed.
                                EmbeddedNames.Add(newFile);
                            }
                        }
                        else
                        {
                            if (File.Exists(file))
                            {
                                if (RightSpine.GetImageWidth(file) < tempRightSpineWidth)
                                {
                                    bodyHtml = bodyHtml.Replace("src=\"" + embed.EmbeddedObjectLink + "\"", "src=\"" + file + "\"");
                                    bodyHtml = bodyHtml.Replace("SRC=\"" + embed.EmbeddedObjectLink + "\"", "src=\"" + file + "\"");
                                }
                                else
                                {
                                    bodyHtml = bodyHtml.Replace("src=\"" + embed.EmbeddedObjectLink + "\"", "src=\"" + file + "\" width=" + tempRightSpineWidth.ToString());
                                    bodyHtml = bodyHtml.Replace("SRC=\"" + embed.EmbeddedObjectLink + "\"", "src=\"" + file + "\" width=" + tempRightSpineWidth.ToString());
                                }

                                EmbeddedNames.Add(file);
                            }
                        }
                    }

                    CollectionBase attachmentList = message.Attachments;
                    List<string> attFileNames = new List<string>();

                    // Attachments are named as in DownloadMailMessage, so both methods find the
                    // same files.
                    foreach (MimePart att in attachmentList)
                    {
                        string strFilePath = MainWindow._MailMessageFolder + "\\" + accountInfo.EmailAddress + "\\" + ToEmbeddedFileName(message.MessageId);

                        if (!Directory.Exists(strFilePath))
                        {
                            Directory.CreateDirectory(strFilePath);
                        }

                        string _fileName = strFilePath + "\\";

                        string attFileNameWithoutEx = "";
                        string attFileEx = "";

                        if (att.Filename.Contains("."))
                        {
                            attFileNameWithoutEx = att.Filename.Substring(0, att.Filename.LastIndexOf("."));
                            attFileEx = att.Filename.Substring(att.Filename.LastIndexOf("."), att.Filename.Length - att.Filename.LastIndexOf("."));
                        }
                        else
                        {
                            attFileNameWithoutEx = Codec.RFC2047Decode(att.Filename);
                            if (attFileNameWithoutEx.Contains("."))
                            {
                                attFileEx = attFileNameWithoutEx.Substring(attFileNameWithoutEx.LastIndexOf("."), attFileNameWithoutEx.Length - attFileNameWithoutEx.LastIndexOf("."));
                                attFileNameWithoutEx = attFileNameWithoutEx.Substring(0, attFileNameWithoutEx.LastIndexOf("."));
                            }
                        }

                        string invalidFile = new string(Path.GetInvalidFileNameChars());
                        for (int i = 0; i < invalidFile.Length; i++)
                        {
                            char c = invalidFile[i];
                            attFileNameWithoutEx = attFileNameWithoutEx.Replace(c.ToString(), "_");
                        }

                        _fileName += attFileNameWithoutEx;
                        if (attFileEx == "")
                        {
                            attFileEx = ".eml";
                        }

                        _fileName += attFileEx;
                        attFileNames.Add(_fileName);

                        if (!File.Exists(_fileName))
                        {
                            att.StoreToFile(_fileName);
                        }

                        // Every attachment path is listed, whether or not it is a picture.
                        AttFileNames.Add(_fileName);
                        string newFile = "";
                        // Unlike an embedded object, a .png attachment is converted again whenever
                        // it is processed, overwriting its .jpg copy.
                        if (Path.GetExtension(_fileName).ToLower() == ".png")
                        {
                            Bitmap bmp = (Bitmap)Bitmap.FromFile(_fileName);

                            string tempFilePath = Path.GetDirectoryName(_fileName);
                            newFile = Path.GetFileNameWithoutExtension(_fileName);
                            newFile = tempFilePath + "\\" + newFile + ".jpg";
                            bmp.Save(newFile, ImageFormat.Jpeg);
                            bmp.Dispose();
                        }

                        int tempRightSpineWidth = RightSpine._SpineWidth - 50;

                        if (newFile != "")
                        {
                            // Only files that FileValidation.IsPicture accepts for the extensions
                            // in GlobalClass._G_Pic_FileEx have their references rewritten; other
                            // attachments keep their links.
                            if (File.Exists(newFile) && FileValidation.IsPicture(newFile, GlobalClass._G_Pic_FileEx))
                            {
                                if (RightSpine.GetImageWidth(newFile) < tempRightSpineWidth)
                                {
                                    bodyHtml = bodyHtml.Replace("src=\"" + att.EmbeddedObjectLink + "\"", "src=\"" + newFile + "\"");
                                    bodyHtml = bodyHtml.Replace("SRC=\"" + att.EmbeddedObjectLink + "\"", "src=\"" + newFile + "\"");
                                }
                                else
                                {
                                    bodyHtml = bodyHtml.Replace("src=\"" + att.EmbeddedObjectLink + "\"", "src=\"" + newFile + "\" width=" + tempRightSpineWidth.ToString());
                                    bodyHtml = bodyHtml.Replace("SRC=\"" + att.EmbeddedObjectLink + "\"", "src=\"" + newFile + "\" width=" + tempRightSpineWidth.ToString());
                                }
                            }
                        }
                        else
                        {
                            if (File.Exists(_fileName) && FileValidation.IsPicture(_fileName, GlobalClass._G_Pic_FileEx))
                            {
                                if (RightSpine.GetImageWidth(_fileName) < tempRightSpineWidth)
                                {
                                    bodyHtml = bodyHtml.Replace("src=\"" + att.EmbeddedObjectLink + "\"", "src=\"" + _fileName + "\"");
                                    bodyHtml = bodyHtml.Replace("SRC=\"" + att.EmbeddedObjectLink + "\"", "src=\"" + _fileName + "\"");
                                }
                                else
                                {
                                    bodyHtml = bodyHtml.Replace("src=\"" + att.EmbeddedObjectLink + "\"", "src=\"" + _fileName + "\" width=" + tempRightSpineWidth.ToString());
                                    bodyHtml = bodyHtml.Replace("SRC=\"" + att.EmbeddedObjectLink + "\"", "src=\"" + _fileName + "\" width=" + tempRightSpineWidth.ToString());
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Plain text is placed inside a bare HTML page with each line feed turned into
                    // <br>, so "a\nb" becomes <html><body>a<br>b</body></html>. An exception while
                    // reading the text leaves the page empty, and it is still written.
                    bodyHtml = "<html><body>";
                    try
                    {
                        if (message.BodyText.Text != null)
                        {
                            bodyHtml += message.BodyText.Text;
                            bodyHtml = bodyHtml.Replace("\n", "<br>");
                        }

                    }
                    catch (Exception) { }
                    bodyHtml += "</body></html>";
                }

                // WriteAllText replaces any existing file, so a call that finds the message writes
                // the body anew.
                File.WriteAllText(filePath, bodyHtml);
                mlbFileIsEmpty = false;
            }

            // Set even when no message was found, in which case the file may not exist.
            mailMessage.Path = filePath;
            #endregion Create body file
        }
        #endregion

        /// <summary>
        /// Writes the embedded objects of a message into a folder named after its MessageId and
        /// returns the paths of those that exist on disk. The message for mailMessage is taken from
        /// the local .eml file or else from the server, but a _fileMessage argument, when given,
        /// replaces it. The folder sits under FolderPath when that is given, else under the account
        /// folder named by _accountInfo.
        /// </summary>
        public List<string> GetMessageEmbeddeds(MailMessage mailMessage, string mailbox, string _accountInfo, string FolderPath = null,ActiveUp.Net.Mail.Message _fileMessage = null)
        {
            Message message = null;
            List<string> embeddedFiles = new List<string>();

            if (mailMessage != null)
            {
                message = GetLocalMessage(mailMessage);

                if (message == null)
                {
                    message = GetMessage(mailMessage, mailbox);
                }
            }

            string file = "";

            //Open msg file
            if (_fileMessage != null)
            {
                message = _fileMessage;
            }

            if (message != null)
            {
                string bodyHtml = message.BodyHtml.Text;

                foreach (MimePart embed in message.EmbeddedObjects)
                {
                    string strFilePath = "";
                    if (FolderPath != null)
                    {
                        strFilePath = Path.Combine(FolderPath, ToEmbeddedFileName(message.MessageId));
                    }
                    else
                    {
                        strFilePath = MainWindow._MailMessageFolder + "\\" + _accountInfo + "\\" + ToEmbeddedFileName(message.MessageId);
                    }

                    if (!Directory.Exists(strFilePath))
                    {
                        Directory.CreateDirectory(strFilePath);
                    }

                    string sFileName = "";
                    if (embed.ContentName != null)
                    {
                        sFileName = embed.ContentName;
                    }
                    else
                    {
                        sFileName = embed.Filename;
                    }

                    // Objects without a name are skipped after their folder has been made, and
                    // nothing is returned for them.
                    if (sFileName == "")
                    {
                        continue;
                    }

                    string[] nameParts = sFileName.Split('"');
                    if (nameParts.Length > 1)
                    {
                        file = strFilePath + "\\" + ToEmbeddedFileName(nameParts[1]);
                    }
                    else
                    {
                        file = strFilePath + "\\" + ToEmbeddedFileName(nameParts[0]);
                    }

                    if (sFileName != "" && !File.Exists(file))
                    {
                        embed.StoreToFile(file);
                    }

                    // An object whose StoreToFile left no file is not returned.
                    if (File.Exists(file))
                    {
                        embeddedFiles.Add(file);
                    }
                }
            }

            return embeddedFiles;
        }

        /// <summary>
        /// get message body html string
        /// </summary>
        public string GetMessageBodyString(MailMessage mailMessage, string mailbox)
        {
            // Reads the body file that GetMessageBodyStream opens; closing the reader also closes
            // that stream. mlbFileIsEmpty tells the caller whether the result is empty, including
            // when no file could be opened.
            string htmlString = string.Empty;

            Stream stream = GetMessageBodyStream(mailMessage, mailbox);

            if (stream != null)
            {
                StreamReader reader = new StreamReader(stream);
                htmlString = reader.ReadToEnd();
                reader.Close();
            }
            if (htmlString == "")
            {
                mlbFileIsEmpty = true;
            }
            else
            {
                mlbFileIsEmpty = false;
            }
            return htmlString;
        }

        /// <summary>
        /// get message body stream
        /// if message body html file not exist, will create the file.
        /// </summary>
        public Stream GetMessageBodyStream(MailMessage mailMessage, string mailbox)
        {
            // Each call first rebuilds the body file through CreateMessageBodyFile_Ext and then
            // opens it for reading; the caller owns the returned stream and must close it. Null is
            // returned when the entry has no path or the file is missing.
            Stream stream = null;

            CreateMessageBodyFile(mailMessage, mailbox);

            if ((mailMessage.Path != null) && (mailMessage.Path != "") && (System.IO.File.Exists(mailMessage.Path)))
            {
                stream = File.OpenRead(mailMessage.Path);
            }

            return stream;
        }

        #region SendMessage, AppendMessage[for send message failure], DeleteMessage, GetMessage, GetLocalMessage
        /// <summary>
        /// Sends the message; if sending fails, the message is stored in the drafts box.
        /// </summary>
        /// <param name="recipient">the recipient of the mail</param>
        /// <param name="subject">the subject of the mail</param>
        /// <param name="body">the body content of the mail</param>
        /// <param name="attachments">list of attachments to transfer with the mail.</param>
        public bool SendMessage(
            string recipient,
            string Cc,
            string subject,
            string body,
            string[] attachments,
            string[] embeddeds,
            MailSenderType sendertype,
            MailMessage _mailmessage,
            Message _CurrentMessage,
            CustomFolder _customfolder)
        {
            // On success the sent message gets an entry in the Sent list, a body file and an .eml
            // copy, and the message it answers or forwards gets its Reply state set and its list
            // saved. On failure the message is stored as a draft under a new Id and false is
            // returned. Addresses are encoded before sending and the subject is RFC 2047 encoded
            // as UTF-8.
            bool result = false;

            _SentMailMessageError = "";

            AccountSettings.AccountInfo _currentaccount = _AccountInfo;
            Message _sentsuccessmessage = null;
            MailMessage newmessage = new MailMessage();
            bool sentsuccess = false;

            if (_currentaccount != null)
            {
                _sentsuccessmessage = _smtpController.SendMessage(_currentaccount, Codec.EncodingEmailAddress(recipient), Codec.EncodingEmailAddress(Cc), Codec.RFC2047Encode(subject, "UTF-8"), body, attachments, embeddeds, out sentsuccess);

                // Copied whether or not the send succeeded.
                _SentMailMessageError = _smtpController._SentMailMessageError;

                if (sentsuccess)
                {
                    result = true;

                    newmessage.SentDate = DateTime.Now;

                    // With the user name "Support" the sender becomes "\"Support\" <address>";
                    // with no user name only the address is used.
                    if (_currentaccount.UserName == null || _currentaccount.UserName == "")
                    {
                        newmessage.From = _currentaccount.EmailAddress;
                    }
                    else
                    {

                        newmessage.From = "\"" + _currentaccount.UserName + "\" <" + _currentaccount.EmailAddress + ">";
                    }

                    newmessage.To = Codec.DecodingEmailAddress(Codec.EncodingEmailAddress(recipient));
                    newmessage.Cc = Codec.DecodingEmailAddress(Codec.EncodingEmailAddress(Cc));
                    newmessage.Subject = Codec.RFC2047Decode(_sentsuccessmessage.Subject);
                    newmessage.Read = true;
                    // Taking the MessageId of the sent message as the Id ties the entry to the
                    // .eml file written below, which GetLocalMessage finds by the same name.
                    newmessage.Id = _sentsuccessmessage.MessageId;
                    newmessage.AccountInfo = _currentaccount.EmailAddress;
                    newmessage.Mailbox = "Sent";
                    // Requires the Sent list to exist, for example after GetMessageStoreSent or
                    // LoadMessageStore; with 4 entries the new one gets BaseIndex 5.
                    newmessage.BaseIndex = _storeSent.Messages.Count+1;
                    newmessage.HasAttachment = (attachments.Length == 0) ? false : true;
                    // Builds the body file from the sent message before the entry is added; this
                    // empties and refills AttFileNames and EmbeddedNames.
                    CreateMessageBodyFile_Ext(newmessage, _sentsuccessmessage, "Sent");

                    if (sendertype == MailSenderType.Reply || sendertype ==MailSenderType.ReplyToAll)
                    {
                        newmessage.Reply = "Reply";
                    }
                    else if (sendertype == MailSenderType.Forward)
                    {
                        newmessage.Reply = "Forward";
                    }
                    else if (sendertype == MailSenderType.NewMessage)
                    {
                        newmessage.Reply = "None";
                    }

                    _storeSent.Messages.Add(newmessage);

                    SaveMailMessages("Sent", _storeSent.Messages);                    

                    string msgDir = MainWindow._MailMessageFolder + "\\" + _currentaccount.EmailAddress + "\\";
                    // The .eml goes into the account folder under the same sanitised Id as the
                    // .mlb, and an existing file is not overwritten.
                    if (!File.Exists(msgDir + ToEmbeddedFileName(newmessage.Id) + ".eml"))
                    {
                        _sentsuccessmessage.StoreToFile(msgDir + ToEmbeddedFileName(newmessage.Id) + ".eml");
                    }

                    #region save the replyed or forwarded message
                    MessageStore _fromMessageStore = null;

                    // A new message with no source entry stands in for itself, so the lookup below
                    // searches the Sent list and finds the entry just added.
                    if (_mailmessage == null)
                    {
                        _mailmessage = newmessage;
                    }

                    if (_mailmessage.Mailbox == "INBOX")
                    {
                        _fromMessageStore = GetMessageStore();
                    }
                    else if (_mailmessage.Mailbox == "Trash")
                    {
                        _fromMessageStore = GetMessageStoreDelete();
                    }
                    else if (_mailmessage.Mailbox == "Drafts")
                    {
                        _fromMessageStore = GetMessageStoreDrafts();
                    }
                    else if (_mailmessage.Mailbox == "Junk")
                    {
                        _fromMessageStore = GetMessageStoreJunkEmail();
                    }
                    else if (_mailmessage.Mailbox == "Sent")
                    {
                        _fromMessageStore = GetMessageStoreSent();
                    }

                    // A custom folder, when given, replaces the list chosen by mailbox name.
                    if (_customfolder != null)
                    {                        
                        _fromMessageStore = _customfolder._store;
                    }

                    if (_fromMessageStore != null && _fromMessageStore.Messages != null && _fromMessageStore.Messages.Count >= 0)
                    {
                        // IndexOf uses the equality of MailMessage, so a copy that compares equal
                        // counts as found; the Reply value is set on the entry held in the list.
                        int index = _fromMessageStore.Messages.IndexOf(_mailmessage);

                        if (index >= 0)
                        {                          
                            if (sendertype == MailSenderType.Reply || sendertype == MailSenderType.ReplyToAll)
                            {
                                _fromMessageStore.Messages[index].Reply = "Reply";
                            }
                            else if (sendertype == MailSenderType.Forward)
                            {
                                _fromMessageStore.Messages[index].Reply = "Forward";
                            }
                            else if (sendertype == MailSenderType.NewMessage)
                            {
                                _fromMessageStore.Messages[index].Reply = "None";
                            }
                        }

                        // The source list is saved under its mailbox name; "Custom Folders" needs
                        // the _customfolder argument, whose own SaveMailMessages writes its list.
                        if (_mailmessage.Mailbox == "INBOX")
                        {                           
                            SaveMailMessages("INBOX", _fromMessageStore.Messages);
                        }
                        else if (_mailmessage.Mailbox == "Trash")
                        {                          
                            SaveMailMessages("Trash", _fromMessageStore.Messages);
                        }
                        else if (_mailmessage.Mailbox == "Drafts")
                        {
                            SaveMailMessages("Drafts", _fromMessageStore.Messages);
                        }
                        else if (_mailmessage.Mailbox == "Junk")
                        {                           
                            SaveMailMessages("Junk", _fromMessageStore.Messages);
                        }
                        else if (_mailmessage.Mailbox == "Custom Folders")
                        {                          
                            _mailmessage.Mailbox = "Custom Folders";

                            _customfolder.SaveMailMessages();
                        }
                    }

                    // After the Sent file is saved, the Sent store of AllMailboxFacade's shared
                    // instance is reloaded through its LoadMessageStore.
                    AllMailboxFacade.GetInstance().LoadMessageStore("Sent", AllMailboxFacade.GetInstance().GetMessageStoreSent());

                    #endregion save the replyed or forwarded message
                }
                else
                {
                    #region Construct message to save to drafts box
                    newmessage.SentDate = DateTime.Now;

                    if (_currentaccount.UserName == null || _currentaccount.UserName == "")
                    {
                        newmessage.From = _currentaccount.EmailAddress;
                    }
                    else
                    {

                        newmessage.From = "\"" + _currentaccount.UserName + "\" <" + _currentaccount.EmailAddress + ">";
                    }

                    newmessage.To = Codec.DecodingEmailAddress(Codec.EncodingEmailAddress(recipient));
                    newmessage.Cc = Codec.DecodingEmailAddress(Codec.EncodingEmailAddress(Cc));
                    newmessage.Subject = Codec.RFC2047Decode(_sentsuccessmessage.Subject);
                    newmessage.Read = false;
                    newmessage.Path = "";
                    string path = "";
                    // Draws Ids until no .eml of that name exists in the account folder. The
                    // number is written with at least ten digits, so 42 gives "0000000042" and -5
                    // gives "-0000000005".
                    do
                    {
                        Random r = new Random();
                        int value = r.Next(int.MinValue, int.MaxValue);
                        string number = string.Format("{0:D10}", value);
                        newmessage.Id = "SelteRexDesktopClientWPF_Error_Email_" + number;
                        path = MainWindow._MailMessageFolder + "\\" + _currentaccount.EmailAddress + "\\" + ToEmbeddedFileName(newmessage.Id) + ".eml";
                    } while (File.Exists(path));

                    newmessage.AccountInfo = _currentaccount.EmailAddress;
                    newmessage.Mailbox = "Drafts";
                    newmessage.BaseIndex = _storeDrafts.Messages.Count+1;

                    newmessage.Reply = "None";

                    // The caller's message object receives the same Id as the draft entry.
                    _CurrentMessage.MessageId = newmessage.Id;
                    
                    DraftsMessage(_sentsuccessmessage, newmessage);

                    result = false;
                    #endregion Construct message to save to drafts box
                }
            }
            return result;
        }

        /// <summary>
        /// Stores a message as a draft: writes its .eml under the entry's sanitised Id unless that
        /// file exists, then adds the entry to a new drafts holder that replaces _storeDrafts,
        /// saves it and reloads it from the file. Because the holder is replaced, a holder obtained
        /// earlier from GetMessageStoreDrafts does not receive the new entry. Returns true only
        /// when there is an account and a message.
        /// </summary>
        public bool DraftsMessage(Message message, MailMessage mailMessage) 
        {
            bool result = false;

            AccountSettings.AccountInfo _currentaccount = _AccountInfo;

            if (_currentaccount != null && message != null)
            {
                result = true;
                #region Store the draft to folder
                string msgDir = MainWindow._MailMessageFolder + "\\" + _currentaccount.EmailAddress + "\\";
                if (!File.Exists(msgDir + ToEmbeddedFileName(mailMessage.Id) + ".eml"))
                {
                    message.StoreToFile(msgDir + ToEmbeddedFileName(mailMessage.Id) + ".eml");
                }
                #endregion
                MessageStore _draftsmessageStore = new MessageStore();

                // Copying leaves the old holder's list unchanged while the new holder gets the
                // extra entry.
                foreach (MailMessage item in _storeDrafts.Messages)
                {
                    _draftsmessageStore.Messages.Add(item);
                }

                _draftsmessageStore.Messages.Add(mailMessage);

                _storeDrafts = _draftsmessageStore;
                _draftsmessageStore.Messages.ResetBindings();
                SaveMailMessages("Drafts", _storeDrafts.Messages);
                // Reloading replaces the list just saved with entries parsed back from the XML
                // file, so the list in memory matches the file.
                LoadMessageStore("Drafts", _storeDrafts);
                AllMailboxFacade.GetInstance().LoadMessageStore("Drafts", AllMailboxFacade.GetInstance().GetMessageStoreDrafts());
            }
            return result;
        }


        /// <summary>
        /// For POP3 the message is deleted on the server by Id and any error there is ignored; IMAP
        /// messages are not touched on the server here. Unless the mailbox is "Trash", the entry is
        /// appended to the Trash list, which is then saved; it is not removed from the list it came
        /// from.
        /// </summary>
        public void DeleteMessage(MailMessage mailMessage, string mailbox)
        {
            AccountSettings.AccountInfo _currentaccount = _AccountInfo;

            if (_currentaccount != null)
            {
                try
                {
                    if (_currentaccount.MailAccountType == AccountType.POP3)
                    {
                        _pop3Controller.DeleteMessage(mailMessage.Id);
                    }
                }
                catch (Exception)
                {
                }
                if (!mailbox.Equals("Trash"))
                {
                    _storeDelete.Messages.Add(mailMessage);
                    SaveMailMessages("Trash", _storeDelete.Messages);
                }
            }
        }
        /// <summary>
        /// All server deletes share one try block, so a failure stops the deletes after it, while
        /// the Trash list still receives every message in the list.
        /// </summary>
        public void DeleteMessage(List<MailMessage> mailMessageList, string mailbox)
        {
            AccountSettings.AccountInfo _currentaccount = _AccountInfo;

            if (_currentaccount != null)
            {
                try
                {
                    if (_currentaccount.MailAccountType == AccountType.POP3)
                    {
                        foreach (MailMessage item in mailMessageList)
                        {
                            _pop3Controller.DeleteMessage(item.Id);
                        }
                    }
                }
                catch (Exception)
                {
                }
                if (!mailbox.Equals("Trash"))
                {
                    foreach (MailMessage item in mailMessageList)
                    {
                        _storeDelete.Messages.Add(item);
                    }
                    SaveMailMessages("Trash", _storeDelete.Messages);
                }
            }
        }

        #region GetMessage, GetLocalMessage, GetMessageCount
        /// <summary>
        /// Gets the message including the attachments.
        /// </summary>
        /// <param name="mailMessage">mail message</param>
        /// <returns></returns>
        public Message GetMessage(MailMessage mailMessage, string mailbox)
        {
            // Fetches the full message from the server. Returns null when Facade._UserInterrupte
            // is set, when the client is not connected after a connect attempt, or when the IMAP
            // mailbox name has no entry in the mailbox map. For POP3 it connects on every call
            // before fetching.
            Message message = null;

            AccountSettings.AccountInfo _currentaccount = _AccountInfo;

            string _mailbox_name = "";

            if (Facade._UserInterrupte)
            {
                return null;
            }

            try
            {
                if (_AccountInfo.MailAccountType == AccountType.IMAP)
                {
                    _imap4Controller._imap4Client._DicMailBoxs.TryGetValue(mailbox.ToUpper(), out _mailbox_name);
                    if (_mailbox_name == "")
                    {
                        return null;
                    }
                }

                if (_currentaccount.MailAccountType == AccountType.POP3)
                {
                    _pop3Controller.Connect(_currentaccount);
                }
            }
            catch (Exception)
            {
                // A failure while looking up or connecting leads to one reconnect; for IMAP, if
                // the lookup never ran, the mailbox list is read again and the lookup repeated.
                if (_currentaccount.MailAccountType == AccountType.POP3)
                {
                    _pop3Controller.Connect(_currentaccount);
                }
                else if (_currentaccount.MailAccountType == AccountType.IMAP)
                {
                    _imap4Controller.Connect(_currentaccount);

                    if (_mailbox_name == "" && mailbox != null)
                    {
                        _imap4Controller.GetAllMailbox("INBOX");
                        _imap4Controller._imap4Client._DicMailBoxs.TryGetValue(mailbox.ToUpper(), out _mailbox_name);
                        if (_mailbox_name == "")
                        {
                            return null;
                        }
                    }
                }
            }

            if (_currentaccount != null)
            {
                if (_currentaccount.MailAccountType == AccountType.POP3)
                {
                    if (_pop3Controller._pop3Client == null || !_pop3Controller._pop3Client.IsConnected)
                    {
                        _pop3Controller.Connect(_AccountInfo);
                    }
                    if (_pop3Controller._pop3Client.IsConnected)
                    {
                        message = _pop3Controller.GetMessage(mailMessage);
                    }
                }
                else if (_currentaccount.MailAccountType == AccountType.IMAP)
                {
                    if (_imap4Controller._imap4Client == null || !_imap4Controller._imap4Client.IsConnected)
                    {
                        _imap4Controller.Connect(_AccountInfo);
                    }

                    if (_imap4Controller._imap4Client.IsConnected && _mailbox_name != null)
                    {
                        message = _imap4Controller.GetMessage(_mailbox_name, mailMessage);
                    }
                }
            }

            return message;
        }

        /// <summary>
        /// Parses the message's .eml file from the folder named by its AccountInfo, or returns null
        /// when that file is missing. Parsed messages are cached by file path on the controller of
        /// Facade._CurrentOneFacade, chosen by the type of Facade._CurrentAccountInfo rather than
        /// by this account, and a cached message is returned without reading the file again.
        /// Without a current account or matching controller the file is parsed on each call.
        /// </summary>
        public Message GetLocalMessage(MailMessage mailMessage)
        {
            Message message = null;

            string file = MainWindow._MailMessageFolder + "\\" + mailMessage.AccountInfo + "\\" + ToEmbeddedFileName(mailMessage.Id) + ".eml";

            if (Facade._CurrentAccountInfo != null
                && Facade._CurrentAccountInfo.MailAccountType == AccountType.IMAP
                && Facade._CurrentOneFacade._imap4Controller != null)
            {
                if (!Facade._CurrentOneFacade._imap4Controller._DicMessage.ContainsKey(file))
                {
                    if (File.Exists(file))
                    {
                        FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read);
                        byte[] bts = new byte[fs.Length];
                        fs.Read(bts, 0, bts.Length);
                        fs.Close();

                        message = Parser.ParseMessage(bts);

                        if (!Facade._CurrentOneFacade._imap4Controller._DicMessage.ContainsKey(file))
                        {
                            Facade._CurrentOneFacade._imap4Controller._DicMessage.Add(file, message);
                        }

                    }
                }
                else
                {
                    Facade._CurrentOneFacade._imap4Controller._DicMessage.TryGetValue(file, out message);
                }
            }
            else if (Facade._CurrentAccountInfo != null
                && Facade._CurrentAccountInfo.MailAccountType == AccountType.POP3
                && Facade._CurrentOneFacade._pop3Controller != null)
            {
                if (!Facade._CurrentOneFacade._pop3Controller._DicMessage.ContainsKey(file))
                {
                    if (File.Exists(file))
                    {
                        FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read);
                        byte[] bts = new byte[fs.Length];
                        fs.Read(bts, 0, bts.Length);
                        fs.Close();

                        message = Parser.ParseMessage(bts);

                        if (!Facade._CurrentOneFacade._pop3Controller._DicMessage.ContainsKey(file))
                        {
                            Facade._CurrentOneFacade._pop3Controller._DicMessage.Add(file, message);
                        }
                    }
                }
                else
                {
                    Facade._CurrentOneFacade._pop3Controller._DicMessage.TryGetValue(file, out message);
                }
            }
            else
            {
                if (File.Exists(file))
                {
                    FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read);
                    byte[] bts = new byte[fs.Length];
                    fs.Read(bts, 0, bts.Length);
                    fs.Close();
                    message = Parser.ParseMessage(bts);
                }
            }

            return message;
        }

        /// <summary>
        /// The POP3 count takes no mailbox, so the name is used only for IMAP; without an account
        /// the count is 0.
        /// </summary>
        public int GetMessageCount(string mailbox)
        {
            int numberOfMessages = 0;

            AccountSettings.AccountInfo _currentaccount = _AccountInfo;
            if (_currentaccount != null)
            {
                if (_currentaccount.MailAccountType == AccountType.POP3)
                {
                    numberOfMessages = _pop3Controller.GetMessageCount();
                }
                else if (_currentaccount.MailAccountType == AccountType.IMAP)
                {
                    numberOfMessages = _imap4Controller.GetMessageCount(mailbox);
                }
            }

            return numberOfMessages;
        }
        #endregion GetMessage, GetLocalMessage, GetMessageCount
        #endregion SendMessage, AppendMessage[for send message failure], DeleteMessage, GetMessage, GetLocalMessage
        #endregion

        #region Connect and Disconnect
        public void Connect()
        {
            // Begins with Disconnect, so an open session is closed and a new one opened on every
            // call.
            Disconnect();

            AccountSettings.AccountInfo _currentaccount = _AccountInfo;

            if (_currentaccount != null)
            {
                if (_currentaccount.MailAccountType == AccountType.POP3)
                {
                    _pop3Controller.Connect(_currentaccount);
                }
                else if (_currentaccount.MailAccountType == AccountType.IMAP)
                {
                    _imap4Controller.Connect(_currentaccount);
                }
            }
        }

        /// <summary>
        /// Calls the controller's Disconnect whatever the connection state and, unlike
        /// DisconnectMailServer, leaves no "Closed" mark on the client.
        /// </summary>
        public void Disconnect()
        {
            AccountSettings.AccountInfo _currentaccount = _AccountInfo;

            if (_currentaccount != null)
            {
                if (_currentaccount.MailAccountType == AccountType.POP3)
                {
                    _pop3Controller.Disconnect();
                }
                if (_currentaccount.MailAccountType == AccountType.IMAP)
                {
                    _imap4Controller.Disconnect();
                }
            }
        }

        /// <summary>
        /// The name as a file name: each character that a file name cannot hold becomes "_", and
        /// a name of dots alone becomes "_". A message's Id goes through it wherever it names the
        /// message's .eml or .mlb file or the folder of its parts, so that these stay in their
        /// folder.
        /// </summary>
        public static string ToEmbeddedFileName(string name)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c.ToString(), "_");
            }
            // For example "a:b" becomes "a_b", ".." becomes "_", "..a" is kept, and an empty name
            // stays empty; a null name throws at the first Replace.
            if (name != "" && name.Trim('.') == "")
            {
                name = "_";
            }
            return name;
        }

        /// <summary>
        /// Only IMAP accounts read a mailbox list; for POP3 an empty collection is returned.
        /// </summary>
        public MailboxCollection GetAllMailbox()
        {
            AccountSettings.AccountInfo _currentaccount = _AccountInfo;

            MailboxCollection _mailboxCollection = new MailboxCollection();

            if (_currentaccount != null)
            {
                if (_currentaccount.MailAccountType == AccountType.IMAP)
                {
                    _mailboxCollection = _imap4Controller.GetAllMailbox("INBOX");
                }
            }
            return _mailboxCollection;
        }
        #endregion
    }
}
