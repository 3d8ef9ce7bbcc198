/*
 * Holds the bindable message list, the selected message and counters for unread, draft and deleted
 * messages, and reports each change through PropertyChanged. Selecting an unread message marks it
 * read and lowers UnreadCount as part of the selection itself.
 */
using System.ComponentModel;
using Microsoft.Win32;
namespace SelteRex.DesktopClient.WPF
{
    public class MessageStore:INotifyPropertyChanged
    {
        private SortableBindingList<MailMessage> _messages = new SortableBindingList<MailMessage>();
        /// <summary>
        /// Creates a new instance of <see cref="MessageStore" />.
        /// </summary>
        public MessageStore()
        {
        }

        private MailMessage _selectedMessage;
        private int _unreadCount;
        private int _draftsCount;
        private int _deletedCount;
        private int _previous;
        public bool _CanRead;
        public MailMessage SelectedMessage
        {
            get { return _selectedMessage; }
            set
            {
                // Assigning the already selected instance raises nothing. Listeners get
                // BeforeSelectedMessage while the old message is still selected, then UnreadCount
                // and MiddleSelectedMessage only if the new message was unread, and
                // SelectedMessage last.
                if (_selectedMessage != value)
                {
                    OnPropertyChanged("BeforeSelectedMessage");
                    if (value != null && !value.Read)
                    {
                        value.Read = true;
                        _CanRead = false;
                        UnreadCount--;
                        OnPropertyChanged("MiddleSelectedMessage");
                    }

                    _selectedMessage = value;
                    OnPropertyChanged("SelectedMessage");
                }
            }
        }

        public int UnreadCount
        {
            get { return _unreadCount; }
            set
            {
                _unreadCount = value;
                OnPropertyChanged("UnreadCount");                
            }
        }

        public int DeletedCount
        {
            get { return _deletedCount; }
            set
            {
                _deletedCount = value;
                OnPropertyChanged("DeletedCount");
            }
        }
        public int DraftsCount
        {
            get { return _draftsCount; }
            set
            {
                _draftsCount = value;
                OnPropertyChanged("DraftsCount");
            }
        }
        public SortableBindingList<MailMessage> Messages
        {
            get
            {
                // Recreates an empty list if null was assigned, so the getter never returns null.
                if (_messages == null)
                {
                    _messages = new SortableBindingList<MailMessage>();
                }
                return _messages;
            }
            set { _messages = value; }
        }

        public void Reset()
        {
            // A null property name tells bound views that every property changed.
            OnPropertyChanged(null);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string prop)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        /// <summary>
        /// True while nothing is subscribed to PropertyChanged.
        /// </summary>
        public bool PropertyChangedISEmpty()
        {
            if (this.PropertyChanged != null)
            {
                return false;
            }
            return true;
        }
    }
}
