/*
 * Wraps one markdown tag in a tree node whose header shows the tag text, a counter and tag icons.
 * The header's Tag points back to this object so tree handlers can reach it. AddMarkDownInfo
 * stores a markdown in _markDownsStore and keeps the header counter equal to the store's size.
 * ReLoad swaps in a freshly built node with new text and count.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SelteRex.DesktopClient.WPF
{
    public class MarkDownTagNode
    {
        public int _tagCount = 0;
        public string _tagText = "";
        public MarkDownView _MarkDownView;

        public TreeView _MarkDownTreeView;
        public AllMarkDownTagsNode _AllMarkDownTagsNode;

        public TreeNodeExt _Node;
        public MarkDownsStore _markDownsStore = new MarkDownsStore();

        public int _CurrNoteInfoIndex;

        public MarkDownTagNode(MarkDownView markDownview, AllMarkDownTagsNode allMarkDownTagsNode, string tagText, int count)
        {
            _MarkDownView = markDownview;
            _MarkDownTreeView = _MarkDownView.markDownTreeView;
            _AllMarkDownTagsNode = allMarkDownTagsNode;
            _tagText = tagText;
            _tagCount = count;

            TreeNodeHeader tnh = new TreeNodeHeader();
            tnh.Name = "MarkDownTag";
            tnh.Text = _tagText;
            tnh.SetCounter(_tagCount);
            tnh.CounterTextColor = System.Windows.Media.Colors.Blue;
            tnh.ToolTipText = "笔记标签: " + _tagText;
            tnh.Icon.Source = new BitmapImage(new System.Uri(@"/Resources/Images/Notes/Tags.png", UriKind.Relative));
            tnh.IconSelected.Source = new BitmapImage(new System.Uri(@"/Resources/Images/Notes/Tags_Red.png", UriKind.Relative));
            tnh.Tag = this;
            tnh._TreeNodeType = TREE_NODE_TYPE.Tag;

            _Node = new TreeNodeExt(tnh);
        }

        /// <summary>
        /// Builds a new TreeNodeExt instead of editing the old header, so any tree or variable
        /// still holding the previous _Node keeps the old text and counter; this version also uses
        /// green counter text and other icon paths than the constructor.
        /// </summary>
        public void ReLoad(string tagText, int count)
        {
            _tagText = tagText;
            _tagCount = count;

            TreeNodeHeader tnh = new TreeNodeHeader();
            tnh.Name = "MarkDownTag";
            tnh.Text = _tagText;
            tnh.SetCounter(_tagCount);
            tnh.CounterTextColor = System.Windows.Media.Colors.Green;
            tnh.ToolTipText = "笔记标签: " + _tagText;
            tnh.Icon.Source = new BitmapImage(new System.Uri(@"/Resources/TreeViewIcons/Tags.png", UriKind.Relative));
            tnh.IconSelected.Source = new BitmapImage(new System.Uri(@"/Resources/TreeViewIcons/Tags_Red.png", UriKind.Relative));
            tnh.Tag = this;
            tnh._TreeNodeType = TREE_NODE_TYPE.Tag;

            _Node = new TreeNodeExt(tnh);

        }
        public void AddMarkDownInfo(MarkDownInfo markDownInfo)
        {
            this._markDownsStore.MarkDowns.Add(markDownInfo);
            // The counter is taken from the store's size, not from the count passed in earlier:
            // with a constructor count of 10 and two markdowns added, the header shows 2.
            this._tagCount = this._markDownsStore.MarkDowns.Count;
            this._Node._TreeNodeHeader.SetCounter(this._tagCount);
        }
    }
}
