/*
 * Checks that ZipHelper.CreateZip archives a data folder with its subfolders. The test builds a
 * small tree of two files in nested folders, zips it, then opens the zip with
 * System.IO.Compression to compare the entry paths and one file's text.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace SelteRex.DesktopClient.WPF.Tests
{
    public class ArchiveTests
    {
        [Fact]
        public void CreateZip_HoldsEveryFileOfTheDataFolder()
        {
            string data = TempFolder.Create();
            Directory.CreateDirectory(Path.Combine(data, "Messages", "tester@example.test"));
            File.WriteAllText(Path.Combine(data, "Messages", "tester@example.test", "Inbox.xml"), "<inbox/>");
            Directory.CreateDirectory(Path.Combine(data, "Configurations"));
            File.WriteAllText(Path.Combine(data, "Configurations", "Contacts.xml"), "<contacts/>");
            // The zip goes into a second temp folder, outside the data folder it archives.
            string zip = Path.Combine(TempFolder.Create(), "FSMail_DataFolder_2026-12-13.zip");

            ZipOneCode.ZipProvider.ZipHelper.CreateZip(data, zip);

            using (ZipArchive archive = ZipFile.OpenRead(zip))
            {
                // Directory entries have an empty Name, so the filter keeps only files. Paths are
                // relative to the data folder, use '/' as separator and are sorted so the order of
                // the archive does not matter.
                Assert.Equal(new[] { "Configurations/Contacts.xml", "Messages/tester@example.test/Inbox.xml" },
                    archive.Entries.Where(e => e.Name != "").Select(e => e.FullName).OrderBy(n => n));
                using (StreamReader reader = new StreamReader(archive.GetEntry("Messages/tester@example.test/Inbox.xml").Open()))
                {
                    Assert.Equal("<inbox/>", reader.ReadToEnd());
                }
            }
        }
    }
}
