/*
 * Builds and maintains the notes side of a WPF tree view. AllNotesFoldersNode keeps the root note
 * folders in step with an XML config file and with the subdirectories of MainWindow._NotesFolder,
 * pairing each NotesFolderInfo with a NotesFolderNode and a NotesFolder. AllTagsNode derives a tag
 * branch from the notes those folders hold. Folder lookups, copy and delete all search
 * _NotesFolderList by exact folder name. AllTagsNode reads _AllNotesFoldersNode._NotesFolderList,
 * so folders must be loaded before its ReLoad runs; NoteTagTextChangedProcess then patches counts
 * and nodes one tag at a time instead of rebuilding.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// Root of the note folder tree: it owns the config paths, the loaded folder info and two
    /// lists, NotesFolderNodeList and _NotesFolderList, to which the node and the folder for one
    /// NotesFolderInfo are added together and from which they are removed together.
    /// </summary>
    public class AllNotesFoldersNode
    {
        public List<NotesFolderNode> NotesFolderNodeList
        {
            // Creates the list lazily, so the getter never returns null, even after null was
            // assigned through the setter.
            get { if (_notesFolderNodeList == null) { _notesFolderNodeList = new List<NotesFolderNode>(); } return _notesFolderNodeList; }
            set { _notesFolderNodeList = value; }
        }
        private List<NotesFolderNode> _notesFolderNodeList = null;

        /// <summary>
        /// Folders in load order; every lookup by name below walks this list, not
        /// NotesFolderNodeList, and takes the first exact, case-sensitive match.
        /// </summary>
        public List<NotesFolder> _NotesFolderList = new List<NotesFolder>();

        /// <summary>
        /// 笔记根文件夹配置文件名
        /// </summary>
        public string _AllNotesFolderCfgFileName = "";
        /// <summary>
        /// 笔记根文件夹配置文件名
        /// </summary>
        public string _AllNotesFolderCfgPath = "";

        /// <summary>
        /// 笔记根文件夹路径
        /// </summary>
        public string _NoteRootFolderPath = "";

        /// <summary>
        /// 笔记根文件信息
        /// </summary>
        public AllNotesFoldersInfo _AllNotesFoldersInfo;

        /// <summary>
        /// 树视图笔记根文件夹节点
        /// </summary>
        public TreeNodeExt _Node;

        public AllTagsNode _AllTagsNode;
        public NoteView _NoteView;
        public System.Windows.Controls.TreeView _NoteTreeView;

        /// <summary>
        /// Paths and _Node are set before the early return below, so a caller such as the move
        /// dialog can use _Node even when no folders get loaded.
        /// </summary>
        public AllNotesFoldersNode(System.Windows.Controls.TreeView _notesview, System.Windows.Controls.TreeView _treeview = null)
        {
            _NoteTreeView = _notesview;

            _NoteRootFolderPath = MainWindow._NotesFolder;

            #region 树视图笔记根文件夹节点
            TreeNodeHeader treeheader = new TreeNodeHeader();
            treeheader.Name = "NotesRootFolder";
            treeheader.Text = "笔记根文件夹";
            treeheader.Tag = _NoteRootFolderPath;
            treeheader.ToolTipText = "笔记根文件夹";
            treeheader.IsTextBold = true;
            treeheader.Icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/TreeViewIcons/Folder_32_01.png", UriKind.Relative));
            treeheader.IconSelected.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/TreeViewIcons/FolderOpen_32_01.png", UriKind.Relative));
            treeheader._TreeNodeType = TREE_NODE_TYPE.NoteFolderRoot;
            _Node = new TreeNodeExt(treeheader);
            #endregion

            #region  笔记根文件夹配置文件名
            // With _NotesFolder D:\Data the config file is D:\Data\Notes Root Folders.xml and
            // _AllNotesFolderCfgPath is D:\Data\, whose trailing backslash lets folder names be
            // appended directly.
            _AllNotesFolderCfgFileName = MainWindow._NotesFolder + "\\Notes Root Folders.xml";
            _AllNotesFolderCfgPath = MainWindow._NotesFolder + "\\";
            if (!Directory.Exists(_AllNotesFolderCfgPath))
            {
                Directory.CreateDirectory(_AllNotesFolderCfgPath);
            }
            #endregion


            // Without a main window the object stays half built: _AllNotesFoldersInfo is null, no
            // folders are loaded and the root node is not put into the tree view; ReLoad clears
            // _AllNotesFoldersInfo's list, so it needs this full path to have run first.
            if (MainWindow._MainWindow is null)
            {
                return;
            }

            #region 加载笔记根文件夹
            //root folder info
            _AllNotesFoldersInfo = AllNotesFoldersInfo.Load(_AllNotesFolderCfgFileName);

            // Rebuilds each stored path from the current root plus the folder name, so a config
            // written under another root points at folders under this one, then saves the
            // corrected paths back.
            foreach (NotesFolderInfo nfinfo in _AllNotesFoldersInfo.NotesFolderInfoList)
            {
                nfinfo._FolderPath = _AllNotesFolderCfgPath + nfinfo._FolderName;
            }
            AllNotesFoldersInfo.Save(_AllNotesFolderCfgFileName, _AllNotesFoldersInfo);

            //root folder node
            foreach (NotesFolderInfo nfinfo in _AllNotesFoldersInfo.NotesFolderInfoList)
            {
                // Each folder's node and folder are created, linked both ways, registered in both
                // lists, then refreshed and loaded from disk.
                NotesFolderNode nfn = new NotesFolderNode(_NoteTreeView, nfinfo, this, _AllNotesFoldersInfo);
                NotesFolder notesfolder = new NotesFolder(nfinfo, nfn, _AllNotesFoldersInfo, this);
                nfn._NotesFolder = notesfolder;
                nfn.Add_PropertyChanged();
                NotesFolderNodeList.Add(nfn);
                _NotesFolderList.Add(notesfolder);
                notesfolder.RefreshNotesFolder();
                notesfolder.LoadNotesFolder();
            }

            // The root node enters the tree only after all folders are built.
            _NoteTreeView.Items.Add(_Node);
            _Node.IsExpanded = true;
            #endregion

        }

        /// <summary>
        /// Rebuilds from the subdirectories on disk rather than from the XML file: a directory
        /// without a config entry gains one, an entry without a directory is dropped, and the
        /// config is saved to match. Unlike the constructor it does not call RefreshNotesFolder.
        /// </summary>
        public void ReLoad()
        {
            _NoteRootFolderPath = MainWindow._NotesFolder;

            #region 调整笔记根文件夹节点
            // The old root node is taken out of the tree view and replaced by a new object, so
            // references held to the old _Node go stale.
            if (_Node is not null)
            {
                _NoteTreeView.Items.Remove(_Node);
            }

            TreeNodeHeader treeheader = new TreeNodeHeader();
            treeheader.Name = "NotesRootFolder";
            treeheader.Text = "笔记根文件夹";
            treeheader.Tag = _NoteRootFolderPath;
            treeheader.ToolTipText = "笔记根文件夹";
            treeheader.IsTextBold = true;
            treeheader._TreeNodeType = TREE_NODE_TYPE.NoteFolderRoot;
            treeheader.Icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/TreeViewIcons/Folder_32_01.png", UriKind.Relative));
            treeheader.IconSelected.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/TreeViewIcons/FolderOpen_32_01.png", UriKind.Relative));
            _Node = new TreeNodeExt(treeheader);
            #endregion

            #region  笔记根文件夹配置文件名
            _AllNotesFolderCfgFileName = MainWindow._NotesFolder + "\\Notes Root Folders.xml";
            _AllNotesFolderCfgPath = MainWindow._NotesFolder + "\\";
            if (!Directory.Exists(_AllNotesFolderCfgPath))
            {
                Directory.CreateDirectory(_AllNotesFolderCfgPath);
            }
            #endregion

            _Node.Items.Clear();

            // All three lists are emptied before the rescan so no folder appears twice.
            _AllNotesFoldersInfo.NotesFolderInfoList.Clear();
            _NotesFolderList.Clear();
            NotesFolderNodeList.Clear();
            DirectoryInfo di = new DirectoryInfo(_AllNotesFolderCfgPath);
            // Folders come in the order GetDirectories returns them; Path.Combine gives the same
            // path as the constructor's concatenation because the root path already ends in a
            // backslash.
            var dirs = di.GetDirectories();
            foreach (var dir in dirs)
            {
                NotesFolderInfo nfinfo = new NotesFolderInfo();
                nfinfo._FolderName = dir.Name;
                nfinfo._FolderPath = Path.Combine(_AllNotesFolderCfgPath, dir.Name);
                _AllNotesFoldersInfo.NotesFolderInfoList.Add(nfinfo);

                NotesFolderNode nfn = new NotesFolderNode(_NoteTreeView, nfinfo, this, _AllNotesFoldersInfo);
                NotesFolder notesfolder = new NotesFolder(nfinfo, nfn, _AllNotesFoldersInfo, this);
                nfn._NotesFolder = notesfolder;
                nfn.Add_PropertyChanged();
                // NotesFolderNodeList is refilled with the new nodes, in step with the folders.
                NotesFolderNodeList.Add(nfn);
                _NotesFolderList.Add(notesfolder);
                notesfolder.LoadNotesFolder();

            }
            AllNotesFoldersInfo.Save(_AllNotesFolderCfgFileName, _AllNotesFoldersInfo);
            _NoteTreeView.Items.Add(_Node);
            _Node.IsExpanded = true;

        }


        /// <summary>
        /// 所有笔记文件夹保存
        /// </summary>
        public void SaveAllNotesFolder()
        {
            // Delegates to each folder's SaveNotesFolder in list order; with no folders it does
            // nothing.
            foreach (NotesFolder nf in _NotesFolderList)
            {
                nf.SaveNotesFolder();
            }
            return;
        }


        /// <summary>
        /// 删除笔记文件夹
        /// </summary>
        /// <param name="FolderName"></param>
        public void DeleteNotesFolder(string FolderName)
        {
            // Finds the first folder whose name equals FolderName exactly; an unknown name leaves
            // everything untouched.
            NotesFolder rmnf = null;
            NotesFolderInfo nfinfo = null;
            NotesFolderNode nfn = null;
            TreeNodeExt node = null;
            foreach (NotesFolder nf in _NotesFolderList)
            {
                if (nf._NotesFolderInfo._FolderName == FolderName)
                {
                    node = nf._NotesFolderNode._Node;
                    rmnf = nf;
                    nfinfo = nf._NotesFolderInfo;
                    nfn = nf._NotesFolderNode;
                    break;
                }

            }

            if (rmnf is not null)
            {
                // By name: the list is static, and the move dialog's tree refills it with new objects.
                _AllNotesFoldersInfo.NotesFolderInfoList.RemoveAll(info => info._FolderName == nfinfo._FolderName);
                // Lists, tree and config are updated and the config saved before the directory
                // itself is deleted, using the path taken from the removed folder.
                NotesFolderNodeList.Remove(nfn);
                _NotesFolderList.Remove(rmnf);
                _Node.Items.Remove(node);
                AllNotesFoldersInfo.Save(_AllNotesFolderCfgFileName, _AllNotesFoldersInfo);
                FileSystem.DeleteFolder(rmnf._NotesFolderPath);
            }
        }


        /// <summary>
        /// 复制或剪切选中的笔记到目标文件夹
        /// </summary>
        /// <param name="noteInfo"></param>
        /// <param name="FolderName"></param>
        public void CopyNotesToNotesFolder(SortableBindingList<NoteInfo> noteInfo, string FolderName, string OldFolderName = null)
        {
            // Does nothing if no folder is named FolderName. A non-empty noteInfo is added to the
            // target through AddNewNotes with OldFolderName and the target saved; an empty one
            // means copying the whole directory of the folder named OldFolderName into the target.
            // noteInfo must not be null, as its Count is read.
            foreach (NotesFolder nf in _NotesFolderList)
            {
                if (nf._NotesFolderInfo._FolderName == FolderName)
                {
                    if (noteInfo.Count > 0)
                    {
                        nf.AddNewNotes(noteInfo, OldFolderName, false);
                        nf.SaveNotesFolder();
                    }
                    else
                    {
                        foreach (NotesFolder oldFolder in _NotesFolderList)
                        {
                            if (oldFolder._NotesFolderInfo._FolderName == OldFolderName)
                            {
                                string srcfolder = oldFolder._NotesFolderInfo._FolderPath;

                                // A missing source directory, or an OldFolderName matching no
                                // folder, copies nothing and leaves the target unsaved.
                                if (Directory.Exists(srcfolder))
                                {
                                    FileSystem.CopyFolderTo(srcfolder, nf._NotesFolderInfo._FolderPath);
                                    nf.SaveNotesFolder();
                                }
                                break;
                            }
                        }
                    }
                    break;
                }
            }

        }


        /// <summary>
        /// 从文件夹名查找笔记文件夹
        /// </summary>
        /// <param name="folderName"></param>
        /// <returns></returns>
        public NotesFolder GetNotesFolderByName(string folderName)
        {
            // Returns null when no folder has that exact name.
            NotesFolder nf = null;
            foreach (NotesFolder notesFolder in _NotesFolderList)
            {
                if (notesFolder._NotesFolderInfo._FolderName == folderName)
                {
                    nf = notesFolder;
                    break;
                }
            }
            return nf;
        }


        /// <summary>
        /// 从文件夹名查找笔记文件夹节点
        /// </summary>
        /// <param name="folderName"></param>
        /// <returns></returns>
        public TreeNodeExt GetNotesFolderNodeByName(string folderName)
        {
            // Returns the tree node of the first folder with that exact name, or null.
            TreeNodeExt nfnode = null;
            foreach (NotesFolder notesFolder in _NotesFolderList)
            {
                if (notesFolder._NotesFolderInfo._FolderName == folderName)
                {
                    nfnode = notesFolder._NotesFolderNode._Node;
                    break;
                }
            }
            return nfnode;
        }



    }



    /// <summary>
    /// Tag branch of the tree view: a root node with one TagNode child per distinct tag text found
    /// in the notes of every loaded folder; _tagTextDic holds the note count per tag and
    /// _tagText_Node_Dic the node per tag.
    /// </summary>
    public class AllTagsNode
    {
        public AllNotesFoldersNode _AllNotesFoldersNode = null;
        
        public NoteView _NotesView;
        public System.Windows.Controls.TreeView _NoteTreeView;
        public TreeNodeExt _Node;

        public List<TagNode> TagNodeList
        {
            get { if (_tagNodeList == null) { _tagNodeList = new List<TagNode>(); } return _tagNodeList; }
            set { _tagNodeList = value; }
        }

        /// <summary>
        /// Field and property share one list; ReLoad and NoteTagTextChangedProcess write the field
        /// directly, while the lookup in NoteTagTextChangedProcess reads the property.
        /// </summary>
        public List<TagNode> _tagNodeList = new List<TagNode>();
        public Dictionary<string, int> _tagTextDic = new Dictionary<string, int>();
        public Dictionary<string, TagNode> _tagText_Node_Dic = new Dictionary<string, TagNode>();
        public AllTagsNode(NoteView notesview, AllNotesFoldersNode allnfn)
        {
            _AllNotesFoldersNode = allnfn;
            _NotesView = notesview;
            _NoteTreeView = _NotesView.noteTreeView;

            // allnfn's folders must already be loaded, since ReLoad reads their note stores at
            // once.
            ReLoad();
        }
        public void ReLoad()
        {
            // The old root is removed from whichever TreeView holds it, and the old tag nodes'
            // stores are emptied, before the dictionaries are cleared and everything is counted
            // again.
            if (_Node is not null)
            {
                _Node.Items.Clear();
                ((System.Windows.Controls.TreeView)_Node.Parent).Items.Remove(_Node);
            }
            _Node = null;

            _tagNodeList.Clear();
            _tagTextDic.Clear();
            foreach (KeyValuePair<string, TagNode> tagPair in _tagText_Node_Dic)
            {
                tagPair.Value._notesStore.Notes.Clear();
            }
            _tagText_Node_Dic.Clear();


            #region 标签根节点
            TreeNodeHeader treeheader = new TreeNodeHeader();
            treeheader.Name = "NotesRootTag";
            treeheader.Text = "标签";
            treeheader.ToolTipText = "笔记所有标签";
            treeheader.Icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/Images/Notes/Tags.png", UriKind.Relative));
            treeheader.IconSelected.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/Images/Notes/Tags.png", UriKind.Relative));
            treeheader.IsTextBold = true;
            treeheader._TreeNodeType = TREE_NODE_TYPE.TagRoot;
            treeheader.CounterTextColor = System.Windows.Media.Colors.Blue;
            _Node = new TreeNodeExt(treeheader);
            #endregion


            #region 标签节点
            // First pass counts notes per tag. Tags is trimmed as a whole and split on '|', so
            // "a|b" and " b " give a=1, b=2; pieces are not trimmed one by one, so "a| b" counts "
            // b" apart from "b", and a tag repeated in one note counts twice.
            foreach (NotesFolder nf in _AllNotesFoldersNode._NotesFolderList)
            {
                foreach (var noteInfo in nf._noteStore.Notes)
                {
                    if (noteInfo.Tags is not null && noteInfo.Tags.Trim() != "")
                    {
                        string[] tags = noteInfo.Tags.Trim().Split('|');
                        if (tags.Length > 0)
                        {
                            foreach (string tag in tags)
                            {
                                if (!_tagTextDic.ContainsKey(tag))
                                {
                                    _tagTextDic.Add(tag, 1);
                                }
                                else
                                {
                                    _tagTextDic[tag] = _tagTextDic[tag] + 1;
                                }
                            }
                        }
                    }
                }
            }

            // One child node per distinct tag, in dictionary order; the root counter is rewritten
            // each pass and ends as the number of tags, e.g. "  [2]" for a and b.
            foreach (KeyValuePair<string, int> tagPair in _tagTextDic)
            {
                TagNode tagNode = new TagNode(_NotesView, this, tagPair.Key, tagPair.Value);

                _tagText_Node_Dic.Add(tagPair.Key, tagNode);// 更新_tagText_Node_Dic中的node
                tagNode._tagText = tagPair.Key;
                tagNode._tagCount = tagPair.Value;
                _tagNodeList.Add(tagNode);
                _Node.Items.Remove(tagNode._Node); // 不可能 
                _Node.Items.Add(tagNode._Node);
                _Node._TreeNodeHeader.CounterText.Text = "  [" + _Node.Items.Count.ToString() + "]";
            }


            // 遍历所有笔记找到符合此标签的笔记并加到列表中
            foreach (NotesFolder nf in _AllNotesFoldersNode._NotesFolderList)
            {
                foreach (var noteInfo in nf._noteStore.Notes)
                {
                    if (noteInfo.Tags is not null && noteInfo.Tags.Trim() != "")
                    {
                        string[] tags = noteInfo.Tags.Trim().Split('|');
                        if (tags.Length > 0)
                        {
                            foreach (string tag in tags)
                            {
                                if (_tagText_Node_Dic.ContainsKey(tag))
                                {
                                    // Splits exactly as the first pass does, so every tag met here
                                    // already has a node to receive the note.
                                    _tagText_Node_Dic[tag].AddNoteInfo(noteInfo);
                                }
                            }
                        }
                    }
                }
            }


            // The tag root is appended to the tree view last, once its children and counters are
            // in place.
            _NoteTreeView.Items.Add(_Node);
            #endregion


        }

        /// <summary>
        /// Applies one tag change for one note without a full rebuild: isAddTag true adds the note
        /// under tagText, false removes it. Matching is by exact text, and adding does not check
        /// whether the note is already in the tag's store, so a repeated add raises the count
        /// again.
        /// </summary>
        public void NoteTagTextChangedProcess(string tagText, NoteInfo noteInfo, bool isAddTag = true)
        {
            bool isHavingSameTag = false;
            TagNode matchedNode = null;
            foreach (TagNode tn in TagNodeList)
            {
                if (tagText == tn._tagText)
                {
                    matchedNode = tn;
                    isHavingSameTag = true;
                    break;
                }
            }


            #region 增加tag


            if (isAddTag)
            {
                if (isHavingSameTag)
                {
                    matchedNode._notesStore.Notes.Add(noteInfo);

                    matchedNode._tagCount++;
                    // The visible counter is found by header text among the root's children, then
                    // _tagTextDic is synced to the node's count.
                    foreach (TreeNodeExt node in _Node.Items)
                    {
                        if (node._TreeNodeHeader.Text == tagText)
                        {
                            node._TreeNodeHeader.CounterText.Text = "  [" + matchedNode._tagCount.ToString() + "]";
                            break;
                        }
                    }
                    _tagTextDic[tagText] = matchedNode._tagCount;
                }
                else
                {
                    // A new tag starts at count 1 and is registered in the node dictionary, the
                    // list, the tree and _tagTextDic; the root counter becomes the new number of
                    // tag children.
                    TagNode tagNode = new TagNode(_NotesView, this, tagText, 1);
                    tagNode._notesStore.Notes.Add(noteInfo);

                    _tagText_Node_Dic.Add(tagText, tagNode);
                    _tagNodeList.Add(tagNode);
                    _Node.Items.Remove(tagNode._Node);
                    _Node.Items.Add(tagNode._Node);
                    _Node._TreeNodeHeader.CounterText.Text = "  [" + _Node.Items.Count.ToString() + "]";
                    _tagTextDic.Add(tagText, 1);
                }

            }
            #endregion
            #region 删除tag
            else
            {
                if (isHavingSameTag)
                {
                    matchedNode._notesStore.Notes.Remove(noteInfo);

                    // From count 2 a removal leaves 1 and shows "  [1]"; from count 1 it reaches 0
                    // and the tag node leaves both dictionaries, the list and the tree, lowering
                    // the root counter. An unknown tag text changes nothing but expanding the
                    // root.
                    matchedNode._tagCount--;
                    int tempCount = matchedNode._tagCount;
                    if (tempCount > 0)
                    {
                        foreach (TreeNodeExt node in _Node.Items)
                        {
                            if (node._TreeNodeHeader.Text == tagText)
                            {
                                node._TreeNodeHeader.CounterText.Text = "  [" + matchedNode._tagCount.ToString() + "]";
                                break;
                            }
                        }

                        _tagTextDic[tagText] = matchedNode._tagCount;
                    }
                    else
                    {
                        _tagText_Node_Dic.Remove(tagText);
                        _tagNodeList.Remove(matchedNode);
                        _Node.Items.Remove(matchedNode._Node);

                        _tagTextDic.Remove(tagText);
                        _Node._TreeNodeHeader.CounterText.Text = "  [" + _Node.Items.Count.ToString() + "]";
                    }
                }

            }
            #endregion

            _Node.IsExpanded = true;
        }

    }

}
