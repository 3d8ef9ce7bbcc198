/*
 * Builds and maintains the tags branch of the markdown tree view: a root node with one
 * MarkDownTagNode child per distinct tag found across all loaded folders. ReLoad tears down the
 * previous branch and counts tags by splitting each note's Tags string on '|'. It then creates a
 * child per tag and attaches each note to its tag nodes. MarkDownTagTextChangedProcess updates the
 * same structures when a single note gains or loses a tag. _markDownTagNodeList, _tagTextDic and
 * _tagText_Node_Dic must list the same tags as the root's children.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.Windows.Input;
using System.Windows;

namespace SelteRex.DesktopClient.WPF
{
    public class AllMarkDownTagsNode
    {
        public List<MarkDownTagNode> _markDownTagNodeList = new List<MarkDownTagNode>();

        public AllMarkDownsFoldersNode _AllMarkDownsFoldersNode;

        public MarkDownView _MarkDownsView;

        public TreeView _MarkDownTreeView;

        public TreeNodeExt _Node;

        public List<MarkDownTagNode> MarkDownTagList
        {
            get
            {
                if (_markDownTagNodeList == null)
                {
                    _markDownTagNodeList = new List<MarkDownTagNode>();
                }
                return _markDownTagNodeList;
            }
            set { _markDownTagNodeList = value; }
        }      

        /// <summary>
        /// Maps tag text to the number of notes carrying it; rebuilt by ReLoad and kept in step by
        /// MarkDownTagTextChangedProcess.
        /// </summary>
        public Dictionary<string, int> _tagTextDic = new Dictionary<string, int>();

        /// <summary>
        /// Maps tag text to its tree node, so the second ReLoad pass can find the node for each tag
        /// a note names.
        /// </summary>
        public Dictionary<string, MarkDownTagNode> _tagText_Node_Dic = new Dictionary<string, MarkDownTagNode>();

        /// <summary>
        /// The folders node must already hold its loaded folders, because ReLoad, called here,
        /// reads their notes to build the tags.
        /// </summary>
        public AllMarkDownTagsNode(MarkDownView MarkDownsview, AllMarkDownsFoldersNode allnfn)
        {
            _AllMarkDownsFoldersNode = allnfn;
            _MarkDownsView = MarkDownsview;
            _MarkDownTreeView = _MarkDownsView.markDownTreeView;
            ReLoad();
        }

        public void ReLoad()
        {
            // The old root is taken out of the TreeView that ReLoad added it to, so a second
            // ReLoad does not show two tag roots.
            if (_Node != null)
            {
                _Node.Items.Clear();
                ((TreeView)_Node.Parent).Items.Remove(_Node);
            }
            _Node = null;
            _markDownTagNodeList.Clear();
            _tagTextDic.Clear();
            // Old tag nodes have their note lists emptied before they are dropped; fresh nodes are
            // created further down.
            foreach (KeyValuePair<string, MarkDownTagNode> item in _tagText_Node_Dic)
            {
                item.Value._markDownsStore.MarkDowns.Clear();
            }
            _tagText_Node_Dic.Clear();
            TreeNodeHeader roothead = new TreeNodeHeader();

            roothead.Name = "MarkDownsRootTag";
            roothead.Text = "标签";
            roothead.ToolTipText = "笔记所有标签";
            roothead.Icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Resources/Images/Notes/Tags.png", UriKind.Relative));
            roothead.IconSelected.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Resources/Images/Notes/Tags.png", UriKind.Relative));
            roothead.IsTextBold = true;
            roothead._TreeNodeType = TREE_NODE_TYPE.TagRoot;
            roothead.CounterTextColor = Colors.Blue;
            _Node = new TreeNodeExt(roothead);

            foreach (MarkDownsFolder folder in _AllMarkDownsFoldersNode._MarkDownsFolderList)
            {
                foreach (MarkDownInfo info in folder._markDownsStore.MarkDowns)
                {
                    if (info.Tags != null && info.Tags.Trim() != "")
                    {
                        // Example: Tags 'work|ideas' gives ['work','ideas'] and adds one to each
                        // count; parts are not trimmed, so 'work' and ' work' are different tags,
                        // and 'a||b' yields a tag with empty text.
                        string[] strs = info.Tags.Trim().Split(new char[] { '|' });
                        if (strs.Length > 0)
                        {
                            foreach (string str in strs)
                            {
                                if (!_tagTextDic.ContainsKey(str))
                                {
                                    _tagTextDic.Add(str, 1);
                                }
                                else
                                {
                                    _tagTextDic[str] = _tagTextDic[str] + 1;
                                }
                            }
                        }
                    }
                }
            }

            // The first pass counted, this pass makes nodes: notes 'a|b' and 'a' give {a:2, b:1},
            // two children and a root counter of '  [2]', rewritten on each iteration to the
            // current child count.
            foreach (KeyValuePair<string, int> kv in _tagTextDic)
            {
                MarkDownTagNode node = new MarkDownTagNode(_MarkDownsView, this, kv.Key, kv.Value);
                _tagText_Node_Dic.Add(kv.Key, node);
                node._tagText = kv.Key;
                node._tagCount = kv.Value;
                _markDownTagNodeList.Add(node);
                // Removing before adding keeps the node from appearing twice under the root.
                _Node.Items.Remove(node._Node);
                _Node.Items.Add(node._Node);
                _Node._TreeNodeHeader.CounterText.Text = "  [" + _Node.Items.Count.ToString() + "]";
            }

            // The second pass attaches each note to every tag node it names, once per occurrence
            // in its Tags string.
            foreach (MarkDownsFolder folder in _AllMarkDownsFoldersNode._MarkDownsFolderList)
            {
                foreach (MarkDownInfo info in folder._markDownsStore.MarkDowns)
                {
                    if (info.Tags != null && info.Tags.Trim() != "")
                    {
                        string[] strs = info.Tags.Trim().Split(new char[] { '|' });
                        if (strs.Length > 0)
                        {
                            foreach (string str in strs)
                            {
                                if (_tagText_Node_Dic.ContainsKey(str))
                                {
                                    _tagText_Node_Dic[str].AddMarkDownInfo(info);
                                }
                            }
                        }
                    }
                }
            }            
            // The root is added to the tree view only after all of its children are filled in.
            _MarkDownTreeView.Items.Add(_Node);
        }

        /// <summary>
        /// Updates the tags branch for one note gaining (isAddTag true) or losing a tag, without a
        /// full ReLoad. The tag node is found by exact text match in _markDownTagNodeList; removing
        /// a tag that no node has does nothing.
        /// </summary>
        public void MarkDownTagTextChangedProcess(string tagText, MarkDownInfo markDownInfo, bool isAddTag = true)
        {
            bool isfind = false;
            MarkDownTagNode tagname = null;
            foreach (MarkDownTagNode mtn in _markDownTagNodeList)
            {
                if (tagText == mtn._tagText)
                {
                    tagname = mtn;
                    isfind = true;
                    break;
                }
            }
            if (isAddTag)
            {
                if (isfind)
                {
                    tagname._markDownsStore.MarkDowns.Add(markDownInfo);
                    tagname._tagCount++;                    
                    // The child whose counter changes is found among the children of the static
                    // MarkDownView._AllMarkDownTagsNode root, matching on header text.
                    foreach (TreeNodeExt tnex in  MarkDownView._AllMarkDownTagsNode._Node.Items)
                    {
                        if (tnex._TreeNodeHeader.Text == tagText)
                        {
                            tnex._TreeNodeHeader.CounterText.Text = "  [" + tagname._tagCount.ToString() + "]";
                            break;
                        }
                    }
                    _tagTextDic[tagText] = tagname._tagCount;
                }
                else
                {
                    // A first use of the tag creates a node with count 1 and registers it in all
                    // three collections; the root counter then shows the new number of tags.
                    MarkDownTagNode n = new MarkDownTagNode(_MarkDownsView, this, tagText, 1);
                    n._markDownsStore.MarkDowns.Add(markDownInfo);
                    _tagText_Node_Dic.Add(tagText, n);
                    _markDownTagNodeList.Add(n);
                    _Node.Items.Remove(n._Node);
                    _Node.Items.Add(n._Node);
                    _tagTextDic.Add(tagText, 1);
                    _Node._TreeNodeHeader.CounterText.Text = "  [" + _Node.Items.Count.ToString() + "]";
                }
            }
            else
            {
                if (isfind)
                {
                    tagname._markDownsStore.MarkDowns.Remove(markDownInfo);
                    tagname._tagCount--;
                    // Example: removing the last note from tag 'b' (count 1 to 0) drops 'b' from
                    // every collection and from the tree, so the root counter goes from '  [2]' to
                    // '  [1]'.
                    if (tagname._tagCount > 0)
                    {
                        _tagTextDic[tagText] = tagname._tagCount;
                        foreach (TreeNodeExt tnex in MarkDownView._AllMarkDownTagsNode._Node.Items)
                        {
                            if (tnex._TreeNodeHeader.Text == tagText)
                            {
                                tnex._TreeNodeHeader.CounterText.Text = "  [" + tagname._tagCount.ToString() + "]";
                                break;
                            }
                        }

                    }
                    else
                    {                       
                        _tagText_Node_Dic.Remove(tagText);
                        _markDownTagNodeList.Remove(tagname);
                        _Node.Items.Remove(tagname._Node);
                        _tagTextDic.Remove(tagText);
                        _Node._TreeNodeHeader.CounterText.Text = "  [" + _Node.Items.Count.ToString() + "]";
                    }
                }
            }            
            // The root is expanded after any change so the updated branch stays visible.
            _Node.IsExpanded = true;
        }
    }    
}
