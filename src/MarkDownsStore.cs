/*
 * Holds a sortable list of markdown records and a selected record. PropertyChanged is raised
 * through a private delegate wrapped by explicit add and remove accessors, so
 * PropertyChangedISEmpty can report whether anyone is subscribed.
 */
using System.ComponentModel;

namespace SelteRex.DesktopClient.WPF
{
    public class MarkDownsStore : INotifyPropertyChanged
    {
        public MarkDownInfo _selectedMarkDown;

        event PropertyChangedEventHandler _changed;

        public SortableBindingList<MarkDownInfo> _markDowns = new SortableBindingList<MarkDownInfo>();

        public MarkDownsStore()
        {
        }
        public MarkDownInfo SelectedMarkDown
        {
            get
            {
                return _selectedMarkDown;
            }
            set
            {
                // Raises the event only when the value differs from the current one, so setting
                // the same record twice notifies once.
                if (_selectedMarkDown != value)
                {
                    _selectedMarkDown = value;
                    this.OnPropertyChanged("SelectedMarkDown");
                }
            }
        }

        public SortableBindingList<MarkDownInfo> MarkDowns
        {
            get
            {
                if (_markDowns == null)
                {
                    _markDowns = new SortableBindingList<MarkDownInfo>();
                }
                return _markDowns;
            }
            // Assigning a new list raises no change notification.
            set
            {
                _markDowns = value;
            }
        }

        public void Reset()
        {
            // A null property name tells WPF bindings that every property of the object may have
            // changed.
            this.OnPropertyChanged(null);
        }

        protected void OnPropertyChanged(string prop)
        {
            // With no subscribers the call does nothing.
            if (_changed != null)
            {
                _changed(this, new PropertyChangedEventArgs(prop));
            }

        }

        public bool PropertyChangedISEmpty()
        {
            if (_changed != null)
            {
                return false;
            }

            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _changed += value; }
            remove { _changed -= value; }
        }

    }
}
