/*
 * Wraps one markdown folder record in a tree node whose header shows the folder name and folder
 * icons and points back to this object through its Tag. Each constructor registers the node in the
 * root's MarkDownsFolderNodeList. The first constructor always hangs it under the root tree node,
 * the second only when addTreeNode is true. Once _MarkDownsFolder is set, Add_PropertyChanged ties
 * the header counter to that folder's markdown count.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;


namespace SelteRex.DesktopClient.WPF
{
    public class MarkDownsFolderNode
    {
        public MarkDownView _MarkDownView;
        public TreeView _MarkDownTreeView;
        public MarkDownsFolderInfo _MarkDownsFolderInfo;
        public MarkDownsFolder _MarkDownsFolder;
        public AllMarkDownsFoldersNode _AllMarkDownsFoldersNode;
        public AllMarkDownsFoldersInfo _AllMarkDownsFoldersInfo;
        public TreeNodeExt _Node;

        /// <summary>
        /// A call with four arguments binds to this constructor rather than the next one, because
        /// C# prefers the overload that needs no default argument.
        /// </summary>
        public MarkDownsFolderNode(TreeView  markDownview, MarkDownsFolderInfo MarkDownsfolderinfo, AllMarkDownsFoldersNode allMarkDownsfoldernode, AllMarkDownsFoldersInfo allMarkDownsfoldersinfo)
        {
            _MarkDownTreeView = markDownview;
            _MarkDownsFolderInfo = MarkDownsfolderinfo;
            _AllMarkDownsFoldersNode = allMarkDownsfoldernode;
            _AllMarkDownsFoldersInfo = allMarkDownsfoldersinfo;

            TreeNodeHeader tnh = new TreeNodeHeader();
            tnh.Name = "MarkDownsSubFolder";
            tnh.Text = _MarkDownsFolderInfo._FolderName;
            tnh.CounterTextColor = System.Windows.Media.Colors.DarkRed;
            tnh.Tag = this;
            tnh.ToolTipText = "用户笔记文件夹 - " + _MarkDownsFolderInfo._FolderName;
            tnh.Icon.Source = new BitmapImage(new System.Uri(@"/Resources/TreeViewIcons/Folder_32_01.png", UriKind.Relative));
            tnh.IconSelected.Source = new BitmapImage(new System.Uri(@"/Resources/TreeViewIcons/FolderOpen_32_01.png", UriKind.Relative));
            tnh._TreeNodeType = TREE_NODE_TYPE.MarkDownFolder;

            _Node = new TreeNodeExt(tnh);
            // The node was just created, so Contains is false here and the node is always added.
            if (!_AllMarkDownsFoldersNode._Node.Items.Contains(_Node))
            {
                _AllMarkDownsFoldersNode._Node.Items.Add(_Node);
            }
            _AllMarkDownsFoldersNode.MarkDownsFolderNodeList.Add(this);
        }

        public MarkDownsFolderNode(TreeView markDownview, MarkDownsFolderInfo MarkDownsfolderinfo, AllMarkDownsFoldersNode allMarkDownsfoldernode, AllMarkDownsFoldersInfo allMarkDownsfoldersinfo, bool addTreeNode = true)
        {
            _MarkDownTreeView = markDownview;
            _MarkDownsFolderInfo = MarkDownsfolderinfo;
            _AllMarkDownsFoldersNode = allMarkDownsfoldernode;
            _AllMarkDownsFoldersInfo = allMarkDownsfoldersinfo;

            TreeNodeHeader tnh = new TreeNodeHeader();
            tnh.Name = "MarkDownsSubFolder";
            tnh.Text = _MarkDownsFolderInfo._FolderName;
            tnh.CounterTextColor = System.Windows.Media.Colors.DarkRed;
            tnh.Tag = this;
            tnh.ToolTipText = "用户笔记文件夹 - " + _MarkDownsFolderInfo._FolderName;
            tnh.Icon.Source = new BitmapImage(new System.Uri(@"/Resources/TreeViewIcons/Folder_32_01.png", UriKind.Relative));
            tnh.IconSelected.Source = new BitmapImage(new System.Uri(@"/Resources/TreeViewIcons/FolderOpen_32_01.png", UriKind.Relative));
            tnh._TreeNodeType = TREE_NODE_TYPE.MarkDownFolder;

            _Node = new TreeNodeExt(tnh);

            // With addTreeNode false the node is still built and listed in MarkDownsFolderNodeList
            // but left out of the root's Items; & evaluates both sides, which gives the same
            // result here as &&.
            if (!_AllMarkDownsFoldersNode._Node.Items.Contains(_Node) & addTreeNode)
            {
                _AllMarkDownsFoldersNode._Node.Items.Add(_Node);
            }
            _AllMarkDownsFoldersNode.MarkDownsFolderNodeList.Add(this);

        }

        /// <summary>
        /// node.Tag must be a TreeNodeHeader or the cast throws. The header is rewritten in place
        /// and then wrapped in a new TreeNodeExt, so _Node ends up a different object from node.
        /// </summary>
        public void RebuildTreeNode(TreeNodeExt node)
        {
            TreeNodeHeader tnh = (TreeNodeHeader)node.Tag;

            _Node = node;

            tnh.Name = "MarkDownsSubFolder";
            tnh.Text = _MarkDownsFolderInfo._FolderName;
            tnh.CounterTextColor = System.Windows.Media.Colors.DarkRed;
            tnh.Tag = this;
            tnh.ToolTipText = "用户笔记文件夹 - " + _MarkDownsFolderInfo._FolderName;
            tnh.Icon.Source = new BitmapImage(new System.Uri(@"/Resources/TreeViewIcons/Folder_32_01.png", UriKind.Relative));
            tnh.IconSelected.Source = new BitmapImage(new System.Uri(@"/Resources/TreeViewIcons/FolderOpen_32_01.png", UriKind.Relative));
            tnh._TreeNodeType = TREE_NODE_TYPE.MarkDownFolder;

            _Node = new TreeNodeExt(tnh);

        }

        /// <summary>
        /// Does nothing while _MarkDownsFolder is null; each further call adds one more
        /// subscription, so the handler would run once per call.
        /// </summary>
        public void Add_PropertyChanged()
        {
            if (_MarkDownsFolder != null)
            {
                _MarkDownsFolder.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(MarkDownsFolder_PropertyChanged);
            }
        }

        private void MarkDownsFolder_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other property names are ignored; on a count change the header counter is set from
            // _MarkDownsCount and the tree view is asked to redraw.
            if (e.PropertyName == "MarkDownsCount")
            {
                _Node._TreeNodeHeader.SetCounter(_MarkDownsFolder._MarkDownsCount);
                _MarkDownTreeView.InvalidateVisual();
            }
        }
    }
}
