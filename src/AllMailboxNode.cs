/*
 * Builds the all-mailboxes branch of the folder tree and adds it to the FolderView's tree: one
 * bold root node with seven child nodes for the combined inbox, drafts, read, unread, sent,
 * deleted and junk views. Each child header carries a Name, icons for its normal and selected
 * states, a counter colour and the node type AllMailBox, while the root is typed AllMailBoxRoot.
 * The count properties hold the total for each view and ask the FolderView to redraw when a value
 * changes.
 */
namespace SelteRex.DesktopClient.WPF
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Controls;

    public class AllMailboxNode
    {
        public static AllMailboxNode _Instance;
        /// <summary>
        /// These fields are static, so each new instance overwrites the settings and facade that
        /// all instances share.
        /// </summary>
        public static AccountSettings _AccountSettings;

        public static AllMailboxFacade _AllMailboxFacade;

        /// <summary>
        /// The count setters call InvalidateVisual on this view, so it must be set before any count
        /// is assigned.
        /// </summary>
        public FolderView _FolderView;
        public TreeView _FolderTreeView;

        /// <summary>
        /// Root of the branch; the seven view nodes declared below become its children.
        /// </summary>
        public TreeNodeExt MailboxHome;
        //邮箱全家桶
        public TreeNodeExt Inbox;
        public TreeNodeExt SentItems;
        public TreeNodeExt DeletedItems;

        public TreeNodeExt Read;
        public TreeNodeExt Unread;
        public TreeNodeExt JunkEmail;
        public TreeNodeExt Drafts;
        

        /// <summary>
        /// The backing fields start at zero and change only through their matching properties.
        /// </summary>
        private int _deletedCount = 0;
        private int _unreadCount = 0;
        private int _draftsCount = 0;
        private int _sentsCount = 0;
        private int _junksCount = 0;

        public MessageStore _store;

        /// <summary>
        /// Links the nodes into the given FolderView; ftv must be non-null because its
        /// folderTreeView is read at once. The children are added to the root before the root is
        /// added to the tree, and the root is expanded last so its seven children are shown from
        /// the start.
        /// </summary>
        public AllMailboxNode(FolderView ftv, AccountSettings accountSettings, AllMailboxFacade facade)
        {
            _AccountSettings = accountSettings;
            _AllMailboxFacade = facade;
            _FolderView = ftv;
            _FolderTreeView = ftv.folderTreeView;

            TreeNodeHeader th = new TreeNodeHeader();
            th.Name = "AllMailboxHome";
            th.Text = "所有邮箱";
            th.ToolTipText = "所有收信邮箱";
            th.IsTextBold = true;
            // The root gets its own type because all seven children share AllMailBox and differ
            // only by Name.
            th._TreeNodeType = TREE_NODE_TYPE.AllMailBoxRoot;
            MailboxHome = new TreeNodeExt(th);


            //所有收件箱家族
            TreeNodeHeader th_inbox = new TreeNodeHeader();
            th_inbox.Name = "AllInbox";
            th_inbox.Text = "所有收件箱";
            th_inbox.Icon.Source = new BitmapImage(new Uri("/Resources/TreeViewIcons/Inbox_48_0000.png", UriKind.Relative));
            th_inbox.IconSelected.Source = new BitmapImage(new Uri("/Resources/TreeViewIcons/Inbox_48_0000.png", UriKind.Relative));
            th_inbox.ToolTipText = "所有收信邮箱";
            th_inbox.CounterTextColor = Colors.Red;
            th_inbox._TreeNodeType = TREE_NODE_TYPE.AllMailBox;
            Inbox = new TreeNodeExt(th_inbox);
            //所有草稿箱
            TreeNodeHeader th_drafts = new TreeNodeHeader();
            th_drafts.Name = "AllDrafts";
            th_drafts.Text = "所有草稿箱";
            th_drafts.Icon.Source = new BitmapImage(new Uri("/Resources/TreeViewIcons/OutlookToday.png", UriKind.Relative));
            th_drafts.IconSelected.Source = new BitmapImage(new Uri("/Resources/TreeViewIcons/OutlookToday.png", UriKind.Relative));
            th_drafts.ToolTipText = "所有草稿邮件";
            th_drafts.CounterTextColor = Colors.Purple;
            th_drafts._TreeNodeType = TREE_NODE_TYPE.AllMailBox;
            Drafts = new TreeNodeExt(th_drafts);

            //已读邮件
            TreeNodeHeader th_read = new TreeNodeHeader();
            th_read.Name = "AllRead";
            th_read.Text = "所有已读邮件";
            th_read.Icon.Source = new BitmapImage(new Uri("/Resources/TreeViewIcons/Inbox_32_01.png", UriKind.Relative));
            th_read.IconSelected.Source = new BitmapImage(new Uri("/Resources/TreeViewIcons/Inbox_32_01.png", UriKind.Relative));
            th_read.ToolTipText = "所有已读邮件";
            th_read.CounterTextColor = Colors.DarkBlue;
            th_read._TreeNodeType = TREE_NODE_TYPE.AllMailBox;
            Read = new TreeNodeExt(th_read);

            //未读邮件
            TreeNodeHeader th_unRead = new TreeNodeHeader();
            th_unRead.Name = "AllUnread";
            th_unRead.Text = "所有未读邮件";
            th_unRead.Icon.Source = new BitmapImage(new Uri("/Resources/TreeViewIcons/Unread_48_01.png", UriKind.Relative));
            th_unRead.IconSelected.Source = new BitmapImage(new Uri("/Resources/TreeViewIcons/Unread_48_01.png", UriKind.Relative));
            th_unRead.ToolTipText = "所有未读邮件";
            th_unRead.CounterTextColor = Colors.Orange;
            th_unRead._TreeNodeType = TREE_NODE_TYPE.AllMailBox;
            Unread = new TreeNodeExt(th_unRead);

            //发送邮箱
            TreeNodeHeader th_sent = new TreeNodeHeader();
            th_sent.Name = "AllSentItems";
            th_sent.Text = "所有已发送邮件";
            th_sent.Icon.Source = new BitmapImage(new Uri("/Resources/TreeViewIcons/Sent_48.png", UriKind.Relative));
            th_sent.IconSelected.Source = new BitmapImage(new Uri("/Resources/TreeViewIcons/Sent_48.png", UriKind.Relative));
            th_sent.ToolTipText = "所有已发送邮件";
            th_sent.CounterTextColor = Colors.Green;
            th_sent._TreeNodeType = TREE_NODE_TYPE.AllMailBox;
            SentItems = new TreeNodeExt(th_sent);

            //删除邮箱
            TreeNodeHeader th_del = new TreeNodeHeader();
            th_del.Name = "AllDeletedItems";
            th_del.Text = "所有已删除邮件";
            th_del.Icon.Source = new BitmapImage(new Uri("/Resources/TreeViewIcons/Recycle_Bin_empty_32.png", UriKind.Relative));
            // The deleted node is the only one whose selected icon differs from its normal icon:
            // an empty bin normally and a full bin when selected.
            th_del.IconSelected.Source = new BitmapImage(new Uri("/Resources/TreeViewIcons/Recycle_Bin_Full_32.png", UriKind.Relative));
            th_del.ToolTipText = "所有已删除邮件";
            th_del.CounterTextColor = Colors.Black;
            th_del._TreeNodeType = TREE_NODE_TYPE.AllMailBox;
            DeletedItems = new TreeNodeExt(th_del);

            //垃圾邮件家族
            TreeNodeHeader th_junkEmail = new TreeNodeHeader();
            th_junkEmail.Name = "AllJunkE_mail";
            th_junkEmail.Text = "所有垃圾邮件";
            th_junkEmail.Icon.Source = new BitmapImage(new Uri("/Resources/TreeViewIcons/JunkEmail_32.png", UriKind.Relative));
            th_junkEmail.IconSelected.Source = new BitmapImage(new Uri("/Resources/TreeViewIcons/JunkEmail_32.png", UriKind.Relative));
            th_junkEmail.ToolTipText = "所有垃圾邮件";
            th_junkEmail.CounterTextColor = Colors.Brown;
            th_junkEmail._TreeNodeType = TREE_NODE_TYPE.AllMailBox;
            JunkEmail = new TreeNodeExt(th_junkEmail);


            // The order of these calls sets the display order (Inbox, Drafts, Read, Unread, Sent,
            // Deleted, Junk), which differs from the order the fields are declared in.
            this.MailboxHome.Items.Add(this.Inbox);
            this.MailboxHome.Items.Add(this.Drafts);
            this.MailboxHome.Items.Add(this.Read);
            this.MailboxHome.Items.Add(this.Unread);
            this.MailboxHome.Items.Add(this.SentItems);
            this.MailboxHome.Items.Add(this.DeletedItems);
            this.MailboxHome.Items.Add(this.JunkEmail);

            // The root is appended after any nodes already in the tree, so where the branch
            // appears depends on when this constructor runs.
            this._FolderTreeView.Items.Add(this.MailboxHome);

            this.MailboxHome.IsExpanded = true;

        }


        /// <summary>
        /// 所有未读邮件
        /// </summary>
        public int UnreadCount
        {
            get
            {
                return this._unreadCount;
            }
            set
            {
                // Only a real change triggers a redraw; assigning the same value again does
                // nothing. The setter stores the number and invalidates the FolderView, but calls
                // SetCounter on no node header.
                if (value != this._unreadCount)
                {
                    this._unreadCount = value;
                    this._FolderView.InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// 所有草稿邮件
        /// </summary>
        public int DraftsCount
        {
            get
            {
                return this._draftsCount;
            }
            set
            {
                // Same change check and redraw as UnreadCount, applied to the drafts total.
                if (value != this._draftsCount)
                {
                    this._draftsCount = value;
                    this._FolderView.InvalidateVisual();
                }
            }
        }
        /// <summary>
        /// 所有垃圾邮件
        /// </summary>
        public int JunksCount
        {
            get
            {
                return this._junksCount;
            }
            set
            {
                // Same change check and redraw as UnreadCount, applied to the junk total.
                if (value != this._junksCount)
                {
                    this._junksCount = value;
                    this._FolderView.InvalidateVisual();
                }
            }
        }
        /// <summary>
        /// 所有已发送邮件
        /// </summary>
        public int SentsCount
        {
            get
            {
                return this._sentsCount;
            }
            set
            {
                // Same change check and redraw as UnreadCount, applied to the sent total.
                if (value != this._sentsCount)
                {
                    this._sentsCount = value;
                    this._FolderView.InvalidateVisual();
                }
            }
        }
        /// <summary>
        /// 所有已删除邮件
        /// </summary>
        public int DeletedCount
        {
            get
            {
                return this._deletedCount;
            }
            set
            {
                // Same change check and redraw as UnreadCount, applied to the deleted total.
                if (value != this._deletedCount)
                {
                    this._deletedCount = value;
                    this._FolderView.InvalidateVisual();
                }
            }
        }


    }//class AllMailboxNode
}
