/*
 * Exercises the mail controllers end to end against local IMAP, POP3 and SMTP servers. Each
 * receive test first sends a mail with an attachment through SmtpController. It then polls through
 * an account facade built without its constructor until the subject shows up, and checks the
 * headers, the kept .eml file and that a second receive skips the mail. The POP3 test goes on to
 * delete the mail by its UID. The last two tests check that a failed send still returns a storable
 * draft, and that a wrong password leaves error text on the facade, on SmtpController, and as an
 * exception from Facade.DeleteMessage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using ActiveUp.Net.Mail;
using Xunit;

namespace SelteRex.DesktopClient.WPF.Tests
{
    /// <summary>
    /// Against the servers of tests/mailserver/start: IMAP 10143, POP3 10110, SMTP 10587.
    /// </summary>
    public class MailServerTests
    {
        /// <summary>
        /// Builds one account for both protocols: the incoming port is 10143 for IMAP and 10110
        /// otherwise, and outgoing is always 10587 on the same host. The password parameter lets a
        /// test pass a wrong one.
        /// </summary>
        private static AccountSettings.AccountInfo Account(AccountType type, string password = "secret")
        {
            return new AccountSettings.AccountInfo()
            {
                EmailAddress = "tester@example.test",
                UserName = "测试者",
                Password = password,
                MailAccountType = type,
                IncomingServerName = "127.0.0.1",
                InPortEnabled = true,
                InPort = type == AccountType.IMAP ? 10143 : 10110,
                OutgoingServerName = "127.0.0.1",
                OutPortEnabled = true,
                OutPort = 10587
            };
        }

        /// <summary>
        /// The account's facade as far as it runs here: its constructor needs the main window, so
        /// only the members the controllers and ConnectMailServer use are set.
        /// </summary>
        private static OneMailboxFacade AccountFacade(AccountSettings.AccountInfo account)
        {
            // GetUninitializedObject skips the constructor, so every field is default. The error
            // string is set to "" so the tests can compare it with an empty string.
            OneMailboxFacade facade = (OneMailboxFacade)RuntimeHelpers.GetUninitializedObject(typeof(OneMailboxFacade));
            facade._AccountInfo = account;
            facade._AccountPath = TempFolder.Create();
            facade._ErrorInfoString = "";
            return facade;
        }

        private static string SendWithAttachment(string subject)
        {
            // The attachment has a non-ASCII name so AssertReceived can check that the file name
            // survives the trip.
            string attachment = Path.Combine(TempFolder.Create(), "附件.txt");
            File.WriteAllText(attachment, "attachment text");
            SmtpController smtp = new SmtpController();
            bool success;
            // The second argument ends up in To and the third in Cc; the sender comes from the
            // account's user name and address, as AssertReceived checks. Success comes back
            // through the out flag, and any error text is left in _SentMailMessageError.
            Message sent = smtp.SendMessage(Account(AccountType.IMAP), "\"其他\" <other@example.test>", "tester@example.test",
                Codec.RFC2047Encode(subject, "UTF-8"), "<html><body>正文</body></html>", new[] { attachment }, new string[0], out success);
            Assert.True(success, smtp._SentMailMessageError);
            Assert.False(string.IsNullOrEmpty(sent.MessageId));
            // The subject, made unique by a Guid, is what the receive loops match on.
            return subject;
        }

        /// <summary>
        /// Delivery through the relay takes a moment: tries again for up to ten seconds.
        /// </summary>
        private static MailMessage WaitForMessage(Func<MailMessage> receive)
        {
            // Up to 50 tries with 200 ms between them, about ten seconds in all; a null from
            // receive means the mail has not arrived yet.
            for (int i = 0; i < 50; i++)
            {
                MailMessage mail = receive();
                if (mail != null)
                {
                    return mail;
                }
                Thread.Sleep(200);
            }
            throw new TimeoutException("the message did not arrive");
        }

        private static void AssertReceived(MailMessage mail, string folder, Message message)
        {
            Assert.Equal("\"测试者\" <tester@example.test>", mail.From);
            Assert.Contains("other@example.test", mail.To);
            Assert.Equal("tester@example.test", mail.Cc);
            Assert.False(mail.Read);
            // The receive keeps each mail's raw file in the account folder, named by its Id.
            Assert.True(File.Exists(Path.Combine(folder, mail.Id + ".eml")));
            // The message passed in is the parsed one the controller returns, so its attachment
            // carries the decoded file name.
            Assert.Equal("附件.txt", message.Attachments.Cast<MimePart>().Single().Filename);
        }

        [Fact]
        public void Imap_ReceivesTheSentMessage_AndKeepsItsEml()
        {
            string subject = SendWithAttachment("中文主题 IMAP " + Guid.NewGuid().ToString("N"));
            AccountSettings.AccountInfo account = Account(AccountType.IMAP);
            OneMailboxFacade facade = AccountFacade(account);
            facade._imap4Controller = new Imap4Controller(account) { _OneFacade = facade };
            Imap4Controller controller = facade._imap4Controller;

            // Each try connects, reads the whole inbox from 1 to the message count, and
            // disconnects, so every try starts a new session.
            MailMessage mail = WaitForMessage(() =>
            {
                facade.ConnectMailServer();
                Assert.Equal("", facade._ErrorInfoString);
                string inbox;
                // TryGetValue leaves inbox null when no INBOX entry was recorded for the
                // connection.
                controller._imap4Client._DicMailBoxs.TryGetValue("INBOX", out inbox);
                MailMessage found = controller.RetrieveMessages(new MessageStore(), inbox, 1, controller.GetMessageCount(inbox))
                    .FirstOrDefault(m => m.Subject == subject);
                facade.DisconnectMailServer();
                return found;
            });

            facade.ConnectMailServer();
            // The session opened here stays open for GetMessage and the second RetrieveMessages
            // below.
            AssertReceived(mail, facade._AccountPath, controller.GetMessage("INBOX", mail));
            // Taken once, then moved out of the Inbox store: the next receive does not bring it back.
            Assert.DoesNotContain(controller.RetrieveMessages(new MessageStore(), "INBOX", 1, controller.GetMessageCount("INBOX")), m => m.Id == mail.Id);
            facade.DisconnectMailServer();
        }

        [Fact]
        public void Pop3_ReceivesTheSentMessage_AndDeletesItByUid()
        {
            string subject = SendWithAttachment("中文主题 POP3 " + Guid.NewGuid().ToString("N"));
            AccountSettings.AccountInfo account = Account(AccountType.POP3);
            OneMailboxFacade facade = AccountFacade(account);
            facade._pop3Controller = new Pop3Controller(account) { _OneFacade = facade };
            Pop3Controller controller = facade._pop3Controller;

            MailMessage mail = WaitForMessage(() =>
            {
                facade.ConnectMailServer();
                Assert.Equal("", facade._ErrorInfoString);
                // POP3 has no folders: messages are read by number from 1 to the count.
                MailMessage found = controller.RetrieveMessages(1, controller.GetMessageCount()).FirstOrDefault(m => m.Subject == subject);
                facade.DisconnectMailServer();
                return found;
            });
            facade.ConnectMailServer();
            AssertReceived(mail, facade._AccountPath, controller.GetMessage(mail));
            // Taken once: the next receive does not bring it back while the server still has it.
            Assert.DoesNotContain(controller.RetrieveMessages(1, controller.GetMessageCount()), m => m.Id == mail.Id);
            // IndexOfUid returns 0 when the server holds no message with that UID, so a non-zero
            // value shows the server still keeps the mail.
            Assert.NotEqual(0, controller._pop3Client.IndexOfUid(mail.Id));

            // For POP3, the mail's Id is the UID that DeleteMessage works on.
            controller.DeleteMessage(mail.Id);

            // A new session shows the server's state after the delete.
            facade.ConnectMailServer();
            Assert.Equal(0, controller._pop3Client.IndexOfUid(mail.Id));
            facade.DisconnectMailServer();
        }

        /// <summary>
        /// A reply to "Doe, John" splits at the comma. OneMailboxFacade needs the main window, so
        /// the test takes its two steps: the send, then the draft's StoreToFile.
        /// </summary>
        [Fact]
        public void SendToAnAddressThatDoesNotParse_FailsAndTheDraftIsStillStored()
        {
            SmtpController smtp = new SmtpController();
            bool success;
            // The quoted display name holds a comma. The send fails, yet the returned message is
            // still the draft to store.
            Message draft = smtp.SendMessage(Account(AccountType.IMAP), "\"Doe, John\" <john@example.test>", "", "草稿",
                "<html><body>正文</body></html>", new string[0], new string[0], out success);

            Assert.False(success);
            Assert.NotEqual("", smtp._SentMailMessageError);
            string file = Path.Combine(TempFolder.Create(), "draft.eml");
            draft.StoreToFile(file);
            Message stored = Parser.ParseMessage(File.ReadAllText(file));
            // The stored draft still parses to a single To address.
            Assert.Equal("john@example.test", Assert.Single(stored.To).Email);
        }

        [Fact]
        public void WrongPassword_LeavesTheConnectErrorAndTheSendError()
        {
            AccountSettings.AccountInfo account = Account(AccountType.IMAP, "wrong");
            OneMailboxFacade facade = AccountFacade(account);
            facade._imap4Controller = new Imap4Controller(account) { _OneFacade = facade };

            // Connecting with the wrong password records the server's refusal in the error string
            // and leaves the IMAP client null, as checked below.
            facade.ConnectMailServer();

            Assert.Contains("Authentication failed", facade._ErrorInfoString);
            Assert.Null(facade._imap4Controller._imap4Client);

            SmtpController smtp = new SmtpController();
            bool success;
            smtp.SendMessage(account, "other@example.test", "", "subject", "body", new string[0], new string[0], out success);
            Assert.False(success);
            // 535 is the SMTP reply code for failed authentication, kept in the error text.
            Assert.Contains("535", smtp._SentMailMessageError);

            // A POP3 delete that the server refuses ends with its error, so the list keeps the mail.
            AccountSettings.AccountInfo pop3 = Account(AccountType.POP3, "wrong");
            OneMailboxFacade pop3Facade = AccountFacade(pop3);
            pop3Facade._pop3Controller = new Pop3Controller(pop3) { _OneFacade = pop3Facade };
            // Facade.DeleteMessage looks up the account's facade in this static dictionary by
            // address. The entry is removed in the finally block so it does not leak into other
            // tests.
            Facade._DicOneMailboxFacade[pop3.EmailAddress] = pop3Facade;
            try
            {
                // Only DeleteMessage runs, so a Facade without its constructor is enough.
                Facade deleter = (Facade)RuntimeHelpers.GetUninitializedObject(typeof(Facade));
                // With the login refused, the delete throws instead of returning, so the caller
                // does not remove the mail from its list.
                Assert.ThrowsAny<Exception>(() => deleter.DeleteMessage(new List<MailMessage>() { new MailMessage() { Id = "uid" } }, "收件箱", pop3));
            }
            finally
            {
                Facade._DicOneMailboxFacade.Remove(pop3.EmailAddress);
            }
        }
    }
}
