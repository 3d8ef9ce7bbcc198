/*
 * Hosts the notes tree: on first load it builds two shared static roots, one for note folders and
 * one for tags, and later handlers dispatch on the selected node's header Name
 * ("MarkDownsRootFolder", "MarkDownsSubFolder" or "MarkDownTag"). Selecting a folder or tag node
 * copies that node's store, folder and info into static fields of RightSpine and MarkDownList,
 * then asks the note list to reload, so those fields must be set before the list is refreshed.
 * Menu handlers create, rename, refresh, clear and delete folders or start a note, and dropping
 * onto a folder label moves the selected note there.
 */
namespace SelteRex.DesktopClient.WPF;

using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using System.Drawing;
using Microsoft.Win32;

public partial class MarkDownView : UserControl
{
    /// <summary>
    /// Static, so every MarkDownView shares one folder root and one tag root; they are built once
    /// in the Loaded handler.
    /// </summary>
    public static AllMarkDownsFoldersNode _AllMarkDownsFoldersNode;
    public static AllMarkDownTagsNode _AllMarkDownTagsNode;

    Font _font;
    Font _boldFont;

    /// <summary>
    /// Set only when a tag node is selected and left alone when a folder is selected, so after
    /// switching to a folder they still name the last tag.
    /// </summary>
    public static MarkDownTagNode _SelectedMarkDownTagNode;
    public static string _SelectedMarkDownTagNodeText;

    public bool _Loaded = false;
    System.Windows.Media.Brush _textBlockTextBrush;

    public MarkDownView()
    {
        InitializeComponent();
        this.AllowDrop = true;
    }

    private void _MarkDownsView_Loaded(object sender, RoutedEventArgs e)
    {
        // The null checks build the roots once per process, bound to the markDownTreeView of the
        // first instance loaded; later Loaded events only refresh the counter below. The tag root
        // is built after the folder root and is given it.
        if (_AllMarkDownsFoldersNode == null)
        {
            _AllMarkDownsFoldersNode = new AllMarkDownsFoldersNode(this.markDownTreeView, null);
        }

        if (_AllMarkDownTagsNode == null)
        {
            _AllMarkDownTagsNode = new AllMarkDownTagsNode(this, _AllMarkDownsFoldersNode);
        }

        // The tag root's counter shows its child item count.
        _AllMarkDownTagsNode._Node._TreeNodeHeader.SetCounter(_AllMarkDownTagsNode._Node.Items.Count);
    }

    /// <summary>
    /// Recounts every badge: each folder shows its store's note count, each tag node its own
    /// store's note count, and the tag root its child item count, so a folder holding 5 notes shows
    /// 5. Needs the Loaded handler to have built both roots first, as it dereferences them.
    /// </summary>
    public void MarkDownView_Reload()
    {
        foreach (MarkDownsFolderNode listNode in _AllMarkDownsFoldersNode.MarkDownsFolderNodeList)
        {
            listNode._Node._TreeNodeHeader.SetCounter(listNode._MarkDownsFolder._markDownsStore.MarkDowns.Count);
        }

        foreach (MarkDownTagNode tagNode in _AllMarkDownTagsNode._markDownTagNodeList)
        {
            tagNode._Node._TreeNodeHeader.SetCounter(tagNode._markDownsStore.MarkDowns.Count);
        }

        _AllMarkDownTagsNode._Node._TreeNodeHeader.SetCounter(_AllMarkDownTagsNode._Node.Items.Count);
    }


