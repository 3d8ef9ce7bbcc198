/*
 * Round-trips AccountSettings and ClientSettings through files in fresh temp folders. It also
 * checks what Load gives for a missing file and for a malformed one.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using ActiveUp.Net.Mail;
using Xunit;

namespace SelteRex.DesktopClient.WPF.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void AccountSettings_SaveAndLoadKeepTheAccountsInOrder()
        {
            string file = Path.Combine(TempFolder.Create(), "Account.Settings");
            AccountSettings settings = new AccountSettings();
            // The first account sets only incoming-server fields and leaves EncType unset.
            settings.Add(new AccountSettings.AccountInfo() { EmailAddress = "a@example.test", MailAccountType = AccountType.IMAP, InPort = 993, IncomingIsSSL = true });
            settings.Add(new AccountSettings.AccountInfo() { EmailAddress = "b@example.test", UserName = "张三", Password = "secret", LoginName = "b" });
            // Swapping the two accounts through the indexer before saving means the loaded order
            // shows that Save writes the list as it stands, not as the accounts were added.
            AccountSettings.AccountInfo first = settings[0];
            settings[0] = settings[1];
            settings[1] = first;

            AccountSettings.Save(file, settings);
            AccountSettings loaded = AccountSettings.Load(file);

            Assert.Equal(new[] { "b@example.test", "a@example.test" }, loaded.Select(a => a.EmailAddress));
            Assert.Equal("张三", loaded[0].UserName);
            // The password comes back as the same plain string after a round trip.
            Assert.Equal("secret", loaded[0].Password);
            Assert.Equal(AccountType.IMAP, loaded[1].MailAccountType);
            Assert.Equal(993, loaded[1].InPort);
            Assert.True(loaded[1].IncomingIsSSL);
            // EncType was never set, so Plaintext here is the value an unset field keeps through a
            // round trip.
            Assert.Equal(EncryptionType.Plaintext, loaded[1].EncType);
        }

        [Fact]
        public void AccountSettings_MissingFileHasNoAccounts()
        {
            // A missing file loads as an empty list instead of throwing.
            Assert.Equal(0, AccountSettings.Load(Path.Combine(TempFolder.Create(), "none")).Count);
        }

        [Fact]
        public void ClientSettings_SaveAndLoadBack()
        {
            string file = Path.Combine(TempFolder.Create(), "Client.Settings");
            // FirstRun false and NeedPassword true are the reverse of the missing-file defaults
            // checked below, so the load must really read them.
            ClientSettings settings = new ClientSettings()
            {
                Theme = "Light",
                NeedPassword = true,
                Password = "pw",
                FirstRun = false,
                DefaultMailMessagesFolder = "D:\\Data",
                DefaultAccount = "b@example.test"
            };

            ClientSettings.Save(file, settings);
            ClientSettings loaded = ClientSettings.Load(file);

            Assert.Equal("Light", loaded.Theme);
            Assert.True(loaded.NeedPassword);
            Assert.Equal("pw", loaded.Password);
            Assert.False(loaded.FirstRun);
            Assert.Equal("D:\\Data", loaded.DefaultMailMessagesFolder);
            Assert.Equal("b@example.test", loaded.DefaultAccount);
        }

        [Fact]
        public void ClientSettings_MissingFileGivesTheFirstRunDefaults()
        {
            ClientSettings settings = ClientSettings.Load(Path.Combine(TempFolder.Create(), "none"));

            Assert.True(settings.FirstRun);
            Assert.True(settings.NeedAnswerExit);
            Assert.False(settings.NeedPassword);
            Assert.Equal("", settings.DefaultMailMessagesFolder);
            Assert.Empty(Convert.FromBase64String(settings.CopyRightString));
            // Theme is only checked to be one of the two names.
            Assert.Contains(settings.Theme, new[] { "Light", "Dark" });
            // The mark that MainWindow takes for a first run, starting the trial.
            Assert.Equal(Convert.ToBase64String(Encoding.ASCII.GetBytes(DateTime.Parse("1900/1/1").ToString())), settings.NeedParam);
        }

        [Fact]
        public void ClientSettings_MalformedFileThrows()
        {
            string file = Path.Combine(TempFolder.Create(), "bad.xml");
            // The unclosed root element makes the XML malformed.
            File.WriteAllText(file, "<notsettings>");

            // ThrowsAny passes for any exception type, including derived ones.
            Assert.ThrowsAny<Exception>(() => ClientSettings.Load(file));
        }
    }
}
