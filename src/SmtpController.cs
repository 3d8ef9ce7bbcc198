/*
 * Sends mail through ActiveUp's SmtpClient using an account's outgoing settings. The first
 * SendMessage overload builds a UTF-8 HTML Message from address strings, subject, body and file
 * lists, attaching each existing file and pointing matching image src paths in the body at its
 * content id, then sends it. The second overload sends a message that is already built. Both pick
 * one of four SmtpClient calls from the account's SSL and port flags and authenticate with
 * CRAM-MD5. Both report through an out flag and keep exception text in the shared public
 * _SentMailMessageError field. Two static helpers move text between GB2312 and UTF-8.
 */
using System;
using System.Text;
using ActiveUp.Net.Mail;
using System.Net.Security;
using System.IO;


namespace SelteRex.DesktopClient.WPF
{
    public class SmtpController
    {
        /// <summary>
        /// Holds the text of the last failure. The builder overload clears it on entry, so read it
        /// straight after the call that may have set it.
        /// </summary>
        public string _SentMailMessageError = "";
        public SmtpController()
        {
        }

        /// <summary>
        /// Returns the built message even when sending fails, but returns null when no network is
        /// available. A null address string or file array throws inside the try, so the error text
        /// is recorded and the unsent message is returned.
        /// </summary>
        public Message SendMessage(AccountSettings.AccountInfo accountInfo, string recipient, string Cc, string subject, string body, string[] attachments, string[] embeddeds, out bool success)
        {
            _SentMailMessageError = "";
            Message mess = new Message();
            success = false;
            mess.Charset = "utf-8";
            try
            {
                mess.From.Email = accountInfo.EmailAddress;
                // The display name is RFC 2047 encoded so a non-ASCII user name survives in the
                // From header.
                mess.From.Name = Codec.RFC2047Encode(accountInfo.UserName, "UTF-8");
                foreach (string to in recipient.Split(new string[] { ",", ";" }, StringSplitOptions.None))
                {
                    if (to.Trim() != "")
                    {
                        mess.To.Add(to.Trim());
                    }
                }
                foreach (string cc in Cc.Split(new string[] { ",", ";" }, StringSplitOptions.None))
                {
                    if (cc.Trim() != "")
                    {
                        mess.Cc.Add(cc.Trim());
                    }
                }
                mess.Subject = subject;
                string bdstr = body;
                foreach (string att in attachments)
                {
                    if (File.Exists(att))
                    {
                        // The content id that Add returns is trimmed of angle brackets and spaces
                        // so it can follow "cid:". For example, "<id>" becomes "id".
                        string idstr = mess.Attachments.Add(att, true);
                        idstr = idstr.Trim("<> ".ToCharArray());
                        bdstr = bdstr.Replace("src=\"" + att + "\"", "src=\"cid:" + idstr + "\"");
                        bdstr = bdstr.Replace("src=\"file:///" + att + "\"", "src=\"cid:" + idstr + "\"");
                    }
                }

                foreach (string att in embeddeds)
                {
                    if (File.Exists(att))
                    {
                        string idstr = mess.EmbeddedObjects.Add(att, true);
                        idstr = idstr.Trim("<> ".ToCharArray());
                        string attT = att.Replace(@"\", @"/");
                        attT = attT.Replace(" ", "%20");
                        bdstr = bdstr.Replace("src=\"" + att + "\"", "src=\"cid:" + idstr + "\"");
                        bdstr = bdstr.Replace("src=\"file:///" + att + "\"", "src=\"cid:" + idstr + "\"");
                        bdstr = bdstr.Replace("src=\"file:///" + attT + "\"", "src=\"cid:" + idstr + "\"");
                    }
                }

                // The body is set only after every replacement, so it carries the cid references.
                mess.BodyHtml.Text = bdstr;


                int outPort = accountInfo.OutPort;
                bool outIsSSL = accountInfo.OutgoingIsSSL;
                string outSvrName = accountInfo.OutgoingServerName;
                string purePwd = accountInfo.Password;
                bool isOutPort = accountInfo.OutPortEnabled;

                // CRAM-MD5 is the only mechanism offered, and there is no fallback to another
                // mechanism.
                SaslMechanism smtpAuthUsed = SaslMechanism.CramMd5;

                // The login falls back to the email address when no separate login name is set.
                string mailbox = accountInfo.LoginName;
                if (mailbox == null || mailbox.Equals(String.Empty))
                {
                    mailbox = accountInfo.EmailAddress;
                }


                // This is checked after the message is built and before any connection is made. It
                // stores a message asking the user to check the network.
                if (!System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
                {
                    _SentMailMessageError = "无网络连接，请检查网络！";
                    success = false;
                    return null;
                }

                // OutPortEnabled decides whether OutPort is passed. Without it, the SmtpClient
                // overload that takes no port is used.
                if (outIsSSL)
                {
                    if (isOutPort)
                    {
                        //带端口的ssl

                        success = SmtpClient.SendSsl(mess, outSvrName, outPort, mailbox, purePwd, smtpAuthUsed);
                    }
                    else
                    {
                        success = SmtpClient.SendSsl(mess, outSvrName, mailbox, purePwd, smtpAuthUsed);
                    }
                }
                else
                {
                    if (isOutPort)
                    {
                        success = SmtpClient.Send(mess, outSvrName, outPort, mailbox, purePwd, smtpAuthUsed);
                    }
                    else
                    {
                        success = SmtpClient.Send(mess, outSvrName, mailbox, purePwd, smtpAuthUsed);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures from address parsing, attaching files or sending all end here. success
                // stays false and the message is still returned.
                _SentMailMessageError = ex.Message;
            }

            return mess;
        }

        /// <summary>
        /// Sends an already built message; a failure's text is kept in _SentMailMessageError.
        /// </summary>
        public Message SendMessage(AccountSettings.AccountInfo accountInfo, Message message, out bool success)
        {
            // This overload does not clear _SentMailMessageError, so older text stays until an
            // exception overwrites it.
            success = false;
            try
            {
                int outPort = accountInfo.OutPort;
                bool outIsSSL = accountInfo.OutgoingIsSSL;
                string outSvrName = accountInfo.OutgoingServerName;
                string purePwd = accountInfo.Password;
                bool isOutPort = accountInfo.OutPortEnabled;

                SaslMechanism smtpAuthUsed = SaslMechanism.CramMd5;


                string mailbox = accountInfo.LoginName;
                if (mailbox == null || mailbox.Equals(String.Empty))
                {
                    mailbox = accountInfo.EmailAddress;
                }

                // Returns null with no error text when the network is down, unlike the builder
                // overload.
                if (!System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
                {
                    return null;
                }

                if (outIsSSL)
                {
                    if (isOutPort)
                    {
                        //带端口的ssl
                        success = SmtpClient.SendSsl(message, outSvrName, outPort, mailbox, purePwd, smtpAuthUsed);
                    }
                    else
                    {
                        success = SmtpClient.SendSsl(message, outSvrName, mailbox, purePwd, smtpAuthUsed);
                    }
                }
                else
                {
                    if (isOutPort)
                    {
                        success = SmtpClient.Send(message, outSvrName, outPort, mailbox, purePwd, smtpAuthUsed);
                    }
                    else
                    {
                        success = SmtpClient.Send(message, outSvrName, mailbox, purePwd, smtpAuthUsed);
                    }
                }
            }
            catch (Exception ex)
            {
                // The message is returned unchanged whether or not sending succeeded.
                _SentMailMessageError = ex.Message;
            }

            return message;
        }

        /// <summary>
        /// Encodes the text as GB2312, converts the bytes to UTF-8 and decodes them again.
        /// Characters that GB2312 cannot hold are replaced by the encoder's fallback in the first
        /// step, so the result keeps only GB2312-representable text.
        /// </summary>
        public static string GB2312_UTF8(string text)
        {
            //声明字符集   
            System.Text.Encoding gb, utf8;
            //gb2312   
            gb = System.Text.Encoding.GetEncoding("gb2312");
            //utf8   
            utf8 = System.Text.Encoding.GetEncoding("utf-8");
            byte[] gb2312 = gb.GetBytes(text);
            gb2312 = System.Text.Encoding.Convert(gb, utf8, gb2312); //转换成utf-8编码   
            return utf8.GetString(gb2312);
        }

        public static string UTF8_GB2312(string text)
        {
            System.Text.Encoding utf8, gb;
            utf8 = System.Text.Encoding.GetEncoding("utf-8");
            //gb2312   
            gb = System.Text.Encoding.GetEncoding("gb2312");
            byte[] utf = utf8.GetBytes(text);
            // This mirrors GB2312_UTF8. Characters missing from GB2312 are replaced during Convert
            // before the bytes are decoded back to a string.
            utf = System.Text.Encoding.Convert(utf8, gb, utf); //转换成gb2312编码   
            return gb.GetString(utf);
        }
    }
}
