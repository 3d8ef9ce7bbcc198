/*
 * Checks NoteInfo's tag string and its change notice. AddTags trims its input and appends it to
 * the pipe-joined Tags, even when the tag repeats, and refuses inputs with a pipe or angle
 * brackets. ParseTags and HaveTag read that string back.
 */
using SelteRex.DesktopClient.WPF;
using Xunit;

namespace SelteRex.DesktopClient.WPF.Tests
{
    public class NoteInfoTests
    {
        [Fact]
        public void AddTags_RefusesSeparatorsAndParseTagsDropsRepeats()
        {
            NoteInfo note = new NoteInfo();

            Assert.True(note.AddTags(" work "));
            Assert.True(note.AddTags("home"));
            Assert.True(note.AddTags("work"));
            Assert.False(note.AddTags("a|b"));
            Assert.False(note.AddTags("<b>"));

            Assert.Equal("work|home|work", note.Tags);
            // ParseTags keeps first-seen order and drops the second work.
            Assert.Equal(new[] { "work", "home" }, note.ParseTags());
            Assert.True(note.HaveTag("home"));
            // Tag lookup is case-sensitive.
            Assert.False(note.HaveTag("Home"));
            // The letter a appeared only in the refused a|b input, so nothing of it was stored.
            Assert.False(note.HaveTag("a"));
        }

        [Fact]
        public void PropertyChanged_NamesHasAttachments_AndNoHandlerIsEmpty()
        {
            // A fresh NoteInfo with no handler attached reports PropertyChangedISEmpty as true.
            Assert.True(new NoteInfo().PropertyChangedISEmpty("NoteInfo_PropertyChanged"));

            NoteInfo note = new NoteInfo();
            string changed = null;
            note.PropertyChanged += (sender, e) => changed = e.PropertyName;
            note.HasAttachments = true;
            Assert.Equal("HasAttachments", changed);
        }
    }
}