    public void newFolderMenuItem_Click(object sender, RoutedEventArgs e)
    {
        // Folders can only be created under the root; any other selection, or none (name ""), gets
        // the message and returns.
        if (GetSelectedMarkDownsViewNodeName() != "MarkDownsRootFolder")
        {
            MessageBox.Show("只能在 [ MarkDown笔记根文件夹 ] 创建用户MarkDown笔记文件夹!", Constants.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            return;
        }

        NewMarkDownsFolderDialog dialog = new NewMarkDownsFolderDialog();
        bool? result = dialog.ShowDialog();
        if (result == true)
        {       
            this.markDownTreeView.InvalidateVisual();
            // Selecting the node the dialog created moves the tree to it; nothing happens if the
            // dialog was cancelled.
            dialog._NewNode.IsSelected = true;
        }
    }
    
    private void renameFolderMenuItem_Click(object sender, RoutedEventArgs e)
    {
        TreeNodeExt node = GetSelectedMarkDownsViewNode();

        if (node != null && node._TreeNodeHeader.Name == "MarkDownsSubFolder")
        {
            // The editor text is cleared before the dialog opens, whatever the dialog's result.
            MainWindow._MainWindow.rightSpine.markDownEditor.Text = "";

            NewMarkDownsFolderDialog dialog = new NewMarkDownsFolderDialog();

            // The same dialog renames when it is handed an existing node; its result is not
            // checked here.
            dialog._Node = node;
            dialog.Title = "重命名MarkDown笔记文件夹";
        
            dialog.ShowDialog();
        }
        else
        {
            MessageBox.Show("只能对MarkDown笔记子文件夹重命名！", Constants.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
    }

    private void refreshFolderMenuItem_Click(object sender, RoutedEventArgs e)
    {
        // Refreshing the root reloads both the folder and tag trees; refreshing a subfolder only
        // reloads that folder's notes and the note list. The name is read again for each check.
        if (GetSelectedMarkDownsViewNodeName() == "MarkDownsRootFolder")
        {
            _AllMarkDownsFoldersNode.ReLoad();
            _AllMarkDownTagsNode.ReLoad();
        }
        
        if (GetSelectedMarkDownsViewNodeName() == "MarkDownsSubFolder")
        {
            ((MarkDownsFolderNode)GetSelectedMarkDownsViewNode()._TreeNodeHeader.Tag)._MarkDownsFolder.RefreshMarkDownsFolder();
            MainWindow._MainWindow.markDownList.LoadMarkDownsFolderMarkDownInfo();
            markDownTreeView.InvalidateVisual();
        }
    }

    private void clearFolderMenuItem_Click(object sender, RoutedEventArgs e)
    {
        // Only a subfolder can be cleared; RightSpine's shared store is passed by reference, so
        // ClearFolder can reassign that static field.
        if (MainWindow._MainWindow.markDownView.GetSelectedMarkDownsViewNodeName() == "MarkDownsSubFolder")
        {
            ((MarkDownsFolderNode)GetSelectedMarkDownsViewNode()._TreeNodeHeader.Tag)._MarkDownsFolder.ClearFolder(ref RightSpine._markDownsStore);
            markDownTreeView.InvalidateVisual();
        }
    }

    private void deleteFolderMenuItem_Click(object sender, RoutedEventArgs e)
    {
        TreeNodeExt node = GetSelectedMarkDownsViewNode();

        if (node != null)
        {
            // The folder is deleted by its header text, the displayed name.
            if (node.Name == "MarkDownsSubFolder")
            {
                _AllMarkDownsFoldersNode.DeleteMarkDownsFolder(node._TreeNodeHeader.Text);
            }
        }
    }

    public void newMarkDownMenuItem_Click(object sender, RoutedEventArgs e)
    {
        if (GetSelectedMarkDownsViewNodeName() != "MarkDownsSubFolder")
        {
            MessageBox.Show("只能在 [ 用户MarkDown笔记文件夹 ] 里，创建MarkDown笔记！", Constants.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            return;
        }
    
        MainWindow._MainWindow.rightSpine.NewMarkDown(" ");
    }

    private void deleteMarkDownMenuItem_Click(object sender, RoutedEventArgs e)
    {
    }

    private void importMarkDownMenuItem_Click(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// The two branches test different names, so at most one runs; selecting the root or nothing
    /// changes no state. Selecting a tag sets only MarkDownList's store, so RightSpine keeps
    /// pointing at the last selected folder.
    /// </summary>
    public void markDownTreeView_SelectedItemChanged(Object sender, RoutedPropertyChangedEventArgs<Object> e)
    {
        if (GetSelectedMarkDownsViewNodeName() == "MarkDownsSubFolder")
        {
            // Selecting a folder clears the tag-mode flags.
            MainWindow._isMarkDownTagNodeSeleted = false;
            MainWindow._MainWindow.markDownList._isTagNodeMarkDownsStore = false;

            MainWindow._MainWindow._ActionInterFace = MainWindow.ActionInterFace.MarkDownInterFace;

            MarkDownsFolderNode markDownsFolderNode = (MarkDownsFolderNode)GetSelectedMarkDownsViewNode()._TreeNodeHeader.Tag;

            // RightSpine's folder must be assigned before SaveMarkDownsFolder, which is called on
            // that field and so saves the folder just selected.
            RightSpine._markDownsStore = markDownsFolderNode._MarkDownsFolder._markDownsStore;
            RightSpine._markDownsFolderInfo = markDownsFolderNode._MarkDownsFolderInfo;
            RightSpine._markDownsFolder = markDownsFolderNode._MarkDownsFolder;

            RightSpine._markDownsFolder.SaveMarkDownsFolder();

            // All MarkDownList statics point at the selected folder before
            // LoadMarkDownsFolderMarkDownInfo is called.
            MarkDownList._markDownsFolder = markDownsFolderNode._MarkDownsFolder;
            MarkDownList._markDownsStore = markDownsFolderNode._MarkDownsFolder._markDownsStore;
            MarkDownList._markDownsFolderInfo = markDownsFolderNode._MarkDownsFolderInfo;
            
            MarkDownList._markDownsFolderNode = (MarkDownsFolderNode)GetSelectedMarkDownsViewNode()._TreeNodeHeader.Tag;

            MainWindow._MainWindow.markDownList.LoadMarkDownsFolderMarkDownInfo();
            MainWindow._MainWindow.treeViewSelectedText.Text = "[MarkDown笔记][笔记文件夹][" + GetSelectedMarkDownsViewNode()._TreeNodeHeader.Text + "]";
        }

        if (GetSelectedMarkDownsViewNodeName() == "MarkDownTag")
        {
            MainWindow._isMarkDownTagNodeSeleted = true;

            MainWindow._MainWindow._ActionInterFace = MainWindow.ActionInterFace.MarkDownInterFace;

            MarkDownList._markDownsStore = ((MarkDownTagNode)GetSelectedMarkDownsViewNode()._TreeNodeHeader.Tag)._markDownsStore;

            _SelectedMarkDownTagNode = ((MarkDownTagNode)GetSelectedMarkDownsViewNode()._TreeNodeHeader.Tag);
            _SelectedMarkDownTagNodeText = _SelectedMarkDownTagNode._tagText;

            // The tag flag is set before the list reloads, while the folder branch clears it
            // first.
            MainWindow._MainWindow.markDownList._isTagNodeMarkDownsStore = true;

            MainWindow._MainWindow.markDownList.LoadMarkDownsFolderMarkDownInfo();
            MainWindow._MainWindow.treeViewSelectedText.Text = "[MarkDwon笔记][标签][" + GetSelectedMarkDownsViewNode()._TreeNodeHeader.Text + "]";
        }
    }

    /// <summary>
    /// Same selection dispatch as markDownTreeView_SelectedItemChanged, for callers that also pick
    /// a note. It does not save the folder; instead of reloading the list, it sets RightSpine's
    /// refresh index and passes the note and index to ProcessCellClick. By default there is no note
    /// (null) and the index is 0.
    /// </summary>
    public void ProcessTreeNodeClick(MarkDownInfo markDownInfo = null, int refreshRightMarkDownSpineIndex = 0)
    {
        if (GetSelectedMarkDownsViewNodeName() == "MarkDownsSubFolder")
        {
            MainWindow._isMarkDownTagNodeSeleted = false;
            MainWindow._MainWindow.markDownList._isTagNodeMarkDownsStore = false;

            MainWindow._MainWindow._ActionInterFace = MainWindow.ActionInterFace.MarkDownInterFace;

            MarkDownsFolderNode markDownsFolderNode = (MarkDownsFolderNode)GetSelectedMarkDownsViewNode()._TreeNodeHeader.Tag;

            RightSpine._markDownsStore = markDownsFolderNode._MarkDownsFolder._markDownsStore;
            RightSpine._markDownsFolderInfo = markDownsFolderNode._MarkDownsFolderInfo;
            RightSpine._markDownsFolder = markDownsFolderNode._MarkDownsFolder;

            MarkDownList._markDownsFolder = markDownsFolderNode._MarkDownsFolder;
            MarkDownList._markDownsStore = markDownsFolderNode._MarkDownsFolder._markDownsStore;
            MarkDownList._markDownsFolderInfo = markDownsFolderNode._MarkDownsFolderInfo;

            MarkDownList._markDownsFolderNode = (MarkDownsFolderNode)GetSelectedMarkDownsViewNode()._TreeNodeHeader.Tag;

            RightSpine.NeedRefreshIndex(refreshRightMarkDownSpineIndex);

            MainWindow._MainWindow.markDownList.ProcessCellClick(markDownInfo, refreshRightMarkDownSpineIndex);
            MainWindow._MainWindow.treeViewSelectedText.Text = "[MarkDown笔记][笔记文件夹][" + GetSelectedMarkDownsViewNode()._TreeNodeHeader.Text + "]";
        }

        if (GetSelectedMarkDownsViewNodeName() == "MarkDownTag")
        {
            MainWindow._isMarkDownTagNodeSeleted = true;

            MainWindow._MainWindow._ActionInterFace = MainWindow.ActionInterFace.MarkDownInterFace;

            MarkDownList._markDownsStore = ((MarkDownTagNode)GetSelectedMarkDownsViewNode()._TreeNodeHeader.Tag)._markDownsStore;

            _SelectedMarkDownTagNode = ((MarkDownTagNode)GetSelectedMarkDownsViewNode()._TreeNodeHeader.Tag);
            _SelectedMarkDownTagNodeText = _SelectedMarkDownTagNode._tagText;

            MainWindow._MainWindow.markDownList._isTagNodeMarkDownsStore = true;

            RightSpine.NeedRefreshIndex(refreshRightMarkDownSpineIndex);

            MainWindow._MainWindow.markDownList.ProcessCellClick(markDownInfo, refreshRightMarkDownSpineIndex);
            MainWindow._MainWindow.treeViewSelectedText.Text = "[MarkDown笔记][标签][" + GetSelectedMarkDownsViewNode()._TreeNodeHeader.Text + "]";
        }
    }

    /// <summary>
    /// Returns null with no selection; a selected item that is not a TreeNodeExt makes the cast
    /// throw.
    /// </summary>
    public TreeNodeExt GetSelectedMarkDownsViewNode()
    {
        if (this.markDownTreeView.SelectedItem != null)
        {
            return ((TreeNodeExt)this.markDownTreeView.SelectedItem);
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Returns "" with no selection, which matches none of the node-kind names the handlers test,
    /// so they do nothing.
    /// </summary>
    public string GetSelectedMarkDownsViewNodeName()
    {
        if (this.markDownTreeView.SelectedItem != null)
        {
            return ((TreeNodeExt)this.markDownTreeView.SelectedItem)._TreeNodeHeader.Name;
        }
        else
        {
            return "";
        }
    }

    /// <summary>
    /// Same lookup as above, returning the header's displayed text.
    /// </summary>
    public string GetSelectedMarkDownsViewNodeText()
    {
        if (this.markDownTreeView.SelectedItem != null)
        {
            return ((TreeNodeExt)this.markDownTreeView.SelectedItem)._TreeNodeHeader.Text;
        }
        else
        {
            return "";
        }
    }

    /// <summary>
    /// The tree and the whole control report the same control on focus changes, so MainWindow
    /// cannot tell them apart.
    /// </summary>
    void markDownTreeView_LostFocus(object sender, RoutedEventArgs e)
    {
        MainWindow._MainWindow._LastLostFocuseControl = MainWindow.FOCUSE_CONTROL.MarkDownView;
    }

    void markDownTreeView_GotFocus(object sender, RoutedEventArgs e)
    {
        MainWindow._MainWindow._LastGotFocuseControl = MainWindow.FOCUSE_CONTROL.MarkDownView;
    }

    /// <summary>
    /// A drop only acts on a header TextBlock named "Content"; any other source throws at the cast
    /// or fails the checks, and the empty catch ignores it.
    /// </summary>
    private void markDownTreeView_Drop(object sender, DragEventArgs e)
    {
        try
        {
            TextBlock textBlock = (TextBlock)e.Source;

            if (textBlock != null)
            {
                if (textBlock.Name == "Content")
                {
                    // The trimmed label text is looked up as a folder name; a label that names no
                    // folder gives null, and the note stays where it is.
                    TreeNodeExt targetNode = _AllMarkDownsFoldersNode.GetMarkDownsFolderNodeByName(textBlock.Text.Trim());

                    if (targetNode != null)
                    {
                        MainWindow._MainWindow.markDownList.MoveSelectedMarkDown(targetNode);
                    }

                    // The highlight from DragEnter is reset whether or not a move happened.
                    textBlock.Background = new SolidColorBrush(Colors.Transparent);
                }
            }
        }
        catch (Exception ex)
        {
            ;
        }
    }

    private void markDownTreeView_DragOver(object sender, DragEventArgs e)
    {
    }


    /// <summary>
    /// Highlights the hovered "Content" label; DragLeave and Drop set its background back to
    /// transparent.
    /// </summary>
    private void markDownTreeView_DragEnter(object sender, DragEventArgs e)
    {
        try
        {
            TextBlock textBlock = (TextBlock)e.Source;

            if (textBlock != null)
            {
                if (textBlock.Name == "Content")
                {
                    textBlock.Background = new SolidColorBrush(System.Windows.SystemColors.ControlLightLightColor);
                }
            }
        }
        catch (Exception ex)
        {
            ;
        }
    }

    private void markDownTreeView_DragLeave(object sender, DragEventArgs e)
    {
        try
        {
            TextBlock textBlock = (TextBlock)e.Source;

            if (textBlock != null)
            {
                if (textBlock.Name == "Content")
                {
                    textBlock.Background = new SolidColorBrush(Colors.Transparent);
                }
            }
        }
        catch (Exception ex)
        {
            ;
        }
    }

    private void markDownView_LostFocus(object sender, RoutedEventArgs e)
    {
        MainWindow._MainWindow._LastLostFocuseControl = MainWindow.FOCUSE_CONTROL.MarkDownView;
    }

    private void markDownView_GotFocus(object sender, RoutedEventArgs e)
    {
        MainWindow._MainWindow._LastGotFocuseControl = MainWindow.FOCUSE_CONTROL.MarkDownView;
    }
}
