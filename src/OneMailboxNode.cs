using SelteRex.DesktopClient.WPF;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Windows;
using System.Windows.Controls;
using static SelteRex.DesktopClient.WPF.AccountSettings;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// Builds one account's branch of the folder tree: a bold home node with seven child folders,
    /// attached to the tree view as soon as the constructor runs.
    /// </summary>
    public class OneMailboxNode
    {
        public AccountInfo _AccountInfo;
        public OneMailboxFacade _OneMailboxFacade;
        public FolderView _FolderView;
        public TreeView _FolderTreeView;
        public TreeNodeExt MailboxHome;
        public TreeNodeExt Inbox;
        public TreeNodeExt SentItems;
        public TreeNodeExt DeletedItems;
        public TreeNodeExt Read;
        public TreeNodeExt Unread;
        public TreeNodeExt JunkEmail;
        public TreeNodeExt Drafts;
        public MessageStore _store;

        private int _deletedCount;
        private int _unreadCount;
        private int _draftsCount;
        private int _sentsCount;
        private int _junksCount;

        public OneMailboxNode(FolderView fv, AccountInfo account, OneMailboxFacade facade)
        {
            _AccountInfo = account;
            _OneMailboxFacade = facade;
            _FolderView = fv;
            _FolderTreeView = fv.folderTreeView;

            #region HomeTreeNode
            TreeNodeHeader tnHome = new TreeNodeHeader();
            tnHome.Name = "MailboxHome_" + account.EmailAddress.Replace("@", "_").Replace(".", "_");
            tnHome.AccountString = account.EmailAddress;
            tnHome.Text = "\"" + account.UserName + "\" " + account.EmailAddress;
            // Reference comparison with the default account, so the " (*)" mark appears only when
            // the facade returns this same AccountInfo instance.
            if (_AccountInfo == Facade.GetInstance().GetDefaultAccountInfo())
            {
                tnHome.Text += " (*)";
            }
            // Any account type other than IMAP is labelled POP3.
            if (_AccountInfo.MailAccountType == AccountType.IMAP)
            {
                tnHome.Text += " (IMAP)";
            }
            else
            {
                tnHome.Text += " (POP3)";
            }
            tnHome.Tag = account;
            if (_AccountInfo == Facade.GetInstance().GetDefaultAccountInfo())
            {
                // The tooltip marks the default mailbox with the same reference test used for the
                // " (*)" suffix.
                tnHome.ToolTipText = "\"" + account.UserName + "\" <" + account.EmailAddress + "> (默认邮箱)";
            }
            else
            {
                tnHome.ToolTipText = "\"" + account.UserName + "\" <" + account.EmailAddress + ">";
            }
            tnHome.IsTextBold = true;
            tnHome._TreeNodeType = TREE_NODE_TYPE.MailAccount;
            MailboxHome = new TreeNodeExt(tnHome);
            #endregion

            #region Inbox
            TreeNodeHeader tnInbox = new TreeNodeHeader();
            tnInbox.Name = "Inbox_" + account.EmailAddress.Replace("@", "_").Replace(".", "_");
            tnInbox.AccountString = account.EmailAddress;
            tnInbox.Text = "收件箱";
            tnInbox.Tag = account;
            // Icon and selected icon come from relative pack resources; a missing image file shows
            // up only when the node is built.
            tnInbox.Icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/TreeViewIcons/Inbox_48_0000.png", UriKind.Relative));
            tnInbox.IconSelected.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/TreeViewIcons/Inbox_48_0000.png", UriKind.Relative));
            tnInbox.ToolTipText = "\"" + account.UserName + "\" <" + account.EmailAddress + "> 的收信邮箱";
            tnInbox._TreeNodeType = TREE_NODE_TYPE.MailBox;
            // Each folder gets its own counter colour, so counts for different folders can be told
            // apart in the tree.
            tnInbox.CounterTextColor = System.Windows.Media.Colors.Red;
            Inbox = new TreeNodeExt(tnInbox);
            #endregion

            #region Drafts
            TreeNodeHeader tnDrafts = new TreeNodeHeader();
            tnDrafts.Name = "Drafts_" + account.EmailAddress.Replace("@", "_").Replace(".", "_");
            tnDrafts.AccountString = account.EmailAddress;
            tnDrafts.Text = "草稿箱";
            tnDrafts.Tag = account;
            tnDrafts.Icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/TreeViewIcons/OutlookToday.png", UriKind.Relative));
            tnDrafts.IconSelected.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/TreeViewIcons/OutlookToday.png", UriKind.Relative));
            tnDrafts.ToolTipText = "\"" + account.UserName + "\" <" + account.EmailAddress + "> 的草稿邮件";
            tnDrafts._TreeNodeType = TREE_NODE_TYPE.MailBox;
            tnDrafts.CounterTextColor = System.Windows.Media.Colors.Purple;
            Drafts = new TreeNodeExt(tnDrafts);
            #endregion

            #region Read
            TreeNodeHeader tnRead = new TreeNodeHeader();
            tnRead.Name = "Read_" + account.EmailAddress.Replace("@", "_").Replace(".", "_");
            tnRead.AccountString = account.EmailAddress;
            tnRead.Text = "已读";
            tnRead.Tag = account;
            tnRead.Icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/TreeViewIcons/Inbox_32_01.png", UriKind.Relative));
            tnRead.IconSelected.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/TreeViewIcons/Inbox_32_01.png", UriKind.Relative));
            tnRead.ToolTipText = "\"" + account.UserName + "\" <" + account.EmailAddress + "> 的已读邮件";
            tnRead._TreeNodeType = TREE_NODE_TYPE.MailBox;
            tnRead.CounterTextColor = System.Windows.Media.Colors.DarkBlue;
            Read = new TreeNodeExt(tnRead);
            #endregion

            #region Unread
            TreeNodeHeader tnUnread = new TreeNodeHeader();
            tnUnread.Name = "Unread_" + account.EmailAddress.Replace("@", "_").Replace(".", "_");
            tnUnread.AccountString = account.EmailAddress;
            tnUnread.Text = "未读";
            tnUnread.Tag = account;
            tnUnread.Icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/TreeViewIcons/Unread_48_01.png", UriKind.Relative));
            tnUnread.IconSelected.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/TreeViewIcons/Unread_48_01.png", UriKind.Relative));
            tnUnread.ToolTipText = "\"" + account.UserName + "\" <" + account.EmailAddress + "> 的未读邮件";
            tnUnread._TreeNodeType = TREE_NODE_TYPE.MailBox;
            tnUnread.CounterTextColor = System.Windows.Media.Colors.Orange;
            Unread = new TreeNodeExt(tnUnread);
            #endregion

            #region SentItems
            TreeNodeHeader tnSends = new TreeNodeHeader();
            tnSends.Name = "Sent_Items_" + account.EmailAddress.Replace("@", "_").Replace(".", "_");
            tnSends.AccountString = account.EmailAddress;
            tnSends.Text = "已发送";
            tnSends.Tag = account;
            tnSends.Icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/TreeViewIcons/Sent_48.png", UriKind.Relative));
            tnSends.IconSelected.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/TreeViewIcons/Sent_48.png", UriKind.Relative));
            tnSends.ToolTipText = "\"" + account.UserName + "\" <" + account.EmailAddress + "> 的发送邮件";
            tnSends._TreeNodeType = TREE_NODE_TYPE.MailBox;
            tnSends.CounterTextColor = System.Windows.Media.Colors.Green;
            SentItems = new TreeNodeExt(tnSends);
            #endregion

            #region Deleted
            TreeNodeHeader tnDeleted = new TreeNodeHeader();
            tnDeleted.Name = "Deleted_Items_" + account.EmailAddress.Replace("@", "_").Replace(".", "_");
            tnDeleted.AccountString = account.EmailAddress;
            tnDeleted.Text = "已删除";
            tnDeleted.Tag = account;
            // Deleted items is the only folder whose selected icon differs from its normal one
            // (empty versus full bin).
            tnDeleted.Icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/TreeViewIcons/Recycle_Bin_empty_32.png", UriKind.Relative));
            tnDeleted.IconSelected.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/TreeViewIcons/Recycle_Bin_Full_32.png", UriKind.Relative));
            tnDeleted.ToolTipText = "\"" + account.UserName + "\" <" + account.EmailAddress + "> 的删除邮件";
            tnDeleted._TreeNodeType = TREE_NODE_TYPE.MailBox;
            tnDeleted.CounterTextColor = System.Windows.Media.Colors.Black;
            DeletedItems = new TreeNodeExt(tnDeleted);
            #endregion

            #region JunkE-mail
            TreeNodeHeader tnJunk = new TreeNodeHeader();
            tnJunk.Name = "Junk_E_mail_" + account.EmailAddress.Replace("@", "_").Replace(".", "_");
            tnJunk.AccountString = account.EmailAddress;
            tnJunk.Text = "垃圾箱";
            tnJunk.Tag = account;
            tnJunk.Icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/TreeViewIcons/JunkEmail_32.png", UriKind.Relative));
            tnJunk.IconSelected.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/TreeViewIcons/JunkEmail_32.png", UriKind.Relative));
            tnJunk.ToolTipText = "\"" + account.UserName + "\" <" + account.EmailAddress + "> 的垃圾邮件";
            tnJunk._TreeNodeType = TREE_NODE_TYPE.MailBox;
            tnJunk.CounterTextColor = System.Windows.Media.Colors.Brown;
            JunkEmail = new TreeNodeExt(tnJunk);
            #endregion

            // The order of these adds is the order the folders show under the account. The home
            // node is added to the tree view only after all of its children are attached.
            MailboxHome.Items.Add(Inbox);
            MailboxHome.Items.Add(Drafts);
            MailboxHome.Items.Add(Read);
            MailboxHome.Items.Add(Unread);
            MailboxHome.Items.Add(SentItems);
            MailboxHome.Items.Add(DeletedItems);
            MailboxHome.Items.Add(JunkEmail);
            _FolderTreeView.Items.Add(MailboxHome);

            // Expansion is restored from the saved account flag; when the flag is false the node
            // keeps its default collapsed state.
            if(_AccountInfo.IsExpand == true)
            {
                MailboxHome.IsExpanded = true;
            }
        }

        /// <summary>
        /// Each counter setter redraws the folder view only when the value changes, so setting the
        /// same count again does no drawing. Read and Inbox have no counter here.
        /// </summary>
        public int UnreadCount
        {
            get { return _unreadCount; }
            set
            {
                // No range check: negative or very large values are stored as given.
                if (value != this._unreadCount)
                {
                    _unreadCount = value;
                    _FolderView.InvalidateVisual();
                }
            }
        }

        public int DraftsCount
        {
            get { return _draftsCount; }
            set
            {
                if (value != this._draftsCount)
                {
                    _draftsCount = value;
                    _FolderView.InvalidateVisual();
                }
            }
        }

        public int JunksCount
        {
            get { return _junksCount; }
            set
            {
                if (value != this._junksCount)
                {
                    _junksCount = value;
                    _FolderView.InvalidateVisual();
                }
            }
        }

        public int SentsCount
        {
            get { return _sentsCount; }
            set
            {
                if (value != this._sentsCount)
                {
                    _sentsCount = value;
                    _FolderView.InvalidateVisual();
                }
            }
        }

        public int DeletedCount
        {
            get { return _deletedCount; }
            set
            {
                if (value != this._deletedCount)
                {
                    _deletedCount = value;
                    _FolderView.InvalidateVisual();
                }
            }
        }

    }
}
