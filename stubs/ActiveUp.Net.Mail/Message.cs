// Replaces the outside library ActiveUp.Net.Mail for this program; the work is handed to
// MailKit and MimeKit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;
using MimeKit.Utils;

namespace ActiveUp.Net.Mail
{
    /// <summary>
    /// The header fields of a message.
    /// </summary>
    public class Header
    {
        public Header()
        {
            From = new Address();
            To = new AddressCollection();
            Cc = new AddressCollection();
            Subject = "";
            MessageId = "";
            Date = DateTime.Now;
        }

        public Address From { get; set; }

        public AddressCollection To { get; set; }

        public AddressCollection Cc { get; set; }

        /// <summary>
        /// As set: RFC 2047 encoded or plain. Read back from a parsed message, it is decoded.
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// The Message-ID without angle brackets.
        /// </summary>
        public string MessageId { get; set; }

        public DateTime Date { get; internal set; }

        /// <summary>
        /// The file the message was last stored to.
        /// </summary>
        public string Path { get; internal set; }
    }

    public class BodyText
    {
        public BodyText()
        {
            Text = "";
            Charset = "utf-8";
        }

        public string Text { get; set; }

        public string Charset { get; internal set; }
    }

    /// <summary>
    /// A whole message: built by the program to be sent or stored, or read by the Parser.
    /// </summary>
    public class Message : Header
    {
        static Message()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public Message()
        {
            Charset = "utf-8";
            BodyHtml = new BodyText();
            BodyText = new BodyText();
            Attachments = new AttachmentCollection();
            EmbeddedObjects = new AttachmentCollection();
        }

        /// <summary>
        /// Charset of the body text of a message the program builds.
        /// </summary>
        public string Charset { get; set; }

        public BodyText BodyHtml { get; private set; }

        public BodyText BodyText { get; private set; }

        public AttachmentCollection Attachments { get; private set; }

        /// <summary>
        /// Inline parts that the HTML body refers to by cid:.
        /// </summary>
        public AttachmentCollection EmbeddedObjects { get; private set; }

        /// <summary>
        /// Writes the whole MIME message in 7-bit form, so that reading it back as text gives the
        /// same bytes. An address that does not parse is left out of the file.
        /// </summary>
        public void StoreToFile(string path)
        {
            MimeMessage mime = ToMimeMessage(false);
            mime.Prepare(EncodingConstraint.SevenBit);
            mime.WriteTo(path);
            Path = path;
        }

        /// <summary>
        /// Strict, an address that does not parse throws MimeKit's ParseException, as a send needs.
        /// </summary>
        internal MimeMessage ToMimeMessage(bool strict = true)
        {
            if (string.IsNullOrEmpty(MessageId))
            {
                MessageId = MimeUtils.GenerateMessageId();
            }
            MimeMessage mime = new MimeMessage();
            mime.MessageId = MessageId;
            mime.Date = Date;
            if (!string.IsNullOrEmpty(From.Email))
            {
                AddMailboxes(mime.From, new[] { From }, strict);
            }
            AddMailboxes(mime.To, To, strict);
            AddMailboxes(mime.Cc, Cc, strict);
            mime.Subject = Codec.RFC2047Decode(Subject);

            BodyBuilder builder = new BodyBuilder();
            if (BodyHtml.Text != "")
            {
                builder.HtmlBody = BodyHtml.Text;
            }
            if (BodyText.Text != "")
            {
                builder.TextBody = BodyText.Text;
            }
            foreach (MimePart part in EmbeddedObjects)
            {
                part.AddTo(builder.LinkedResources);
            }
            foreach (MimePart part in Attachments)
            {
                part.AddTo(builder.Attachments);
            }
            mime.Body = builder.ToMessageBody();
            foreach (TextPart text in mime.BodyParts.OfType<TextPart>().Where(t => !t.IsAttachment))
            {
                text.SetText(Charset, text.Text);
            }
            return mime;
        }

        private static void AddMailboxes(InternetAddressList list, IEnumerable<Address> addresses, bool strict)
        {
            foreach (Address address in addresses)
            {
                try
                {
                    list.Add(address.ToMailbox());
                }
                catch (ParseException) when (!strict)
                {
                }
            }
        }

        internal static Message FromMime(MimeMessage mime)
        {
            Message message = new Message();
            message.MessageId = mime.MessageId ?? MimeUtils.GenerateMessageId();
            message.Date = mime.Headers.Contains(HeaderId.Date) ? mime.Date.LocalDateTime : DateTime.MinValue;
            message.Subject = mime.Subject ?? "";
            MailboxAddress from = mime.From.Mailboxes.FirstOrDefault();
            if (from != null)
            {
                message.From = Address.FromMailbox(from);
            }
            message.To.AddRange(mime.To.Mailboxes.Select(Address.FromMailbox));
            message.Cc.AddRange(mime.Cc.Mailboxes.Select(Address.FromMailbox));

            message.BodyHtml.Text = mime.HtmlBody ?? "";
            message.BodyText.Text = mime.TextBody ?? "";
            TextPart[] texts = mime.BodyParts.OfType<TextPart>().Where(t => !t.IsAttachment).ToArray();
            message.BodyHtml.Charset = CharsetOf(texts.FirstOrDefault(t => t.IsHtml));
            message.BodyText.Charset = CharsetOf(texts.FirstOrDefault(t => t.IsPlain));

            foreach (MimeEntity entity in mime.Attachments)
            {
                message.Attachments.Add(new MimePart(entity));
            }
            foreach (MimeEntity entity in mime.BodyParts.Where(e => !e.IsAttachment && !(e is TextPart)))
            {
                message.EmbeddedObjects.Add(new MimePart(entity));
            }
            return message;
        }

        /// <summary>
        /// The part's charset where Encoding.GetEncoding knows it, else utf-8.
        /// </summary>
        private static string CharsetOf(TextPart part)
        {
            string charset = part == null ? null : part.ContentType.Charset;
            try
            {
                Encoding.GetEncoding(charset);
                return charset;
            }
            catch (ArgumentException)
            {
                return "utf-8";
            }
        }
    }

    public static class Parser
    {
        /// <summary>
        /// Parses the raw bytes of a message, as read from an .eml file.
        /// </summary>
        public static Message ParseMessage(byte[] data)
        {
            using (MemoryStream stream = new MemoryStream(data))
            {
                return Message.FromMime(MimeMessage.Load(stream));
            }
        }

        /// <summary>
        /// Parses message text, as File.ReadAllText gives it.
        /// </summary>
        public static Message ParseMessage(string data)
        {
            return ParseMessage(Encoding.UTF8.GetBytes(data));
        }
    }
}
