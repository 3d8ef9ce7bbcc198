/*
 * Represents one note tag as a tree node with a count badge, and keeps its own NotesStore of the
 * notes that carry that tag. The constructor and ReLoad each build a new header and TreeNodeExt
 * from the tag text and count. AddNoteInfo appends a note and resets the badge to the store's
 * size.
 */
namespace SelteRex.DesktopClient.WPF
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Controls;
    using System.Drawing.Imaging;
    using System.Drawing;
    using Microsoft.Win32;

    public class TagNode
    {
        public int _tagCount = 0;
        public string _tagText = "";

        public NoteView _NoteView;
        public TreeView _NoteTreeView;

        public AllTagsNode _AllTagsNode;
        public TreeNodeExt _Node;

        public NotesStore _notesStore = new NotesStore();
        public int _CurrNoteInfoIndex;

        public TagNode(NoteView noteview, AllTagsNode allTagsNode, string tagText, int count)
        {
            this._NoteView = noteview;
            this._NoteTreeView = _NoteView.noteTreeView;
            this._AllTagsNode = allTagsNode;
            this._tagText = tagText;
            this._tagCount = count;

            TreeNodeHeader th = new TreeNodeHeader();
            th.Name = "NoteTag";
            th.Text = this._tagText;
            th.SetCounter(this._tagCount);
            th.CounterTextColor = Colors.Blue;
            th.ToolTipText = "笔记标签: " + this._tagText;
            th.Icon.Source = new BitmapImage(new Uri("/Resources/Images/Notes/Tags.png", UriKind.Relative));
            th.IconSelected.Source = new BitmapImage(new Uri("/Resources/Images/Notes/Tags_Red.png", UriKind.Relative));
            // Pointing the header's Tag back at this object lets code that holds only the tree
            // header reach the TagNode and its notes.
            th.Tag = this;
            th._TreeNodeType = TREE_NODE_TYPE.Tag;

            this._Node = new TreeNodeExt(th);
        }

        /// <summary>
        /// Assigns a new node to _Node instead of updating the existing one, so a node already
        /// placed in a tree is left unchanged and the caller has to put the new one in its place.
        /// The counter colour and icon paths here differ from the constructor's.
        /// </summary>
        public void ReLoad(string tagText, int count)
        {
            this._tagText = tagText;
            this._tagCount = count;

            TreeNodeHeader th = new TreeNodeHeader();
            th.Name = "NoteTag";
            th.Text = this._tagText;
            th.SetCounter(this._tagCount);
            th.CounterTextColor = Colors.Green;
            th.ToolTipText = "笔记标签: " + this._tagText;
            th.Icon.Source = new BitmapImage(new Uri("/Resources/TreeViewIcons/Tags.png", UriKind.Relative));
            th.IconSelected.Source = new BitmapImage(new Uri("/Resources/TreeViewIcons/Tags_Red.png", UriKind.Relative));
            th.Tag = this;
            th._TreeNodeType = TREE_NODE_TYPE.Tag;
            this._Node = new TreeNodeExt(th);

        }


        /// <summary>
        /// 添加笔记
        /// </summary>
        /// <param name="noteInfo"></param>
        public void AddNoteInfo(NoteInfo noteInfo)
        {
            // The counter becomes the store's size, not the old count plus one: a tag built with
            // count 5 whose store is still empty shows 1 after the first call.
            this._notesStore.Notes.Add(noteInfo);
            this._tagCount = this._notesStore.Notes.Count;
            this._Node._TreeNodeHeader.SetCounter(this._tagCount);

        }

    }
}
