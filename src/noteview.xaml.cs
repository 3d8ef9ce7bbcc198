/*
 * Provides the left-hand notes tree, with note folders and tags, and connects it to the note list
 * and the editor pane. On load it builds the folder root and the tag root once, in static fields
 * that every instance shares. When the selection changes, it points the static stores on
 * RightSpine and NoteList at the selected folder or tag, then asks the note list to reload or
 * process a cell. Menu handlers read the selected header's Name ("NotesRootFolder",
 * "NotesSubFolder" or "NoteTag") to decide whether an action is allowed. Dropping onto a folder
 * header moves the note selected in the list into that folder.
 */
using ICSharpCode.SharpZipLib.Zip;
using System.Windows;
using System.Windows.Controls;
using System;
using System.Windows.Media;
using Microsoft.Win32;
using System.Windows.Threading;
using WF = System.Windows.Forms;
using SD = System.Drawing;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// NoteView.xaml 的交互逻辑
    /// </summary>
    public partial class NoteView : UserControl
    {
        /// <summary>
        /// Static, so one folder tree is shared by every NoteView. It is created in
        /// _NotesView_Loaded, and the other handlers dereference it without a null check.
        /// </summary>
        public static AllNotesFoldersNode _AllNotesFoldersNode = null;
        /// <summary>
        /// Built from the folder root, so it has to be created after _AllNotesFoldersNode.
        /// </summary>
        public static AllTagsNode _AllTagsNode = null;
        private SD.Font _font = null;
        private SD.Font _boldFont = null;//字体
        /// <summary>
        /// Set whenever a tag node becomes selected, through either selection path, and not cleared
        /// when a folder is selected afterwards.
        /// </summary>
        public static TagNode _SelectedTagNode = null;
        public static string _SelectedTagNodeText = null;

        public bool _Loaded = false;
        private Brush _textBlockTextBrush = null;

        public NoteView()
        {
            InitializeComponent();
            // Lets the control accept drops, so the noteTreeView drag handlers below can receive
            // drop events.
            this.AllowDrop = true;
        }


        #region NotesView

        /// <summary>
        /// 2016-05-24 Notes树控件加载(NotesView_Loaded)
        /// </summary>
        private void _NotesView_Loaded(object sender, RoutedEventArgs e)
        {
            // The null checks make repeated Loaded events reuse the existing root nodes instead of
            // building a second tree.
            if (_AllNotesFoldersNode == null)
            {
                _AllNotesFoldersNode = new AllNotesFoldersNode(this.noteTreeView, null);
            }
            if (_AllTagsNode == null)
            {
                _AllTagsNode = new AllTagsNode(this, _AllNotesFoldersNode);
            }
            // The tag root's counter is its number of child items, which is the number of tags
            // rather than a count of notes.
            _AllTagsNode._Node._TreeNodeHeader.SetCounter(_AllTagsNode._Node.Items.Count);
        }

        /// <summary>
        /// Refreshes only the counters. Each folder shows its store's note count, each tag shows
        /// its own store's count, and the tag root shows the tag count. Both static roots must
        /// already exist.
        /// </summary>
        public void NoteView_Reload()
        {
            foreach (NotesFolderNode _NotesFolderNode in _AllNotesFoldersNode.NotesFolderNodeList) {
                _NotesFolderNode._Node._TreeNodeHeader.SetCounter(_NotesFolderNode._NotesFolder._noteStore.Notes.Count);
            }
            foreach (TagNode _TagNode in _AllTagsNode.TagNodeList)
            {
                _TagNode._Node._TreeNodeHeader.SetCounter(_TagNode._notesStore.Notes.Count);
            }
            _AllTagsNode._Node._TreeNodeHeader.SetCounter(_AllTagsNode._Node.Items.Count);
        }

        /// <summary>
        /// 2016-05-03 新建笔记文件夹
        /// </summary>
        public void newFolderMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // With no selection the name is "", so this refuses as well. New folders can only be
            // created directly under the root folder.
            if (GetSelectedNotesViewNodeName() != "NotesRootFolder") {
                MessageBox.Show("只能在 [ 笔记根文件夹 ] 创建用户笔记文件夹!", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            NewNotesFolderDialog _NewNotesFolderDialog = new NewNotesFolderDialog();
            // ShowDialog returns bool?, so both false and null count as cancel. Selecting the new
            // node raises SelectedItemChanged, which loads that folder's note list.
            if (_NewNotesFolderDialog.ShowDialog() == true)
            {
                this.noteTreeView.InvalidateVisual();
                _NewNotesFolderDialog._NewNode.IsSelected = true;
            }
        }

        /// <summary>
        /// 2016-05-03 重命名笔记文件夹
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void renameFolderMenuItem_Click(object sender, RoutedEventArgs e)
        {
            TreeNodeExt _SelectedNode = GetSelectedNotesViewNode();
            // A null selection, the root, and tag nodes all fall through to the message box.
            if (_SelectedNode != null && _SelectedNode._TreeNodeHeader.Name == "NotesSubFolder")//只能在笔记子文件夹重命名！
            {
                //2016-05-15,解决NoteList重命名影响RightEditNoteSpine笔记显示问题 
                MainWindow._MainWindow.rightSpine.noteHtmlEditor.BodyHtml = "<html><body></body></html>";
                // The same dialog is reused for renaming by handing it the existing node and a
                // different title.
                var _Dialog = new NewNotesFolderDialog() { _Node = _SelectedNode, Title = "重命名笔记文件夹" };
                _Dialog.ShowDialog();
            } else 
                MessageBox.Show("只能对笔记子文件夹重命名！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// 2016-09-02 重新加载选中的笔记文件夹下面的笔记列表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void refreshFolderMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // At the root, the folder tree is reloaded first and then the tag tree, which is built
            // from the folder tree. For a sub-folder, only that folder is refreshed and then the
            // note list is reloaded from it.
            if (GetSelectedNotesViewNodeName() == "NotesRootFolder")
            {
                _AllNotesFoldersNode.ReLoad();//重新加载笔记树
                _AllTagsNode.ReLoad();
            }

            if (GetSelectedNotesViewNodeName() == "NotesSubFolder")
            {
                ((NotesFolderNode)this.GetSelectedNotesViewNode()._TreeNodeHeader.Tag)._NotesFolder.RefreshNotesFolder();
                MainWindow._MainWindow.noteList.LoadNotesFolderNoteInfo();
                this.noteTreeView.InvalidateVisual();
            }
        }

        /// <summary>
        /// 删除选中的笔记文件夹下面的笔记
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void clearFolderMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Passing the static store by ref lets ClearFolder replace the store that RightSpine
            // reads, not just empty it.
            if (MainWindow._MainWindow.noteView.GetSelectedNotesViewNodeName() == "NotesSubFolder")
            {
                ((NotesFolderNode)this.GetSelectedNotesViewNode()._TreeNodeHeader.Tag)._NotesFolder.ClearFolder(ref RightSpine._notesStore);
                this.noteTreeView.InvalidateVisual();
            }
        }

        /// <summary>
        /// 2016-06-20 删除笔记文件夹和文件夹下面的笔记文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void deleteFolderMenuItem_Click(object sender, RoutedEventArgs e)
        {
            TreeNodeExt _SelectedNode = GetSelectedNotesViewNode();
            // The folder is identified to DeleteNotesFolder by its header text, so folder names
            // act as keys.
            if (_SelectedNode != null && _SelectedNode.Name == "NotesSubFolder")
            {
                _AllNotesFoldersNode.DeleteNotesFolder(_SelectedNode._TreeNodeHeader.Text);
            }
        }
    
        /// <summary>
        /// 2016-05-21 新建笔记
        /// </summary>
        public void newNoteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Notes can only be created inside a user folder, since a tag or the root has no
            // folder to hold them.
            if (GetSelectedNotesViewNodeName() != "NotesSubFolder")
            {
                MessageBox.Show("只能在 [ 用户笔记文件夹 ] 里，创建笔记！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Information);
            } else
                MainWindow._MainWindow.rightSpine.NewNote();
        }

        /// <summary>
        /// 2016-05-07 删除笔记菜单事件
        /// </summary>
        private void deleteNoteMenuItem_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 2016-05-08 导入笔记文件
        /// </summary>
        private void importNoteMenuItem_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 2016-05-03 当TreeView选中项改变后，显示笔记文件夹的列表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void noteTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Selecting the root folder matches neither branch and leaves the list and editor as
            // they were. For a sub-folder, RightSpine and NoteList are given the same store, info
            // and folder before the list is reloaded.
            if (GetSelectedNotesViewNodeName() == "NotesSubFolder")
            {
                MainWindow._isTagNodeSeleted = false;
                MainWindow._MainWindow._ActionInterFace = MainWindow.ActionInterFace.NoteInterFace;
                
                NotesFolderNode _NotesFolderNode = (NotesFolderNode)this.GetSelectedNotesViewNode()._TreeNodeHeader.Tag;
                RightSpine._notesStore = _NotesFolderNode._NotesFolder._noteStore;
                RightSpine._notesFolderInfo = _NotesFolderNode._NotesFolderInfo;
                RightSpine._notesFolder = _NotesFolderNode._NotesFolder;
                // Saves the folder that has just been selected, each time the selection switches
                // to a sub-folder.
                RightSpine._notesFolder.SaveNotesFolder();//切换笔记目录的时候保存一次
                NoteList._notesFolder = _NotesFolderNode._NotesFolder;
                NoteList._notesStore = _NotesFolderNode._NotesFolder._noteStore;
                NoteList._notesFolderInfo = _NotesFolderNode._NotesFolderInfo;
                NoteList._notesFolderNode = (NotesFolderNode)this.GetSelectedNotesViewNode()._TreeNodeHeader.Tag;
                MainWindow._MainWindow.noteList.LoadNotesFolderNoteInfo_Ext();
                MainWindow._MainWindow.treeViewSelectedText.Text = "[笔记][笔记文件夹][" + this.GetSelectedNotesViewNode()._TreeNodeHeader.Text + "]";
            }
            // For a tag, only NoteList's store is swapped, and RightSpine keeps the last folder's
            // store. _isTagNodeNotesStore tells the list that its store belongs to a tag.
            if (GetSelectedNotesViewNodeName() == "NoteTag")
            {
                MainWindow._isTagNodeSeleted = true;
                MainWindow._MainWindow._ActionInterFace = MainWindow.ActionInterFace.NoteInterFace;
                NoteList._notesStore = ((TagNode)this.GetSelectedNotesViewNode()._TreeNodeHeader.Tag)._notesStore;

                _SelectedTagNode = (TagNode)this.GetSelectedNotesViewNode()._TreeNodeHeader.Tag;
                _SelectedTagNodeText = _SelectedTagNode._tagText;
                MainWindow._MainWindow.noteList._isTagNodeNotesStore = true;
                MainWindow._MainWindow.noteList.LoadNotesFolderNoteInfo_Ext();
                MainWindow._MainWindow.treeViewSelectedText.Text = "[笔记][标签][" + this.GetSelectedNotesViewNode()._TreeNodeHeader.Text + "]";
            }
        }


        /// <summary>
        /// 2016-08-14 响应上下键进行加载笔记列表
        /// </summary>
        /// <param name="noteInfo"></param>
        public void ProcessTreeNodeClick(NoteInfo noteInfo = null, int refreshRightNoteSpineIndex = 0) {
            if (GetSelectedNotesViewNodeName() == "NotesSubFolder")
            {
                MainWindow._isTagNodeSeleted = false;
                MainWindow._MainWindow._ActionInterFace = MainWindow.ActionInterFace.NoteInterFace;
                MainWindow._MainWindow.rightSpine.noteHtmlEditor._cantNewNote = false;//false 能够新建

                NotesFolderNode _NotesFolderNode = (NotesFolderNode)this.GetSelectedNotesViewNode()._TreeNodeHeader.Tag;
                RightSpine._notesStore = _NotesFolderNode._NotesFolder._noteStore;
                RightSpine._notesFolderInfo = _NotesFolderNode._NotesFolderInfo;
                RightSpine._notesFolder = _NotesFolderNode._NotesFolder;
                NoteList._notesFolder = _NotesFolderNode._NotesFolder;
                NoteList._notesStore = _NotesFolderNode._NotesFolder._noteStore;
                NoteList._notesFolderInfo = _NotesFolderNode._NotesFolderInfo;
                NoteList._notesFolderNode = (NotesFolderNode)this.GetSelectedNotesViewNode()._TreeNodeHeader.Tag;
                // The refresh index is given to RightSpine before the cell click, so the editor
                // already has it when the list processes the click.
                RightSpine.NeedRefreshIndex(refreshRightNoteSpineIndex);
                MainWindow._MainWindow.noteList.ProcessCellClick(noteInfo,refreshRightNoteSpineIndex);
                MainWindow._MainWindow.treeViewSelectedText.Text = "[笔记][笔记文件夹][" + this.GetSelectedNotesViewNode()._TreeNodeHeader.Text + "]";
            }
            if (GetSelectedNotesViewNodeName() == "NoteTag")
            {
                MainWindow._isTagNodeSeleted = true;
                MainWindow._MainWindow.rightSpine.noteHtmlEditor._cantNewNote = true;//true 不能新建
                MainWindow._MainWindow._ActionInterFace = MainWindow.ActionInterFace.NoteInterFace;
                // As in the selection handler, RightSpine's folder fields are left untouched for
                // tags.
                NoteList._notesStore = ((TagNode)this.GetSelectedNotesViewNode()._TreeNodeHeader.Tag)._notesStore;

                _SelectedTagNode = (TagNode)this.GetSelectedNotesViewNode()._TreeNodeHeader.Tag;
                _SelectedTagNodeText = _SelectedTagNode._tagText;
                MainWindow._MainWindow.noteList._isTagNodeNotesStore = true;
                
                //2016-08-14
                RightSpine.NeedRefreshIndex(refreshRightNoteSpineIndex);
                MainWindow._MainWindow.noteList.ProcessCellClick(noteInfo, refreshRightNoteSpineIndex);
                MainWindow._MainWindow.treeViewSelectedText.Text = "[笔记][标签][" + this.GetSelectedNotesViewNode()._TreeNodeHeader.Text + "]";
            }
        }

        /// <summary>
        /// 2016-05-17
        /// </summary>
        /// <returns></returns>
        public TreeNodeExt GetSelectedNotesViewNode()
        {
            // The cast assumes every tree item is a TreeNodeExt. Returns null when nothing is
            // selected.
            if (this.noteTreeView.SelectedItem != null)
            {
                return (TreeNodeExt)this.noteTreeView.SelectedItem;
            }
            return null;
        }

        /// <summary>
        /// Returns "" rather than null, so callers can compare the name to a string literal without
        /// a null check.
        /// </summary>
        public string GetSelectedNotesViewNodeName()
        {
            if (this.noteTreeView.SelectedItem != null)
            {
                return ((TreeNodeExt)this.noteTreeView.SelectedItem)._TreeNodeHeader.Name;
            }
            return "";
        }
        /// <summary>
        /// Returns the selected header's display text, or "" when nothing is selected.
        /// </summary>
        public string GetSelectedNotesViewNodeText() {
            if (this.noteTreeView.SelectedItem != null)
            {
                return ((TreeNodeExt)this.noteTreeView.SelectedItem)._TreeNodeHeader.Text;
            }
            return "";
        }
        
        #endregion

        /// <summary>
        /// Records the tree as the control that last lost focus, for MainWindow to read.
        /// </summary>
        private void noteTreeView_LostFocus(object sender, RoutedEventArgs e)
        {
            MainWindow._MainWindow._LastLostFocuseControl = MainWindow.FOCUSE_CONTROL.NoteView;
        }

        /// <summary>
        /// Records the tree as the control that last gained focus.
        /// </summary>
        private void noteTreeView_GotFocus(object sender, RoutedEventArgs e)
        {
            MainWindow._MainWindow._LastGotFocuseControl = MainWindow.FOCUSE_CONTROL.NoteView;
        }



        /// <summary>
        /// Only a header TextBlock named "Content" counts as a target. Its trimmed text is looked
        /// up as a folder name, and the note currently selected in the list is moved there when a
        /// folder matches. The background is reset either way, undoing the highlight from
        /// DragEnter. Any other source ends in the catch with no effect.
        /// </summary>
        private void noteTreeView_Drop(object sender, DragEventArgs e)
        {
            try { 
                TextBlock target = (TextBlock)e.Source;
                if (target != null) {
                    if (target.Name == "Content")
                    {
                        TreeNodeExt _TreeNodeExt = _AllNotesFoldersNode.GetNotesFolderNodeByName(target.Text.Trim());
                        if (_TreeNodeExt != null)
                        {
                            MainWindow._MainWindow.noteList.MoveSelectedNote(_TreeNodeExt);
                        }
                        target.Background = new SolidColorBrush(Colors.Transparent);
                    }
                }
            } catch (Exception ex) {
            }
        }

        private void noteTreeView_DragOver(object sender, DragEventArgs e)
        {
        }

        /// <summary>
        /// Highlights a folder header while a drag is over it. The matching DragLeave or Drop
        /// clears the highlight.
        /// </summary>
        private void noteTreeView_DragEnter(object sender, DragEventArgs e)
        {
            try
            {
                TextBlock target = (TextBlock)e.Source;
                if (target != null) {
                    if (target.Name == "Content") {
                        target.Background = new SolidColorBrush(SystemColors.ControlLightLightColor);
                    }
                }
            }
            catch (Exception ex) { 
            }
        }

        /// <summary>
        /// Clears the highlight when the drag leaves the header without dropping.
        /// </summary>
        private void noteTreeView_DragLeave(object sender, DragEventArgs e)
        {
            try
            {
                TextBlock target = (TextBlock)e.Source;
                if (target != null) {
                    if (target.Name == "Content") {
                        target.Background = new SolidColorBrush(Colors.Transparent);
                    }
                }
            }
            catch (Exception ex) { 
            
            }
        }
    }
}
