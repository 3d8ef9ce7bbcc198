/*
 * Keeps one process-wide set of aggregate message stores that merge every account's folders into
 * combined views, and saves or deletes messages for them. GetInstance creates the single instance
 * on its first call, and the private constructor fills the static store fields, so those fields
 * stay null until then. LoadMessageStore and the Read and Unread getters rebuild their lists by
 * walking Facade._DicOneMailboxFacade and adding references to each account's MailMessage objects,
 * so the combined views share message objects with the per-account stores. SaveAllMailMessages
 * writes a list to an XML file chosen by mailbox name, and DeleteMessage sends each message to the
 * account whose address matches it.
 */
namespace SelteRex.DesktopClient.WPF
{
    using System;
    using System.IO;
    using System.Xml.Serialization;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Controls;
    using System.Windows.Threading;

    public class AllMailboxFacade
    {

        /// <summary>
        /// Holds the single instance; it is set only by GetInstance.
        /// </summary>
        private static AllMailboxFacade _Instance;

        public static AccountSettings _AccountSettings;

        /// <summary>
        /// Combined inbox store returned by GetMessageStore; GetMessageStoreRead and
        /// GetMessageStoreUnread rebuild only when this store and its Messages list are non-null.
        /// </summary>
        public static MessageStore _store;
        /// <summary>
        /// These filtered views are rebuilt each time their getters run, rather than kept in step
        /// as messages change.
        /// </summary>
        public static MessageStore _storeRead;
        public static MessageStore _storeUnread;
        public static MessageStore _storeSent;
        public static MessageStore _storeDrafts;
        public static MessageStore _storeDeleted;
        public static MessageStore _storeJunkEmail;
        public static MessageStore _storeCustom;

        public static AllMailboxNode _AllMailboxNode;

        /// <summary>
        /// Lazy singleton: the first call runs the private constructor, which also assigns every
        /// static store field, and later calls return the same object.
        /// </summary>
        public static AllMailboxFacade GetInstance()
        {
            if (_Instance == null)
            {
                _Instance = new AllMailboxFacade();
            }
            return _Instance;
        }



        /// <summary>
        /// Only the store objects are created here; each Messages list is created lazily by its
        /// getter or replaced by LoadMessageStore.
        /// </summary>
        private AllMailboxFacade()
        {
            _store = new MessageStore();

            _storeRead = new MessageStore();

            _storeUnread = new MessageStore();

            _storeSent = new MessageStore();

            _storeDrafts = new MessageStore();

            _storeDeleted = new MessageStore();

            _storeJunkEmail = new MessageStore();

            _storeCustom = new MessageStore();
        }


        /// <summary>
        /// Maps the mailbox name to a file under MainWindow._MailMessageFolder and overwrites that
        /// file with the whole list as XML. The names Junk, Trash, Sent, INBOX and Drafts are
        /// matched case-sensitively; any other name leaves filePath empty, and StreamWriter throws
        /// ArgumentException on an empty path before anything is written.
        /// </summary>
        public void SaveAllMailMessages(string mailbox, BindingList<MailMessage> mailMessages)
        {
            string _MailMessageFolder = MainWindow._MailMessageFolder;

            string filePath = "";

            if (mailbox == "Junk")
            {
                filePath = Path.Combine(_MailMessageFolder, "Junk E-mail.xml");
            }
            else if (mailbox == "Trash")
            {
                filePath = Path.Combine(_MailMessageFolder, "Deleted Items.xml");

            }

            // Starts a second if chain; Junk and Trash match none of its branches, so the path set
            // for them by the first chain is kept.
            if (mailbox == "Sent")
            {
                filePath = Path.Combine(_MailMessageFolder, "Sent Items.xml");

            }
            else if (mailbox == "INBOX")
            {
                filePath = Path.Combine(_MailMessageFolder, "Inbox.xml");

            }
            else if (mailbox == "Drafts")
            {
                filePath = Path.Combine(_MailMessageFolder, "Drafts.xml");

            }


            // StreamWriter truncates an existing file, so afterwards the file holds exactly the
            // list passed in.
            StreamWriter sw = new StreamWriter(filePath);

            XmlSerializer xs = new XmlSerializer(typeof(BindingList<MailMessage>));

            // An empty prefix and namespace pair stops XmlSerializer from writing the default xsi
            // and xsd namespace declarations on the root element.
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);

