// Replaces the outside library ActiveUp.Net.Mail for this program; the work is handed to
// MailKit and MimeKit.
using System.Collections.Generic;

namespace ActiveUp.Net.Mail
{
    /// <summary>
    /// One mailbox. The name is kept as the caller gave it, RFC 2047 encoded or not.
    /// </summary>
    public class Address
    {
        public Address()
        {
            Email = "";
            Name = "";
        }

        public string Email { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// "Name" &lt;user@host&gt;, or user@host when there is no name.
        /// </summary>
        public string Merged
        {
            get
            {
                if (string.IsNullOrEmpty(Name))
                {
                    return Email;
                }
                return "\"" + Name + "\" <" + Email + ">";
            }
        }

        internal MimeKit.MailboxAddress ToMailbox()
        {
            return new MimeKit.MailboxAddress(Codec.RFC2047Decode(Name), Email);
        }

        internal static Address FromMailbox(MimeKit.MailboxAddress mailbox)
        {
            return new Address() { Email = mailbox.Address ?? "", Name = mailbox.Name ?? "" };
        }
    }

    public class AddressCollection : List<Address>
    {
        public AddressCollection()
        {
        }

        /// <summary>
        /// Adds one address written as "Name" &lt;user@host&gt;, Name &lt;user@host&gt; or user@host.
        /// </summary>
        public void Add(string address)
        {
            Add(new Address() { Email = Codec.GetEmailAddress(address), Name = Codec.GetEmailAddressName(address) });
        }
    }
}
