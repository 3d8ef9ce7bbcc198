/*
 * Holds one address-book entry as settable properties, with no behavior of its own.
 */
using System;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// 联系人
    /// </summary>
    public class Contact
    {
        /// <summary>
        /// Every string starts as "" rather than null, while ID stays Guid.Empty and IsMan false
        /// until set.
        /// </summary>
        public Contact()
        {
            UserName = "";
            EmailAddress = "";
            CompanyName = "";
            Title = "";
            RealAddress = "";
            PhoneCall = "";
            LastSentMailSubject = "";
        }

        public Guid ID { get; set; }
        public string UserName { get; set; }
        public string EmailAddress { get; set; }
        public string CompanyName { get; set; }
        public string Title { get; set; }
        public string RealAddress { get; set; }
        public string PhoneCall { get; set; }
        public string LastSentMailSubject { get; set; }
        public bool IsMan { get; set; }
    }
}
