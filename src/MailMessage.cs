/*
 * A bindable mail record that raises PropertyChanged on every property set and can be filled from
 * a parsed header or from a full message. Identity rests on Id alone: two instances with the same
 * non-null Id are equal and hash alike, whatever their other fields. The full-message fill also
 * writes the HTML body to a .mlb file in a Messages folder relative to the current directory and
 * points Path at it, while the header fill takes Path from the header. These .mlb files are the
 * ones the folder move and copy helpers leave out.
 */
using System;
using System.ComponentModel;
using System.IO;
using Microsoft.Win32;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// Contains message information that is used in <see cref="MessageStore" />.
    /// </summary>
    public class MailMessage : INotifyPropertyChanged
    {
        private string _id = "";
        private string _from = "";
        private string _cc = "";
        private string _to = "";
        private string _subject = "";
        private bool _read ;
        private bool _redflag;
        private bool _hasAttachment;
        /// <summary>
        /// Held as text. SentDate converts it to and from DateTime through ToString and TryParse,
        /// both under the current culture.
        /// </summary>
        private string _sentDate = "";
        private string _path = "";
        private int _baseIndex=1;
        private string _parentFolder="";
        private string _mailbox = "";
        private string _accountInfo = "";
        private string _Reply = "";
        /// <summary>
        /// Creates a new instance of <see cref="MailMessage" />.
        /// </summary>
        public MailMessage()
        {
            _id = "";
            _from = "";
            _cc ="";
            _to =  "";
            _subject = "";
            _read = false;
            _path = "";
            // Starts as the text of DateTime.MinValue, so SentDate reads MinValue until it is set.
            _sentDate = DateTime.MinValue.ToString();
            _baseIndex = 1;
            _parentFolder = "";
            _accountInfo = "";
            _mailbox = "";
            _Reply = "";
            _redflag = false;
            _hasAttachment = false;
        }
        public string Id
        {
            get { return _id; }
            set
            {
                _id = value;
                OnPropertyChanged("Id");
            }
        }

        public string From
        {
            get { return _from; }
            set
            {
                _from = value;
                OnPropertyChanged("From");
            }
        }

        public string To
        {
            get { return _to; }
            set
            {
                _to = value;
                OnPropertyChanged("To");
            }
        }
        public string Cc
        {
            get { return _cc; }
            set
            {
                _cc = value;
                OnPropertyChanged("Cc");
            }
        }
        public string Subject
        {
            get { return _subject; }
            set
            {
                _subject = value;
                OnPropertyChanged("Subject");
            }
        }

        public bool Read
        {
            get { return _read; }
            set
            {
                _read = value;
                OnPropertyChanged("Read");
            }
        }
        /// <summary>
        /// The text round trip drops sub-second parts. Text that no longer parses, for example
        /// after a culture change, reads as DateTime.MinValue, the value TryParse leaves on
        /// failure.
        /// </summary>
        public DateTime SentDate
        {
            get
            {
                DateTime dt = DateTime.MinValue;
                DateTime.TryParse(_sentDate, out dt);
                return dt;
            }
            set
            {
                _sentDate = value.ToString();
                OnPropertyChanged("SentDate");
            }
        }
        public string Path
        {
            get { return _path; }
            set
            {
                _path = value;
                OnPropertyChanged("Path");
            }
        }

        public int BaseIndex
        {
            get { return _baseIndex; }
            set
            {
                _baseIndex = value;
                OnPropertyChanged("BaseIndex");
            }
        }

        public string ParentFolder
        {
            get { return _parentFolder; }
            set
            {
                _parentFolder = value;
                OnPropertyChanged("ParentFolder");
            }
        }
        public string Mailbox
        {
            get { return _mailbox; }
            set
            {
                _mailbox = value;
                OnPropertyChanged("Mailbox");
            }
        }
        public string AccountInfo
        {
            get { return _accountInfo; }
            set
            {
                _accountInfo = value;
                OnPropertyChanged("AccountInfo");
            }
        }

        public string Reply
        {
            get { return _Reply; }
            set
            {
                _Reply = value;
                OnPropertyChanged("Reply");
            }
        }
        public bool RedFlag
        {
            get { return _redflag; }
            set
            {
                _redflag = value;
                OnPropertyChanged("RedFlag");
            }
        }
        public bool HasAttachment
        {
            get { return _hasAttachment; }
            set
            {
                _hasAttachment = value;
                OnPropertyChanged("HasAttachment");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Two messages are equal only when both Ids are non-null and match, so an instance with a
        /// null Id equals no MailMessage. Any other object falls back to reference equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool isEqual = false;

            if (obj is MailMessage)
            {
                MailMessage mg = (MailMessage)obj;
                if (mg.Id != null && this.Id != null && this.Id.Equals(mg.Id))
                    isEqual = true;
            }
            else
                isEqual = base.Equals(obj);

            return isEqual;
        }

        public override int GetHashCode()
        {
            // Equal messages, those of one Id, give one hash code.
            return this.Id == null ? 0 : this.Id.GetHashCode();
        }
        /// <summary>
        /// Decodes encoded words in From, Subject, To and Cc through the Codec. A null subject
        /// becomes an empty string, and SentDate is set only when the header date's text parses
        /// back as a date.
        /// </summary>
        public void FillMessage(ActiveUp.Net.Mail.Header header)
        {
            this.Id = header.MessageId;
            this.From = ActiveUp.Net.Mail.Codec.DecodingEmailAddress(header.From.Merged);
            if (header.Subject != null)
                this.Subject =ActiveUp.Net.Mail.Codec.RFC2047Decode( header.Subject);
            else
                this.Subject = "";
            DateTime dt;
            if (DateTime.TryParse(header.Date.ToString(), out dt))
            {
                this.SentDate = header.Date;
            }
            
                // Joins recipients with commas, with none after the last: for addresses a, b and c
                // the index runs from 1 to 3, giving "a,b,c". Each piece is appended to the
                // current To, which a fresh instance holds as empty.
                int index = 1;
                foreach (ActiveUp.Net.Mail.Address eaddress in header.To)
                {
                    this.To += eaddress.Merged;
                    if (index < header.To.Count)
                        this.To += ",";
                    index++;
                }

            // Decoding runs once on the joined text, not per address.
            this.To = ActiveUp.Net.Mail.Codec.DecodingEmailAddress(this.To);
            index = 1;
            foreach (ActiveUp.Net.Mail.Address eaddress in header.Cc)
            {
                this.Cc += eaddress.Merged;
                if (index < header.Cc.Count)
                    this.Cc += ",";
                index++;
            }
            this.Cc= ActiveUp.Net.Mail.Codec.DecodingEmailAddress(this.Cc);
            string folder = "Messages";
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            this.Path = header.Path;
        }
        /// <summary>
        /// Unlike the header fill, this copies no Cc, sets SentDate without a parse check, and
        /// stores the body on disk.
        /// </summary>
        public void FillMessage(ActiveUp.Net.Mail.Message message)
        {
            this.Id = message.MessageId;
            this.From =ActiveUp.Net.Mail.Codec.DecodingEmailAddress( message.From.Merged);            
            this.Subject = ActiveUp.Net.Mail.Codec.RFC2047Decode(message.Subject);
            this.SentDate = message.Date;
            int index = 1;
            foreach (ActiveUp.Net.Mail.Address eaddress in message.To)
            {
                this.To += eaddress.Merged;
                if (index < message.To.Count)
                    this.To += ",";
                index++;
            }
            this.To = ActiveUp.Net.Mail.Codec.DecodingEmailAddress(this.To);
            string folder = "Messages";
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            // The name comes from the Id plus .mlb, so messages with one Id share one body file.
            string fileName = OneMailboxFacade.ToEmbeddedFileName(this.Id) + ".mlb";
            string filePath = System.IO.Path.Combine(folder, fileName);
            // An existing file is kept as it is, so filling the same Id again does not rewrite the
            // stored body.
            if (!File.Exists(filePath))
            {
                // The writer owns the stream from File.Create; Close flushes it and releases the
                // file.
                StreamWriter sWriter = new StreamWriter(File.Create(filePath));
                sWriter.Write(message.BodyHtml.Text);
                sWriter.Close();
                
            }
            // A relative path such as Messages\name.mlb, resolved against the current directory.
            this.Path = filePath;
        }
    }
}
