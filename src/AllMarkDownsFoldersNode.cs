/*
 * Builds the markdown folder branch of the tree view and keeps the per-folder objects that go with
 * it. The constructor loads the folder list from 'MarkDowns Root Folders.xml' under
 * MainWindow._MarkDownsFolder, rewrites each folder's path under that root and saves the list
 * back. It then creates a MarkDownsFolderNode and a MarkDownsFolder for each entry. ReLoad instead
 * rebuilds the list from the subdirectories actually present on disk. The remaining methods find
 * folders by _FolderName, the key used throughout, to delete them, copy into them or return them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.Windows;

namespace SelteRex.DesktopClient.WPF
{
    public class AllMarkDownsFoldersNode
    {
        private List<MarkDownsFolderNode> _MarkDownsFolderNodeList;
        public List<MarkDownsFolderNode> MarkDownsFolderNodeList
        {
            get
            {
                if (_MarkDownsFolderNodeList == null)
                {
                    _MarkDownsFolderNodeList = new List<MarkDownsFolderNode>();
                }
                return _MarkDownsFolderNodeList;
            }
            set { _MarkDownsFolderNodeList = value; }
        }

        /// <summary>
        /// Loaded from the configuration file in the constructor; ReLoad and DeleteMarkDownsFolder
        /// use it directly, so it must be set first.
        /// </summary>
        public AllMarkDownsFoldersInfo _AllMarkDownsFoldersInfo;

        public TreeNodeExt _Node;

        public AllMarkDownTagsNode _AllMarkDownTagsNode;

        /// <summary>
        /// One MarkDownsFolder per configured folder, matching the entries of
        /// MarkDownsFolderNodeList; the name lookups below search this list.
        /// </summary>
        public List<MarkDownsFolder> _MarkDownsFolderList = new List<MarkDownsFolder>();

        public MarkDownView _MarkDownView;

        /// <summary>
        /// MarkDown文档根目录配置XML文件名
        /// </summary>
        public string _AllMarkDownsFolderCfgFileName = "";

        /// <summary>
        /// MarkDown文档根目录配置目录
        /// </summary>
        public string _AllMarkDownsFolderCfgPath = "";

        public string _MarkDownRootFolderPath = "";

        public System.Windows.Controls.TreeView _MarkDownTreeView;

        public AllMarkDownsFoldersNode(TreeView _MarkDownsview, TreeView _treeview = null)
        {
            _MarkDownTreeView = _MarkDownsview;
            _MarkDownRootFolderPath = MainWindow._MarkDownsFolder;
            TreeNodeHeader markdownroothead = new TreeNodeHeader();

            markdownroothead.Name = "MarkDownsRootFolder";
            markdownroothead.Text = "MarkDown笔记根文件夹";
            markdownroothead.Tag = _MarkDownRootFolderPath;
            markdownroothead.ToolTipText = "MarkDown笔记根文件夹";
            markdownroothead.IsTextBold = true;
            markdownroothead.Icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Resources/TreeViewIcons/Folder_32_01.png", UriKind.Relative));
            markdownroothead.IconSelected.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Resources/TreeViewIcons/FolderOpen_32_01.png", UriKind.Relative));
            markdownroothead._TreeNodeType = TREE_NODE_TYPE.MarkDownFolderRoot;    
            _Node = new TreeNodeExt(markdownroothead);
            
            // The configuration file and every folder directory sit directly under
            // MainWindow._MarkDownsFolder.
            _AllMarkDownsFolderCfgFileName = MainWindow._MarkDownsFolder+ "\\MarkDowns Root Folders.xml";
            _AllMarkDownsFolderCfgPath = MainWindow._MarkDownsFolder + "\\";

            if (!Directory.Exists(_AllMarkDownsFolderCfgPath))
            {
                Directory.CreateDirectory(_AllMarkDownsFolderCfgPath);
            }

            // With no main window the constructor stops here, leaving _AllMarkDownsFoldersInfo
            // null and the root out of the tree view.
            if (MainWindow._MainWindow == null)
                return;

            // Load creates and saves an empty configuration when the file does not exist yet.
            _AllMarkDownsFoldersInfo = AllMarkDownsFoldersInfo.Load(_AllMarkDownsFolderCfgFileName);
            foreach (MarkDownsFolderInfo info in _AllMarkDownsFoldersInfo.MarkDownsFolderInfoList)
            {
                // Each folder's path is rebuilt from the current root plus its name, e.g. root
                // '<root>' and name 'Work' give '<root>\Work', so stored paths follow a moved
                // root.
                info._FolderPath = _AllMarkDownsFolderCfgPath + info._FolderName;
            }
            // Saved at once so the file holds the rewritten paths.
            AllMarkDownsFoldersInfo.Save(_AllMarkDownsFolderCfgFileName, _AllMarkDownsFoldersInfo);

            foreach (MarkDownsFolderInfo info in _AllMarkDownsFoldersInfo.MarkDownsFolderInfoList)
            {
                MarkDownsFolderNode node = new MarkDownsFolderNode(_MarkDownTreeView, info, this, _AllMarkDownsFoldersInfo);
                // Node and folder refer to each other: the folder receives the node when it is
                // built, and the node gets the folder on the next line, before its property-change
                // handling is hooked up.
                MarkDownsFolder folder = new MarkDownsFolder(info, node, _AllMarkDownsFoldersInfo, this);                
                node._MarkDownsFolder = folder;
                node.Add_PropertyChanged();
                _MarkDownsFolderNodeList.Add(node);
                _MarkDownsFolderList.Add(folder);
                folder.RefreshMarkDownsFolder();
                folder.LoadMarkDownsFolder();                
            }
            // The root joins the tree view only after every folder node has been created.
            _MarkDownTreeView.Items.Add(_Node);
            _Node.IsExpanded = true;
        }

        /// <summary>
        /// Rebuilds the folder list from the subdirectories on disk rather than from the saved
        /// file: entries without a directory are dropped, new directories gain entries, and the
        /// result is saved back.
        /// </summary>
        public void ReLoad()
        {
            _MarkDownRootFolderPath = MainWindow._MarkDownsFolder;
            if (_Node != null)
            {
                _MarkDownTreeView.Items.Remove(_Node);
            }

            TreeNodeHeader markdownroothead = new TreeNodeHeader();

            markdownroothead.Name = "MarkDownsRootFolder";
            markdownroothead.Text = "MarkDown笔记根文件夹";
            markdownroothead.Tag = _MarkDownRootFolderPath;
            markdownroothead.ToolTipText = "MarkDown笔记根文件夹";
            markdownroothead.IsTextBold = true;
            markdownroothead._TreeNodeType = TREE_NODE_TYPE.MarkDownFolderRoot;
            markdownroothead.Icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Resources/TreeViewIcons/Folder_32_01.png", UriKind.Relative));
            markdownroothead.IconSelected.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Resources/TreeViewIcons/FolderOpen_32_01.png", UriKind.Relative));
            _Node = new TreeNodeExt(markdownroothead);
            
            _AllMarkDownsFolderCfgFileName = MainWindow._MarkDownsFolder + "\\MarkDowns Root Folders.xml";
            _AllMarkDownsFolderCfgPath = MainWindow._MarkDownsFolder + "\\";

            if (!Directory.Exists(_AllMarkDownsFolderCfgPath))
            {
                Directory.CreateDirectory(_AllMarkDownsFolderCfgPath);
            }

            _Node.Items.Clear();
            _AllMarkDownsFoldersInfo.MarkDownsFolderInfoList.Clear();
            _MarkDownsFolderList.Clear();
            MarkDownsFolderNodeList.Clear();
            // Only the top-level subdirectories of the root are listed; each becomes one folder
            // entry named after its directory.
            DirectoryInfo folder = new DirectoryInfo(_AllMarkDownsFolderCfgPath);
            DirectoryInfo[] folders = folder.GetDirectories();
            foreach (DirectoryInfo dir in folders)
            {
                MarkDownsFolderInfo info = new MarkDownsFolderInfo();
                info._FolderName = dir.Name;
                info._FolderPath = Path.Combine(_AllMarkDownsFolderCfgPath, dir.Name);
                _AllMarkDownsFoldersInfo.MarkDownsFolderInfoList.Add(info);

                MarkDownsFolderNode node = new MarkDownsFolderNode(_MarkDownTreeView, info, this, _AllMarkDownsFoldersInfo);
                MarkDownsFolder markDownsFolder = new MarkDownsFolder(info, node, _AllMarkDownsFoldersInfo, this);
                node._MarkDownsFolder = markDownsFolder;
                node.Add_PropertyChanged();
                // Each new node adds itself to MarkDownsFolderNodeList, which was emptied above.
                _MarkDownsFolderList.Add(markDownsFolder);
                // Unlike the constructor, only LoadMarkDownsFolder is called here, not
                // RefreshMarkDownsFolder.
                markDownsFolder.LoadMarkDownsFolder();
            }
            AllMarkDownsFoldersInfo.Save(_AllMarkDownsFolderCfgFileName, _AllMarkDownsFoldersInfo);
            _MarkDownTreeView.Items.Add(_Node);
            _Node.IsExpanded = true;
        }

        /// <summary>
        /// Saves each folder in _MarkDownsFolderList in turn.
        /// </summary>
        public void SaveAllMarkDownsFolder()
        {
            foreach (MarkDownsFolder notefolder in _MarkDownsFolderList)
            {
                notefolder.SaveMarkDownsFolder();
            }
        }
        
        /// <summary>
        /// Deletes the first folder named FolderName: it leaves the lists and the tree, the
        /// configuration is saved without it, and only then is its directory removed from disk. An
        /// unknown name changes nothing.
        /// </summary>
        public void  DeleteMarkDownsFolder(string FolderName)
        {
            MarkDownsFolder nfolder=null;
            MarkDownsFolderInfo finfo = null;
            MarkDownsFolderNode fnode= null;
            TreeNodeExt fTreeNode = null;
            foreach (MarkDownsFolder notefolder in _MarkDownsFolderList)
            {
                if (notefolder._MarkDownsFolderInfo._FolderName== FolderName)
                {
                    fTreeNode = notefolder._MarkDownsFolderNode._Node;
                    nfolder = notefolder;
                    finfo = notefolder._MarkDownsFolderInfo;
                    fnode = notefolder._MarkDownsFolderNode;
                    break;
                }
            }
            if (nfolder != null)
            {
                // By name: the list is static, and the move dialog's tree refills it with new objects.
                _AllMarkDownsFoldersInfo.MarkDownsFolderInfoList.RemoveAll(info => info._FolderName == finfo._FolderName);
                _MarkDownsFolderNodeList.Remove(fnode);
                _MarkDownsFolderList.Remove(nfolder);
                _Node.Items.Remove(fTreeNode);
                AllMarkDownsFoldersInfo.Save(_AllMarkDownsFolderCfgFileName, _AllMarkDownsFoldersInfo);
                FileSystem.DeleteFolder(nfolder._MarkDownsFolderPath);
            }
        }

        /// <summary>
        /// Copies into the folder named FolderName. With notes given, they are added to it with
        /// OldFolderName and the folder is saved. With an empty list, the whole directory of the
        /// folder named OldFolderName is copied into the target's directory, if that folder is
        /// listed and exists on disk. An unknown target name does nothing.
        /// </summary>
        public void CopyMarkDownsToMarkDownsFolder(SortableBindingList<MarkDownInfo> markDownInfo, string FolderName,string OldFolderName=null)
        {
            foreach (MarkDownsFolder notefolder in _MarkDownsFolderList)
            {
                if (notefolder._MarkDownsFolderInfo._FolderName == FolderName)
                {
                    if (markDownInfo.Count > 0)
                    {
                        notefolder.AddNewMarkDowns(markDownInfo, OldFolderName, false);
                        notefolder.SaveMarkDownsFolder();
                    }
                    else
                    {
                        foreach (MarkDownsFolder folder in _MarkDownsFolderList)
                        {
                            if (folder._MarkDownsFolderInfo._FolderName == OldFolderName && System.IO.Directory.Exists(folder._MarkDownsFolderInfo._FolderPath))
                            {
                                FileSystem.CopyFolderTo(folder._MarkDownsFolderInfo._FolderPath, notefolder._MarkDownsFolderInfo._FolderPath);
                                notefolder.SaveMarkDownsFolder();
                                break;
                            }
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the first folder whose _FolderName equals folderName by case-sensitive
        /// comparison, or null when none does.
        /// </summary>
        public MarkDownsFolder GetMarkDownsFolderByName(string folderName)
        {
            MarkDownsFolder resfolder = null;
            foreach (MarkDownsFolder notefolder in _MarkDownsFolderList)
            {
                if (notefolder._MarkDownsFolderInfo._FolderName == folderName)
                {
                    resfolder = notefolder;
                    break;
                }
            }
            return resfolder;
        }

        /// <summary>
        /// Same name search as GetMarkDownsFolderByName, but returns that folder's tree node, or
        /// null when no folder matches.
        /// </summary>
        public TreeNodeExt GetMarkDownsFolderNodeByName(string folderName)
        {
            TreeNodeExt resfolder = null;
            foreach (MarkDownsFolder notefolder in _MarkDownsFolderList)
            {
                if (notefolder._MarkDownsFolderInfo._FolderName == folderName)
                {
                    resfolder = notefolder._MarkDownsFolderNode._Node;
                    break;
                }
            }
            return resfolder;
        }
    }
}