            xs.Serialize(sw, mailMessages, namespaces);
            sw.Close();
        }


        /// <summary>
        /// Replaces messageStore.Messages with a new list of every account's messages for one
        /// folder, and sets UnreadCount to how many have Read false. For example, two accounts
        /// whose inboxes hold 3 and 2 messages with one unread in each give a 5-message list and
        /// UnreadCount 2. An unrecognized mailbox name leaves the new list empty and UnreadCount
        /// unchanged. Because the list object is new, anything still bound to the old list keeps
        /// its old contents.
        /// </summary>
        public void LoadMessageStore(string mailbox, MessageStore messageStore)
        {
            messageStore.Messages = new SortableBindingList<MailMessage>();
            int unreadCount = 0;
            if (mailbox == "INBOX")
            {
                // Messages are added by reference, in dictionary enumeration order and then each
                // account's own list order; nothing is sorted or de-duplicated here.
                foreach(KeyValuePair<string,OneMailboxFacade> kv in Facade._DicOneMailboxFacade)
                {
                    foreach (MailMessage mm in kv.Value.GetMessageStore().Messages)
                    {
                        messageStore.Messages.Add(mm);
                        if (!mm.Read)
                        {
                            unreadCount++;
                        }
                    }
                }
                messageStore.UnreadCount = unreadCount;

            }
            else if (mailbox == "Sent")
            {
                foreach (KeyValuePair<string, OneMailboxFacade> kv in Facade._DicOneMailboxFacade)
                {
                    foreach (MailMessage mm in kv.Value.GetMessageStoreSent().Messages)
                    {
                        messageStore.Messages.Add(mm);
                        if (!mm.Read)
                        {
                            unreadCount++;
                        }
                    }
                }
                messageStore.UnreadCount = unreadCount;
            }
            else if (mailbox == "Trash")
            {
                foreach (KeyValuePair<string, OneMailboxFacade> kv in Facade._DicOneMailboxFacade)
                {
                    foreach (MailMessage mm in kv.Value.GetMessageStoreDelete().Messages)
                    {
                        messageStore.Messages.Add(mm);
                        if (!mm.Read)
                        {
                            unreadCount++;
                        }
                    }
                }
                messageStore.UnreadCount = unreadCount;

            }
            else if (mailbox == "Drafts")
            {
                foreach (KeyValuePair<string, OneMailboxFacade> kv in Facade._DicOneMailboxFacade)
                {
                    foreach (MailMessage mm in kv.Value.GetMessageStoreDrafts().Messages)
                    {
                        messageStore.Messages.Add(mm);
                        if (!mm.Read)
                        {
                            unreadCount++;
                        }
                    }
                }
                messageStore.UnreadCount = unreadCount;

            }
            else if (mailbox == "Junk")
            {
                foreach (KeyValuePair<string, OneMailboxFacade> kv in Facade._DicOneMailboxFacade)
                {
                    foreach (MailMessage mm in kv.Value.GetMessageStoreJunkEmail().Messages)
                    {
                        messageStore.Messages.Add(mm);
                        if (!mm.Read)
                        {
                            unreadCount++;
                        }
                    }
                }
                messageStore.UnreadCount = unreadCount;
            }
        }

        /// <summary>
        /// 删除邮件
        /// </summary>
        /// <param name="mailMessageList"></param>

