/*
 * Checks that a Contacts list refuses repeated e-mail addresses and survives an XmlSerializer
 * round trip. The list is built through its non-public constructor, filled by AddContact and
 * AddNewContacts, serialized to a string and read back into a second instance.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Xunit;

namespace SelteRex.DesktopClient.WPF.Tests
{
    public class ContactsTests
    {
        [Fact]
        public void AddContact_RefusesADuplicateAddress_AndTheListSerializes()
        {
            // Contacts.Load needs the main window and Contacts.Save Windows Forms (for its error
            // box), so the test makes the empty list Load makes and writes the XML Save writes.
            Contacts contacts = (Contacts)Activator.CreateInstance(typeof(Contacts), nonPublic: true);
            // This first contact is kept, so the fields checked after the round trip come from it.
            contacts.AddContact(new Contact() { UserName = "张三", EmailAddress = "zhang@example.test", IsMan = true, PhoneCall = "13812345678" });
            // Same address as the contact before, so AddContact drops it.
            contacts.AddContact(new Contact() { UserName = "Other", EmailAddress = "zhang@example.test" });
            // Both entries share one address, so AddNewContacts keeps one of them and the list
            // ends at two contacts.
            contacts.AddNewContacts(new System.Collections.Generic.List<Contact>() { new Contact() { EmailAddress = "li@example.test" }, new Contact() { EmailAddress = "li@example.test" } });

            // Serializing to a string and back stands in for what Save writes and Load reads.
            XmlSerializer serializer = new XmlSerializer(typeof(Contacts));
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, contacts);
            Contacts loaded = (Contacts)serializer.Deserialize(new StringReader(writer.ToString()));

            Assert.Equal(2, loaded.ContactsList.Count);
            Assert.Equal("张三", loaded.ContactsList[0].UserName);
            Assert.Equal("13812345678", loaded.ContactsList[0].PhoneCall);
            Assert.True(loaded.ContactsList[0].IsMan);
            // The second contact was given no ID, yet it comes back with a non-empty Guid.
            Assert.NotEqual(Guid.Empty, loaded.ContactsList[1].ID);
        }
    }
}
