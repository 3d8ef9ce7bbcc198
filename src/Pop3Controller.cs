using System;
using System.Collections.Generic;
using System.IO;
using ActiveUp.Net.Mail;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// 一个POP3邮箱账户与服务器的交互：连接、收取和删除邮件
    /// A message's Id is its unique id on the server (UIDL); each received message is kept as
    /// &lt;account folder&gt;\&lt;Id&gt;.eml.
    /// </summary>
    public class Pop3Controller
    {
        public OneMailboxFacade _OneFacade;
        public Pop3Client _pop3Client;
        public int _FailureCount = 0;

        /// <summary>
        /// Parsed messages by the path of their .eml file.
        /// </summary>
        public Dictionary<string, Message> _DicMessage = new Dictionary<string, Message>();

        private AccountSettings.AccountInfo _AccountInfo;

        public Pop3Controller(AccountSettings.AccountInfo accountInfo)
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
            Pop3Client client = new Pop3Client();
            int port = accountInfo.InPortEnabled ? accountInfo.InPort : (accountInfo.IncomingIsSSL ? 995 : 110);
            client.Connect(accountInfo.IncomingServerName, port, accountInfo.IncomingIsSSL);
            string login = accountInfo.LoginName;
            if (login == null || login.Equals(String.Empty))
            {
                login = accountInfo.EmailAddress;
            }
            client.Login(login, accountInfo.Password);
            _pop3Client = client;
        }

        /// <summary>
        /// Ends the session; the server then removes the messages deleted in it.
        /// </summary>
        public void Disconnect()
        {
            if (_pop3Client != null)
            {
                _pop3Client.Disconnect();
            }
        }

        public int GetMessageCount()
        {
            return _pop3Client.MessageCount;
        }

        /// <summary>
        /// The messages at positions first (1-based) to first + count - 1 that this account has
        /// not taken before (the uid of each message handed back is kept in
        /// Constants.TakenIdsFileName, one a line), each downloaded once into its .eml file; a
        /// fetch that fails is counted, and after Constants.MaxFailureCount failures the rest is
        /// left for the next time.
        /// </summary>
        public List<MailMessage> RetrieveMessages(int first, int count)
        {
            List<MailMessage> mailMessages = new List<MailMessage>();
            int total = _pop3Client.MessageCount;
            string takenFile = Path.Combine(_OneFacade._AccountPath, Constants.TakenIdsFileName);
            HashSet<string> taken = new HashSet<string>(File.Exists(takenFile) ? File.ReadAllLines(takenFile) : new string[0]);
            for (int i = first; i < first + count && i <= total && _FailureCount < Constants.MaxFailureCount; i++)
            {
                try
                {
                    string uid = _pop3Client.GetUid(i);
                    if (taken.Contains(uid))
                    {
                        continue;
                    }
                    string file = Path.Combine(_OneFacade._AccountPath, OneMailboxFacade.ToEmbeddedFileName(uid) + ".eml");
                    if (!File.Exists(file))
                    {
                        File.WriteAllBytes(file, _pop3Client.GetMessageData(i));
                    }
                    MailMessage mailMessage = new MailMessage();
                    mailMessage.FillMessage((Header)Parser.ParseMessage(File.ReadAllBytes(file)));
                    mailMessage.Id = uid;
                    mailMessages.Add(mailMessage);
                    File.AppendAllLines(takenFile, new[] { uid });
                }
                catch (Exception ex)
                {
                    _FailureCount++;
                    _pop3Client._GetStreamFailure = true;
                    _pop3Client._ErrorInfoString = ex.Message;
                    GlobalParams._Max_Failure_Restart_Count++;
                    GlobalParams._Failure_Mail_Account = _AccountInfo.EmailAddress;
                }
            }
            return mailMessages;
        }

        /// <summary>
        /// The whole message, from its .eml file, else from the server (then kept in the file);
        /// null when the server no longer has it.
        /// </summary>
        public Message GetMessage(MailMessage mailMessage)
        {
            string file = Path.Combine(_OneFacade._AccountPath, OneMailboxFacade.ToEmbeddedFileName(mailMessage.Id) + ".eml");
            if (!File.Exists(file))
            {
                int index = _pop3Client.IndexOfUid(mailMessage.Id);
                if (index == 0)
                {
                    return null;
                }
                File.WriteAllBytes(file, _pop3Client.GetMessageData(index));
            }
            return Parser.ParseMessage(File.ReadAllBytes(file));
        }

        /// <summary>
        /// Deletes the message with this unique id on the server, and ends the session so that
        /// the deletion takes effect.
        /// </summary>
        public void DeleteMessage(string id)
        {
            if (_pop3Client == null || !_pop3Client.IsConnected)
            {
                Connect(_AccountInfo);
            }
            int index = _pop3Client.IndexOfUid(id);
            if (index > 0)
            {
                _pop3Client.DeleteMessage(index);
            }
            Disconnect();
        }
    }
}
