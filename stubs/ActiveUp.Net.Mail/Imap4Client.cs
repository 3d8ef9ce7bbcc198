// Replaces the outside library ActiveUp.Net.Mail for this program; the work is handed to
// MailKit and MimeKit.
using System;
using System.Collections.Generic;
using System.IO;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using MailKit.Security;

namespace ActiveUp.Net.Mail
{
    /// <summary>
    /// The full names of the server's mailboxes.
    /// </summary>
    public class MailboxCollection : List<string>
    {
        public MailboxCollection()
        {
        }
    }

    /// <summary>
    /// One IMAP session. Messages are addressed by their 1-based position in the selected
    /// mailbox, which is opened read-only.
    /// </summary>
    public class Imap4Client
    {
        private readonly ImapClient _client = new ImapClient();
        private IMailFolder _selected;

        private static readonly Dictionary<FolderAttributes, string> SpecialUses = new Dictionary<FolderAttributes, string>()
        {
            { FolderAttributes.Sent, "SENT" },
            { FolderAttributes.Trash, "TRASH" },
            { FolderAttributes.Junk, "JUNK" },
            { FolderAttributes.Drafts, "DRAFTS" }
        };

        /// <summary>
        /// "" while healthy; the caller sets it to "Closed" after a disconnect.
        /// </summary>
        public string _ErrorInfoString = "";

        /// <summary>
        /// Set when a message could not be fetched.
        /// </summary>
        public bool _GetStreamFailure;

        /// <summary>
        /// INBOX, SENT, TRASH, JUNK and DRAFTS to the server's mailbox names, in any case.
        /// </summary>
        public Dictionary<string, string> _DicMailBoxs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public bool IsConnected
        {
            get { return _client.IsConnected; }
        }

        public void Connect(string host, int port, bool ssl)
        {
            _client.Connect(host, port, ssl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None);
        }

        /// <summary>
        /// Logs in once, with the LOGIN command.
        /// </summary>
        public void Login(string username, string password)
        {
            _client.AuthenticationMechanisms.Clear();
            _client.Authenticate(username, password);
        }

        public void Disconnect()
        {
            if (_client.IsConnected)
            {
                _client.Disconnect(true);
            }
        }

        /// <summary>
        /// Lists the mailboxes and maps the program's names to them, by special use where the
        /// server marks it, else by the mailbox's own name.
        /// </summary>
        public MailboxCollection GetMailboxes()
        {
            MailboxCollection mailboxes = new MailboxCollection();
            _DicMailBoxs.Clear();
            _DicMailBoxs["INBOX"] = _client.Inbox.FullName;
            foreach (IMailFolder folder in _client.GetFolders(_client.PersonalNamespaces[0]))
            {
                mailboxes.Add(folder.FullName);
                string key = folder.Name.ToUpper();
                bool special = false;
                foreach (KeyValuePair<FolderAttributes, string> use in SpecialUses)
                {
                    if (folder.Attributes.HasFlag(use.Key))
                    {
                        key = use.Value;
                        special = true;
                    }
                }
                if (special || !_DicMailBoxs.ContainsKey(key))
                {
                    _DicMailBoxs[key] = folder.FullName;
                }
            }
            return mailboxes;
        }

        /// <summary>
        /// Opens the mailbox, afresh each time, and returns how many messages it holds.
        /// </summary>
        public int SelectMailbox(string mailbox)
        {
            _selected = _client.GetFolder(mailbox);
            _selected.Open(FolderAccess.ReadOnly);
            return _selected.Count;
        }

        /// <summary>
        /// The Message-ID (without brackets) of the message at that position; a message without
        /// one is named by its mailbox's UIDVALIDITY and its UID.
        /// </summary>
        public string GetMessageId(int index)
        {
            IMessageSummary summary = _selected.Fetch(new[] { index - 1 }, MessageSummaryItems.Envelope | MessageSummaryItems.UniqueId)[0];
            if (!string.IsNullOrEmpty(summary.Envelope.MessageId))
            {
                return summary.Envelope.MessageId;
            }
            return _selected.UidValidity + "_" + summary.UniqueId.Id;
        }

        /// <summary>
        /// The position of the message with that Message-ID, or 0.
        /// </summary>
        public int IndexOfMessageId(string messageId)
        {
            IList<UniqueId> uids = _selected.Search(SearchQuery.HeaderContains("Message-ID", messageId));
            if (uids.Count == 0)
            {
                return 0;
            }
            return _selected.Fetch(uids, MessageSummaryItems.UniqueId)[0].Index + 1;
        }

        /// <summary>
        /// The raw message at that position.
        /// </summary>
        public byte[] GetMessageData(int index)
        {
            using (Stream stream = _selected.GetStream(index - 1, ""))
            using (MemoryStream data = new MemoryStream())
            {
                stream.CopyTo(data);
                return data.ToArray();
            }
        }
    }
}
