/*
 * Builds and keeps the tree-view root for user-defined mail folders, plus one CustomFolder and
 * CustomFolderNode pair per entry in an XML config stored under MainWindow._MailMessageFolder. The
 * constructor loads the config and rewrites each folder path from its name. It then creates each
 * pair, links the two halves, loads the folder's messages and shows the message count. ReLoad does
 * the same rebuild through the UI dispatcher. Delete, copy and lookup all find a folder by
 * scanning _CustomFolderList for the first exact match on _FolderName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Drawing.Drawing2D;
using System.IO;
using System.IO.Compression;

namespace SelteRex.DesktopClient.WPF
{
    public class AllCustomFolderNodes
    {
        /// <summary>
        /// The getter creates an empty list on first read, so callers never get null from it, even
        /// after the setter assigns null.
        /// </summary>
        private List<CustomFolderNode> _customfoldernodelist;        //所有自定义目录信息列表
        public List<CustomFolderNode> CustomFolderNodeList 
        {
	        get 
	        { 
                if (_customfoldernodelist == null)
                {
                    _customfoldernodelist = new List <CustomFolderNode>();
                }
                return _customfoldernodelist;
	        }
	        set 
	        { 
                _customfoldernodelist = value;
	        }
        }

        /// <summary>
        /// The loaded config, whose CustomFolderInfoList is what gets saved back to the XML file.
        /// </summary>
        public AllCustomFoldersInfo _AllCustomFoldersInfo;

        /// <summary>
        /// Holds one CustomFolder per config entry, in config order, and the name lookups below
        /// scan it.
        /// </summary>
        public List<CustomFolder> _CustomFolderList = new List<CustomFolder>();

        public TreeNodeExt _Node;
        public FolderView _FolderView;
        public System.Windows.Controls.TreeView _FolderTreeView;

        public string _AllCustomFolderCfgFileName="";
        public string _AllCustomFolderCfgPath="";

        /// <summary>
        /// When a tree view is passed in, _FolderView is not set and stays null.
        /// </summary>
        public AllCustomFolderNodes(FolderView folderview, System.Windows.Controls.TreeView folderTreeView=null)
        {
            if (folderTreeView == null)
            {
                    _FolderView = folderview;
                    _FolderTreeView = folderview.folderTreeView;
            }
            else
                _FolderTreeView = folderTreeView;
         
            // Paths are built by concatenation, so with a mail folder of C:\Mail the config is
            // C:\Mail\Custom Folders\All Custom Folders.xml.
            _AllCustomFolderCfgFileName = MainWindow._MailMessageFolder + "\\Custom Folders\\All Custom Folders.xml";
            _AllCustomFolderCfgPath = MainWindow._MailMessageFolder + "\\Custom Folders\\";

            TreeNodeHeader node = new TreeNodeHeader();

            node.Name = "All_Custom_Folders";
            node.Text = "所有用户自定义目录";
            // The Tag carries the directory path, including its trailing backslash.
            node.Tag = _AllCustomFolderCfgPath;
            node.ToolTipText = "所有用户目录";
            node.IsTextBold = true;
            node._TreeNodeType = TREE_NODE_TYPE.CustomFolderRoot;

            _Node = new TreeNodeExt(node);

            // The directory is made before loading so that the later saves and the per-folder
            // stores have somewhere to write.
            if (Directory.Exists(_AllCustomFolderCfgPath) == false)
            {
                Directory.CreateDirectory(_AllCustomFolderCfgPath);
            }

            _AllCustomFoldersInfo = AllCustomFoldersInfo.Load(_AllCustomFolderCfgFileName);

                 // Each stored path is recomputed from the folder name, for example "Work" becomes
                 // C:\Mail\Custom Folders\Work, and the corrected paths are written back by the
                 // Save below.
                 foreach (CustomFolderInfo cfInfo in _AllCustomFoldersInfo.CustomFolderInfoList)
                 {
                        cfInfo._FolderPath = _AllCustomFolderCfgPath + cfInfo._FolderName;
                 }             
                 AllCustomFoldersInfo.Save(_AllCustomFolderCfgFileName, _AllCustomFoldersInfo);

                 foreach (CustomFolderInfo cfInfo in _AllCustomFoldersInfo.CustomFolderInfoList)
                 {
                         // The node and the folder hold references to each other, and
                         // _CustomFolder is assigned before Add_PropertyChanged is called.
                         CustomFolderNode cfNode = new CustomFolderNode(_FolderTreeView, cfInfo, this, _AllCustomFoldersInfo);

                         CustomFolder cf = new CustomFolder(cfInfo, cfNode, _AllCustomFoldersInfo, this);
                         cfNode._CustomFolder = cf;
                         cfNode.Add_PropertyChanged();
                         _CustomFolderList.Add(cf);

                         // The store must be loaded before its Messages.Count is read for the
                         // counter.
                         cf.LoadMessageStore();
                   
                        cfNode._Node._TreeNodeHeader.SetCounter(cf._store.Messages.Count);
                   }

            // The root goes into the tree only after all its children are built.
            _FolderTreeView.Items.Add(_Node);
            _Node.IsExpanded = true;
        }

        /// <summary>
        /// Creates a fresh root node and reloads the config, but leaves any earlier root in the
        /// tree view as it was.
        /// </summary>
        public void ReLoad(FolderView folderview)
        {
            _FolderView = folderview;
            _FolderTreeView = folderview.folderTreeView;

            _AllCustomFolderCfgFileName = MainWindow._MailMessageFolder + "\\Custom Folders\\All Custom Folders.xml";
            _AllCustomFolderCfgPath = MainWindow._MailMessageFolder + "\\Custom Folders\\";

            TreeNodeHeader node = new TreeNodeHeader();

            node.Name = "All_Custom_Folders";
            node.Text = "所有用户自定义目录";
            node.Tag = _AllCustomFolderCfgPath;
            node.ToolTipText = "所有用户目录";
            node.IsTextBold = true;
            node._TreeNodeType = TREE_NODE_TYPE.CustomFolderRoot;

            _Node = new TreeNodeExt(node);

            if (Directory.Exists(_AllCustomFolderCfgPath) == false)
            {
                Directory.CreateDirectory(_AllCustomFolderCfgPath);
            }

            _AllCustomFoldersInfo = AllCustomFoldersInfo.Load(_AllCustomFolderCfgFileName);

             // The new thread only hands the rebuild back to the UI dispatcher at Background
             // priority, so the rebuild runs on the UI thread. The root is added at the end of
             // this method before that work is done.
             Thread thread = new Thread(() =>
           {
                  System.Windows.Application.Current.Dispatcher.Invoke(new DoTask(() =>
                  {
                 // The folders are built anew: what the old ones hold is saved, and they go.
                 SaveAllCustomFolderMessage();
                 // Both lists are emptied after the save, so the old folders are written out
                 // before their objects are dropped.
                 _CustomFolderList.Clear();
                 CustomFolderNodeList.Clear();
                 foreach (CustomFolderInfo cfInfo in _AllCustomFoldersInfo.CustomFolderInfoList)
                 {
                        CustomFolderNode cfNode = new CustomFolderNode(_FolderTreeView, cfInfo, this, _AllCustomFoldersInfo);

                        CustomFolder cf = new CustomFolder(cfInfo, cfNode, _AllCustomFoldersInfo, this);
                        cfNode._CustomFolder = cf;
                        cfNode.Add_PropertyChanged();
                        _CustomFolderList.Add(cf);

                        cf.LoadMessageStore();
                   }
                 }), System.Windows.Threading.DispatcherPriority.Background);
             });
           thread.Start();

            _FolderTreeView.Items.Add(_Node);
            _Node.IsExpanded = true;
        }

        /// <summary>
        /// Saves each folder's messages in list order.
        /// </summary>
        public void SaveAllCustomFolderMessage()
        {
            foreach (CustomFolder cf in _CustomFolderList)
            {
                          cf.SaveMailMessages();
            }
        }

        /// <summary>
        /// 删除指定自定义目录
        /// </summary>
        /// <param name="FolderName">自定义目录名</param>
        public void DeleteCustomFolder(string FolderName)
        {
            CustomFolder deletedCF=null;
            CustomFolderInfo deletedCFInfo = null;
            CustomFolderNode deletedCFNode = null;
            TreeNodeExt deletedNode = null;

            // The comparison is ordinal and case-sensitive, and the loop stops at the first match.
            foreach (CustomFolder cf in _CustomFolderList)
            {
                if (cf._CustomFolderInfo._FolderName == FolderName)
                {
                    deletedNode = cf._CustomFolderNode._Node;
                    deletedCF = cf;
                    deletedCFInfo = cf._CustomFolderInfo;
                    deletedCFNode = cf._CustomFolderNode; 

                    break;
                }
            }

            // An unknown name leaves everything unchanged.
            if (deletedCF != null)
            {
                // The folder is removed from the config, both lists and the tree. The config is
                // then saved before the folder's directory is deleted from disk.
                _AllCustomFoldersInfo.CustomFolderInfoList.Remove(deletedCFInfo);
                this.CustomFolderNodeList.Remove(deletedCFNode);
                _CustomFolderList.Remove(deletedCF);

                _Node.Items.Remove(deletedNode);

                AllCustomFoldersInfo.Save(_AllCustomFolderCfgFileName, _AllCustomFoldersInfo);
                FileSystem.DeleteFolder(deletedCF._CustomFolderPath);
            }
        }

        /// <summary>
        /// 复制邮件到指定自定义目录
        /// </summary>
        /// <param name="mailMessages">邮件集</param>
        /// <param name="FolderName">自定义目录名</param>
        public void CopyMessagesToCustomFolder(SortableBindingList<MailMessage> mailMessages, string FolderName, string OldFolderName = null)
        {
            // If no folder has the target name, nothing happens.
            foreach (CustomFolder cf in _CustomFolderList)
            {
                if (cf._CustomFolderInfo._FolderName == FolderName)
                {
                    if (mailMessages.Count > 0)
                    {
                        // A non-empty collection is appended to the target together with
                        // OldFolderName, and the target is saved straight away.
                        cf.AddNewMailMessages(mailMessages, OldFolderName, false);
                        cf.SaveMailMessages();
                    }
                    else
                    {
                        // An empty collection instead copies the whole directory of the folder
                        // named OldFolderName into the target. This happens only if that directory
                        // exists, and the target is then saved.
                        foreach (CustomFolder oldCF in _CustomFolderList)
                        {
                            if (oldCF._CustomFolderInfo._FolderName == OldFolderName && Directory.Exists(oldCF._CustomFolderInfo._FolderPath))
                            {
                                FileSystem.CopyFolderTo(oldCF._CustomFolderInfo._FolderPath, cf._CustomFolderInfo._FolderPath);
                                cf.SaveMailMessages();
                                break;
                            }
                        }
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// 通过指定自定义目录名返回对应的节点
        /// </summary>
        /// <param name="folderName">自定义目录名</param>
        /// <returns></returns>
        public TreeNodeExt GetCustomFolderNodeByName(string folderName)
        {
            // Returns the matching folder's tree node, or null when no name matches.
            TreeNodeExt retnode = null;

            foreach (CustomFolder cf in _CustomFolderList)
            {
                if (cf._CustomFolderInfo._FolderName == folderName)
                {
                      retnode = cf._CustomFolderNode._Node;
                      break;
                }
            }
            return retnode;
        }

        /// <summary>
        /// A parameterless delegate that wraps the lambda passed to Dispatcher.Invoke in ReLoad.
        /// </summary>
        public delegate void DoTask();
    }
}
