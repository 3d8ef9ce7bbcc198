/*
 * Shows one mail folder's messages in a WPF list and carries out the user's actions on them. A
 * Load method picks a MessageStore (from one account's facade, from the all-mailbox facade, or
 * from a user folder), binds its Messages to mailListView and keeps it in _store. Selection, read
 * marks and red flags are pushed into the matching store by reading keywords in the folder path
 * text the main window reports, then finding the same message object by reference. Moves and
 * copies go to user folders. Deletes are collected in the del* fields by DeleteSelectedMessage,
 * sent to the server by a BackgroundWorker and finished in its completion handler, while static
 * flags on Facade and MainWindow mark the operation as running.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ActiveUp.Net.Mail;


using CheckBox = System.Windows.Controls.CheckBox;
using DataGridCell = System.Windows.Controls.DataGridCell;
using DataGridRow = System.Windows.Controls.DataGridRow;
using DragDrop = System.Windows.DragDrop;
using ListView = System.Windows.Controls.ListView;
using MessageBox = System.Windows.MessageBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// Interaction logic for MailList.xaml
    /// </summary>
    public partial class MailList : UserControl
    {
        public string delMailboxString = "";
        /// <summary>
        /// Item count taken right after a Load method or a "Reply" store change rebinds the list.
        /// </summary>
        public int _DGV_RowsCount;
        /// <summary>
        /// Store bound to the list by the last Load call; null until one runs. MarkMessageAs
        /// adjusts its UnreadCount, MessageStore_PropertyChanged reads its SelectedMessage and
        /// Messages, and the mark-all methods overwrite its UnreadCount.
        /// </summary>
        public MessageStore _store;
        public bool _needRePainting;

        private bool _RedFlagSortDesc = false;
        private bool _ReadSortDesc = false;
        private bool _HasAttachmentDesc = false;
        private bool _IsMessageBSSort = false;
        /// <summary>
        /// Armed when the store raises a "MiddleSelectedMessage" change and consumed by the next
        /// "SelectedMessage" change, which then marks the list's current item read and reloads the
        /// folder tree.
        /// </summary>
        public bool _NeedMarkRead = false;
        /// <summary>
        /// Set to true around each read-state change in MarkMessageAs and back to false when
        /// MarkMessageAs or MarkRedFlagAs finishes.
        /// </summary>
        public bool _NotNeedMinusCount = false;

        /// <summary>
        /// Account facade the running delete acts on. It is null for '所有' views and after a
        /// user-folder delete; when it is null, Bw_RunWorkerCompleted finds the facade for each
        /// message from its AccountInfo.
        /// </summary>
        public OneMailboxFacade delOneFacade;
        /// <summary>
        /// Folder path captured when a delete starts; Bw_DoWork passes it to the server delete, and
        /// Bw_RunWorkerCompleted matches keywords in it to choose which store loses the messages.
        /// </summary>
        public string delMessageFolder = "";
        /// <summary>
        /// Mailbox name from the main window, captured by the delete methods; DeleteAllMessages
        /// chooses the store to clear by the keywords in it.
        /// </summary>
        private string delMessageMailbox = "";
        /// <summary>
        /// Account paired with delOneFacade for the running delete; when it is null,
        /// Bw_RunWorkerCompleted switches to the per-message lookup.
        /// </summary>
        public AccountSettings.AccountInfo delAccount;
        /// <summary>
        /// Re-entry guard for DeleteSelectedMessage. It is true from the confirmation step until
        /// the user-folder branch or Bw_RunWorkerCompleted ends the delete. The early returns for a
        /// read or unread folder, no network, an empty selection and a cancelled confirmation set
        /// it back to false.
        /// </summary>
        public bool IsDeleteingMessages = false;
        public MailMessage delMailMessage;
        /// <summary>
        /// Distinct messages of the running delete, cleared at its start. The worker sends these to
        /// the server; the completion handler then either removes them from the stores or, on
        /// error, puts them back in the list.
        /// </summary>
        List<MailMessage> delMessageList = new List<MailMessage>();
        /// <summary>
        /// Snapshot of the selection, taken before any row is removed.
        /// </summary>
        List<MailMessage> delrows;
        /// <summary>
        /// List the deleted rows were removed from, kept so a failed server delete can add them
        /// back.
        /// </summary>
        IList<MailMessage> delItemsSource;
        int delMessageIndex;

        public MailList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilds the tooltip on each mouse move over a row from that row's message; a row whose
        /// content is not a MailMessage gets an empty tooltip.
        /// </summary>
        private void ListViewItem_MouseMove(object sender, MouseEventArgs e)
        {
            var item = sender as ListViewItem;
            item.ToolTip = MakeListViewItemToolTipText(item.Content as MailMessage);
        }

        /// <summary>
        /// Builds multi-line text with subject, sender, recipients, date, account, mailbox, reply
        /// state, user folder and id. Subject and addresses go through Codec so RFC 2047 encoded
        /// words show as text. Returns an empty string for null.
        /// </summary>
        private string MakeListViewItemToolTipText(MailMessage mailMessage)
        {
            string text = "";

            if (mailMessage != null)
            {
                text = "主题:       " + Codec.RFC2047Decode(mailMessage.Subject) + "\n";
                text += "发信人:    " + Codec.DecodingEmailAddress(mailMessage.From) + "\n";
                text += "收信人:     " + Codec.DecodingEmailAddress(mailMessage.To) + "\n";
                text += "发送时间: " + mailMessage.SentDate + "\n";
                text += "收信账号: " + mailMessage.AccountInfo + "\n";
                text += "邮箱:       " + mailMessage.Mailbox + "\n";
                text += "回信状态: " + mailMessage.Reply + "\n";
                text += "用户目录: " + mailMessage.ParentFolder + "\n";
                text += "邮件ID:    " + mailMessage.Id;
            }

            return text;
        }

        /// <summary>
        /// Each column toggle replaces every sort description with a single one on its property. An
        /// unchecked toggle sorts ascending; a checked toggle sorts descending, and so does an
        /// indeterminate (null) one, since only false is tested. Clearing first means only the last
        /// clicked column orders the list.
        /// </summary>
        private void btnColunmRead_Click(object sender, RoutedEventArgs e)
        {
            mailListView.Items.SortDescriptions.Clear();
            mailListView.Items.SortDescriptions.Add(new SortDescription("Read",
                ((System.Windows.Controls.Primitives.ToggleButton)sender).IsChecked == false
                    ? ListSortDirection.Ascending
                    : ListSortDirection.Descending));
        }

        /// <summary>
        /// Same toggle rule as btnColunmRead_Click, on RedFlag.
        /// </summary>
        private void btnColunmRedFlag_Click(object sender, RoutedEventArgs e)
        {
            mailListView.Items.SortDescriptions.Clear();
            mailListView.Items.SortDescriptions.Add(new SortDescription("RedFlag",
                ((System.Windows.Controls.Primitives.ToggleButton)sender).IsChecked == false
                    ? ListSortDirection.Ascending
                    : ListSortDirection.Descending));
        }

        /// <summary>
        /// Same toggle rule as btnColunmRead_Click, on HasAttachment.
        /// </summary>
        private void btnColunmAttachment_Click(object sender, RoutedEventArgs e)
        {
            mailListView.Items.SortDescriptions.Clear();
            mailListView.Items.SortDescriptions.Add(new SortDescription("HasAttachment",
                ((System.Windows.Controls.Primitives.ToggleButton)sender).IsChecked == false
                    ? ListSortDirection.Ascending
                    : ListSortDirection.Descending));
        }

        /// <summary>
        /// Same toggle rule as btnColunmRead_Click, on Subject.
        /// </summary>
        private void btnColunmSubject_Click(object sender, RoutedEventArgs e)
        {
            mailListView.Items.SortDescriptions.Clear();
            mailListView.Items.SortDescriptions.Add(new SortDescription("Subject",
                ((System.Windows.Controls.Primitives.ToggleButton)sender).IsChecked == false
                    ? ListSortDirection.Ascending
                    : ListSortDirection.Descending));
        }

        /// <summary>
        /// Same toggle rule as btnColunmRead_Click, on SentDate.
        /// </summary>
        private void btnColunmDate_Click(object sender, RoutedEventArgs e)
        {
            mailListView.Items.SortDescriptions.Clear();
            mailListView.Items.SortDescriptions.Add(new SortDescription("SentDate",
                ((System.Windows.Controls.Primitives.ToggleButton)sender).IsChecked == false
                    ? ListSortDirection.Ascending
                    : ListSortDirection.Descending));
        }

        /// <summary>
        /// Shows the newly selected message, marks it read, refreshes the folder tree and may start
        /// a drag. The mailbox name handed to rightSpine.ShowMailContent comes from keywords in the
        /// selected folder's path text. User folders are found by their tree header text instead
        /// and pass their folder name. The read-state change goes through MarkMessageAs, which acts
        /// on every selected row.
        /// </summary>
        private void mailListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RightSpine._HasClickedMessageList = true;


            string folderPath = MainWindow._MainWindow.GetSelectedFolder();
            TreeNodeExt treeNodeExt = MainWindow._MainWindow.GetSelectedFolderNode();
            RightSpine rightSpine = MainWindow._MainWindow.rightSpine;
            rightSpine._mailMessage = mailListView.SelectedItem as MailMessage;
            bool needRefresh = true;
            // With no folder node selected it returns here: rightSpine has already been given the
            // selection, but nothing is marked read and nothing is refreshed.
            if (treeNodeExt == null)
            {
                return;
            }
            //if is customFolder
            if (treeNodeExt.Name.Contains("__Custom_Folder_"))
            {
                // The first user folder whose name equals the node's header text gets the
                // selection. ShowMailContent is given the folder name and no mailbox, and
                // _isNotMailboxMailMessage tells rightSpine the message is not from a server
                // mailbox.
                foreach (CustomFolder customFolder in MainWindow._MainWindow.folderView._AllCustomFolderNodes._CustomFolderList)
                {
                    if (customFolder._CustomFolderInfo._FolderName ==
                        treeNodeExt._TreeNodeHeader.Text)
                    {
                        customFolder._store.SelectedMessage = mailListView.SelectedItem as MailMessage;
                        MainWindow._MainWindow.rightSpine._isNotMailboxMailMessage = true;
                        rightSpine.ShowMailContent(null,
                            customFolder._CustomFolderInfo._FolderName);

                        break;
                    }

                }
            }
            else
            {
                MainWindow._MainWindow.rightSpine._isNotMailboxMailMessage = false;
                // A null selection, as when the list is cleared or rebound, shows nothing but
                // still goes on to the steps below.
                if (rightSpine._mailMessage != null)
                {
                    // The two cases split '所有' views from single-account views. Inside each case
                    // the first keyword found wins, so the order of the tests decides the mailbox.
                    // For example, in the single-account case any path containing '@' opens as
                    // INBOX, even if it also holds a later keyword. Only the '已发' tests set
                    // IsSentFolder to true. A path with none of the keywords leaves both the shown
                    // content and IsSentFolder unchanged.
                    switch (folderPath.Contains("所有"))
                    {
                        case true:
                            if (folderPath.Contains("收件箱") ||
                                folderPath.Contains("邮箱"))
                            {
                                rightSpine.ShowMailContent("INBOX");
                                rightSpine.IsSentFolder = false;
                            }
                            else if (folderPath.Contains("已读"))
                            {
                                // In the all-read and all-unread views needRefresh is cleared, so
                                // the folder tree is not reloaded at the end.
                                needRefresh = false;
                                rightSpine.ShowMailContent("INBOX");
                                rightSpine.IsSentFolder = false;
                            }
                            else if (folderPath.Contains("未读"))
                            {
                                needRefresh = false;
                                rightSpine.ShowMailContent("INBOX");
                                rightSpine.IsSentFolder = false;
                            }
                            else if (folderPath.Contains("删除"))
                            {
                                rightSpine.ShowMailContent("Trash");
                                rightSpine.IsSentFolder = false;
                            }
                            else if (folderPath.Contains("草稿"))
                            {
                                rightSpine.ShowMailContent("Drafts");
                                rightSpine.IsSentFolder = false;
                            }
                            else if (folderPath.Contains("已发"))
                            {
                                rightSpine.ShowMailContent(
                                    "Sent"); rightSpine.IsSentFolder = true;
                            }
                            else if (folderPath.Contains("垃圾"))
                            {
                                rightSpine.ShowMailContent("Junk");
                                rightSpine.IsSentFolder = false;
                            }
                            break;

                        case false:

                            if (folderPath.Contains("收件箱") ||
                                folderPath.Contains("已读") ||
                                folderPath.Contains("@"))
                            {
                                rightSpine.ShowMailContent("INBOX");
                                rightSpine.IsSentFolder = false;
                            }
                            else if (folderPath.Contains("未读"))
                            {
                                rightSpine.ShowMailContent(
                                    "INBOX"); rightSpine.IsSentFolder = false;
                            }
                            else if (folderPath.Contains("删除"))
                            {
                                rightSpine.ShowMailContent("Trash");
                                rightSpine.IsSentFolder = false;
                            }
                            else if (folderPath.Contains("已发"))
                            {
                                rightSpine.ShowMailContent(
                                    "Sent"); rightSpine.IsSentFolder = true;
                            }
                            else if (folderPath.Contains("垃圾"))
                            {
                                rightSpine.ShowMailContent("Junk");
                                rightSpine.IsSentFolder = false;
                            }
                            else if (folderPath.Contains("草稿"))
                            {
                                rightSpine.ShowMailContent("Drafts");
                                rightSpine.IsSentFolder = false;
                            }
                            break;
                    }
                }
            }

            if (_store != null)
            {
                _store._CanRead = true;
            }
            // Copy of the list's items, taken before MarkMessageAs changes read states. It is
            // bound back at the end for a single-account '未读' view, which detaches that view from
            // the store's collection.
            List<MailMessage> messages = new List<MailMessage>();

            foreach (MailMessage mailMessage in mailListView.Items)
            {
                messages.Add(mailMessage);
            }

            // Only an unread current selection triggers marking, but MarkMessageAs then sets every
            // selected unread row to read and lowers _store.UnreadCount once per row.
            if (rightSpine._mailMessage != null && !rightSpine._mailMessage.Read)
            {
                MarkMessageAs(true);
            }

            if (needRefresh)
            {
                MainWindow._MainWindow.folderView.FolderView_ReLoad();
            }


            // In a single-account '未读' view, rebinding to the copy taken above keeps the list at
            // the rows it had when the selection changed.
            if (!folderPath.Contains("所有") && folderPath.Contains("未读"))
            {
                mailListView.ItemsSource = null;
                mailListView.ItemsSource = messages;
            }
            MainWindow._MainWindow._ActionInterFace = MainWindow.ActionInterFace.MailInterFace;
            // A drag starts when the selection changes under the pressed left button, carrying the
            // selected items.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
                DragDrop.DoDragDrop(mailListView, mailListView.SelectedItems, DragDropEffects.Move);
        }

        /// <summary>
        /// Binds the list to one account's store for the given folder type and resets sorting to
        /// newest first. The account facade comes from Facade. A selected folder path containing
        /// '@' (an account node) overrides the type and uses the inbox store. When no branch
        /// matches, _store keeps the store from the previous load.
        /// </summary>
        public void LoadMessages(MessageListType messageListType, AccountSettings.AccountInfo accountInfo)
        {
            var onefacade = Facade.GetInstance().GetOneMailboxFacade(accountInfo);


            string path = MainWindow._MainWindow.GetSelectedFolder();

            if (messageListType == MessageListType.Inbox || path.Contains("@"))
            {
                _store = onefacade.GetMessageStore();
            }
            else if (messageListType == MessageListType.Read)
            {
                _store = onefacade.GetMessageStoreRead();
            }
            else if (messageListType == MessageListType.Unread)
            {
                _store = onefacade.GetMessageStoreUnread();
            }
            else if (messageListType == MessageListType.SentItems)
            {
                _store = onefacade.GetMessageStoreSent();
            }
            else if (messageListType == MessageListType.DeletedItems)
            {
                _store = onefacade.GetMessageStoreDelete();
            }
            else if (messageListType == MessageListType.Custom)
            {
                _store = onefacade.GetMessageStoreCustom();
                path = MainWindow._MainWindow.GetSelectedFolder();
            }
            else if (messageListType == MessageListType.JunkEmail)
            {
                _store = onefacade.GetMessageStoreJunkEmail();
            }
            else if (messageListType == MessageListType.Drafts)
            {
                _store = onefacade.GetMessageStoreDrafts();
            }

            // The handler is attached only when PropertyChangedISEmpty returns true, which keeps
            // repeated loads of one store from attaching it again.
            if (_store.PropertyChangedISEmpty())
            {
                _store.PropertyChanged += MessageStore_PropertyChanged;
            }

            // Clearing ItemsSource first makes the assignment below a real change even when the
            // same collection is bound again, so the view is rebuilt.
            mailListView.ItemsSource = null;

            mailListView.ItemsSource = _store.Messages;
            mailListView.Items.SortDescriptions.Clear();
            // Every load starts sorted by SentDate descending, newest first, whatever column
            // toggle was last used.
            mailListView.Items.SortDescriptions.Add(new SortDescription("SentDate", ListSortDirection.Descending));


            _DGV_RowsCount = mailListView.Items.Count;

            this._RedFlagSortDesc = false;
            this._ReadSortDesc = false;
            this._HasAttachmentDesc = false;
            this._needRePainting = true;

            // Repaints the folder tree and the list, and updates the main window's count label to
            // match the new store.
            MainWindow._MainWindow.folderView.folderTreeView.InvalidateVisual();
            mailListView.InvalidateVisual();
            MainWindow._MainWindow.UpdateMessageCountLabel();
        }

        /// <summary>
        /// Same binding as LoadMessages but from the all-mailbox facade, with the store chosen by
        /// '所有…' keywords in the selected folder path; for example '所有已发送' binds the combined Sent
        /// store. A path with none of them keeps the previous _store.
        /// </summary>
        public void LoadAllMessages(MessageListType messageListType)
        {
            Facade facade = Facade.GetInstance();
            string path = MainWindow._MainWindow.GetSelectedFolder();
            var allMail = Facade._AllMailboxFacade;

            if (path.Contains("所有收件箱") || path.Contains("所有邮箱"))
            {
                _store = allMail.GetMessageStore();
            }
            else if (path.Contains("所有已读"))
            {
                _store = allMail.GetMessageStoreRead();
            }
            else if (path.Contains("所有未读"))
            {
                _store = allMail.GetMessageStoreUnread();
            }
            else if (path.Contains("所有已删除"))
            {
                _store = allMail.GetMessageStoreDelete();
            }
            else if (path.Contains("所有已发送"))
            {
                _store = allMail.GetMessageStoreSent();
            }
            else if (path.Contains("所有垃圾"))
            {
                _store = allMail.GetMessageStoreJunkEmail();
            }
            else if (path.Contains("所有草稿"))
            {
                _store = allMail.GetMessageStoreDrafts();
            }

            if (_store.PropertyChangedISEmpty())
            {
                _store.PropertyChanged += MessageStore_PropertyChanged;
            }

            mailListView.ItemsSource = null;
            // Items can only be cleared once ItemsSource is null; WPF throws if Items is changed
            // directly while an ItemsSource is set.
            mailListView.Items.Clear();

            mailListView.ItemsSource = _store.Messages;
            mailListView.Items.SortDescriptions.Clear();
            mailListView.Items.SortDescriptions.Add(new SortDescription("SentDate", ListSortDirection.Descending));


            _DGV_RowsCount = mailListView.Items.Count;

            if (_store.PropertyChangedISEmpty())
            {
                _store.PropertyChanged += MessageStore_PropertyChanged;
            }

            this._RedFlagSortDesc = false;
            this._ReadSortDesc = false;
            this._HasAttachmentDesc = false;
            this._needRePainting = true;

            MainWindow._MainWindow.folderView.folderTreeView.InvalidateVisual();
            mailListView.InvalidateVisual();
            MainWindow._MainWindow.UpdateMessageCountLabel();
        }
        /// <summary>
        /// Binds the store of the first user folder whose name equals FolderName; with no match the
        /// previous _store stays bound.
        /// </summary>
        public void LoadCustomFolderMessages(string FolderName)
        {
            foreach (CustomFolder customFolder in MainWindow._MainWindow.folderView._AllCustomFolderNodes._CustomFolderList)
            {
                if (customFolder._CustomFolderInfo._FolderName == FolderName)
                {
                    _store = customFolder._store;
                    break;

                }

            }



            if (_store.PropertyChangedISEmpty())
            {
                _store.PropertyChanged += MessageStore_PropertyChanged;
            }

            mailListView.ItemsSource = null;
            mailListView.Items.Clear();

            mailListView.ItemsSource = _store.Messages;
            mailListView.Items.SortDescriptions.Clear();
            mailListView.Items.SortDescriptions.Add(new SortDescription("SentDate", ListSortDirection.Descending));


            _DGV_RowsCount = mailListView.Items.Count;

            this._RedFlagSortDesc = false;
            this._ReadSortDesc = false;
            this._HasAttachmentDesc = false;
            this._needRePainting = true;
            MainWindow._MainWindow.folderView.folderTreeView.InvalidateVisual();
            mailListView.InvalidateVisual();
            MainWindow._MainWindow.UpdateMessageCountLabel();
        }
        /// <summary>
        /// Reacts to the bound store's property changes. A null or empty name means all properties
        /// changed, so all three blocks run in order: the selection block uses the flag from an
        /// earlier event before the middle-selection block arms it again. For example, a
        /// "MiddleSelectedMessage" event followed by a "SelectedMessage" event marks the current
        /// item read once and leaves _NeedMarkRead false.
        /// </summary>
        public void MessageStore_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (String.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "SelectedMessage")
            {
                MainWindow._MainWindow.rightSpine._mailMessage = _store.SelectedMessage;

                if (_NeedMarkRead)
                {
                    _NeedMarkRead = false;
                    // Marks the list view's CurrentItem, not _store.SelectedMessage, through the
                    // MailList instance held by MainWindow.
                    MainWindow._MainWindow.mailList.MarkAllMailboxMessageAs(mailListView.Items.CurrentItem as MailMessage, true);
                    MainWindow._MainWindow.folderView.FolderView_ReLoad();
                    MainWindow._MainWindow.folderView.InvalidateVisual();


                }
            }

            if (String.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "MiddleSelectedMessage")
            {
                _NeedMarkRead = true;
            }

            // A reply-state change rebinds the store's collection and sorts by "Date" descending,
            // then refreshes the row count and repaints.
            if (String.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "Reply")
            {
                mailListView.ItemsSource = _store.Messages;
                mailListView.Items.SortDescriptions.Clear();
                mailListView.Items.SortDescriptions.Add(new SortDescription("Date", ListSortDirection.Descending));
                _DGV_RowsCount = mailListView.Items.Count;
                _needRePainting = true;
                this.InvalidateVisual();
                mailListView.InvalidateVisual();
            }
        }

        #region Context Menu


        /// <summary>
        /// Counts the items in the list's view, so after FilterMessages it is the number of rows
        /// that passed the filter.
        /// </summary>
        public int GetVisibleRowsCount()
        {
            return mailListView.Items.Count;
        }

        private void redFlagMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MarkRedFlagAs(true);
        }

        /// <summary>
        /// Sets the red flag on every selected message that does not already have it; each change
        /// is pushed into its store and saved through MarkAllMailboxRedFlagAs. Messages already in
        /// the wanted state are skipped, so nothing is saved for them. The folder tree is reloaded
        /// once after the loop.
        /// </summary>
        public void MarkRedFlagAs(bool redflag)
        {
            foreach (var selectItem in mailListView.SelectedItems)
            {
                MailMessage message =
                    selectItem as MailMessage;

                if (message != null && message.RedFlag != redflag)
                {
                    message.RedFlag = redflag;

                    MarkAllMailboxRedFlagAs(message, redflag);
                }
            }

            MainWindow._MainWindow.folderView.FolderView_ReLoad();
            _needRePainting = true;
            this.InvalidateVisual();
            _NotNeedMinusCount = false;
        }

        /// <summary>
        /// Applies a red-flag change to the store that holds the message and saves it. A path
        /// containing "All" is handled per account: the facade whose account address equals the
        /// message's AccountInfo is used, and only that account is saved. Other paths use the
        /// all-mailbox facade's store and save through Facade. The message is found by reference,
        /// so only that very object is changed.
        /// </summary>
        public void MarkAllMailboxRedFlagAs(MailMessage mailMessage, bool redflag)
        {
            string path = MainWindow._MainWindow.GetSelectedFolder();

            if (path.Contains("All"))
            {
                foreach (KeyValuePair<string, OneMailboxFacade> pair in Facade._DicOneMailboxFacade)
                {
                    if (mailMessage.AccountInfo == pair.Value._AccountInfo.EmailAddress)
                    {
                        MessageStore store = null;
                        // '已读', '未读' and any path containing '邮箱' map to the account's main store.
                        if (path.Contains("所有收件箱") || path.Contains("已读") || path.Contains("未读") || path.Contains("邮箱"))
                        {
                            store = pair.Value.GetMessageStore();

                        }
                        else if (path.Contains("所有已删除"))
                        {
                            store = pair.Value.GetMessageStoreDelete();
                        }
                        else if (path.Contains("所有已发送"))
                        {
                            store = pair.Value.GetMessageStoreSent();
                        }
                        else if (path.Contains("所有草稿"))
                        {
                            store = pair.Value.GetMessageStoreDrafts();
                        }
                        else if (path.Contains("所有垃圾"))
                        {
                            store = pair.Value.GetMessageStoreJunkEmail();
                        }

                        // A folder that matches no keyword returns from the whole method, so later
                        // accounts in the loop are not visited either.
                        if (store == null)
                        {
                            return;
                        }

                        // Breaks at the first reference match; a copy that merely looks equal is
                        // left alone.
                        foreach (MailMessage tempMail in store.Messages)
                        {
                            if (System.Object.ReferenceEquals(mailMessage, tempMail))
                            {
                                tempMail.RedFlag = redflag;
                                break;
                            }
                        }


                        pair.Value.SaveAllMailMessages();
                    }
                }
            }
            else
            {

                MessageStore store = null;
                AllMailboxFacade facade = AllMailboxFacade.GetInstance();
                // An account node path, recognized by '@', maps to the inbox store, as the read
                // and unread views do.
                if (path.Contains("收件箱") || path.Contains("已读") || path.Contains("未读") || path.Contains("@"))
                {
                    store = facade.GetMessageStore();
                }
                else if (path.Contains("删除"))
                {
                    store = facade.GetMessageStoreDelete();
                }
                else if (path.Contains("发送"))
                {
                    store = facade.GetMessageStoreSent();
                }
                else if (path.Contains("草稿"))
                {
                    store = facade.GetMessageStoreDrafts();
                }
                else if (path.Contains("垃圾"))
                {
                    store = facade.GetMessageStoreJunkEmail();
                }

                if (store == null)
                {
                    return;
                }

                foreach (MailMessage tempMail in store.Messages)
                {
                    if (System.Object.ReferenceEquals(tempMail, mailMessage))
                    {
                        tempMail.RedFlag = redflag;
                        break;
                    }

                }


                Facade.GetInstance().SaveAllMailMessages();
            }
        }

        private void unRedFlagMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MarkRedFlagAs(false);
        }

        /// <summary>
        /// Marks the selection read, then repaints and reloads the folder tree so the counts shown
        /// there update.
        /// </summary>
        private void markReadMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MarkMessageAs(true);
            mailListView.InvalidateVisual();
            MainWindow._MainWindow.folderView.FolderView_ReLoad();
        }

        /// <summary>
        /// Sets the read state on each selected message that differs and keeps _store.UnreadCount
        /// in step by one per change: marking two unread rows read when the count is 5 leaves 3.
        /// Each change is then pushed into the message's store by MarkAllMailboxMessageAs, which
        /// recounts that store. _store must have been set by an earlier Load call once any row
        /// changes.
        /// </summary>
        public void MarkMessageAs(bool read)
        {
            for (int i = 0; i < mailListView.SelectedItems.Count; i++)
            {
                // SelectedItems is read again on every pass, so the loop stops if the selection
                // empties while it runs.
                if (mailListView.SelectedItems.Count <= 0)
                    break;
                MailMessage message =
                    mailListView.SelectedItems[i] as MailMessage;

                if (message != null && message.Read != read)
                {
                    switch (read)
                    {
                        case true:
                            _NotNeedMinusCount = true;
                            message.Read = true;
                            break;
                        case false:
                            _NotNeedMinusCount = true;
                            message.Read = false;
                            break;
                    }

                    if (read)
                    {
                        _store.UnreadCount--;
                    }
                    else
                    {
                        _store.UnreadCount++;
                    }

                    MarkAllMailboxMessageAs(message, read);
                }
            }

            _needRePainting = true;
            _NotNeedMinusCount = false;
        }

        /// <summary>
        /// Pushes a read-state change into the store that holds the message and recounts that
        /// store's unread messages. The store is chosen as in MarkAllMailboxRedFlagAs: per account
        /// for paths containing "All", otherwise from the all-mailbox facade. The message is
        /// matched by reference.
        /// </summary>
        public void MarkAllMailboxMessageAs(MailMessage mailMessage, bool read)
        {
            string path = MainWindow._MainWindow.GetSelectedFolder();

            if (path.Contains("All"))
            {
                foreach (KeyValuePair<string, OneMailboxFacade> pair in Facade._DicOneMailboxFacade)
                {
                    if (mailMessage.AccountInfo == pair.Value._AccountInfo.EmailAddress)
                    {
                        MessageStore store = null;

                        if (path.Contains("所有收件箱") || path.Contains("所有已读") || path.Contains("所有未读") || path.Contains("邮箱"))
                        {
                            store = pair.Value.GetMessageStore();
                        }
                        else if (path.Contains("所有已删除"))
                        {
                            store = pair.Value.GetMessageStoreDelete();
                        }
                        else if (path.Contains("所有已发送"))
                        {
                            store = pair.Value.GetMessageStoreSent();
                        }
                        else if (path.Contains("所有草稿"))
                        {
                            store = pair.Value.GetMessageStoreDrafts();
                        }
                        else if (path.Contains("所有垃圾"))
                        {
                            store = pair.Value.GetMessageStoreJunkEmail();
                        }

                        // The account is saved here, before the loop below; callers such as
                        // MarkMessageAs have already set Read on the object passed in.
                        pair.Value.SaveAllMailMessages();
                        if (store == null)
                        {
                            return;
                        }

                        foreach (MailMessage tempMail in store.Messages)
                        {
                            if (System.Object.ReferenceEquals(mailMessage, tempMail))
                            {
                                tempMail.Read = read;
                                break;
                            }

                        }

                        // The count is rebuilt from scratch rather than adjusted: a store of 6
                        // messages with 2 unread gets UnreadCount 2, whatever it held before.
                        int unreadCount = 0;

                        foreach (MailMessage mail in store.Messages)
                        {
                            if (!mail.Read)
                            {
                                unreadCount++;
                            }
                        }

                        store.UnreadCount = unreadCount;

                    }
                }
            }
            else
            {
                MessageStore store = null;
                AllMailboxFacade facade = AllMailboxFacade.GetInstance();

                if (path.Contains("收件箱") || path.Contains("已读") || path.Contains("未读") || path.Contains("@"))
                {
                    store = facade.GetMessageStore();
                }
                else if (path.Contains("删除"))
                {
                    store = facade.GetMessageStoreDelete();
                }
                else if (path.Contains("发送"))
                {
                    store = facade.GetMessageStoreSent();
                }
                else if (path.Contains("草稿"))
                {
                    store = facade.GetMessageStoreDrafts();
                }
                else if (path.Contains("垃圾"))
                {
                    store = facade.GetMessageStoreJunkEmail();
                }
                if (store == null)
                {
                    return;
                }

                foreach (MailMessage tempMail in store.Messages)
                {
                    if (System.Object.ReferenceEquals(tempMail, mailMessage))
                    {
                        tempMail.Read = read;
                        break;
                    }

                }
                int unreadCount = 0;

                foreach (MailMessage mail in store.Messages)
                {
                    if (!mail.Read)
                    {
                        unreadCount++;
                    }
                }

                store.UnreadCount = unreadCount;



            }
        }

        private void markUnreadMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MarkMessageAs(false);
            mailListView.InvalidateVisual();
            MainWindow._MainWindow.folderView.FolderView_ReLoad();
        }

        /// <summary>
        /// 标记所有邮箱的所有邮件 为选定的状态
        /// </summary>
        /// <param name="read"></param>
        public void MarkAllMessageAs(bool read)
        {
            List<MailMessage> allMessageList = new List<MailMessage>();

            foreach (MailMessage mail in mailListView.Items)
            {
                allMessageList.Add(mail);
            }

            foreach (MailMessage mail in allMessageList)
            {
                mail.Read = read;
                MarkAllMailboxMessageAs(mail, read);
            }

            mailListView.ItemsSource = null;

            mailListView.Items.Clear();
            mailListView.ItemsSource = allMessageList;

            int unreadCount = 0;

            if (read == true)
            {
                unreadCount = 0;
            }
            else
            {
                unreadCount = mailListView.Items.Count;
            }

            MainWindow._MainWindow.folderView.FolderView_ReLoad();

            if (_store != null)
                _store.UnreadCount = unreadCount;

            _needRePainting = true;

            this.InvalidateVisual();
        }
        //Just for refresh  MessageStore
        public void MarkAllMessage()
        {
            int read = 0;
            int unread = 0;
            List<MailMessage> allMessageList = new List<MailMessage>();

            for (int i = 0; i < mailListView.Items.Count; i++)
            {
                allMessageList.Add(mailListView.Items[i] as MailMessage);
            }

            foreach (MailMessage mail in allMessageList)
            {
                MarkAllMailboxMessageAs(mail, mail.Read);

                if (mail.Read == true)
                {
                    read++;
                }
                else
                {
                    unread++;
                }
            }

            MainWindow._MainWindow.folderView.FolderView_ReLoad();

            if (_store != null)
                _store.UnreadCount = unread;

            _needRePainting = true;

            this.InvalidateVisual();
        }


        /// <summary>
        /// Marks every row in the list read, then reloads the folder tree and repaints.
        /// </summary>
        private void markAllReadMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MarkAllMessageAs(true);
            MainWindow._MainWindow.folderView.FolderView_ReLoad();
            mailListView.InvalidateVisual();
        }

        /// <summary>
        /// Marks every row in the list unread, then reloads the folder tree and repaints.
        /// </summary>
        private void markAllUnreadMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MarkAllMessageAs(false);
            MainWindow._MainWindow.folderView.FolderView_ReLoad();
            mailListView.InvalidateVisual();
        }

        /// <summary>
        /// Reply, reply-all, forward and print reuse the main window's toolbar handlers.
        /// </summary>
        private void replyMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MainWindow._MainWindow.replyBtn_Click(sender, e);
        }

        private void replyAllMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MainWindow._MainWindow.replyAllBtn_Click(sender, e);
        }

        private void forwardMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MainWindow._MainWindow.forwardBtn_Click(sender, e);
        }

        /// <summary>
        /// The static destroy flag is set before DeleteSelectedMessage runs. That method and
        /// Bw_RunWorkerCompleted read it to choose between moving to Trash and removing files, and
        /// they reset it when a delete finishes.
        /// </summary>
        private void deleteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MainWindow._DestroySelectedMessage = false;
            DeleteSelectedMessage();
        }

        /// <summary>
        /// Same path as deleteMenuItem_Click, with the destroy flag set.
        /// </summary>
        private void destoryMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MainWindow._DestroySelectedMessage = true;
            DeleteSelectedMessage();
        }

        private void moveMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MoveSelectedMail();
        }

        /// <summary>
        /// Moves the selection into a user folder. With no node given, the user picks the target in
        /// MoveMailToMailsFolderDialog after several checks; with a node given, that node's header
        /// text names the target. Either way the messages are first taken out of their source list
        /// and store by DeleteSelectedMessageForMove, then added to the folder and saved.
        /// </summary>
        public void MoveSelectedMail(TreeNodeExt selectFolderNode = null)
        {
            if (selectFolderNode == null)
            {
                // An empty selection ends the move before any dialog opens.
                if (GetSelectedMailMessages().Count == 0)
                    return;
                // With no user folders, OK opens NewFolderDialog and ends the move; Cancel goes on
                // to the checks below.
                if (MainWindow._MainWindow.folderView._AllCustomFolderNodes._CustomFolderList.Count == 0)
                {
                    if (MessageBox.Show("没有创建用户目录，请创建用户目录！", "SelteRex Desktop Client", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        NewFolderDialog dialog = new NewFolderDialog();
                        dialog.ShowDialog();
                        return;
                    }
                }
                // Moving is refused from "所有" views unless the node is a user folder.
                if (MainWindow._MainWindow.GetSelectedFolder().Contains("所有") &&
                    !MainWindow._MainWindow.GetSelectedFolderNode()._TreeNodeHeader.Name.Contains(
                        "__Custom_Folder_"))
                {
                    MessageBox.Show("不能从这个目录里移动邮件！", "SelteRex Desktop Client", MessageBoxButton.OK,
                        MessageBoxImage.Asterisk);
                    return;
                }

                MoveMailToMailsFolderDialog moveMailToMailsFolderDialog =
                    new MoveMailToMailsFolderDialog();

                bool? showFlag = moveMailToMailsFolderDialog.ShowDialog();

                if (showFlag.Value)
                {
                    string selectedFolder = moveMailToMailsFolderDialog.SelectedFolder;

                    // Picking the folder the list already shows does nothing.
                    if (MainWindow._MainWindow.GetSelectedFolderNode()._TreeNodeHeader.Text ==
                        selectedFolder)
                    {
                        return;
                    }

                    // Taken before DeleteSelectedMessageForMove empties the selection, in reverse
                    // selection order (see GetSelectedMailMessages).
                    SortableBindingList<MailMessage> selectedMailMessages =
                        GetSelectedMailMessages();
                    //add selectmessage to customfolder

                    string tempCurrentNodeName = null;
                    // The source folder name is passed on only when the move starts inside a user
                    // folder; from a mailbox it stays null.
                    if (MainWindow._MainWindow.GetSelectedFolderNode().Name.Contains("__Custom_Folder_"))
                    {
                        tempCurrentNodeName =
                            MainWindow._MainWindow.GetSelectedFolderNode()._TreeNodeHeader.Text;
                    }

                    foreach (
                        CustomFolder nextCustomFolder in
                        MainWindow._MainWindow.folderView._AllCustomFolderNodes._CustomFolderList)
                    {
                        if (nextCustomFolder._CustomFolderInfo._FolderName == selectedFolder)
                        {
                            // The preview is cleared because the message it shows is about to
                            // leave this list.
                            MainWindow._MainWindow.rightSpine._mailMessage = null;
                            MainWindow._MainWindow.rightSpine.mailHtmlEditor.BodyHtml =
                                "<html><body></body></html>";
                            // DeleteSelectedMessageForMove removes the messages from the source
                            // while their Mailbox still names it; then they are added to the
                            // target folder and saved. The source folder name is passed when the
                            // move starts in a user folder.
                            //从源文件和大的feature的缓存里删除
                            DeleteSelectedMessageForMove();
                            nextCustomFolder.AddNewMailMessages(selectedMailMessages, tempCurrentNodeName, true);
                            //add this messages to the CustomFolder's messagestore list
                            nextCustomFolder.SaveMailMessages();
                            break;
                        }

                    }

                    // OperationShowFinished runs whether or not a folder name matched.
                    MainWindow._MainWindow.OperationShowFinished();
                }
            }
            else
            {
                // With a target node given, the empty-selection, no-folder and '所有' checks above
                // are not made; only the same-folder test remains.
                string selectedFolder = selectFolderNode._TreeNodeHeader.Text;
                if (MainWindow._MainWindow.GetSelectedFolderNode()._TreeNodeHeader.Text == selectedFolder)
                {
                    return;
                }

                SortableBindingList<MailMessage> selectedMailMessages = GetSelectedMailMessages();

                string tempCurrentNodeName = null;
                if (MainWindow._MainWindow.GetSelectedFolderNode().Name.Contains("__Custom_Folder_"))
                {
                    tempCurrentNodeName =
                        MainWindow._MainWindow.GetSelectedFolderNode()._TreeNodeHeader.Text;
                }

                foreach (
                    CustomFolder nextCustomFolder in
                    MainWindow._MainWindow.folderView._AllCustomFolderNodes._CustomFolderList)
                {
                    if (nextCustomFolder._CustomFolderInfo._FolderName == selectedFolder)
                    {
                        MainWindow._MainWindow.rightSpine._mailMessage = null;
                        MainWindow._MainWindow.rightSpine.mailHtmlEditor.BodyHtml =
                            "<html><body></body></html>";
                        //从源文件和大的feature的缓存里删除
                        DeleteSelectedMessageForMove();
                        nextCustomFolder.AddNewMailMessages(selectedMailMessages, tempCurrentNodeName, true);
                        //add this messages to the CustomFolder's messagestore list
                        nextCustomFolder.SaveMailMessages();
                        break;
                    }

                }

                MainWindow._MainWindow.OperationShowFinished();
            }
        }

        /// <summary>
        /// Copies the selection into a user folder without removing it from its source. After the
        /// same no-folder prompt as MoveSelectedMail, views whose path contains "All" are refused
        /// unless the node is a user folder. The dialog is then relabelled for copying, and
        /// AllCustomFolderNodes.CopyMessagesToCustomFolder does the work; it also receives the
        /// source folder name when copying from a user folder.
        /// </summary>
        private void copyMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow._MainWindow.folderView._AllCustomFolderNodes._CustomFolderList.Count == 0)
            {
                if (MessageBox.Show("没有创建用户目录，请创建用户目录！", "SelteRex Desktop Client", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                {
                    NewFolderDialog dialog = new NewFolderDialog();
                    dialog.ShowDialog();
                    return;
                }
            }

            if (MainWindow._MainWindow.GetSelectedFolder().Contains("All") &&
                    !MainWindow._MainWindow.GetSelectedFolderNode().Name.Contains(
                        "__Custom_Folder_"))
            {
                MessageBox.Show("不能从这个目录里拷贝邮件！", "SelteRex Desktop Client", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                return;

            }

            MoveMailToMailsFolderDialog moveMailToMailsFolderDialog =
                new MoveMailToMailsFolderDialog();
            moveMailToMailsFolderDialog.Title = "拷贝邮件到指定的用户文件夹";
            moveMailToMailsFolderDialog.lblName.Content = "拷贝邮件到选择的用户文件夹";
            // Cancelling the dialog ends the copy.
            if (moveMailToMailsFolderDialog.ShowDialog().Value)
            {
                string selectedFolder = moveMailToMailsFolderDialog.SelectedFolder;

                if (MainWindow._MainWindow.GetSelectedFolderNode()._TreeNodeHeader.Text ==
                    selectedFolder)
                {
                    return;
                }

                SortableBindingList<MailMessage> selectedMailMessages = GetSelectedMailMessages();
                //复制，就要创建新的，并且复制，包括附件也要复制

                AllCustomFolderNodes allCustomFolderNodes =
                    MainWindow._MainWindow.folderView._AllCustomFolderNodes;

                if (MainWindow._MainWindow.GetSelectedFolderNode().Name.Contains("__Custom_Folder_"))
                {
                    allCustomFolderNodes
                        .CopyMessagesToCustomFolder(selectedMailMessages, selectedFolder,
                            MainWindow._MainWindow.GetSelectedFolderNode()._TreeNodeHeader.Text);
                }
                else
                {
                    allCustomFolderNodes.CopyMessagesToCustomFolder(selectedMailMessages, selectedFolder);
                }


                MainWindow._MainWindow.OperationShowFinished();
            }
        }

        /// <summary>
        /// Saves the message shown in the preview, not the list selection, as an .eml file the user
        /// chooses. The suggested name is the decoded subject with each character that is invalid
        /// in file names replaced by '_': 'Re: a/b' becomes 'Re_ a_b'. The stored .eml is then
        /// located and copied to the chosen path.
        /// </summary>
        private void saveMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MailMessage mail = MainWindow._MainWindow.rightSpine._mailMessage;

            if (mail == null)
            {
                return;
            }

            var saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            var fileName = Codec.RFC2047Decode(mail.Subject);
            var invalid = new string(Path.GetInvalidFileNameChars());

            for (int i = 0; i < invalid.Length; i++)
            {
                var chInvalid = invalid[i];
                fileName = fileName.Replace(chInvalid.ToString(), "_");
            }

            saveFileDialog.FileName = fileName;
            saveFileDialog.Filter = "SelteRex Email Files (eml)|*.eml";
            saveFileDialog.OverwritePrompt = true;
            System.Windows.Forms.DialogResult dr;
            dr = saveFileDialog.ShowDialog();
            if (dr == System.Windows.Forms.DialogResult.OK)
            {
                string path = "";
                TreeNodeExt currentNode = MainWindow._MainWindow.GetSelectedFolderNode();
                // A user folder keeps its .eml files in the folder's own directory; other messages
                // are looked up under the mail message folder, then the account, then the file
                // name made from the id.
                if (currentNode.Name.Contains("__Custom_Folder_"))
                {
                    string folderPath = "";
                    foreach (
                        CustomFolder customFolder in
                        MainWindow._MainWindow.folderView._AllCustomFolderNodes._CustomFolderList)
                    {
                        if (customFolder._CustomFolderInfo._FolderName == currentNode._TreeNodeHeader.Text)
                        {
                            folderPath = customFolder._CustomFolderInfo._FolderPath;
                            break;
                        }
                    }

                    // If no folder name matches, or its directory is missing, path stays empty and
                    // the save ends with the failure message.
                    if (Directory.Exists(folderPath))
                    {
                        path =
                             Path.Combine(folderPath, OneMailboxFacade.ToEmbeddedFileName(mail.Id) + ".eml");
                    }
                }
                else
                {
                    path = MainWindow._MailMessageFolder + "\\" + mail.AccountInfo +
                       "\\" + OneMailboxFacade.ToEmbeddedFileName(mail.Id) + ".eml";
                }


                if (File.Exists(path))
                {
                    // The dialog has already asked about overwriting. The old file is deleted
                    // first because File.Copy without an overwrite argument throws when the target
                    // exists. A file that cannot be deleted ends the save with an error message.
                    if (File.Exists(saveFileDialog.FileName))
                    {
                        try
                        {
                            File.Delete(saveFileDialog.FileName);
                        }
                        catch (System.Exception)
                        {
                            MessageBox.Show("文件已存在，无法保存！", "SelteRex Desktop Client",
                                MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                    }

                    File.Copy(path, saveFileDialog.FileName);
                    MessageBox.Show("邮件保存成功！", "SelteRex Desktop Client",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    MessageBox.Show("邮件保存失败！", "SelteRex Desktop Client",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
        }


        #endregion

        /// <summary>
        /// Copies the selection and returns it reversed: rows selected as A, B, C come back as C,
        /// B, A. Callers take this before removing rows, because removal changes SelectedItems.
        /// </summary>
        public SortableBindingList<MailMessage> GetSelectedMailMessages()
        {
            List<MailMessage> messageList = new List<MailMessage>();
            foreach (MailMessage item in mailListView.SelectedItems)
            {
                messageList.Add(item);
            }

            //need reversed list
            SortableBindingList<MailMessage> reversedList = new SortableBindingList<MailMessage>();

            for (int i = messageList.Count - 1; i >= 0; i--)
            {
                reversedList.Add(messageList[i]);
            }

            return reversedList;
        }


        /// <summary>
        /// Takes the selected messages out of the list and out of their account's store for their
        /// Mailbox value, without touching the server or any file and without saving. A message
        /// whose AccountInfo is not a key in Facade._DicOneMailboxFacade stays in the list. A
        /// message whose Mailbox is none of the five names leaves only the list. The selection is
        /// copied first because removing rows changes it.
        /// </summary>
        public void DeleteSelectedMessageForMove()
        {
            List<MailMessage> messageList = new List<MailMessage>();

            foreach (MailMessage item in mailListView.SelectedItems)
            {
                messageList.Add(item);
            }

            List<MailMessage> oldMessageList = new List<MailMessage>();

            // Walks the copy from its end.
            for (int i = messageList.Count - 1; i >= 0; i--)
            {
                MailMessage message = messageList[i];
                MessageStore deleteStore = null;
                OneMailboxFacade oneFacade = null;
                Facade._DicOneMailboxFacade.TryGetValue(message.AccountInfo, out oneFacade);

                if (oneFacade != null)
                {
                    if (message.Mailbox == "INBOX")
                    {
                        deleteStore = oneFacade.GetMessageStore();
                    }
                    else if (message.Mailbox == "Drafts")
                    {
                        deleteStore = oneFacade.GetMessageStoreDrafts();
                    }
                    else if (message.Mailbox == "Sent")
                    {
                        deleteStore = oneFacade.GetMessageStoreSent();
                    }
                    else if (message.Mailbox == "Trash")
                    {
                        deleteStore = oneFacade.GetMessageStoreDelete();
                    }
                    else if (message.Mailbox == "Junk")
                    {
                        deleteStore = oneFacade.GetMessageStoreJunkEmail();
                    }

                    (mailListView.ItemsSource as IList<MailMessage>).Remove(
                        messageList[i]);

                    if (deleteStore != null)
                    {
                        deleteStore.Messages.Remove(message);

                    }
                }
            }
        }



        /// <summary>
        /// Deletes the selected rows. After guards and a confirmation, the messages are collected
        /// into delMessageList and removed from the list at once. User folders are handled here,
        /// synchronously. Mailbox views start a BackgroundWorker: its DoWork deletes on the server,
        /// and its completion updates the stores and saves, or puts the rows back on error.
        /// </summary>
        public void DeleteSelectedMessage()
        {
            // Returns silently while the facade reports mail work or another delete in progress.
            if (Facade._IsSelteRexMailBusy || Facade._isSelteRexMailDeleteMessage)
            {
                return;
            }

            string path = MainWindow._MainWindow.GetSelectedFolder();

            // Read and unread views are refused.
            if (path.Contains("已读") || path.Contains("未读"))
            {
                MessageBox.Show("不能删除此邮箱文件！", "SelteRex Desktop Client",
                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                IsDeleteingMessages = false;
                return;
            }

            // The server delete needs the network, so this check comes before the confirmation.
            if (NetworkInterface.GetIsNetworkAvailable() == false)
            {
                MessageBox.Show("无网络连接，请检查网络！", "SelteRex Desktop Client",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                IsDeleteingMessages = false;
                return;
            }

            if (mailListView.SelectedItems.Count == 0)
            {
                IsDeleteingMessages = false;
                return;
            }

            if (IsDeleteingMessages)//正在处理删除邮件
            {
                MessageBox.Show("正在处理删除事务,稍后再试......", "SelteRex Desktop Client",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Set before the confirmation; each Cancel below clears it again.
            IsDeleteingMessages = true;

            if (MainWindow._DestroySelectedMessage)
            {
                if (
            MessageBox.Show("确定要销毁邮件吗？", "SelteRex Desktop Client", MessageBoxButton.OKCancel,
                MessageBoxImage.Question) == MessageBoxResult.Cancel)
                {
                    IsDeleteingMessages = false;
                    return;
                }
            }
            else
            {
                if (
                    MessageBox.Show("确定要删除邮件吗？", "SelteRex Desktop Client", MessageBoxButton.OKCancel,
                        MessageBoxImage.Question) == MessageBoxResult.Cancel)
                {
                    IsDeleteingMessages = false;
                    return;
                }
            }

            // Marks a delete as running for Facade until the user-folder branch or
            // Bw_RunWorkerCompleted clears it.
            Facade._isSelteRexMailDeleteMessage = true;

            MainWindow._MainWindow._CurrentSelectFolderNodeName = MainWindow._MainWindow.GetSelectedFolderNode().Name;

            Facade facade = Facade.GetInstance();
            delMessageMailbox = MainWindow._MainWindow.GetSelectedMailbox();
            delMessageFolder = MainWindow._MainWindow.GetSelectedFolder();
            TreeNodeExt currentTreeNodeExt = MainWindow._MainWindow.GetSelectedFolderNode();
            delMailboxString = "";


            // A '所有' view has no single account, so both fields are null and the completion
            // handler looks up each message's account; otherwise the current account and facade
            // are used.
            if (delMessageFolder.Contains("所有"))
            {
                delOneFacade = null;
                delAccount = null;
            }
            else
            {

                delAccount = Facade._CurrentAccountInfo;

                delOneFacade = Facade._CurrentOneFacade;
            }



            delMessageList.Clear();

            delrows = new List<MailMessage>();

            // The selected messages are collected before anything is removed, because removing
            // items from ItemsSource changes SelectedItems and the list could no longer be walked.
            // (Rows out of view have no container: the list virtualizes.)
            foreach (var item in mailListView.SelectedItems)
            {
                delrows.Add(item as MailMessage);
            }


            // Walks backwards so each message is read before it leaves ItemsSource.
            // delMessageList skips duplicates, so a message is queued once even if it appears
            // twice.
            delItemsSource = mailListView.ItemsSource as IList<MailMessage>;
            for (var i = delrows.Count - 1; i >= 0; i--)
            {
                delMailMessage = delrows[i];

                if (!delMessageList.Contains(delMailMessage))
                    delMessageList.Add(delMailMessage);

                (mailListView.ItemsSource as IList<MailMessage>).Remove(
                    delrows[i]);
            }

            // User-folder deletes skip the worker. The folder's DeleteSeletedMessages gets the
            // list and the destroy flag; then the flags are reset, a result message is shown and
            // the folder is reloaded, all before returning.
            if (currentTreeNodeExt._TreeNodeHeader.Name.Contains("__Custom_Folder_"))
            {
                foreach (
                    CustomFolder nextCustomFolder in
                    MainWindow._MainWindow.folderView._AllCustomFolderNodes._CustomFolderList)
                {
                    if (nextCustomFolder._CustomFolderInfo._FolderName ==
                        currentTreeNodeExt._TreeNodeHeader.Text)
                    {
                        if (MainWindow._DestroySelectedMessage)
                        {
                            nextCustomFolder.DeleteSeletedMessages(delMessageList, true);
                        }
                        else
                        {
                            nextCustomFolder.DeleteSeletedMessages(delMessageList, false);
                        }

                        delOneFacade = null;
                        delAccount = null;
                        MainWindow._MainWindow.OperationShowFinished();
                        IsDeleteingMessages = false;
                        if (MainWindow._DestroySelectedMessage)
                        {
                            MessageBox.Show("成功销毁用户目录邮件！", "SelteRex Desktop Client", MessageBoxButton.OK,
                            MessageBoxImage.Asterisk);
                        }
                        else
                        {
                            MessageBox.Show("成功删除用户目录邮件！", "SelteRex Desktop Client", MessageBoxButton.OK,
                                MessageBoxImage.Asterisk);
                        }
                        MainWindow._DestroySelectedMessage = false;
                        MainWindow._MainWindow.LoadCustomFolderMessages(nextCustomFolder
                                ._CustomFolderInfo._FolderName);
                        MainWindow._MainWindow.folderView.FolderView_ReLoad();
                        Facade._isSelteRexMailDeleteMessage = false;

                        return;
                    }
                }

            }
            // DoWork runs on a thread-pool thread. RunWorkerCompleted is raised back on the UI
            // thread because the worker was started from it, so the completion handler may touch
            // controls. An exception in DoWork reaches that handler as e.Error.
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += Bw_DoWork;
            bw.RunWorkerCompleted += Bw_RunWorkerCompleted;
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Removes the local files of each message from the current account's directory: the .eml
        /// and .mlb files named by ToEmbeddedFileName of the id, and a subdirectory with that name
        /// and its files. A failure on any single file or directory is swallowed and the loop goes
        /// on. Directory.Delete is not recursive here, so a subdirectory that still holds folders
        /// stays.
        /// </summary>
        public void DestroySelectedMessages(List<MailMessage> mailMessages)
        {
            // The preview is emptied first so it no longer shows a message whose files are being
            // removed.
            MainWindow._MainWindow.rightSpine._mailMessage = null;
            MainWindow._MainWindow.rightSpine.mailHtmlEditor.BodyHtml = "<html><body></body></html>";
            OneMailboxFacade onefacade = Facade._CurrentOneFacade;
            string folderPath = onefacade._AccountPath;
            string path = "";

            if (Directory.Exists(folderPath))
            {
                foreach (MailMessage mailMessage in mailMessages)
                {
                    try
                    {
                        path = Path.Combine(folderPath, OneMailboxFacade.ToEmbeddedFileName(mailMessage.Id) + ".eml");

                        if (File.Exists(path))
                        {
                            File.Delete(path);
                        }

                        path = Path.Combine(folderPath, OneMailboxFacade.ToEmbeddedFileName(mailMessage.Id) + ".mlb");

                        if (File.Exists(path))
                        {
                            File.Delete(path);
                        }

                    }
                    catch (System.Exception)
                    {

                    }

                    string subFolder = Path.Combine(onefacade._AccountPath, OneMailboxFacade.ToEmbeddedFileName(mailMessage.Id));

                    if (Directory.Exists(subFolder))
                    {
                        DirectoryInfo subFolderdirInfo = new DirectoryInfo(subFolder);
                        FileInfo[] subFile = subFolderdirInfo.GetFiles();

                        foreach (FileInfo nextFile in subFile)
                        {
                            try
                            {
                                nextFile.Delete();
                            }
                            catch (System.Exception)
                            {

                            }
                        }

                        try
                        {
                            Directory.Delete(subFolder);
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same removal as DestroySelectedMessages for one message, using the directory of the
        /// given facade's account rather than the current one.
        /// </summary>
        public void DestroySelectedMessage(MailMessage mailMessage, OneMailboxFacade onefacade)
        {
            MainWindow._MainWindow.rightSpine._mailMessage = null;
            MainWindow._MainWindow.rightSpine.mailHtmlEditor.BodyHtml = "<html><body></body></html>";
            string folderPath = onefacade._AccountPath;
            string path = "";

            try
            {
                path = Path.Combine(folderPath, OneMailboxFacade.ToEmbeddedFileName(mailMessage.Id) + ".eml");
                if (File.Exists(path))
                {
                    File.Delete(path);
                }

                path = Path.Combine(folderPath, OneMailboxFacade.ToEmbeddedFileName(mailMessage.Id) + ".mlb");

                if (File.Exists(path))
                {
                    File.Delete(path);
                }

            }
            catch (System.Exception)
            {

            }



            string subFolder = Path.Combine(onefacade._AccountPath, OneMailboxFacade.ToEmbeddedFileName(mailMessage.Id));

            if (Directory.Exists(subFolder))
            {
                DirectoryInfo subFolderdirInfo = new DirectoryInfo(subFolder);
                FileInfo[] subFile = subFolderdirInfo.GetFiles();

                foreach (FileInfo nextFile in subFile)
                {
                    try
                    {
                        nextFile.Delete();
                    }
                    catch (System.Exception)
                    {

                    }
                }

                try
                {
                    Directory.Delete(subFolder);
                }
                catch (System.Exception)
                {


                }
            }
        }

        /// <summary>
        /// Finishes a mailbox delete on the UI thread. On error the rows return to the list.
        /// Otherwise each message is removed from its account store and from the all-mailbox store
        /// for the folder named in delMessageFolder, and the account's mailbox is saved. Unless the
        /// folder is Trash or the delete is a destroy, the message is then added to both Trash
        /// stores; a destroy also removes its files.
        /// </summary>
        private void Bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                // The server kept the messages: they go back into the list they left, and no
                // store is changed or saved.
                foreach (MailMessage mailMessage in delMessageList)
                {
                    delItemsSource.Add(mailMessage);
                }
                delOneFacade = null;
                delAccount = null;
                MainWindow._MainWindow.OperationShowFinished();
                IsDeleteingMessages = false;
                MainWindow._DestroySelectedMessage = false;
                Facade._isSelteRexMailDeleteMessage = false;
                MessageBox.Show("删除邮件失败：" + e.Error.Message, "SelteRex Desktop Client", MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return;
            }

            bool isTrash = false;

            MessageStore store = null;
            MessageStore allStore = null;
            Facade facade = Facade.GetInstance();
            OneMailboxFacade onefacade = null;
            AccountSettings.AccountInfo currentaccount = null;

            // No account was captured ('所有' view), so the account facade is looked up for each
            // message by matching its AccountInfo with an account's address.
            if (delAccount == null)
            {
                foreach (MailMessage mailMessage in delMessageList)
                {
                    foreach (KeyValuePair<string, OneMailboxFacade> pair in Facade._DicOneMailboxFacade)
                    {
                        if (mailMessage.AccountInfo == pair.Value._AccountInfo.EmailAddress)
                        {
                            onefacade = pair.Value;
                            currentaccount = pair.Value._AccountInfo;
                            break;
                        }
                    }



                    // Keywords are tested in this order; the first match picks the stores and the
                    // mailbox name that is saved.
                    if (delMessageFolder.Contains("收件箱"))
                    {
                        store = onefacade.GetMessageStore();

                        allStore = Facade._AllMailboxFacade.GetMessageStore();

                        store.Messages.Remove(mailMessage);
                        allStore.Messages.Remove(mailMessage);
                        facade.SaveMailMessages("INBOX", store.Messages, currentaccount);
                    }
                    else if (delMessageFolder.Contains("发送"))
                    {
                        store = onefacade.GetMessageStoreSent();

                        allStore = Facade._AllMailboxFacade.GetMessageStoreSent();

                        store.Messages.Remove(mailMessage);
                        allStore.Messages.Remove(mailMessage);
                        facade.SaveMailMessages("Sent", store.Messages, currentaccount);
                    }
                    else if (delMessageFolder.Contains("删除"))
                    {
                        store = onefacade.GetMessageStoreDelete();

                        allStore = Facade._AllMailboxFacade.GetMessageStoreDelete();

                        store.Messages.Remove(mailMessage);
                        allStore.Messages.Remove(mailMessage);
                        facade.SaveMailMessages("Trash", store.Messages, currentaccount);
                        // Once set, isTrash stays true for later messages as well; all the
                        // messages come from the one folder.
                        isTrash = true;
                    }
                    else if (delMessageFolder.Contains("垃圾"))
                    {
                        store = onefacade.GetMessageStoreJunkEmail();
                        allStore = Facade._AllMailboxFacade.GetMessageStoreJunkEmail();
                        store.Messages.Remove(mailMessage);
                        allStore.Messages.Remove(mailMessage);
                        facade.SaveMailMessages("Junk", store.Messages, currentaccount);

                    }
                    else if (delMessageFolder.Contains("草稿"))
                    {
                        store = onefacade.GetMessageStoreDrafts();
                        allStore = Facade._AllMailboxFacade.GetMessageStoreDrafts();
                        store.Messages.Remove(mailMessage);
                        allStore.Messages.Remove(mailMessage);
                        facade.SaveMailMessages("Drafts", store.Messages, currentaccount);

                    }


                    // Messages deleted from any folder other than Trash are moved into the Trash
                    // store of their account and of the all-mailbox facade. Messages already in
                    // Trash, or destroyed, are only removed.
                    if (!isTrash && !MainWindow._DestroySelectedMessage)
                    {


                        mailMessage.Mailbox = "Trash";
                        // BaseIndex is one past the current Trash count: with 4 messages in the
                        // account's Trash it becomes 5. The all-mailbox assignment below
                        // overwrites it, so with 10 messages there it ends at 11.
                        mailMessage.BaseIndex = onefacade.GetMessageStoreDelete().Messages.Count +
                                                1;
                        onefacade.GetMessageStoreDelete().Messages.Add(mailMessage);
                        // The account's Trash and the all-mailbox Trash are each saved after every
                        // message is added.
                        facade.SaveMailMessages("Trash",
                            onefacade.GetMessageStoreDelete().Messages, currentaccount);

                        mailMessage.BaseIndex = Facade._AllMailboxFacade.GetMessageStoreDelete().Messages.Count + 1;
                        Facade._AllMailboxFacade.GetMessageStoreDelete().Messages.Add(mailMessage);
                        Facade._AllMailboxFacade.SaveAllMailMessages("Trash",
                            Facade._AllMailboxFacade.GetMessageStoreDelete().Messages);
                    }



                    if (MainWindow._DestroySelectedMessage)
                    {
                        // A destroy removes this message's files from its own account's directory.
                        DestroySelectedMessage(mailMessage, onefacade);
                    }
                }
            }
            else
            {
                // Single-account delete: the captured facade's store for the folder loses each
                // message, and the mailbox is saved after each removal.
                if (delMessageFolder.Contains("收件箱"))
                {
                    store = delOneFacade.GetMessageStore();

                    allStore = Facade._AllMailboxFacade.GetMessageStore();

                    foreach (MailMessage item in delMessageList)
                    {
                        store.Messages.Remove(item);
                        allStore.Messages.Remove(item);
                        facade.SaveMailMessages("INBOX", store.Messages, delAccount);
                    }
                }
                else if (delMessageFolder.Contains("发送"))
                {
                    store = delOneFacade.GetMessageStoreSent();

                    allStore = Facade._AllMailboxFacade.GetMessageStoreSent();

                    foreach (MailMessage mailMessage in delMessageList)
                    {
                        store.Messages.Remove(mailMessage);
                        allStore.Messages.Remove(mailMessage);

                        facade.SaveMailMessages("Sent", store.Messages, delAccount);
                    }
                }
                else if (delMessageFolder.Contains("删除"))
                {
                    store = delOneFacade.GetMessageStoreDelete();

                    allStore = Facade._AllMailboxFacade.GetMessageStoreDelete();

                    foreach (MailMessage mailMessage in delMessageList)
                    {
                        store.Messages.Remove(mailMessage);
                        allStore.Messages.Remove(mailMessage);

                        facade.SaveMailMessages("Trash", store.Messages, delAccount);
                    }

                    isTrash = true;
                }
                else if (delMessageFolder.Contains("垃圾"))
                {
                    store = delOneFacade.GetMessageStoreJunkEmail();

                    allStore = Facade._AllMailboxFacade.GetMessageStoreJunkEmail();

                    foreach (MailMessage mailMessage in delMessageList)
                    {
                        store.Messages.Remove(mailMessage);
                        allStore.Messages.Remove(mailMessage);

                        facade.SaveMailMessages("Junk", store.Messages, delAccount);
                    }
                }
                else if (delMessageFolder.Contains("草稿"))
                {
                    store = delOneFacade.GetMessageStoreDrafts();

                    allStore = Facade._AllMailboxFacade.GetMessageStoreDrafts();

                    foreach (MailMessage mailMessage in delMessageList)
                    {
                        store.Messages.Remove(mailMessage);
                        allStore.Messages.Remove(mailMessage);

                        facade.SaveMailMessages("Drafts", store.Messages, delAccount);
                    }
                }

                // Moves all messages into the account and all-mailbox Trash stores with the same
                // BaseIndex steps as above, then saves the account's Trash once.
                if (!isTrash && !MainWindow._DestroySelectedMessage)
                {
                    foreach (MailMessage mailMessage in delMessageList)
                    {
                        mailMessage.Mailbox = "Trash";
                        mailMessage.BaseIndex = delOneFacade.GetMessageStoreDelete().Messages.Count + 1;
                        delOneFacade.GetMessageStoreDelete().Messages.Add(mailMessage);

                        mailMessage.BaseIndex = Facade._AllMailboxFacade.GetMessageStoreDelete().Messages.Count + 1;
                        Facade._AllMailboxFacade.GetMessageStoreDelete().Messages.Add(mailMessage);

                    }
                    facade.SaveMailMessages("Trash", delOneFacade.GetMessageStoreDelete().Messages,
                   delAccount);
                }


                if (MainWindow._DestroySelectedMessage)
                {
                    // DestroySelectedMessages uses the directory of Facade._CurrentOneFacade;
                    // delOneFacade was taken from it when the delete started.
                    DestroySelectedMessages(delMessageList);
                }
            }

            // Common end of a successful delete: clears the captured account, releases the guards
            // and static flags, and reports a destroy or a delete.
            delOneFacade = null;
            delAccount = null;
            MainWindow._MainWindow.OperationShowFinished();
            IsDeleteingMessages = false;
            if (MainWindow._DestroySelectedMessage)
            {
                MessageBox.Show("成功销毁邮件！", "SelteRex Desktop Client", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
            }
            else
            {
                MessageBox.Show("成功删除邮件！", "SelteRex Desktop Client", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
            }
            MainWindow._DestroySelectedMessage = false;
            facade._isSaveingMailMessage = false;
            Facade._isSelteRexMailDeleteMessage = false;



        }

        /// <summary>
        /// Runs on the worker thread and reads only the fields DeleteSelectedMessage filled before
        /// starting it; an exception here ends the delete through e.Error.
        /// </summary>
        private void Bw_DoWork(object sender, DoWorkEventArgs e)
        {
            Facade.GetInstance().DeleteMessage(delMessageList, delMessageFolder, delAccount);
        }

        /// <summary>
        /// Narrows the list to the messages FindSettings.IsMessageFiltered does not exclude for the
        /// account. It starts from the current rows, not the store, so filtering twice narrows
        /// further; a Load call restores the full store.
        /// </summary>
        public void FilterMessages(FindSettings findSettings, AccountSettings.AccountInfo accountInfo)
        {
            List<MailMessage> oldMessageList = new List<MailMessage>();

            foreach (MailMessage mail in mailListView.Items)
            {
                oldMessageList.Add(mail);
            }

            List<MailMessage> newMessageList = new List<MailMessage>();


            foreach (MailMessage mailMessage in oldMessageList)
            {
                // Keeps the messages that pass the criteria and binds the list to that copy; the
                // store itself is left unchanged.
                if (!findSettings.IsMessageFiltered(mailMessage, accountInfo))
                {

                    newMessageList.Add(mailMessage);
                }
            }

            mailListView.ItemsSource = null;

            mailListView.Items.Clear();
            mailListView.ItemsSource = newMessageList;

            mailListView.InvalidateVisual();


        }

        /// <summary>
        /// Empties the current account's selected mailbox on the server, on disk and in its store.
        /// It returns silently without network, and refuses user folders and '所有', '已读', '未读' or
        /// account ('@') nodes. For POP3 accounts it returns in the 删除, 发送, 垃圾 and 草稿 branches. On
        /// a server error the rows are rebound and nothing local is removed.
        /// </summary>
        public void DeleteAllMessages()
        {
            if (NetworkInterface.GetIsNetworkAvailable() == false)
            {
                return;
            }

            MainWindow._MainWindow._CurrentSelectFolderNodeName = MainWindow._MainWindow.GetSelectedFolderNode()._TreeNodeHeader.Name;

            Facade facade = Facade.GetInstance();

            delMessageMailbox = MainWindow._MainWindow.GetSelectedMailbox();
            string path = MainWindow._MainWindow.GetSelectedFolder();
            delMailboxString = "";

            TreeNodeExt treeNodeExt = MainWindow._MainWindow.GetSelectedFolderNode();

            MessageStore messageStore = null;

            if (treeNodeExt.Name.Contains("__Custom_Folder_")
                || path.Contains("所有") || path.Contains("已读") ||
                path.Contains("未读") || path.Contains("@"))
            {
                MessageBox.Show("无法清除此邮箱！", "SelteRex Desktop Client",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // Only an account's own mailbox gets here; user folders have no current account.
            Facade._CurrentOneFacade.ConnectMailServer();

            // The store is picked from the mailbox name. A name matching none of the keywords
            // leaves messageStore null, so the server and file deletes still run but no store is
            // cleared.
            if (delMessageMailbox.Contains("收件箱"))
            {
                messageStore = Facade._CurrentOneFacade.GetMessageStore();
            }
            else if (delMessageMailbox.Contains("删除"))
            {
                messageStore = Facade._CurrentOneFacade.GetMessageStoreDelete();

                if (Facade._CurrentAccountInfo.MailAccountType ==
                             AccountType.POP3)
                {
                    return;
                }
            }
            else if (delMessageMailbox.Contains("发送"))
            {
                messageStore = Facade._CurrentOneFacade.GetMessageStoreSent();

                if (Facade._CurrentAccountInfo.MailAccountType ==
                             AccountType.POP3)
                {
                    return;
                }
            }
            else if (delMessageMailbox.Contains("垃圾"))
            {
                messageStore = Facade._CurrentOneFacade.GetMessageStoreJunkEmail();

                if (Facade._CurrentAccountInfo.MailAccountType ==
                             AccountType.POP3)
                {
                    return;
                }
            }
            else if (delMessageMailbox.Contains("草稿"))
            {
                messageStore = Facade._CurrentOneFacade.GetMessageStoreDrafts();

                if (Facade._CurrentAccountInfo.MailAccountType ==
                             AccountType.POP3)
                {
                    return;
                }
            }

            List<MailMessage> messageList = new List<MailMessage>();

            // Copy of the rows, taken before unbinding; it is used for the server delete, the file
            // delete and the rebind on failure.
            foreach (MailMessage item in mailListView.Items)
            {
                messageList.Add(item);
            }

            mailListView.ItemsSource = null;

            mailListView.Items.Clear();

            // Order: delete on the server, then delete local files, then empty the store and save.
            // When the server keeps the mail, it stays here too.
            try
            {
                facade.DeleteMessage(messageList, path, Facade._CurrentAccountInfo);
            }
            catch (Exception error)
            {
                mailListView.ItemsSource = messageList;
                MessageBox.Show("清除邮箱失败：" + error.Message, "SelteRex Desktop Client",
                   MessageBoxButton.OK, MessageBoxImage.Error);
                MainWindow._MainWindow.OperationShowFinished();
                return;
            }

            // Files are removed only after the server accepted the delete; then the store is
            // emptied and the whole account is saved.
            DestroySelectedMessages(messageList);

            if (messageStore != null)
            {
                messageStore.Messages.Clear();
            }



            Facade._CurrentOneFacade.SaveAllMailMessages();

            MessageBox.Show("已经清除 " + Facade._CurrentAccountInfo.EmailAddress + " 的 " + path + "邮箱！", "SelteRex Desktop Client",
               MessageBoxButton.OK, MessageBoxImage.Asterisk);

            MainWindow._MainWindow.OperationShowFinished();
            Facade._CurrentOneFacade.DisconnectMailServer();
        }

        #region Tool Bar

        /// <summary>
        /// The focus handlers record the list in MainWindow as the last control to lose or to gain
        /// focus.
        /// </summary>
        private void mailListView_LostFocus(object sender, RoutedEventArgs e)
        {
            MainWindow._MainWindow._LastLostFocuseControl = MainWindow.FOCUSE_CONTROL.MailList;
        }

        private void mailListView_GotFocus(object sender, RoutedEventArgs e)
        {
            MainWindow._MainWindow._LastGotFocuseControl = MainWindow.FOCUSE_CONTROL.MailList;
        }

        private void printMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MainWindow._MainWindow.btnPrint_Click(sender, e);
        }

        #endregion
    }
}
