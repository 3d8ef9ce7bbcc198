// Replaces the outside library ActiveUp.Net.Mail for this program; the work is handed to
// MailKit and MimeKit.
using System.IO;
using MailKit.Security;

namespace ActiveUp.Net.Mail
{
    /// <summary>
    /// One POP3 session. Messages are addressed by their 1-based position; deletions take effect
    /// when the session ends with Disconnect.
    /// </summary>
    public class Pop3Client
    {
        private readonly MailKit.Net.Pop3.Pop3Client _client = new MailKit.Net.Pop3.Pop3Client();

        /// <summary>
        /// "" while healthy; the caller sets it to "Closed" after a disconnect.
        /// </summary>
        public string _ErrorInfoString = "";

        /// <summary>
        /// Set when a message could not be fetched.
        /// </summary>
        public bool _GetStreamFailure;

        public bool IsConnected
        {
            get { return _client.IsConnected; }
        }

        public void Connect(string host, int port, bool ssl)
        {
            _client.Connect(host, port, ssl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None);
        }

        /// <summary>
        /// Logs in once, with the USER and PASS commands.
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

        public int MessageCount
        {
            get { return _client.Count; }
        }

        /// <summary>
        /// The server's unique id (UIDL) of the message at that position.
        /// </summary>
        public string GetUid(int index)
        {
            return _client.GetMessageUid(index - 1);
        }

        /// <summary>
        /// The position of the message with that unique id, or 0.
        /// </summary>
        public int IndexOfUid(string uid)
        {
            return _client.GetMessageUids().IndexOf(uid) + 1;
        }

        /// <summary>
        /// The raw message at that position.
        /// </summary>
        public byte[] GetMessageData(int index)
        {
            using (Stream stream = _client.GetStream(index - 1))
            using (MemoryStream data = new MemoryStream())
            {
                stream.CopyTo(data);
                return data.ToArray();
            }
        }

        public void DeleteMessage(int index)
        {
            _client.DeleteMessage(index - 1);
        }
    }
}
