/*
 * Builds the tree entry for one custom folder and registers it with the shared parent node and
 * node list. It then keeps the entry's counter in step with the folder's message count.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// 存储和管理新添加的用户邮件目录对应的节点
    /// 每个用户邮件目录对应一个此类的对象
    /// </summary>
    public class CustomFolderNode
    {
        /// <summary>
        /// Adds the tree item to the parent node's Items only once, but appends this object to
        /// CustomFolderNodeList on every construction. The header's Tag holds the folder path.
        /// </summary>
        public CustomFolderNode(TreeView foldertreeview, CustomFolderInfo customfolderinfo, AllCustomFolderNodes allcustomfoldernodes, AllCustomFoldersInfo allcustomfoldersinfo)
        {
            _FolderTreeView = foldertreeview;
            _CustomFolderInfo = customfolderinfo;
            _AllCustomFolderNodes = allcustomfoldernodes;
            _AllCustomFoldersInfo = allcustomfoldersinfo;

            TreeNodeHeader _header = new TreeNodeHeader();
            _header.Name = "__Custom_Folder_";
            _header.Text = _CustomFolderInfo._FolderName;
            _header.Tag = _CustomFolderInfo._FolderPath;
            _header.CounterTextColor = Colors.Green;
            _header.ToolTipText = "用户邮件目录 - " + _CustomFolderInfo._FolderName;
            _header._TreeNodeType = TREE_NODE_TYPE.CustomFolder;
            _Node = new TreeNodeExt(_header);

            if (!_AllCustomFolderNodes._Node.Items.Contains(_Node))
                _AllCustomFolderNodes._Node.Items.Add(_Node);

            _AllCustomFolderNodes.CustomFolderNodeList.Add(this);
        }

        /// <summary>
        /// _CustomFolder must be assigned first. Each call adds another subscription, so calling
        /// twice updates the counter twice per change.
        /// </summary>
        public void Add_PropertyChanged()
        {
            if (_CustomFolder != null)
            {
                _CustomFolder.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(CustomFolder_PropertyChanged);
            }
        }

        /// <summary>
        /// Reacts only to the MessagesCount notification: it copies the folder's count into the
        /// header counter and asks the tree to redraw.
        /// </summary>
        private void CustomFolder_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MessagesCount")
            {
                _Node._TreeNodeHeader.SetCounter(_CustomFolder._messagescount);
                _FolderTreeView.InvalidateVisual();
            }
        }

        public CustomFolder _CustomFolder;

        public CustomFolderInfo _CustomFolderInfo;

        public TreeNodeExt _Node;

        public AllCustomFolderNodes _AllCustomFolderNodes;
        public AllCustomFoldersInfo _AllCustomFoldersInfo;
        public FolderView _FolderView;
        public TreeView _FolderTreeView;
        private int _messagescount = 0;
    }
}
