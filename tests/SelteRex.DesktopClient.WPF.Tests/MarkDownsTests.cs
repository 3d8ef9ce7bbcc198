/*
 * Covers Markdown notes kept in folders on disk. A MarkDownsFolder keeps an index of its notes,
 * written by SaveMarkDownsFolder, and each note's text in its own .markdown file named by its Id,
 * next to a folder of the same Id for images. The tests save through one folder object and check
 * the result by loading a new one on the same path. They also move, copy and delete notes between
 * two folders and check the tag rules of MarkDownInfo.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

namespace SelteRex.DesktopClient.WPF.Tests
{
    public class MarkDownsTests
    {
        /// <summary>
        /// A Markdown folder on disk; its tree node is a WPF control, so it stands here
        /// uninitialized.
        /// </summary>
        private static MarkDownsFolder Folder(string root, string name)
        {
            // The folder lives at root plus name, so two folders built with the same arguments
            // share one directory.
            MarkDownsFolderInfo info = new MarkDownsFolderInfo() { _FolderName = name, _FolderPath = Path.Combine(root, name) };
            MarkDownsFolderNode node = (MarkDownsFolderNode)RuntimeHelpers.GetUninitializedObject(typeof(MarkDownsFolderNode));
            // The constructor links the node back to the folder, as the first test asserts.
            MarkDownsFolder folder = new MarkDownsFolder(info, node, null, null);
            // Loading reads whatever an earlier folder object on the same path has saved, which is
            // how the tests reload.
            folder.LoadMarkDownsFolder();
            return folder;
        }

        private static MarkDownInfo NewMarkDown(MarkDownsFolder folder, string title, string text)
        {
            MarkDownInfo markDown = folder.CreateNewMarkDown();
            markDown._title = title;
            // The index is saved before the text, with the title already set.
            folder.SaveMarkDownsFolder();
            folder.SaveMarkDownContent(markDown, text);
            return markDown;
        }

        [Fact]
        public void MarkDown_SavedInAFolder_LoadsBackWithTitleTagsAndText()
        {
            string root = TempFolder.Create();
            MarkDownsFolder folder = Folder(root, "文档");
            MarkDownInfo markDown = NewMarkDown(folder, "说明", "# 标题\n正文");
            Assert.True(markDown.AddTags("doc"));
            // AddTags only changes the note in memory; the index has to be saved again for the tag
            // to load back.
            folder.SaveMarkDownsFolder();

            MarkDownsFolder loaded = Folder(root, "文档");
            MarkDownInfo back = Assert.Single(loaded._markDownsStore.MarkDowns);
            string files = "", images = "";
            // Besides the text, OpenMarkDownContent fills images with the note's image folder,
            // which lies under the folder path and is named by the note's Id.
            string text = loaded.OpenMarkDownContent(ref back, ref files, ref images);

            Assert.Same(loaded._MarkDownsFolderNode._MarkDownsFolder, loaded);
            Assert.Equal(1, loaded._MarkDownsCount);
            Assert.Equal("说明", back.Title);
            Assert.True(back.HaveTag("doc"));
            Assert.Equal("# 标题\n正文", text);
            Assert.Equal(Path.Combine(root, "文档", markDown.Id, "Images"), images);
            Assert.True(File.Exists(Path.Combine(root, "文档", markDown.Id + ".markdown")));
        }

        [Fact]
        public void MarkDown_MovedCopiedAndDeleted_LeavesTheFoldersRight()
        {
            string root = TempFolder.Create();
            MarkDownsFolder source = Folder(root, "a");
            MarkDownsFolder target = Folder(root, "b");
            MarkDownInfo moved = NewMarkDown(source, "moved", "m");
            MarkDownInfo copied = NewMarkDown(source, "copied", "c");

            source.MoveMarkDownToTargetMarkDownsFolder(moved, target);
            // Move takes the note out of the source; copy leaves it in the source and adds it to
            // the target.
            source.CopyMarkDownToTargetMarkDownsFolder(copied, target);
            source.RefreshMarkDownsFolder();
            target.RefreshMarkDownsFolder();

            // After the refresh, only the copied note stays in the source.
            Assert.Equal(new[] { copied }, source._markDownsStore.MarkDowns);
            // A fresh load of the target folder finds both the moved and the copied note on disk.
            Assert.Equal(2, Folder(root, "b")._markDownsStore.MarkDowns.Count);
            Assert.Equal("m", target.OpenMarkDownBodyText(moved));
            // The moved note's file is gone from the source, so opening it there gives an empty
            // string.
            Assert.Equal("", source.OpenMarkDownBodyText(moved));

            MarkDownsStore store = null;
            // The ref parameter comes back set to the folder's own store.
            target.DeleteSeletedMarkDowns(new List<MarkDownInfo>() { moved }, ref store);

            Assert.Same(target._markDownsStore, store);
            // The count drops from two to one and the deleted note's file is removed.
            Assert.Equal(1, target._MarkDownsCount);
            Assert.False(File.Exists(Path.Combine(root, "b", moved.Id + ".markdown")));
        }

        [Fact]
        public void MarkDownInfo_TagRules()
        {
            MarkDownInfo markDown = new MarkDownInfo();

            // Surrounding spaces are trimmed, so the tag is stored as "a".
            Assert.True(markDown.AddTags(" a "));
            // '|' separates the stored tags, so a tag holding it is refused.
            Assert.False(markDown.AddTags("x|y"));
            // A tag with angle brackets is refused.
            Assert.False(markDown.AddTags("<b>"));
            Assert.True(markDown.AddTags("b"));

            // Accepted tags are joined with '|' in the order they were added.
            Assert.Equal("a|b", markDown.Tags);
            Assert.True(markDown.HaveTag("a"));
            // HaveTag is case-sensitive: "A" does not match "a".
            Assert.False(markDown.HaveTag("A"));
        }
    }
}
