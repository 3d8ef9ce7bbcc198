using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// Tree node for one note folder under the notes root; the header's Tag points back here so
    /// handlers can reach the folder from the selected node. The callers keep NotesFolderNodeList.
    /// </summary>
    public class NotesFolderNode
    {
        public TreeView _NoteTreeView;
        public NotesFolderInfo _NotesFolderInfo;
        public NotesFolder _NotesFolder;
        public AllNotesFoldersNode _AllNotesFoldersNode;
        public AllNotesFoldersInfo _AllNotesFoldersInfo;
        public TreeNodeExt _Node;

        public NotesFolderNode(TreeView noteTreeView, NotesFolderInfo notesFolderInfo, AllNotesFoldersNode allNotesFoldersNode, AllNotesFoldersInfo allNotesFoldersInfo)
        {
            _NoteTreeView = noteTreeView;
            _NotesFolderInfo = notesFolderInfo;
            _AllNotesFoldersNode = allNotesFoldersNode;
            _AllNotesFoldersInfo = allNotesFoldersInfo;

            TreeNodeHeader tnh = new TreeNodeHeader();
            tnh.Name = Constants.NotesSubFolderName;
            tnh.Text = _NotesFolderInfo._FolderName;
            tnh.CounterTextColor = System.Windows.Media.Colors.DarkRed;
            tnh.Tag = this;
            tnh.ToolTipText = "用户笔记文件夹 - " + _NotesFolderInfo._FolderName;
            tnh.Icon.Source = new BitmapImage(new Uri(@"/Resources/TreeViewIcons/Folder_32_01.png", UriKind.Relative));
            tnh.IconSelected.Source = new BitmapImage(new Uri(@"/Resources/TreeViewIcons/FolderOpen_32_01.png", UriKind.Relative));
            tnh._TreeNodeType = TREE_NODE_TYPE.NoteFolder;

            _Node = new TreeNodeExt(tnh);
            if (!_AllNotesFoldersNode._Node.Items.Contains(_Node))
            {
                _AllNotesFoldersNode._Node.Items.Add(_Node);
            }
        }

        /// <summary>
        /// Call once _NotesFolder is set: the header counter then follows the folder's note count.
        /// </summary>
        public void Add_PropertyChanged()
        {
            if (_NotesFolder != null)
            {
                _NotesFolder.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(NotesFolder_PropertyChanged);
            }
        }

        private void NotesFolder_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "NotesCount")
            {
                _Node._TreeNodeHeader.SetCounter(_NotesFolder._NotesCount);
                _NoteTreeView.InvalidateVisual();
            }
        }
    }
}