        public void DeleteMessage(List <MailMessage> mailMessageList, string mailbox)
        {
            // For each message, the owning account is found by comparing the message's AccountInfo
            // string with each account's EmailAddress; a message that matches no account is
            // skipped without error.
            foreach (MailMessage mailMessage in mailMessageList)
            {
                foreach (KeyValuePair<string, OneMailboxFacade> kv in Facade._DicOneMailboxFacade)
                {
                    if (mailMessage.AccountInfo == kv.Value._AccountInfo.EmailAddress)
                    {
                        AccountSettings.AccountInfo accountInfo = kv.Value._AccountInfo;

                        if (accountInfo != null)
                        {
                            // The server step runs before the local Trash copy, so if it throws,
                            // this message is not copied to Trash and the rethrow also stops
                            // processing the remaining messages in the list.
                            try
                            {
                                if (accountInfo.MailAccountType == AccountType.POP3)
                                {
                                    kv.Value._pop3Controller.DeleteMessage(mailMessage.Id);//uid ,不是序号
                                }
                                else if (accountInfo.MailAccountType == AccountType.IMAP)
                                {
                                    string mailboxMap = "";
                                    kv.Value._imap4Controller._imap4Client._DicMailBoxs.TryGetValue(mailbox, out mailboxMap);
                                }

                            }
                            catch (Exception)
                            {
                                // The message stays where it is, and the caller learns that the
                                // server kept it.
                                throw;
                            }

                            // A message deleted from Trash itself is not copied back into it. From
                            // any other folder it is appended to that account's deleted store, and
                            // the whole Trash list is saved through the account's own
                            // SaveMailMessages. mailbox must be non-null because Equals is called
                            // on it. The message is not removed from its source store here.
                            if (!mailbox.Equals("Trash"))
                            {
                                kv.Value.GetMessageStoreDelete().Messages.Add(mailMessage);
                                //删除的保存到Trash
                                kv.Value.SaveMailMessages("Trash", kv.Value.GetMessageStoreDelete().Messages);
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the same store object on every call, and creates its list on first use so
        /// callers never get a null Messages.
        /// </summary>
        public MessageStore GetMessageStore()
        {
            if (_store.Messages == null)
            {
                _store.Messages = new SortableBindingList<MailMessage>();
            }
            return _store;
        }

        public MessageStore GetMessageStoreRead()
        {
            if (_storeRead.Messages == null)
            {
                _storeRead.Messages = new SortableBindingList<MailMessage>();
            }
            // The list is cleared and refilled in place rather than replaced, so controls bound to
            // it see the new contents. For example, an account inbox holding message A (read) and
            // message B (unread) leaves only A here.
            _storeRead.Messages.Clear();
            if (_store != null && _store.Messages != null)
            {
                //不能用_store，因为会自动刷新
                foreach (KeyValuePair<string, OneMailboxFacade> kv in Facade._DicOneMailboxFacade)
                {
                    foreach (MailMessage mm in kv.Value.GetMessageStore().Messages)
                    {
                        if (mm.Read)
                        {
                            _storeRead.Messages.Add(mm);
                        }
                    }
                }
            }
            return _storeRead;
        }

        /// <summary>
        /// Same as GetMessageStoreRead with the test reversed, so at the moment of the call each
        /// inbox message falls into exactly one of the two lists.
        /// </summary>
        public MessageStore GetMessageStoreUnread()
        {
            if (_storeUnread.Messages == null)
            {
                _storeUnread.Messages = new SortableBindingList<MailMessage>();
            }
            _storeUnread.Messages.Clear();
            if (_store != null && _store.Messages != null)
            {
                foreach (KeyValuePair<string, OneMailboxFacade> kv in Facade._DicOneMailboxFacade)
                {
                    foreach (MailMessage mm in kv.Value.GetMessageStore().Messages)
                    {
                        if (!mm.Read)
                        {
                            _storeUnread.Messages.Add(mm);
                        }
                    }
                }
            }
            return _storeUnread;
        }

        /// <summary>
        /// This getter and the Delete, Custom, JunkEmail and Drafts getters below only make sure
        /// the list is non-null and return the shared store. Unlike Read and Unread they do not
        /// rebuild from the accounts, so their contents come from LoadMessageStore or from other
        /// callers.
        /// </summary>
        public MessageStore GetMessageStoreSent()
        {
            if (_storeSent.Messages == null)
            {
                _storeSent.Messages = new SortableBindingList<MailMessage>();
            }
            return _storeSent;
        }

        public MessageStore GetMessageStoreDelete()
        {
            if (_storeDeleted.Messages == null)
            {
                _storeDeleted.Messages = new SortableBindingList<MailMessage>();
            }

            return _storeDeleted;
        }

        public MessageStore GetMessageStoreCustom()
        {
            if (_storeCustom.Messages == null)
            {
                _storeCustom.Messages = new SortableBindingList<MailMessage>();
            }

            return _storeCustom;
        }

        public MessageStore GetMessageStoreJunkEmail()
        {
            if (_storeJunkEmail.Messages == null)
            {
                _storeJunkEmail.Messages = new SortableBindingList<MailMessage>();
            }

            return _storeJunkEmail;
        }

        public MessageStore GetMessageStoreDrafts()
        {
            if (_storeDrafts.Messages == null)
            {
                _storeDrafts.Messages = new SortableBindingList<MailMessage>();
            }
            return _storeDrafts;
        }





    }//class AllMailboxFacade
}
