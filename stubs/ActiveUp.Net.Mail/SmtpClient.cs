// Replaces the outside library ActiveUp.Net.Mail for this program; the work is handed to
// MailKit and MimeKit.
using System;
using System.Net;
using MailKit.Net.Smtp;
using MailKit.Security;

namespace ActiveUp.Net.Mail
{
    public enum SaslMechanism
    {
        CramMd5
    }

    /// <summary>
    /// How an account's password is sent; stored with the account.
    /// </summary>
    public enum EncryptionType
    {
        Plaintext
    }

    /// <summary>
    /// Sends a message in one connection: connect, authenticate, send, quit.
    /// </summary>
    public static class SmtpClient
    {
        public static bool Send(Message message, string host, string username, string password, SaslMechanism mechanism)
        {
            return Send(message, host, 25, username, password, mechanism);
        }

        public static bool Send(Message message, string host, int port, string username, string password, SaslMechanism mechanism)
        {
            return Deliver(message, host, port, SecureSocketOptions.None, username, password, mechanism);
        }

        public static bool SendSsl(Message message, string host, string username, string password, SaslMechanism mechanism)
        {
            return SendSsl(message, host, 465, username, password, mechanism);
        }

        public static bool SendSsl(Message message, string host, int port, string username, string password, SaslMechanism mechanism)
        {
            return Deliver(message, host, port, SecureSocketOptions.SslOnConnect, username, password, mechanism);
        }

        /// <summary>
        /// Fills in the message's Date and Message-ID, and sends it. A refusal by the server
        /// throws with the server's reply code at the start of the message text.
        /// </summary>
        private static bool Deliver(Message message, string host, int port, SecureSocketOptions options, string username, string password, SaslMechanism mechanism)
        {
            message.Date = DateTime.Now;
            MimeKit.MimeMessage mime = message.ToMimeMessage();
            using (MailKit.Net.Smtp.SmtpClient client = new MailKit.Net.Smtp.SmtpClient())
            {
                try
                {
                    client.Connect(host, port, options);
                    client.Authenticate(new SaslMechanismCramMd5(new NetworkCredential(username, password)));
                    client.Send(mime);
                    client.Disconnect(true);
                }
                catch (SmtpCommandException ex)
                {
                    throw new Exception((int)ex.StatusCode + " " + ex.Message, ex);
                }
            }
            return true;
        }
    }
}
