/*
 * Drives the folder tree pane of a WPF mail client. It builds one tree section for the combined
 * view of all accounts, one section per entry of Facade._DicOneMailboxFacade, and the user folder
 * section, and it keeps the message counts on their headers current. Each selection is resolved by
 * header name and text into a message list that MainWindow._MainWindow loads, and the current
 * account, mailbox facade and user folder are written into static Facade fields that other code
 * reads. Context menu handlers clear, rename, delete, refresh and import into folders; refreshes
 * run on a background thread and report to a RunningForm through its static fields. Dropping mail
 * on a user folder header moves the selected mails from the mail list.
 */
using ActiveUp.Net.Mail;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.IO;
using System.ComponentModel;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// Interaction logic for FolderView.xaml
    /// </summary>
    public partial class FolderView : UserControl
    {

        /// <summary>
        /// Set by SetFont before InitializeComponent runs; _boldFont is a bold copy of the system
        /// icon title font held in _font.
        /// </summary>
        private System.Drawing.Font _font;
        private System.Drawing.Font _boldFont;

        /// <summary>
        /// Holds one node per entry of Facade._DicOneMailboxFacade, filled by the constructor and
        /// rebuilt by ReloadTree. The counters and the selection handler find an account's node
        /// here by comparing EmailAddress.
        /// </summary>
        public List<OneMailboxNode> _MailboxNodes = new List<OneMailboxNode>();

        public MessageStore _store;

        int _deletedCount = 0;
        int _unreadCount = 0;
        int _draftsCount = 0;
        int _sentsCount = 0;
        int _junksCount = 0;

        /// <summary>
        /// Set by folderTreeView_SelectedItemChanged to the node and facade whose address matches
        /// Facade._CurrentAccountInfo. Selecting a user folder does not reset them, so they keep
        /// the last account's values.
        /// </summary>
        public OneMailboxFacade _CurrentOneFacade = null;
        public OneMailboxNode _CurrentOneNode = null;

        /// <summary>
        /// The combined view over all accounts. The node is also published to the static
        /// AllMailboxFacade._AllMailboxNode so the facade can reach it.
        /// </summary>
        public AllMailboxFacade _AllMailboxFacade = null;
        public AllMailboxNode _AllMailboxNode = null;

        /// <summary>
        /// The user folder section. Its _CustomFolderList is the list that every handler here
        /// searches by folder name.
        /// </summary>
        public AllCustomFolderNodes _AllCustomFolderNodes = null;

        /// <summary>
        /// The last selection, read from folderTreeView.SelectedItem on each selection change.
        /// </summary>
        TreeNodeExt CurrentSelectFolderViewNode = null;

        public FolderView()
        {

            // SetFont runs before InitializeComponent, so both fonts exist before the XAML is
            // loaded.
            SetFont();

            InitializeComponent();


            // Without MainWindow._MainWindow the control stays empty: no nodes are built and no
            // facade is read. ReloadTree then fails, because _AllCustomFolderNodes stays null.
            if (MainWindow._MainWindow == null) return;


            // Each node constructor receives this control. The combined node is built before the
            // account nodes, and its home node opens expanded.
            _AllMailboxNode = new AllMailboxNode(this, AllMailboxFacade._AccountSettings, AllMailboxFacade.GetInstance());
            AllMailboxFacade._AllMailboxNode = _AllMailboxNode;
            _AllMailboxNode.MailboxHome.IsExpanded = true;

            _AllMailboxFacade = AllMailboxFacade.GetInstance();

            _AllCustomFolderNodes = new AllCustomFolderNodes(this, null);

            // Account nodes follow the dictionary's enumeration order. Each facade gets a
            // back-reference to its node, and the node opens expanded only when the account's
            // IsExpand flag is set.
            foreach (KeyValuePair<string, OneMailboxFacade> kvp in Facade._DicOneMailboxFacade)
            {
                OneMailboxNode onemailboxnode = new OneMailboxNode(this, kvp.Value._AccountInfo, kvp.Value);
                kvp.Value._MailboxNode = onemailboxnode;
                _MailboxNodes.Add(onemailboxnode);               
                if (kvp.Value._AccountInfo.IsExpand)
                {
                    onemailboxnode.MailboxHome.IsExpanded = true;
                }

            }

            // Lets the drag handlers at the end of this class receive mail dragged from the mail
            // list.
            this.AllowDrop = true;

        }

        /// <summary>
        /// Rebuilds the tree from the current facades. Items and _MailboxNodes are cleared first so
        /// that old account nodes do not stay next to the new ones. Unlike the constructor, it
        /// reuses _AllCustomFolderNodes through ReLoad, so that object must already exist. It then
        /// calls LoadFolders and tells the main window that the operation has finished.
        /// </summary>
        public void ReloadTree()
        {
            
            folderTreeView.Items.Clear();
            _MailboxNodes.Clear();
            

            _AllMailboxNode = new AllMailboxNode(this, AllMailboxFacade._AccountSettings, AllMailboxFacade.GetInstance());
            AllMailboxFacade._AllMailboxNode = _AllMailboxNode;
            _AllMailboxNode.MailboxHome.IsExpanded = true;

            _AllMailboxFacade = AllMailboxFacade.GetInstance();

            _AllCustomFolderNodes.ReLoad(this);

            foreach (KeyValuePair<string, OneMailboxFacade> kvp in Facade._DicOneMailboxFacade)
            {
                OneMailboxNode onemailboxnode = new OneMailboxNode(this, kvp.Value._AccountInfo, kvp.Value);
                kvp.Value._MailboxNode = onemailboxnode;
                _MailboxNodes.Add(onemailboxnode);
                if (kvp.Value._AccountInfo.IsExpand)
                {
                    onemailboxnode.MailboxHome.IsExpanded = true;
                }

            }

            LoadFolders();

            MainWindow._MainWindow.OperationShowFinished();
        }


        /// <summary>
        /// Takes the icon title font from System.Drawing for the regular style and derives the bold
        /// variant from it.
        /// </summary>
        private void SetFont()
        {
            this._font = System.Drawing.SystemFonts.IconTitleFont;
            this._boldFont = new System.Drawing.Font(this._font, System.Drawing.FontStyle.Bold);
        }

        /// <summary>
        /// Refreshes every header counter and then asks WPF to redraw the tree; FolderView_ReLoad
        /// does the same for callers outside the class.
        /// </summary>
        private void FolderView_Load(object sender, EventArgs e)
        {

            MarkMailboxMailCount();

            folderTreeView.InvalidateVisual();

        }

        public void FolderView_ReLoad()
        {

            MarkMailboxMailCount();

            folderTreeView.InvalidateVisual();

        }

        /// <summary>
        /// Recomputes the counter on every header from the message stores. Each user folder shows
        /// its own store's count. For each account, the matching node is looked up and each store
        /// kind is fetched from that account's facade, with its Messages.Count written to the node
        /// and its header. The combined node then takes its counts from the AllMailboxFacade
        /// stores. Example: with two accounts holding 3 and 4 unread messages, unreadCount ends at
        /// 7, which is the value _AllMailboxNode.UnreadCount keeps. The Unread header, however,
        /// shows the count of the combined facade's own unread store.
        /// </summary>
        private void MarkMailboxMailCount()
        {
            int inboxCount = 0;

            int unreadCount = 0;
            int readCount = 0;

            int draftsCount = 0;

            int deletedCount = 0;

            int junkCount = 0;

            int sendCount = 0;


            foreach (CustomFolder cf in _AllCustomFolderNodes._CustomFolderList)
            {

              cf._CustomFolderNode._Node._TreeNodeHeader.SetCounter(cf._store.Messages.Count);

            }

            foreach (KeyValuePair<string, OneMailboxFacade> kvp in Facade._DicOneMailboxFacade)
            {
                MessageStore store;


                OneMailboxNode onemailboxnode = null;
                
                foreach(OneMailboxNode n in _MailboxNodes)
                {
                    if (n._AccountInfo.EmailAddress == kvp.Value._AccountInfo.EmailAddress)
                    {
                        onemailboxnode = n;
                        break;
                    }
                }
                // onemailboxnode is dereferenced without a check, so every facade in the
                // dictionary must have a node with the same address in _MailboxNodes, as the
                // constructor and ReloadTree build it.
                AccountSettings.AccountInfo accountinfo = onemailboxnode._AccountInfo;

                // The node's _store is reassigned once per store kind. After this block it holds
                // the inbox store from GetMessageStore, which MessageStore_PropertyChanged later
                // reads.
                onemailboxnode._store = kvp.Value.GetMessageStoreDelete();
                onemailboxnode.DeletedCount = onemailboxnode._store.Messages.Count;

                onemailboxnode.DeletedItems._TreeNodeHeader.SetCounter(onemailboxnode.DeletedCount);
                deletedCount += onemailboxnode._store.Messages.Count;

                onemailboxnode._store = kvp.Value.GetMessageStoreSent();
                onemailboxnode.SentsCount = onemailboxnode._store.Messages.Count;
                onemailboxnode.SentItems._TreeNodeHeader.SetCounter(onemailboxnode.SentsCount);
                sendCount += onemailboxnode._store.Messages.Count;

                onemailboxnode._store = kvp.Value.GetMessageStoreJunkEmail();
                onemailboxnode.JunksCount = onemailboxnode._store.Messages.Count;
                onemailboxnode.JunkEmail._TreeNodeHeader.SetCounter(onemailboxnode.JunksCount);
                junkCount += onemailboxnode._store.Messages.Count;

                onemailboxnode._store = kvp.Value.GetMessageStoreDrafts();
                onemailboxnode.DraftsCount = onemailboxnode._store.Messages.Count;
                onemailboxnode.Drafts._TreeNodeHeader.SetCounter(onemailboxnode.DraftsCount);
                draftsCount += onemailboxnode._store.Messages.Count;

                // The unread and read stores go into locals, so they do not replace the node's
                // _store.
                store = kvp.Value.GetMessageStoreUnread();
                onemailboxnode.UnreadCount = store.Messages.Count;
                onemailboxnode.Unread._TreeNodeHeader.SetCounter(store.Messages.Count);
                unreadCount += store.Messages.Count;

                MessageStore store1;
                store1 = kvp.Value.GetMessageStoreRead();
                onemailboxnode.Read._TreeNodeHeader.SetCounter(store1.Messages.Count);
                readCount += store1.Messages.Count;

                onemailboxnode._store = kvp.Value.GetMessageStore();
                onemailboxnode.Inbox._TreeNodeHeader.SetCounter(onemailboxnode._store.Messages.Count);
                inboxCount += onemailboxnode._store.Messages.Count;

            }

            // The sums from the loop are stored first. Sent, deleted, drafts and junk are then
            // overwritten with counts from the combined facade's own stores, so only UnreadCount
            // keeps the summed value.
            _AllMailboxNode.UnreadCount = unreadCount;
            _AllMailboxNode.SentsCount = sendCount;
            _AllMailboxNode.DeletedCount = deletedCount;
            _AllMailboxNode.DraftsCount = draftsCount;
            _AllMailboxNode.JunksCount = junkCount;
            _AllMailboxNode.SentsCount = _AllMailboxFacade.GetMessageStoreSent().Messages.Count;

            _AllMailboxNode.SentItems._TreeNodeHeader.SetCounter(_AllMailboxNode.SentsCount);
            _AllMailboxNode.DeletedCount = _AllMailboxFacade.GetMessageStoreDelete().Messages.Count;
            _AllMailboxNode.DeletedItems._TreeNodeHeader.SetCounter(_AllMailboxNode.DeletedCount);
            _AllMailboxNode.DraftsCount = _AllMailboxFacade.GetMessageStoreDrafts().Messages.Count;
            _AllMailboxNode.Drafts._TreeNodeHeader.SetCounter(_AllMailboxNode.DraftsCount);            
            _AllMailboxNode.JunksCount = _AllMailboxFacade.GetMessageStoreJunkEmail().Messages.Count;
            _AllMailboxNode.JunkEmail._TreeNodeHeader.SetCounter(_AllMailboxNode.JunksCount);            
            _AllMailboxNode.Inbox._TreeNodeHeader.SetCounter(_AllMailboxFacade.GetMessageStore().Messages.Count);
            _AllMailboxNode.Read._TreeNodeHeader.SetCounter(_AllMailboxFacade.GetMessageStoreRead().Messages.Count);
            _AllMailboxNode.UnreadCount = unreadCount;
            _AllMailboxNode.Unread._TreeNodeHeader.SetCounter(_AllMailboxFacade.GetMessageStoreUnread().Messages.Count);

        }

        public void LoadFolders()
        {
        }

        public void SaveFolders()
        {
        }

        /// <summary>
        /// Deletes the selected user folder; the caller has asked first. Other folders are refused.
        /// </summary>
        public void DeleteSelectedFolder()
        {
            TreeNodeExt node = GetSelectedFolderNode();
            // User folders are recognised by "__Custom_Folder_" in the header name. Any other
            // node, or no selection, only shows a message.
            if (node != null && node._TreeNodeHeader.Name.Contains("__Custom_Folder_"))
            {
                // The message shown on the right is dropped and its editor blanked before the
                // folder goes, so no message from the deleted folder stays on screen.
                MainWindow._MainWindow.rightSpine._mailMessage = null;
                MainWindow._MainWindow.rightSpine.mailHtmlEditor.BodyHtml = "<html><body></body></html>";
                // The folder is deleted by its header text, which is the folder name.
                _AllCustomFolderNodes.DeleteCustomFolder(node._TreeNodeHeader.Text);
                MainWindow._MainWindow.OperationShowFinished();
            }
            else
            {
                MessageBox.Show("只能删除用户目录！", "SelteRex Email Clent", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

         /// <summary>
         /// Removes a node and its subtree depth first, handling children before the parent. For
         /// each node, it removes from the current account's custom store every message whose
         /// ParentFolder equals the node text, then detaches the node from its parent.
         /// Facade._CurrentAccountInfo must be set, and its address must be a key of the
         /// dictionary. The parent must be a TreeNodeExt, or the cast throws.
         /// </summary>
         public void  DeleteNodesRecursive(TreeNodeExt node)
         {

             foreach (TreeNodeExt subnode in node.Items)
                 DeleteNodesRecursive(subnode);

             Facade.GetInstance();
             MessageStore store = Facade._DicOneMailboxFacade[Facade._CurrentAccountInfo.EmailAddress].GetMessageStoreCustom();

             for (int i = 0; i < store.Messages.Count; i++)
             {
                 MailMessage msg = store.Messages[i];
                 if (msg.ParentFolder.Equals(node._TreeNodeHeader.Text))
                 {
                     store.Messages.Remove(msg);
                     // i is stepped back after Remove because the next message shifts into index
                     // i. For example, with matches at 2 and 3, removing index 2 moves the second
                     // match to 2, and that index is then checked again.
                     i--;
                 }
             }
             ((TreeNodeExt)node.Parent).Items.Remove(node);
             folderTreeView.InvalidateVisual();
         }

        /// <summary>
        /// Updates one counter when a store raises PropertyChanged with "UnreadCount",
        /// "DraftsCount" or "DeletedCount". The value is read from the node's _store and written to
        /// the node and its header. Every matching branch breaks out of the loop, so only the node
        /// of the first facade in dictionary order is updated. Any other property name leaves all
        /// nodes unchanged.
        /// </summary>
        private void MessageStore_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            int unreadCount = 0;

            int draftsCount = 0;

            int deletedCount = 0;


            foreach (KeyValuePair<string, OneMailboxFacade> kvp in Facade._DicOneMailboxFacade)
            {
                OneMailboxNode onemailboxnode = null;
                foreach (OneMailboxNode n in _MailboxNodes)
                {
                    if (n._AccountInfo.EmailAddress == kvp.Value._AccountInfo.EmailAddress)
                    {
                        onemailboxnode = n;
                        break;
                    }
                }                

                if (e.PropertyName == "UnreadCount")
                {
                    onemailboxnode.UnreadCount = onemailboxnode._store.UnreadCount;
                    onemailboxnode.Unread._TreeNodeHeader.SetCounter(onemailboxnode.UnreadCount);

                    unreadCount += onemailboxnode._store.UnreadCount;
                    break;
                }

                else if (e.PropertyName == "DraftsCount")
                {
                    onemailboxnode.DraftsCount = onemailboxnode._store.DraftsCount;
                    onemailboxnode.Drafts._TreeNodeHeader.SetCounter(onemailboxnode.DraftsCount);
                    draftsCount += onemailboxnode._store.DraftsCount;
                    break;
                }

                else if (e.PropertyName == "DeletedCount")
                {
                    onemailboxnode.DeletedCount = onemailboxnode._store.DeletedCount;
                    onemailboxnode.DeletedItems._TreeNodeHeader.SetCounter(onemailboxnode.DeletedCount);
                    deletedCount += onemailboxnode._store.DeletedCount;
                    break;
                }
            }
        }

        private void renameFolderMenuItem_Click(object sender, RoutedEventArgs e)
        {
            TreeNodeExt node = GetSelectedFolderNode();
            NewFolderDialog newfolderdialog = null;

            // Only user folders can be renamed. The dialog receives the node before it opens and
            // is shown modally, so this handler returns only after the dialog closes.
            if (node != null && node.Name.Contains("__Custom_Folder_"))
            {
                newfolderdialog = new NewFolderDialog();
                newfolderdialog._Node = node;
                newfolderdialog.Title = "重命名用户目录";
                newfolderdialog.ShowDialog();
            }
            else
            {
                MessageBox.Show("只能对用户目录重命名！", "SelteRex Email Clent", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void newFolderMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Passes the same sender and arguments on to the main window's handler for creating a
            // new mail folder.
            MainWindow._MainWindow.newMailFolderMenuItem_Click(sender, e);

        }

        private void clearFolderMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Both the header text and the node are read before anything changes; with no
            // selection the handler stops here.
            string selfolder = GetSelectedFolder();
            TreeNodeExt node = GetSelectedFolderNode();
            if(node == null)
            {
                return;
            }

            // The right pane is blanked before the check below, so it is cleared even when
            // clearing is refused or cancelled.
            MainWindow._MainWindow.rightSpine._mailMessage = null;
            MainWindow._MainWindow.rightSpine.mailHtmlEditor.BodyHtml = "<html><body></body></html>";

            // Aggregate ("所有", which takes in the custom folder root), read/unread and account
            // nodes may not be cleared; these are told apart by substrings of the header text.
            if (selfolder.Contains("所有") || selfolder.Contains("已读") || selfolder.Contains("未读") || selfolder.Contains("@") || node.Name == "__Custom_Folder_")
            {
                MessageBox.Show("不能清理当前目录！", "SelteRex Email Clent", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {

                MessageBoxResult res = MessageBox.Show("确定要清理所选择目录吗！", "SelteRex Email Clent", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (System.Windows.MessageBoxResult.Cancel == res)
                {

                }
                else
                { 
                    // The store to clear is resolved by MainWindow from the current selection, not
                    // from this node.
                    MainWindow._MainWindow.GetSelectedMessageStor().Messages.Clear();
                    MainWindow._MainWindow.OperationShowFinished();
                }
            }
               
        }

        private void deleteFolderMenuItem_Click(object sender, RoutedEventArgs e)
        {
            TreeNodeExt node = GetSelectedFolderNode();
            if (node != null && node._TreeNodeHeader.Name.Contains("__Custom_Folder_"))
            {
                // The confirmation names the folder. DeleteSelectedFolder then repeats the
                // user-folder test on the same selection.
                MessageBoxResult res = MessageBox.Show("您确定要删除: \"" + node._TreeNodeHeader.Text +"\" 用户目录吗?", "SelteRex Desktop Client", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (MessageBoxResult.OK == res)
                {
                    DeleteSelectedFolder();
                }
                
            }
            else
            {
                MessageBox.Show("只能删除用户目录！", "SelteRex Email Clent", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void refreshFolderhMenuItem_Click(object sender, RoutedEventArgs e)
        {
            TreeNodeExt node = GetSelectedFolderNode();
            if (node == null) return;
            // Only a single user folder or the user folder root can be refreshed. The busy flag is
            // set once a refresh starts.
            if (!node._TreeNodeHeader.Name.Contains("__Custom_Folder_")
               && !node._TreeNodeHeader.Name.Contains("All_Custom_Folders")) return;
            // Everything from here on runs only for a user folder or the user folder root.
            Facade._IsSelteRexMailBusy = true;

            // RunningForm is configured through static fields and shown without blocking, so this
            // handler returns while a worker thread runs. The worker sets frm._FinishedFlag when
            // it is done.
            RunningForm frm = new RunningForm();
            RunningForm._DisplayString = "刷新邮件文件夹";
            RunningForm._RunCase = 2;
          
            frm.Show();

            if (node._TreeNodeHeader.Name.Contains("__Custom_Folder_"))
            {
                
                // These static fields are set on the UI thread before the worker starts. If no
                // folder matches the node text, the progress window is still shown, but no thread
                // starts and _FinishedFlag is not set.
                RunningForm._UserFlag = true;
                foreach (CustomFolder cf in _AllCustomFolderNodes._CustomFolderList)
                {

                    if (cf._CustomFolderInfo._FolderName == node._TreeNodeHeader.Text)
                    {
                        // The folder is cleared on the UI thread. After a 500 ms pause, the worker
                        // rebuilds the folder's list with RefreshFolder_Ext, passes it to
                        // RunningForm._UserMailMessageList and saves it, and only then sets
                        // _FinishedFlag.
                        cf.ClearFolder();
                        string fn = cf._CustomFolderInfo._FolderName;
                        RunningForm._UserFolderName = fn;
                        RunningForm._UserCustomFolderObj = cf;
                        Thread thread = new Thread(delegate ()
                        {
                            Thread.Sleep(500);
                            SortableBindingList<MailMessage> mailmessagelist = cf.RefreshFolder_Ext();//新缓存列表
                            RunningForm._UserMailMessageList = mailmessagelist;
                            cf.SaveMailMessages_Ext(mailmessagelist);//把新缓冲持久化
                            frm._FinishedFlag = true;
                        });
                        thread.Start();
                        break;
                    }

                }

            }
            else  if (node._TreeNodeHeader.Name.Contains("All_Custom_Folders"))
            {

                RefreshAllCustomFolders(frm);

            }
        }

        /// <summary>
        /// Refreshes every user folder and adds folders for directories found on disk. Each known
        /// folder is cleared first. Every subdirectory of _AllCustomFolderCfgPath that has no
        /// folder of the same name gets a CustomFolderInfo, which is saved at once, plus a tree
        /// node and a CustomFolder object. One worker thread then refreshes and saves each folder
        /// in list order and sets frm._FinishedFlag at the end.
        /// </summary>
        public void RefreshAllCustomFolders(RunningForm frm)
        {
            AllCustomFolderNodes allcfn = _AllCustomFolderNodes;

                RunningForm._UserFlag = true;
                RunningForm._UserParam = allcfn;
                string allcustomfolderpath = _AllCustomFolderNodes._AllCustomFolderCfgPath;
                foreach (CustomFolder cf in _AllCustomFolderNodes._CustomFolderList)
                {
                    cf.ClearFolder();
                }

                // If the configuration directory is missing, the folders stay cleared and the
                // progress window is told at once that the refresh has finished.
                if (Directory.Exists(allcustomfolderpath))
                {

                    DirectoryInfo di = new DirectoryInfo(allcustomfolderpath);
                    foreach (DirectoryInfo d in di.GetDirectories())
                    {
                        // Names are compared with ordinal equality, so case matters: a directory
                        // "Work" next to a folder "work" adds a second folder.
                        bool existed = false;
                        foreach (CustomFolder cf in _AllCustomFolderNodes._CustomFolderList)
                        {
                            if (cf._CustomFolderInfo._FolderName == d.Name)
                            {
                                existed = true;
                                break;
                            }
                        }
                        if (existed == false)
                        {
                            CustomFolderInfo cfi = new CustomFolderInfo();
                            cfi._FolderName = d.Name;
                            // The directory name is appended with no separator added, so the
                            // configuration path must end with one. For example, "C:\cfg\" and
                            // "Work" give "C:\cfg\Work".
                            cfi._FolderPath = _AllCustomFolderNodes._AllCustomFolderCfgPath;
                            cfi._FolderPath += d.Name;
                            allcfn._AllCustomFoldersInfo.AddNewCustomFolderInfo(cfi);
                            // The configuration file is rewritten for each new folder, so folders
                            // added before a later failure stay recorded.
                            AllCustomFoldersInfo.Save(allcfn._AllCustomFolderCfgFileName, allcfn._AllCustomFoldersInfo);

                            //加入树
                            CustomFolderNode customfoldernode = new CustomFolderNode(folderTreeView, cfi, allcfn, allcfn._AllCustomFoldersInfo);
                            allcfn.CustomFolderNodeList.Add(customfoldernode);

                            //CustomFolder 实例
                            CustomFolder cf = new CustomFolder(cfi, customfoldernode, allcfn._AllCustomFoldersInfo, allcfn);
                            // The node and the folder reference each other, and
                            // Add_PropertyChanged is called only once the node has its folder.
                            customfoldernode._CustomFolder = cf;
                            customfoldernode.Add_PropertyChanged();
                            allcfn._CustomFolderList.Add(cf);
                        }
                    }

                    // RunningForm receives the same list instance that the worker fills: one
                    // refreshed list per folder, in _CustomFolderList order.
                    RunningForm._UserCustomFolderList = allcfn._CustomFolderList;
                    List<SortableBindingList<MailMessage>> ListOfMailMessageList = new List<SortableBindingList<MailMessage>>();
                    RunningForm._UserListOfMailMessageList = ListOfMailMessageList;
                    Thread thread = new Thread(delegate ()
                    {
                        Thread.Sleep(500);
                        foreach (CustomFolder cf in allcfn._CustomFolderList)
                        {
                            SortableBindingList<MailMessage> mailmessagelist = cf.RefreshFolder_Ext();//新缓存列表
                            ListOfMailMessageList.Add(mailmessagelist);
                            cf.SaveMailMessages_Ext(mailmessagelist);//把新缓冲持久化
                        }
                        frm._FinishedFlag = true;
                    });
                    thread.Start();

                }
                else
                {
                    // If the configuration directory is missing, no thread starts, so the finished
                    // flag is set here.
                    frm._FinishedFlag = true;
                }

        }

        private void importMenuItem_Click(object sender, RoutedEventArgs e)
        {
            TreeNodeExt node = GetSelectedFolderNode();
            // Import is only allowed into a user folder. If no folder matches the node text,
            // importFolder stays null and the import fails.
            if (node != null && node.Name.Contains("__Custom_Folder_"))
            {
                string importFolderPath = "";
                CustomFolder importFolder = null;
                foreach (CustomFolder cf in _AllCustomFolderNodes._CustomFolderList)
                {
                    if (cf._CustomFolderInfo._FolderName == node._TreeNodeHeader.Text)
                    {
                        importFolderPath = cf._CustomFolderPath;
                        importFolder = cf;
                        break;
                    }
                }
                // This is the WinForms file dialog with multi-select and an .eml filter. Nothing
                // is imported unless the user confirms with OK.
                var fd = new System.Windows.Forms.OpenFileDialog();
                fd.Filter = "SelteRex Email Files |*.eml";

                fd.Multiselect = true;

                System.Windows.Forms.DialogResult result = fd.ShowDialog();

                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    foreach (string fileName in fd.FileNames)
                    {
                        // Selected files that no longer exist are skipped without a message.
                        if (System.IO.File.Exists(fileName))
                        {

                            try
                            {
                                // A file that does not parse is reported below, and the import goes
                                // on with the next file.
                                ActiveUp.Net.Mail.Message amsg = ActiveUp.Net.Mail.Parser.ParseMessage(File.ReadAllText(fileName));
                                // The stored file name is the Message-ID passed through
                                // ToEmbeddedFileName, plus ".eml". GetPathInFolder rejects any
                                // name that would land outside the folder. A rejected name throws
                                // and is reported in the same way as a file that fails to parse.
                                string id = OneMailboxFacade.ToEmbeddedFileName(amsg.MessageId) + ".eml";
                                string target = GetPathInFolder(importFolderPath, id);
                                if (target == null)
                                {
                                    throw new IOException();
                                }
                                // An existing file with the same name is replaced, so importing a
                                // message twice overwrites the copy on disk while the store gets a
                                // second entry.
                                if (File.Exists(target))
                                {
                                    System.IO.File.Delete(target);
                                }
                                // The original file is copied unchanged; only the parsed headers
                                // feed the list entry built below.
                                System.IO.File.Copy(fileName, target);

                                MailMessage mm = new MailMessage();
                                mm.Id = amsg.MessageId;
                                mm.From = Codec.DecodingEmailAddress(amsg.From.Merged);

                                mm.Subject = Codec.RFC2047Decode(amsg.Subject);
                                // SentDate is set only when the date's string form parses back;
                                // otherwise it keeps its default.
                                DateTime d = new DateTime();
                                if (DateTime.TryParse(amsg.Date.ToString(), out d))
                                {
                                    mm.SentDate = amsg.Date;
                                }


                                // Recipients are joined with commas and no spaces. With To
                                // addresses a and b, j is 1 and then 2, so only the first gets a
                                // trailing comma and the result is "a,b" in Merged form before
                                // decoding. Cc is joined the same way below.
                                int j = 1;
                                foreach (ActiveUp.Net.Mail.Address to in amsg.To)
                                {
                                    mm.To = mm.To + to.Merged;
                                    if (j < amsg.To.Count)
                                    {
                                        mm.To = mm.To + ",";
                                    }
                                    j++;
                                }
                                mm.To = Codec.DecodingEmailAddress(mm.To);

                                int i = 1;
                                foreach (ActiveUp.Net.Mail.Address cc in amsg.Cc)
                                {
                                    mm.Cc = mm.Cc + cc.Merged;
                                    if (i < amsg.Cc.Count)
                                    {
                                        mm.Cc = mm.Cc + ",";
                                    }
                                    i++;
                                }
                                mm.Cc = Codec.DecodingEmailAddress(mm.Cc);


                                // The entry is marked unread, is filed under "Custom Folders" with
                                // the target folder as ParentFolder, and starts with no reply
                                // state.
                                mm.Path = "";
                                mm.Read = false;
                                mm.Mailbox = "Custom Folders";

                                mm.ParentFolder = importFolder._CustomFolderInfo._FolderName;
                                // A message with no To address names no account.
                                mm.AccountInfo = amsg.To.Count > 0 ? amsg.To[0].Email : "";
                                mm.Reply = "None";
                                if (amsg.Attachments.Count > 0) mm.HasAttachment = true;
                                // Each message is added to the in-memory store as it is read. The
                                // store is persisted once by SaveMailMessages after the loop, even
                                // when some files failed.
                                importFolder._store.Messages.Add(mm);
                            }
                            catch (Exception)
                            {
                                MessageBox.Show("导入邮件" + fileName + "失败！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Error);
                            }

                        }
                    }
                    importFolder.SaveMailMessages();
                    MainWindow._MainWindow.OperationShowFinished();

                }

            }
            else
            {
                MessageBox.Show("这个目录不能进行邮件导入！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Information);
            }

        }

        /// <summary>
        /// Resolves fileName against folder and returns the full path only when it stays inside
        /// that folder; otherwise it returns null. An empty or null folder means the current
        /// directory. The separator is appended before the comparison so that a sibling folder does
        /// not pass: with base "C:\mail\", the name "..\mail2\x.eml" resolves to "C:\mail2\x.eml",
        /// which does not start with the base and gives null. The comparison ignores case.
        /// </summary>
        private static string GetPathInFolder(string folder, string fileName)
        {
            string basePath = System.IO.Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!basePath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                basePath += System.IO.Path.DirectorySeparatorChar;
            }
            string fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(basePath, fileName));
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
        }

        /// <summary>
        /// Turns the new selection into a message list on the main window and updates the static
        /// Facade state. Every call first loads the user folder list of the first top-level node
        /// whose header name contains "All_Custom_Folders", whatever was selected. User folder
        /// nodes then set Facade._CurrentCustomFolder and clear the account. Other nodes are
        /// matched by header text to a list type; for account nodes, the account info comes from
        /// the header Tag.
        /// </summary>
        public void folderTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {            
            CurrentSelectFolderViewNode = (TreeNodeExt)folderTreeView.SelectedItem;

            MainWindow mw = MainWindow._MainWindow;
            mw._ActionInterFace = MainWindow.ActionInterFace.MailInterFace;
            foreach (TreeNodeExt n in folderTreeView.Items)
            {
                if (n.Parent == null && n._TreeNodeHeader.Name.Contains("All_Custom_Folders"))
                {
                    mw.LoadCustomFolderMessages(n._TreeNodeHeader.Text);
                    MainWindow._MainWindow.treeViewSelectedText.Text = "[邮件][用户文件夹]";
                    break;
                }
            }
                
           
                    if (CurrentSelectFolderViewNode != null)
                    {

                    #region 邮箱管理邮件
                    if (!CurrentSelectFolderViewNode._TreeNodeHeader.Name.Contains("__Custom_Folder_"))//单邮箱
                        {

                            // accountinfo stays null for nodes not typed MailBox or MailAccount.
                            // The per-account branches below read its UserName and EmailAddress,
                            // so they rely on those node types.
                            AccountSettings.AccountInfo accountinfo = null;
                            if (CurrentSelectFolderViewNode._TreeNodeHeader._TreeNodeType == TREE_NODE_TYPE.MailBox
                                                    || CurrentSelectFolderViewNode._TreeNodeHeader._TreeNodeType == TREE_NODE_TYPE.MailAccount)
                            {
                                accountinfo = (AccountSettings.AccountInfo)CurrentSelectFolderViewNode._TreeNodeHeader.Tag;
                            }

                            // Header texts are matched exactly and tried in this order. The first
                            // match loads its list and sets the caption text that shows the
                            // current selection.
                            if (CurrentSelectFolderViewNode._TreeNodeHeader.Text.Equals("未读"))
                            {
                                mw.LoadMessages(MessageListType.Unread, accountinfo);
                                MainWindow._MainWindow.treeViewSelectedText.Text = "[邮件][\"" + accountinfo.UserName + "\" <" + accountinfo.EmailAddress + ">][未读邮件]";
                            }
                            else if (CurrentSelectFolderViewNode._TreeNodeHeader.Text.Equals("已读"))
                            {
                                mw.LoadMessages(MessageListType.Read, accountinfo);
                                MainWindow._MainWindow.treeViewSelectedText.Text = "[邮件][\"" + accountinfo.UserName + "\" <" + accountinfo.EmailAddress + ">][已读邮件]";
                            }

                            else if (CurrentSelectFolderViewNode._TreeNodeHeader.Text.Equals("收件箱"))
                            {
                                mw.LoadMessages(MessageListType.Inbox, accountinfo);
                                MainWindow._MainWindow.treeViewSelectedText.Text = "[邮件][\"" + accountinfo.UserName + "\" <" + accountinfo.EmailAddress + ">][收件箱]";
                            }
                            else if (CurrentSelectFolderViewNode._TreeNodeHeader.Text.Equals("已发送"))
                            {
                                mw.LoadMessages(MessageListType.SentItems, accountinfo);
                                MainWindow._MainWindow.treeViewSelectedText.Text = "[邮件][\"" + accountinfo.UserName + "\" <" + accountinfo.EmailAddress + ">][发件箱]";
                            }
                            else if (CurrentSelectFolderViewNode._TreeNodeHeader.Text.Equals("已删除"))
                            {
                                mw.LoadMessages(MessageListType.DeletedItems, accountinfo);
                                MainWindow._MainWindow.treeViewSelectedText.Text = "[邮件][\"" + accountinfo.UserName + "\" <" + accountinfo.EmailAddress + ">][已删除邮件]";
                            }
                            else if (CurrentSelectFolderViewNode._TreeNodeHeader.Text.Equals("草稿箱"))
                            {
                                mw.LoadMessages(MessageListType.Drafts, accountinfo);
                                MainWindow._MainWindow.treeViewSelectedText.Text = "[邮件][\"" + accountinfo.UserName + "\" <" + accountinfo.EmailAddress + ">][草稿箱]";
                            }
                            else if (CurrentSelectFolderViewNode._TreeNodeHeader.Text.Equals("垃圾箱"))
                            {
                                mw.LoadMessages(MessageListType.JunkEmail, accountinfo);
                                MainWindow._MainWindow.treeViewSelectedText.Text = "[邮件][\"" + accountinfo.UserName + "\" <" + accountinfo.EmailAddress + ">][垃圾邮件]";
                            }

                            else if (CurrentSelectFolderViewNode._TreeNodeHeader.Text.Equals("所有垃圾邮件"))
                            {
                                // The texts that start with "所有" load the combined lists of all
                                // accounts through LoadAllMessages, with no account passed.
                                mw.LoadAllMessages(MessageListType.JunkEmail);
                                MainWindow._MainWindow.treeViewSelectedText.Text = "[邮件][所有邮件][垃圾邮件]";
                            }
                            else if (CurrentSelectFolderViewNode._TreeNodeHeader.Text.Equals("所有收件箱"))
                            {
                                mw.LoadAllMessages(MessageListType.Inbox);
                                MainWindow._MainWindow.treeViewSelectedText.Text = "[邮件][所有邮件][收件箱]";
                            }
                            else if (CurrentSelectFolderViewNode._TreeNodeHeader.Text.Equals("所有已发送邮件"))
                            {
                                mw.LoadAllMessages(MessageListType.SentItems);
                                MainWindow._MainWindow.treeViewSelectedText.Text = "[邮件][所有邮件][发件箱]";
                            }
                            else if (CurrentSelectFolderViewNode._TreeNodeHeader.Text.Equals("所有已删除邮件"))
                            {
                                mw.LoadAllMessages(MessageListType.DeletedItems);
                                MainWindow._MainWindow.treeViewSelectedText.Text = "[邮件][所有邮件][已删除邮件]";
                            }
                            else if (CurrentSelectFolderViewNode._TreeNodeHeader.Text.Equals("所有草稿箱"))
                            {
                                mw.LoadAllMessages(MessageListType.Drafts);
                                MainWindow._MainWindow.treeViewSelectedText.Text = "[邮件][所有邮件][草稿箱]";
                            }

                            else if (CurrentSelectFolderViewNode._TreeNodeHeader.Text.Equals("所有未读邮件"))
                            {
                                mw.LoadAllMessages(MessageListType.Unread);
                                MainWindow._MainWindow.treeViewSelectedText.Text = "[邮件][所有邮件][未读邮件]";
                            }
                            else if (CurrentSelectFolderViewNode._TreeNodeHeader.Text.Equals("所有已读邮件"))
                            {
                                mw.LoadAllMessages(MessageListType.Read);
                                MainWindow._MainWindow.treeViewSelectedText.Text = "[邮件][所有邮件][已读邮件]";
                            }

                            else if (CurrentSelectFolderViewNode._TreeNodeHeader.Text.Contains("所有邮箱"))
                            {
                                // This test uses Contains, not Equals, so any header text that
                                // holds "所有邮箱" opens the combined inbox.
                                mw.LoadAllMessages(MessageListType.Inbox);
                                MainWindow._MainWindow.treeViewSelectedText.Text = "[邮件][所有邮件][收件箱]";
                            }
                            else if (!CurrentSelectFolderViewNode._TreeNodeHeader.Name.Contains("All")
                                        && CurrentSelectFolderViewNode._TreeNodeHeader.Name.Contains("MailboxHome"))
                            {

                                // An account's home node, whose name contains "MailboxHome" but
                                // not "All", opens that account's inbox.
                                mw.LoadMessages(MessageListType.Inbox, accountinfo);
                                MainWindow._MainWindow.treeViewSelectedText.Text = "[邮件][\"" + accountinfo.UserName + "\" <" + accountinfo.EmailAddress + ">][收件箱]";
                            }
                            // For mailbox messages, the right pane is told the message comes from
                            // a mailbox, and no user folder is current.
                            mw.rightSpine._isNotMailboxMailMessage = false;
                            Facade._CurrentCustomFolder = null;

                            if (CurrentSelectFolderViewNode._TreeNodeHeader._TreeNodeType == TREE_NODE_TYPE.MailBox
                                                    || CurrentSelectFolderViewNode._TreeNodeHeader._TreeNodeType == TREE_NODE_TYPE.MailAccount)
                            {
                                // Facade._CurrentAccountInfo changes only for account-typed nodes.
                                // For other nodes it keeps the previous value, which then selects
                                // _CurrentOneNode below.
                                Facade._CurrentAccountInfo = (AccountSettings.AccountInfo)CurrentSelectFolderViewNode._TreeNodeHeader.Tag;
                            }

                            // The node and facade are found in _MailboxNodes by address and also
                            // published to Facade._CurrentOneFacade.
                            foreach (OneMailboxNode n in _MailboxNodes)
                            {
                                if (Facade._CurrentAccountInfo != null && n._AccountInfo.EmailAddress == Facade._CurrentAccountInfo.EmailAddress)
                                {
                                    _CurrentOneNode = n;
                                    _CurrentOneFacade = n._OneMailboxFacade;
                                    Facade._CurrentOneFacade = n._OneMailboxFacade;



                                    break;
                                }
                            }
                        }
                        #endregion
                        #region 用户文件夹邮件
                        else
                        {
                            // A user folder clears the account state. Facade._CurrentCustomFolder
                            // stays null when no folder has this name, and in that case no list is
                            // loaded.
                            Facade._CurrentAccountInfo = null;

                            Facade._CurrentOneFacade = null;
                            string str = CurrentSelectFolderViewNode._TreeNodeHeader.Text;

                            Facade._CurrentCustomFolder = null;
                            foreach (CustomFolder cf in _AllCustomFolderNodes._CustomFolderList)
                            {
                                if (cf._CustomFolderInfo._FolderName == str)
                                {
                                    Facade._CurrentCustomFolder = cf;
                                    mw.LoadCustomFolderMessages(str);
                                    MainWindow._MainWindow.treeViewSelectedText.Text = "[邮件][用户文件夹][" + str + "]";
                                    mw.rightSpine._isNotMailboxMailMessage = true;
                                    break;
                                }
                            }
                        }
                          
                    #endregion

                }


                // This runs for every selection change, including one where SelectedItem became
                // null.
                MainWindow._MainWindow.UpdateMessageCountLabel();

                MainWindow._MainWindow._ActionInterFace = MainWindow.ActionInterFace.MailInterFace;
               
        }

        /// <summary>
        /// Maps the selected header text to a mailbox name by substring, in the order shown; "已读"
        /// is tested before "未读", so the first match wins. With no selection it is "收件箱".
        /// </summary>
        public string GetSelectedMailbox()
        {


            string strMailbox = "收件箱";

            // Example: "所有已读邮件" contains "已读" and maps to "已读"; "所有未读邮件" does not contain "已读", so
            // it falls through and maps to "未读".
            if (folderTreeView != null && folderTreeView.SelectedItem != null && ((TreeNodeExt)folderTreeView.SelectedItem)._TreeNodeHeader.Text.Contains("已读")) strMailbox = "已读";
            else
                if (folderTreeView != null && folderTreeView.SelectedItem != null && ((TreeNodeExt)folderTreeView.SelectedItem)._TreeNodeHeader.Text.Contains("未读")) strMailbox = "未读";
            else
                    if (folderTreeView != null && folderTreeView.SelectedItem != null && ((TreeNodeExt)folderTreeView.SelectedItem)._TreeNodeHeader.Text.Contains("发送")) strMailbox = "发送";
            else
                        if (folderTreeView.SelectedItem != null && ((TreeNodeExt)folderTreeView.SelectedItem)._TreeNodeHeader.Text.Contains("删除")) strMailbox = "删除";
            else
                            if (folderTreeView.SelectedItem != null && ((TreeNodeExt)folderTreeView.SelectedItem)._TreeNodeHeader.Text.Contains("垃圾")) strMailbox = "垃圾";
            else
                                if (folderTreeView.SelectedItem != null && ((TreeNodeExt)folderTreeView.SelectedItem)._TreeNodeHeader.Text.Contains("草稿")) strMailbox = "草稿";

            // Besides returning a name, an account-typed selection also updates
            // Facade._CurrentAccountInfo, so calling this has that side effect.
            if (folderTreeView.SelectedItem != null && (((TreeNodeExt)folderTreeView.SelectedItem)._TreeNodeHeader._TreeNodeType == TREE_NODE_TYPE.MailBox
                  || ((TreeNodeExt)folderTreeView.SelectedItem)._TreeNodeHeader._TreeNodeType == TREE_NODE_TYPE.MailAccount))
            {
                Facade._CurrentAccountInfo = (AccountSettings.AccountInfo)((TreeNodeExt)folderTreeView.SelectedItem)._TreeNodeHeader.Tag;
            }

            return strMailbox;
        }

        /// <summary>
        /// Same mapping but to server folder names; the default, also with no selection, is INBOX.
        /// </summary>
        public string GetSelectedMailboxConstants()
        {
            string strMailbox = "INBOX";
            // An account header (text containing "@") or an inbox header maps to INBOX before the
            // other tests, so an account node never maps to another folder.
            if (folderTreeView.SelectedItem != null && (((TreeNodeExt)folderTreeView.SelectedItem)._TreeNodeHeader.Text.Contains("@") || ((TreeNodeExt)folderTreeView.SelectedItem)._TreeNodeHeader.Text.Contains("收件箱")))
            {
                strMailbox = "INBOX";
            }
            else if (folderTreeView.SelectedItem != null && ((TreeNodeExt)folderTreeView.SelectedItem)._TreeNodeHeader.Text.Contains("已读"))
            {
                strMailbox = "Read";
            }
            else if (folderTreeView.SelectedItem != null && ((TreeNodeExt)folderTreeView.SelectedItem)._TreeNodeHeader.Text.Contains("未读"))
            {
                strMailbox = "Unread";
            }
            else if (folderTreeView.SelectedItem != null && ((TreeNodeExt)folderTreeView.SelectedItem)._TreeNodeHeader.Text.Contains("发送"))
            {
                strMailbox = "Sent";
            }
            else if (folderTreeView.SelectedItem != null && ((TreeNodeExt)folderTreeView.SelectedItem)._TreeNodeHeader.Text.Contains("删除"))
            {
                strMailbox = "Trash";
            }
            else if (folderTreeView.SelectedItem != null && ((TreeNodeExt)folderTreeView.SelectedItem)._TreeNodeHeader.Text.Contains("垃圾"))
            {
                strMailbox = "Junk";
            }
            else if (folderTreeView.SelectedItem != null && ((TreeNodeExt)folderTreeView.SelectedItem)._TreeNodeHeader.Text.Contains("草稿"))
            {
                strMailbox = "Drafts";
            }

            return strMailbox;
        }

        public string GetSelectedFolder()
        {
            // Returns the header text of the selection, or an empty string when nothing is
            // selected. clearFolderMenuItem_Click tests substrings of this value.
            string strFolder = "";

            if (folderTreeView.SelectedItem != null)
            {
                
                strFolder = ((TreeNodeExt)folderTreeView.SelectedItem)._TreeNodeHeader.Text;
            }
            return strFolder;
           
        }

        public TreeNodeExt GetSelectedFolderNode()
        {

            // Returns the selected node, or null; the handlers in this class check for null before
            // using it.
            TreeNodeExt node = null;

            if (folderTreeView.SelectedItem != null)
            {
                node = ((TreeNodeExt)folderTreeView.SelectedItem);
            }
            return node;
        }

        public void SetSelectedFolder(TreeNodeExt treenode)
        {

            treenode.IsSelected = true;

        }

        private void FolderView_Load(object sender, RoutedEventArgs e)
        {

        }

        private void folderTreeView_LostFocus(object sender, RoutedEventArgs e)
        {
            // Each focus change is recorded on the main window as FOCUSE_CONTROL.FolderView, in
            // separate fields for lost and gained focus.
            MainWindow._MainWindow._LastLostFocuseControl = MainWindow.FOCUSE_CONTROL.FolderView;

        }

        private void folderTreeView_GotFocus(object sender, RoutedEventArgs e)
        {
            MainWindow._MainWindow._LastGotFocuseControl = MainWindow.FOCUSE_CONTROL.FolderView;
        }

        public delegate void DoWork();

        private void folderTreeView_Drop(object sender, System.Windows.DragEventArgs e)
        {
            try
            {
                // The drop target is the TextBlock the mail was released on. Only a block named
                // "Content" whose trimmed text names a user folder gets the selected mails moved,
                // through the mail list. The block's highlight is reset in either case. Any
                // exception, such as e.Source not being a TextBlock, is caught, so a drop anywhere
                // else does nothing.
                TextBlock tb = (TextBlock)e.Source;
                if (tb != null && tb.Name == "Content")
                {
                    TreeNodeExt node = _AllCustomFolderNodes.GetCustomFolderNodeByName(tb.Text.Trim());
                    if (node != null)
                    {
                        MainWindow._MainWindow.mailList.MoveSelectedMail(node);
                    }

                    tb.Background = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
                }
            }
            catch(Exception)
            {

            }

        }

        private void folderTreeView_DragEnter(object sender, System.Windows.DragEventArgs e)
        {
            try
            {
                // Highlights a "Content" block while a drag is over it; DragLeave and Drop set the
                // background back to transparent.
                TextBlock tb = (TextBlock)e.Source;
                if (tb != null && tb.Name == "Content")
                {
                    tb.Background = new SolidColorBrush(System.Windows.SystemColors.ControlLightLightColor);
                }
            }
            catch (Exception)
            {

            }
        }

        private void folderTreeView_DragLeave(object sender, System.Windows.DragEventArgs e)
        {
            try
            {
                // Removes the highlight set in folderTreeView_DragEnter. As in the other drag
                // handlers, a source that is not a TextBlock is ignored through the caught
                // exception.
                TextBlock tb = (TextBlock)e.Source;
                if (tb != null && tb.Name == "Content")
                {
                    tb.Background = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
                }
            }
            catch (Exception)
            {

            }
            }
    }
}
