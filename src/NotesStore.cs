/*
 * Wraps a sortable binding list of NoteInfo; the Notes getter swaps a null field for a new empty
 * list, so callers get a list even after null was set.
 */
namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// Holds the notes of one folder or one tag.
    /// </summary>
    public class NotesStore
    {
        public SortableBindingList<NoteInfo> _notes = new SortableBindingList<NoteInfo>();

        public NotesStore()
        {
        }

        public SortableBindingList<NoteInfo> Notes
        {
            get
            {
                if (_notes == null)
                {
                    _notes = new SortableBindingList<NoteInfo>();
                }
                return _notes;
            }
            set
            {
                _notes = value;
            }
        }
    }
}
