/*
 * Covers the mail folders stored on disk and the helpers around the mail list. A CustomFolder
 * writes its MessageStore and reads it back, and RefreshFolder builds the store from the .eml
 * files it finds, keeping read and flag marks. Facade.CreateBodyHtmlFromMessage writes embedded
 * pictures and attachments into a folder named after the Message-ID and rewrites cid: links to
 * those files. The last two tests sort a SortableBindingList through IBindingList and run
 * FindSettings criteria against one mail. Each test works in its own temp folder.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using ActiveUp.Net.Mail;
using Xunit;

namespace SelteRex.DesktopClient.WPF.Tests
{
    public class MailFolderTests
    {
        /// <summary>
        /// Image bytes written to disk as the embedded picture; the test compares what the facade
        /// writes back with them byte for byte.
        /// </summary>
        private static readonly byte[] Gif = Convert.FromBase64String("R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7");

        private static CustomFolder Folder(string path)
        {
            // The folder name set here comes back as ParentFolder on messages found by
            // RefreshFolder. The other three constructor arguments are left null.
            return new CustomFolder(new CustomFolderInfo() { _FolderName = "Saved", _FolderPath = path }, null, null, null);
        }

        [Fact]
        public void CustomFolder_SavesAndLoadsItsMessageStore()
        {
            string path = TempFolder.Create();
            CustomFolder folder = Folder(path);
            DateTime sent = new DateTime(2026, 12, 1, 9, 30, 0);
            // Every field is filled so the round trip can check each one. Read is true, so only
            // the second message counts as unread.
            folder._store.Messages.Add(new MailMessage() { Id = "m1@example.test", From = "\"张三\" <zhang@example.test>", To = "tester@example.test", Subject = "中文主题", SentDate = sent, Read = true, RedFlag = true, HasAttachment = true, BaseIndex = 3, Mailbox = "Custom Folders", ParentFolder = "Saved", AccountInfo = "tester@example.test", Reply = "Reply" });
            // A minimal message: it is left unread and has no Cc, which must load back as an empty
            // string rather than null.
            folder._store.Messages.Add(new MailMessage() { Id = "m2@example.test", Subject = "unread" });

            folder.SaveMailMessages();
            // A second folder on the same path shares nothing in memory with the first, so the
            // asserts see only what was written to disk.
            CustomFolder loaded = Folder(path);
            loaded.LoadMessageStore();

            Assert.Equal(2, loaded._store.Messages.Count);
            Assert.Equal(1, loaded._store.UnreadCount);
            MailMessage mail = loaded._store.Messages[0];
            Assert.Equal("m1@example.test", mail.Id);
            Assert.Equal("\"张三\" <zhang@example.test>", mail.From);
            Assert.Equal("中文主题", mail.Subject);
            Assert.Equal(sent, mail.SentDate);
            Assert.True(mail.Read && mail.RedFlag && mail.HasAttachment);
            Assert.Equal(3, mail.BaseIndex);
            Assert.Equal("Reply", mail.Reply);
            Assert.Equal("", loaded._store.Messages[1].Cc);
        }

        [Fact]
        public void CustomFolder_RefreshFolderListsTheEmlFilesInIt()
        {
            string path = TempFolder.Create();
            string attachment = Path.Combine(TempFolder.Create(), "a.txt");
            File.WriteAllText(attachment, "x");
            // The subject is RFC 2047 encoded in the file; RefreshFolder has to decode it back to
            // the plain text checked below.
            Message message = new Message() { Subject = Codec.RFC2047Encode("导入的邮件", "UTF-8") };
            message.From.Email = "zhang@example.test";
            message.To.Add("tester@example.test");
            message.Attachments.Add(attachment, false);
            message.BodyText.Text = "body";
            message.StoreToFile(Path.Combine(path, "imported.eml"));
            // A message with no To header: RefreshFolder leaves its AccountInfo empty instead of
            // failing.
            Message noTo = new Message() { Subject = "no To" };
            noTo.StoreToFile(Path.Combine(path, "bcc.eml"));

            CustomFolder folder = Folder(path);
            folder.RefreshFolder();

            Assert.Equal(2, folder._store.Messages.Count);
            MailMessage mail = folder._store.Messages.Single(m => m.Id == message.MessageId);
            Assert.Equal("导入的邮件", mail.Subject);
            Assert.Equal("tester@example.test", mail.AccountInfo);
            Assert.Equal("Saved", mail.ParentFolder);
            Assert.True(mail.HasAttachment);
            Assert.False(mail.Read);
            Assert.Equal("", folder._store.Messages.Single(m => m.Id == noTo.MessageId).AccountInfo);
            // RefreshFolder also saves the store it built into this file inside the folder.
            Assert.True(File.Exists(Path.Combine(path, "Custom Folder.xml")));

            // Refreshed again, a message keeps its read mark and its flag.
            mail.Read = true;
            mail.RedFlag = true;
            folder.RefreshFolder();
            mail = folder._store.Messages.Single(m => m.Id == message.MessageId);
            Assert.True(mail.Read && mail.RedFlag);
        }

        [Fact]
        public void CreateBodyHtmlFromMessage_WritesThePartsAndPointsTheBodyAtThem()
        {
            string files = TempFolder.Create();
            string picture = Path.Combine(files, "pic.gif");
            File.WriteAllBytes(picture, Gif);
            string attachment = Path.Combine(files, "说明.txt");
            File.WriteAllText(attachment, "attachment text");
            string sameName = Path.Combine(TempFolder.Create(), "说明.txt");
            File.WriteAllText(sameName, "second text");
            // A Message-ID may hold a '/', which a file name cannot.
            Message built = new Message() { MessageId = "part/1@example.test" };
            // EmbeddedObjects.Add returns the content id wrapped in angle brackets; trimming them
            // gives the bare id used in the cid: link below.
            string cid = built.EmbeddedObjects.Add(picture, true).Trim("<> ".ToCharArray());
            built.Attachments.Add(attachment, true);
            // A second attachment with the same file name but from another folder, so the two
            // would collide in the part folder.
            built.Attachments.Add(sameName, true);
            built.BodyHtml.Text = "<html><body><img src=\"cid:" + cid + "\"></body></html>";
            built.StoreToFile(Path.Combine(files, "opened.eml"));
            // Parsing the stored file gives a message in the shape one read from disk would have,
            // not the one built in memory.
            Message message = Parser.ParseMessage(File.ReadAllText(Path.Combine(files, "opened.eml")));
            string folder = TempFolder.Create();

            string html = Facade.CreateBodyHtmlFromMessage(message, folder, 800, true);

            // The '/' of the Message-ID becomes '_' in the part folder's name.
            string partFolder = Path.Combine(folder, "part_1@example.test");
            Assert.Equal(new[] { Path.Combine(partFolder, "pic.gif") }, Facade.EmbeddedNames);
            // The colliding second attachment is renamed with "(2)" before its extension, in the
            // order the attachments were added.
            Assert.Equal(new[] { Path.Combine(partFolder, "说明.txt"), Path.Combine(partFolder, "说明(2).txt") }, Facade.AttFileNames);
            Assert.Equal(Gif, File.ReadAllBytes(Path.Combine(partFolder, "pic.gif")));
            Assert.Equal("attachment text", File.ReadAllText(Path.Combine(partFolder, "说明.txt")));
            Assert.Equal("second text", File.ReadAllText(Path.Combine(partFolder, "说明(2).txt")));
            // Read again, the message takes the same names.
            Facade.CreateBodyHtmlFromMessage(message, folder, 800, true);
            // A second call on the same message yields the same name again rather than a third, so
            // rereading a mail leaves one name per attachment.
            Assert.Equal(Path.Combine(partFolder, "说明(2).txt"), Facade.AttFileNames[1]);
            // html comes from the first call: the cid: source has been replaced by the local path
            // of the written picture.
            Assert.Contains("src=\"" + Path.Combine(partFolder, "pic.gif") + "\"", html);
            Assert.DoesNotContain("cid:", html);
        }

        [Fact]
        public void CreateBodyHtmlFromMessage_TurnsAPlainTextBodyIntoHtml()
        {
            Message message = new Message();
            message.BodyText.Text = "line one\nline two";

            // A plain-text body is wrapped in html and body tags, with each newline turned into a
            // br tag.
            Assert.Equal("<html><body>line one<br>line two</body></html>", Facade.CreateBodyHtmlFromMessage(message, TempFolder.Create(), 800, true));
            Assert.Empty(Facade.AttFileNames);
        }

        /// <summary>
        /// The mail list sorts through IBindingList.ApplySort; the Reset tells the bound view.
        /// </summary>
        [Fact]
        public void SortableBindingList_SortsAndTellsTheView()
        {
            // Items start oldest first, so a descending sort on SentDate has to swap them.
            SortableBindingList<MailMessage> list = new SortableBindingList<MailMessage>() { new MailMessage() { Id = "old", SentDate = new DateTime(2026, 1, 1) }, new MailMessage() { Id = "new", SentDate = new DateTime(2026, 2, 1) } };
            // Starts at a value other than Reset, so the assert below proves the sort raised
            // ListChanged.
            ListChangedType changed = ListChangedType.ItemChanged;
            list.ListChanged += (sender, e) => changed = e.ListChangedType;

            ((IBindingList)list).ApplySort(TypeDescriptor.GetProperties(typeof(MailMessage))["SentDate"], ListSortDirection.Descending);

            Assert.Equal("new", list[0].Id);
            Assert.Equal(ListChangedType.Reset, changed);
        }

        [Fact]
        public void FindSettings_HidesTheMailsThatFailACriterion()
        {
            MailMessage mail = new MailMessage() { From = "\"张三\" <zhang@example.test>", Subject = "季度报告", SentDate = new DateTime(2026, 6, 15, 9, 30, 0), RedFlag = true };

            Assert.False(new FindSettings().IsMessageFiltered(mail, null));
            // Every criterion matches: the sender part and subject part are contained in the
            // mail's fields and the sent day lies inside the date range.
            Assert.False(new FindSettings("zhang", "报告", "", "2026-06-01", "2026-06-30", false, true, false).IsMessageFiltered(mail, null));
            // A sender text that the From field does not contain hides the mail.
            Assert.True(new FindSettings("li@", "", "", "", "", false, false, true).IsMessageFiltered(mail, null));
            Assert.True(new FindSettings("", "周报", "", "", "", false, false, true).IsMessageFiltered(mail, null));
            // A start date after the sent day hides the mail.
            Assert.True(new FindSettings("", "", "", "2026-07-01", "", false, false, true).IsMessageFiltered(mail, null));
            // An end date before the sent day hides the mail.
            Assert.True(new FindSettings("", "", "", "", "2026-06-01", false, false, true).IsMessageFiltered(mail, null));
            // An end date on the sent day keeps the mail, though it was sent in the morning, so
            // the end bound takes in the whole day.
            Assert.False(new FindSettings("", "", "", "", "2026-06-15", false, false, true).IsMessageFiltered(mail, null));
            // With all three trailing flags false, the mail is hidden even though it has no text
            // or date criteria.
            Assert.True(new FindSettings("", "", "", "", "", false, false, false).IsMessageFiltered(mail, null));
            // Setting the seventh argument alone lets the same mail through.
            Assert.False(new FindSettings("", "", "", "", "", false, true, false).IsMessageFiltered(mail, null));
            // Adding the sixth argument to the seventh hides the mail again.
            Assert.True(new FindSettings("", "", "", "", "", true, true, false).IsMessageFiltered(mail, null));
        }
    }
}
