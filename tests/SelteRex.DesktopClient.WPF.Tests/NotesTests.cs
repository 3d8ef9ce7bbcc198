/*
 * Drives NotesFolder against real folders under a temp root. Folder builds and loads one for a
 * path, and NewNote creates a note, saves the folder's note list and then saves the note's HTML.
 * The tests build a second NotesFolder on the same path to show what reached disk. They cover a
 * round trip with images, moving and copying between folders, deleting and clearing, and the
 * FindNoteSettings filter, which needs no disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

namespace SelteRex.DesktopClient.WPF.Tests
{
    public class NotesTests
    {
        /// <summary>
        /// A notes folder on disk; its tree node is a WPF control, so it stands here uninitialized.
        /// </summary>
        private static NotesFolder Folder(string root, string name)
        {
            NotesFolderInfo info = new NotesFolderInfo() { _FolderName = name, _FolderPath = Path.Combine(root, name) };
            // GetUninitializedObject runs no constructor, so the node holds only what NotesFolder
            // puts on it; the round-trip test checks that it points back to its folder.
            NotesFolderNode node = (NotesFolderNode)RuntimeHelpers.GetUninitializedObject(typeof(NotesFolderNode));
            NotesFolder folder = new NotesFolder(info, node, null, null);
            // Loading right away means a second call on the same path sees only what earlier calls
            // saved.
            folder.LoadNotesFolder();
            return folder;
        }

        private static NoteInfo NewNote(NotesFolder folder, string title, string tags, string html)
        {
            NoteInfo note = folder.CreateNewNote();
            // The fields are set before SaveNotesFolder so the saved list carries the title and
            // tags.
            note._title = title;
            note._tags = tags;
            folder.SaveNotesFolder();
            folder.SaveNoteContent(note, html);
            return note;
        }

        [Fact]
        public void Note_SavedInAFolder_LoadsBackWithTitleTagsAndContent()
        {
            string root = TempFolder.Create();
            NotesFolder folder = Folder(root, "工作");
            NoteInfo note = NewNote(folder, "会议记录", "work|plan", "<html><body>内容 <img src=\"a.png\"></body></html>");
            // The image sits in the note's own Images subfolder, under the name used in the img
            // src.
            Directory.CreateDirectory(Path.Combine(root, "工作", note.Id, "Images"));
            File.WriteAllText(Path.Combine(root, "工作", note.Id, "Images", "a.png"), "");

            NotesFolder loaded = Folder(root, "工作");
            NoteInfo back = Assert.Single(loaded._noteStore.Notes);
            List<string> images = new List<string>();
            string files = "", imageFolder = "";
            // The three ref arguments come back filled with the image paths, the note's file
            // folder and its image folder.
            string html = loaded.OpenNoteContent(ref back, ref images, ref files, ref imageFolder);

            Assert.Same(loaded._NotesFolderNode._NotesFolder, loaded);
            Assert.Equal(1, loaded._NotesCount);
            Assert.Equal(note.Id, back.Id);
            Assert.Equal("会议记录", back.Title);
            Assert.Equal("工作", back.FolderName);
            Assert.True(back.HaveTag("plan"));
            Assert.Equal("<html><body>内容 <img src=\"a.png\"></body></html>", html);
            // The note's file folder is the folder path joined with the note Id.
            Assert.Equal(Path.Combine(root, "工作", note.Id), files);
            Assert.Equal(new[] { Path.Combine(imageFolder, "a.png") }, images);
            // The body text drops the markup and the img but keeps the trailing space.
            Assert.Equal("内容 ", loaded.OpenNoteBodyText(back));
        }

        [Fact]
        public void Note_MovedAndCopied_LeavesBothFoldersAndListsRight()
        {
            string root = TempFolder.Create();
            NotesFolder source = Folder(root, "source");
            NotesFolder target = Folder(root, "target");
            NoteInfo moved = NewNote(source, "moved", "", "<p>m</p>");
            NoteInfo copied = NewNote(source, "copied", "t", "<p>c</p>");
            // An extra Id.txt file and an Id-named attachment folder sit beside the moved note;
            // only the folder is checked after the move.
            File.WriteAllText(Path.Combine(root, "source", moved.Id + ".txt"), "");
            Directory.CreateDirectory(Path.Combine(root, "source", moved.Id));
            File.WriteAllText(Path.Combine(root, "source", moved.Id, "attachment.txt"), "a");

            source.MoveNoteToTargetNotesFolder(moved, target);
            source.CopyNoteToTargetNotesFolder(copied, target);
            // Both folders are refreshed so their in-memory lists reflect the move and the copy.
            source.RefreshNotesFolder();
            target.RefreshNotesFolder();

            Assert.Equal(new[] { "copied" }, Titles(source));
            Assert.Equal(new[] { "copied", "moved" }, Titles(target));
            // Both notes now report the target as their folder name.
            Assert.Equal(new[] { "target", "target" }, new[] { target._noteStore.Notes[0].FolderName, target._noteStore.Notes[1].FolderName });
            Assert.False(File.Exists(Path.Combine(root, "source", moved.Id + ".note")));
            Assert.True(File.Exists(Path.Combine(root, "target", moved.Id, "attachment.txt")));
            // Fresh loads from disk must agree with the refreshed lists.
            Assert.Equal(new[] { "copied" }, Titles(Folder(root, "source")));
            Assert.Equal(new[] { "copied", "moved" }, Titles(Folder(root, "target")));
        }

        /// <summary>
        /// Titles are sorted so the checks don't depend on the order of Notes.
        /// </summary>
        private static List<string> Titles(NotesFolder folder)
        {
            List<string> titles = new List<string>();
            foreach (NoteInfo note in folder._noteStore.Notes)
            {
                titles.Add(note.Title);
            }
            titles.Sort();
            return titles;
        }

        [Fact]
        public void Note_Deleted_LeavesNoFiles_AndClearFolderEmptiesIt()
        {
            string root = TempFolder.Create();
            NotesFolder folder = Folder(root, "f");
            NoteInfo first = NewNote(folder, "1", "", "x");
            NoteInfo second = NewNote(folder, "2", "", "y");
            Directory.CreateDirectory(Path.Combine(root, "f", first.Id, "Images"));
            // The store is passed as null by ref, and the delete hands back the folder's own
            // store.
            NotesStore store = null;

            folder.DeleteSeletedNotes(new List<NoteInfo>() { first }, ref store);

            Assert.Same(folder._noteStore, store);
            Assert.Equal(new[] { second }, folder._noteStore.Notes);
            Assert.False(File.Exists(Path.Combine(root, "f", first.Id + ".note")));
            // Deleting removes the note's Id folder together with its Images subfolder.
            Assert.False(Directory.Exists(Path.Combine(root, "f", first.Id)));

            folder.ClearFolder(ref store);

            // After ClearFolder, a fresh load finds no notes and the folder holds no .note files.
            Assert.Empty(Folder(root, "f")._noteStore.Notes);
            Assert.Empty(Directory.GetFiles(Path.Combine(root, "f"), "*.note"));
        }

        [Fact]
        public void FindNoteSettings_HidesTheNotesThatFailACriterion()
        {
            NoteInfo note = new NoteInfo() { Title = "项目计划", Date = new DateTime(2026, 3, 10, 18, 0, 0), RedFlag = true, HasAttachments = true };

            // Default settings hide nothing.
            Assert.False(new FindNoteSettings().IsNoteFiltered(note));
            Assert.False(new FindNoteSettings("计划", "", "2026-03-01", "2026-03-31", true, true, false).IsNoteFiltered(note));
            Assert.True(new FindNoteSettings("总结", "", "", "", false, false, true).IsNoteFiltered(note));
            // A lower bound past the note's day hides it.
            Assert.True(new FindNoteSettings("", "", "2026-04-01", "", false, false, true).IsNoteFiltered(note));
            // A date-only upper bound takes in the whole of its day.
            Assert.False(new FindNoteSettings("", "", "", "2026-03-10", false, false, true).IsNoteFiltered(note));
            // With the third flag false, clearing either of the first two flags hides this
            // red-flagged note with attachments, while setting both keeps it.
            Assert.True(new FindNoteSettings("", "", "", "", false, true, false).IsNoteFiltered(note));
            Assert.True(new FindNoteSettings("", "", "", "", true, false, false).IsNoteFiltered(note));
        }
    }
}
