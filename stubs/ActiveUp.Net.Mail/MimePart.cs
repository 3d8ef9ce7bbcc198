// Replaces the outside library ActiveUp.Net.Mail for this program; the work is handed to
// MailKit and MimeKit.
using System;
using System.Collections;
using System.IO;
using MimeKit;
using MimeKit.Utils;

namespace ActiveUp.Net.Mail
{
    /// <summary>
    /// An attachment or an inline part: read from a message, or a file the program adds.
    /// </summary>
    public class MimePart
    {
        private readonly MimeEntity _entity;
        private readonly string _file;
        private readonly string _link;

        internal MimePart(MimeEntity entity)
        {
            _entity = entity;
            if (entity.ContentId != null)
            {
                _link = "cid:" + entity.ContentId;
            }
            else if (entity.ContentLocation != null)
            {
                _link = entity.ContentLocation.ToString();
            }
            else
            {
                // Matches no src in the body.
                _link = "cid:" + MimeUtils.GenerateMessageId();
            }
        }

        internal MimePart(string file)
        {
            _file = file;
            ContentId = MimeUtils.GenerateMessageId();
            _link = "cid:" + ContentId;
        }

        internal string ContentId { get; private set; }

        /// <summary>
        /// The name in Content-Type, decoded; null when there is none.
        /// </summary>
        public string ContentName
        {
            get { return _file != null ? System.IO.Path.GetFileName(_file) : _entity.ContentType.Name; }
        }

        /// <summary>
        /// The file name, decoded; "" when there is none.
        /// </summary>
        public string Filename
        {
            get
            {
                if (_file != null)
                {
                    return System.IO.Path.GetFileName(_file);
                }
                if (_entity.ContentDisposition != null && _entity.ContentDisposition.FileName != null)
                {
                    return _entity.ContentDisposition.FileName;
                }
                return _entity.ContentType.Name ?? "";
            }
        }

        /// <summary>
        /// The src value by which the HTML body points at this part.
        /// </summary>
        public string EmbeddedObjectLink
        {
            get { return _link; }
        }

        /// <summary>
        /// Writes the decoded content; an attached message is written as message text.
        /// </summary>
        public void StoreToFile(string path)
        {
            if (_file != null)
            {
                File.Copy(_file, path, true);
            }
            else if (_entity is MessagePart)
            {
                ((MessagePart)_entity).Message.WriteTo(path);
            }
            else
            {
                using (FileStream stream = File.Create(path))
                {
                    ((MimeKit.MimePart)_entity).Content.DecodeTo(stream);
                }
            }
        }

        internal void AddTo(MimeKit.AttachmentCollection parts)
        {
            if (_file == null)
            {
                parts.Add(_entity);
                return;
            }
            MimeEntity part = parts.Add(_file);
            part.ContentId = ContentId;
        }
    }

    /// <summary>
    /// The attachments, or the inline parts, of a message; the items are MimePart.
    /// </summary>
    public class AttachmentCollection : CollectionBase
    {
        /// <summary>
        /// Adds the file as a part named after it, and returns the part's Content-ID in angle
        /// brackets. Every part gets one, so the flag (whether the caller uses the id) changes
        /// nothing here.
        /// </summary>
        public string Add(string path, bool flag)
        {
            MimePart part = new MimePart(path);
            List.Add(part);
            return "<" + part.ContentId + ">";
        }

        internal void Add(MimePart part)
        {
            List.Add(part);
        }
    }
}
