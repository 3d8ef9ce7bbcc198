using System;
using System.Collections.Generic;
using System.IO;
using ActiveUp.Net.Mail;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// 一个IMAP邮箱账户与服务器的交互：连接、列出邮箱、收取邮件
    /// Each received message is kept as &lt;account folder&gt;\&lt;Id&gt;.eml, its Id being the
    /// Message-ID.
    /// </summary>
    public class Imap4Controller
    {
        public OneMailboxFacade _OneFacade;
        public Imap4Client _imap4Client;
        public int _FailureCount = 0;

        /// <summary>
        /// Parsed messages by the path of their .eml file.
        /// </summary>
        public Dictionary<string, Message> _DicMessage = new Dictionary<string, Message>();

        private AccountSettings.AccountInfo _AccountInfo;

        public Imap4Controller(AccountSettings.AccountInfo accountInfo)
        {
            _AccountInfo = accountInfo;
        }

        /// <summary>
        /// Connects and logs in with a new session; throws when either fails.
        /// </summary>
        public void Connect(AccountSettings.AccountInfo accountInfo)
        {
            _AccountInfo = accountInfo;
            Disconnect();
            Imap4Client client = new Imap4Client();
            int port = accountInfo.InPortEnabled ? accountInfo.InPort : (accountInfo.IncomingIsSSL ? 993 : 143);
            client.Connect(accountInfo.IncomingServerName, port, accountInfo.IncomingIsSSL);
            string login = accountInfo.LoginName;
            if (login == null || login.Equals(String.Empty))
            {
                login = accountInfo.EmailAddress;
            }
            client.Login(login, accountInfo.Password);
            _imap4Client = client;
        }

        public void Disconnect()
        {
            if (_imap4Client != null)
            {
                _imap4Client.Disconnect();
            }
        }

        /// <summary>
        /// Lists the account's mailboxes, from its root, and maps the program's mailbox names
        /// (INBOX, SENT, TRASH, JUNK, DRAFTS) to them in _imap4Client._DicMailBoxs.
        /// </summary>
        public MailboxCollection GetAllMailbox(string mailbox)
        {
            return _imap4Client.GetMailboxes();
        }

        public int GetMessageCount(string mailbox)
        {
            return _imap4Client.SelectMailbox(MailboxName(mailbox));
        }

        /// <summary>
        /// The messages at positions first (1-based) to first + count - 1 that the store does not
        /// hold yet and that this account has not taken before (the mailbox and id of each
        /// message handed back are kept in Constants.TakenIdsFileName, one a line); a fetch that
        /// fails is counted, and after Constants.MaxFailureCount failures the rest is left for
        /// the next time.
        /// </summary>
        public List<MailMessage> RetrieveMessages(MessageStore store, string mailboxName, int first, int count)
        {
            List<MailMessage> mailMessages = new List<MailMessage>();
            int total = _imap4Client.SelectMailbox(MailboxName(mailboxName));
            string takenFile = Path.Combine(_OneFacade._AccountPath, Constants.TakenIdsFileName);
            HashSet<string> taken = new HashSet<string>(File.Exists(takenFile) ? File.ReadAllLines(takenFile) : new string[0]);
            for (int i = first; i < first + count && i <= total && _FailureCount < Constants.MaxFailureCount; i++)
            {
                try
                {
                    string id = _imap4Client.GetMessageId(i);
                    MailMessage known = new MailMessage() { Id = id };
                    if (store != null && store.Messages.Contains(known) || taken.Contains(MailboxName(mailboxName) + " " + id))
                    {
                        continue;
                    }
                    string file = Path.Combine(_OneFacade._AccountPath, OneMailboxFacade.ToEmbeddedFileName(id) + ".eml");
                    if (!File.Exists(file))
                    {
                        File.WriteAllBytes(file, _imap4Client.GetMessageData(i));
                    }
                    MailMessage mailMessage = new MailMessage();
                    mailMessage.FillMessage((Header)Parser.ParseMessage(File.ReadAllBytes(file)));
                    mailMessage.Id = id;
                    mailMessages.Add(mailMessage);
                    File.AppendAllLines(takenFile, new[] { MailboxName(mailboxName) + " " + id });
                }
                catch (Exception ex)
                {
                    Failure(ex);
                }
            }
            return mailMessages;
        }

        /// <summary>
        /// mailbox is a program name (INBOX, Sent ...) or a server mailbox name.
        /// </summary>
        public List<MailMessage> RetrieveMessages(string mailbox, int first, int count)
        {
            return RetrieveMessages(null, mailbox, first, count);
        }

        /// <summary>
        /// The whole message, from its .eml file, else from the server (then kept in the file);
        /// null when the server no longer has it.
        /// </summary>
        public Message GetMessage(string mailboxName, MailMessage mailMessage)
        {
            string file = Path.Combine(_OneFacade._AccountPath, OneMailboxFacade.ToEmbeddedFileName(mailMessage.Id) + ".eml");
            if (!File.Exists(file))
            {
                _imap4Client.SelectMailbox(MailboxName(mailboxName));
                int index = _imap4Client.IndexOfMessageId(mailMessage.Id);
                if (index == 0)
                {
                    return null;
                }
                File.WriteAllBytes(file, _imap4Client.GetMessageData(index));
            }
            return Parser.ParseMessage(File.ReadAllBytes(file));
        }

        private string MailboxName(string mailbox)
        {
            string name;
            return _imap4Client._DicMailBoxs.TryGetValue(mailbox, out name) ? name : mailbox;
        }

        private void Failure(Exception ex)
        {
            _FailureCount++;
            _imap4Client._GetStreamFailure = true;
            _imap4Client._ErrorInfoString = ex.Message;
            GlobalParams._Max_Failure_Restart_Count++;
            GlobalParams._Failure_Mail_Account = _AccountInfo.EmailAddress;
        }
    }
}
