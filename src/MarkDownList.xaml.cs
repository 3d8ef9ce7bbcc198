/*
 * Shows the Markdown notes of the chosen folder or tag in a sortable list and ties that list to
 * the editor in RightSpine. Selecting or clicking a row sets RightSpine._markDownInfo and
 * refreshes the editor, title and tag panel. The current folder and store are static fields shared
 * by every instance, and LoadMarkDownsFolderMarkDownInfo binds the list to _markDownsStore, so the
 * store must be set before loading. Context-menu handlers flag, move, copy, delete and filter
 * notes. Moves and copies run on a worker thread and end in MoveCopyFinished, which reloads the
 * note tree.
 */
namespace SelteRex.DesktopClient.WPF
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for MarkDownList.xaml: the Markdown notes of the folder or tag selected
    /// in MarkDownView.
    /// </summary>
    public partial class MarkDownList : UserControl
    {
        /// <summary>
        /// These are static, so every MarkDownList instance shares one current folder and store.
        /// </summary>
        public static MarkDownsFolder _markDownsFolder = null;
        public static MarkDownsStore _markDownsStore = null;
        public static MarkDownsFolderInfo _markDownsFolderInfo = null;
        public static MarkDownsFolderNode _markDownsFolderNode = null;

        public bool _focuseCurrMarkDownInfoPos;
        /// <summary>
        /// Holds the row index of the note last clicked or selected, or -1 when the clicked note is
        /// not in the view.
        /// </summary>
        public int _CurrMarkDownInfoIndex;
        public int _CurrTagNodeMarkDownInfoIndex;
        public bool _isTagNodeMarkDownsStore;

        /// <summary>
        /// This is true while the items source is being swapped, so
        /// markDownListView_SelectionChanged ignores the selection changes that the swap causes.
        /// </summary>
        public bool _IsClearItemSource;

        /// <summary>
        /// Work marshalled to the UI thread through Dispatcher.Invoke.
        /// </summary>
        public delegate void DoTask();

        public MarkDownList()
        {
            this.InitializeComponent();

            NoteList.busyForm.Hide();
            // BusyForm's finished event is static, so each instance stays subscribed and its
            // MoveCopyFinished runs after every move or copy.
            BusyForm._MarkDownsFolder_Operation_Finished_Func += new BusyForm.MarkDownsFolder_Operation_Finished_Func(this.MoveCopyFinished);
        }

        public void LoadMarkDownsFolderMarkDownInfo()
        {
            _IsClearItemSource = true;
            // The source is detached before Items.Clear, because the items collection cannot be
            // cleared while it is bound to a source.
            this.markDownListView.ItemsSource = null;
            this.markDownListView.Items.Clear();
            _IsClearItemSource = false;

            // The list binds to the static store's collection, so any instance shows the same
            // notes.
            this.markDownListView.ItemsSource = _markDownsStore.MarkDowns;

            this.markDownListView.Items.SortDescriptions.Clear();
            // Newest notes come first, and this sort replaces any column sort the user chose.
            this.markDownListView.Items.SortDescriptions.Add(new SortDescription("Date", ListSortDirection.Descending));

            MainWindow._MainWindow.UpdateMessageCountLabel();
        }

        public void LoadMarkDownsFolderMarkDownInfo_Ext()
        {
            LoadMarkDownsFolderMarkDownInfo();
        }

        public void ProcessCellClick(MarkDownInfo markDownInfo, int refreshIndex)
        {
            // The row index is looked up in the view, so it reflects the current sort and filter.
            _CurrMarkDownInfoIndex = GotoMarkDownInfoIndex(markDownInfo);
            // A note that the view does not show is not loaded.
            if (_CurrMarkDownInfoIndex < 0)
            {
                return;
            }

            // The main window is put in Markdown mode before RightSpine's note is set and shown.
            MainWindow._MainWindow._ActionInterFace = MainWindow.ActionInterFace.MarkDownInterFace;
            RightSpine._markDownInfo = markDownListView.Items[_CurrMarkDownInfoIndex] as MarkDownInfo;

            RightSpine.NeedRefreshIndex(refreshIndex);

            MainWindow._MainWindow.rightSpine.ShowMarkDownContent();

            MainWindow._MainWindow.rightSpine.TxtMarkDownTitle.Text = RightSpine._markDownInfo.Title;

            MainWindow._MainWindow.rightSpine.RefreshMarkDownTagListPanel();
        }

        public int GetMarkDownsCount()
        {
            // The count is of rows in the view, so after a filter it is the filtered count.
            return markDownListView.Items.Count;
        }

        public int GotoMarkDownInfoIndex(MarkDownInfo markDownInfo)
        {
            // IndexOf gives -1 for a note not in the view, and moving the current position to -1
            // puts it before the first item.
            int index = markDownListView.Items.IndexOf(markDownInfo);
            if (markDownListView.Items.Count > 0)
                markDownListView.Items.MoveCurrentToPosition(index);

            return index;
        }

        private void markDownListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_IsClearItemSource) return;

            _CurrMarkDownInfoIndex = this.markDownListView.SelectedIndex;
            MainWindow._MainWindow._ActionInterFace = MainWindow.ActionInterFace.MarkDownInterFace;
            // This is null when the selection was emptied. The tag panel is still refreshed, but
            // the title and content are shown only for a note.
            RightSpine._markDownInfo = markDownListView.SelectedItem as MarkDownInfo;

            // RightSpine is told to refresh everything for the new note before the tag panel and
            // editor are updated.
            RightSpine.NeedRefreshAllRightMarkDownSpine();

            MainWindow._MainWindow.rightSpine.RefreshMarkDownTagListPanel();

            if (RightSpine._markDownInfo != null)
            {
                MainWindow._MainWindow.rightSpine.TxtMarkDownTitle.Text = RightSpine._markDownInfo.Title;
                MainWindow._MainWindow.rightSpine.ShowMarkDownContent();
            }

            // Holding the left button while the selection changes starts a drag of all selected
            // notes. DoDragDrop does not return until the drop ends.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
                DragDrop.DoDragDrop(markDownListView, markDownListView.SelectedItems, DragDropEffects.Move);
        }

        private void ListViewItem_MouseMove(object sender, MouseEventArgs e)
        {
            ListViewItem item = sender as ListViewItem;
            // The tooltip is rebuilt on every mouse move, so it shows the note's current values.
            item.ToolTip = MakeListViewItemToolTipText(item.Content as MarkDownInfo);
        }

        private string MakeListViewItemToolTipText(MarkDownInfo markDownInfo)
        {
            // A row with no note content gets an empty tooltip.
            if (markDownInfo == null)
            {
                return "";
            }
            string strTags = "";
            if (markDownInfo.Tags != null && markDownInfo.Tags.Trim() != "")
            {
                foreach (string tag in markDownInfo.Tags.Trim().Split('|'))
                {
                    // Each tag appears in braces followed by a space, so tags "a|b" read "{a} {b}
                    // ".
                    strTags += "{" + tag + "}" + " ";
                }
            }
            else
            {
                // Notes without tags show a placeholder instead.
                strTags = "<无标签...>";
            }
            // The date shows in the current culture's short date and time.
            return "标题:           " + markDownInfo.Title + "\n"
                + "重要笔记:     " + (markDownInfo.RedFlag ? "重要" : "普通") + "\n"
                + "笔记文件夹:  " + markDownInfo.FolderName + "\n"
                + "笔记标签:     " + strTags + "\n"
                + "创建时间:     " + markDownInfo.Date.ToShortDateString() + " " + markDownInfo.Date.ToShortTimeString() + "\n"
                + "笔记ID:        " + markDownInfo.Id;
        }

        private void printMarkDownMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MainWindow._MainWindow.btnPrint_Click(sender, e);
        }

        private void newMarkDownMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MainWindow._MainWindow.rightSpine.NewMarkDown(" ");
        }

        private void saveMarkDownMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MainWindow._MainWindow.rightSpine.SaveMarkDown();
        }

        private void deleteMarkDownMenuItem_Click(object sender, RoutedEventArgs e)
        {
            DeleteSelectedMarkDown();
        }

        private void redFlagMarkDownMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SetRedFlag(true);
        }

        private void unRedFlagMarkDownMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SetRedFlag(false);
        }

        /// <summary>
        /// The current note decides whether anything runs; it is saved, then every selected row
        /// gets the flag too.
        /// </summary>
        private void SetRedFlag(bool redFlag)
        {
            // Without a current note nothing is flagged, even if rows are selected.
            if (RightSpine._markDownInfo == null)
            {
                return;
            }
            // The current note is saved only when its flag actually changes.
            if (RightSpine._markDownInfo.RedFlag != redFlag)
            {
                RightSpine._markDownInfo.RedFlag = redFlag;
                // The flag change is written into the current folder's store and folder file, and
                // then the note itself is saved.
                RightSpine._markDownsFolder.RebuildMarkDownsStore(RightSpine._markDownInfo);
                RightSpine._markDownsFolder.SaveMarkDownsFolder();
                MainWindow._MainWindow.rightSpine.SaveMarkDown();
            }

            // Each selected note keeps its flag in its own folder's list file.
            foreach (object item in markDownListView.SelectedItems)
            {
                MarkDownInfo markDownInfo = item as MarkDownInfo;
                markDownInfo.RedFlag = redFlag;
                MarkDownsFolder markDownsFolder = MarkDownView._AllMarkDownsFoldersNode.GetMarkDownsFolderByName(markDownInfo.FolderName);
                markDownsFolder.RebuildMarkDownsStore(markDownInfo);
                markDownsFolder.SaveMarkDownsFolder();
            }
        }

        private void moveMarkDownMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The move and copy menu items need a current note in RightSpine, although the
            // transfer acts on the selected rows.
            if (RightSpine._markDownInfo == null) return;

            MoveSelectedMarkDown(null);
        }

        private void copyMarkDownMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (RightSpine._markDownInfo == null) return;

            CopySelectedMarkDown();
        }

        /// <summary>
        /// A null node means the target is chosen in a dialog; a given node is the target folder
        /// itself.
        /// </summary>
        public void MoveSelectedMarkDown(TreeNodeExt selectFolderNode = null)
        {
            string folderName;
            if (selectFolderNode == null)
            {
                MoveMarkDownToMarkDownsFolderDialog dlg = new MoveMarkDownToMarkDownsFolderDialog();
                if (dlg.ShowDialog() != true)
                {
                    return;
                }
                folderName = dlg.SelectedFolder;
            }
            else if (selectFolderNode.Name == "MarkDownsSubFolder")
            {
                // A drop on a folder node names its target by the header text; any other kind of
                // node is ignored.
                folderName = selectFolderNode._TreeNodeHeader.Text;
            }
            else
            {
                return;
            }
            TransferSelectedMarkDowns(folderName, true);
        }

        public void CopySelectedMarkDown()
        {
            MoveMarkDownToMarkDownsFolderDialog dlg = new MoveMarkDownToMarkDownsFolderDialog();
            // The move dialog is reused with a copy caption.
            dlg.Title = "拷贝MarkDown笔记到指定的笔记文件夹";
            dlg.lblName.Content = "拷贝MarkDown笔记到指定的笔记文件夹";

            // Cancelling the dialog copies nothing.
            if (dlg.ShowDialog() == true)
            {
                TransferSelectedMarkDowns(dlg.SelectedFolder, false);
            }
        }

        /// <summary>
        /// Moves or copies the selected notes, each from its own folder, on a worker thread; then
        /// the folders refresh on the UI thread and MoveCopyFinished reloads the view.
        /// </summary>
        private void TransferSelectedMarkDowns(string folderName, bool move)
        {
            // Moving or copying into the folder already shown is refused.
            if (MainWindow._MainWindow.markDownView.GetSelectedMarkDownsViewNodeName() == "MarkDownsSubFolder"
                && MainWindow._MainWindow.markDownView.GetSelectedMarkDownsViewNodeText() == folderName)
            {
                MessageBox.Show("不能在本笔记文件夹进行此操作！", Constants.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // An unknown folder name or an empty selection ends the operation before the busy form
            // is shown.
            MarkDownsFolder targetFolder = MarkDownView._AllMarkDownsFoldersNode.GetMarkDownsFolderByName(folderName);
            if (targetFolder == null || markDownListView.SelectedItems.Count == 0)
            {
                return;
            }

            // A copy leaves the current note where it is, so the editor keeps showing it.
            if (move)
                MainWindow._MainWindow.rightSpine.markDownEditor.Text = "";

            // The selection is copied on the UI thread, because the worker below must not read the
            // ListView.
            List<MarkDownInfo> selectItems = new List<MarkDownInfo>();
            foreach (object obj in markDownListView.SelectedItems)
                selectItems.Add(obj as MarkDownInfo);

            // The busy form stays up until MoveCopyFinished hides it.
            NoteList.busyForm.ShowMe();

            // File transfers run off the UI thread while the busy form is shown.
            Thread thread = new Thread(delegate()
            {
                List<MarkDownsFolder> sourceFolders = new List<MarkDownsFolder>();
                foreach (MarkDownInfo markDownInfo in selectItems)
                {
                    MarkDownsFolder sourceFolder = MarkDownView._AllMarkDownsFoldersNode.GetMarkDownsFolderByName(markDownInfo.FolderName);
                    // Notes whose folder cannot be found, or that already sit in the target, are
                    // skipped and do not count towards the busy counter.
                    if (sourceFolder != null && sourceFolder != targetFolder)
                    {
                        // This static BusyForm counter goes up by one for each transferred note.
                        BusyForm._Count_Flag_MarkDownsFolder_Operations++;
                        if (move)
                            sourceFolder.MoveMarkDownToTargetMarkDownsFolder(markDownInfo, targetFolder);
                        else
                            sourceFolder.CopyMarkDownToTargetMarkDownsFolder(markDownInfo, targetFolder);
                        // Each source folder is kept once, so it is refreshed once even when
                        // several notes came from it.
                        if (!sourceFolders.Contains(sourceFolder))
                            sourceFolders.Add(sourceFolder);
                    }
                }

                // Folder refreshes and the tag reload touch the UI, so they run on its dispatcher,
                // and Invoke makes the worker wait until they are done.
                Application.Current.Dispatcher.Invoke(new DoTask(delegate()
                {
                    if (move)
                    {
                        // Only a move changes the source folders; a copy leaves them as they were.
                        foreach (MarkDownsFolder sourceFolder in sourceFolders)
                            sourceFolder.RefreshMarkDownsFolder();
                    }
                    // The target is refreshed for both moves and copies.
                    targetFolder.RefreshMarkDownsFolder();
                    // Tag nodes are reloaded after the folders have refreshed.
                    MarkDownView._AllMarkDownTagsNode.ReLoad();
                    // Going back to zero raises MoveCopyFinished, unless nothing was moved.
                    BusyForm._Count_Flag_MarkDownsFolder_Operations = 0;
                    if (sourceFolders.Count == 0)
                        MoveCopyFinished();
                }), System.Windows.Threading.DispatcherPriority.Background);
            });
            // The method returns at once, and completion arrives through MoveCopyFinished.
            thread.Start();
        }

        /// <summary>
        /// Raised by BusyForm when a move or copy has finished.
        /// </summary>
        public void MoveCopyFinished()
        {
            // Undoes ShowMe from TransferSelectedMarkDowns and reloads the note tree view.
            NoteList.busyForm.HideMe();

            markDownListView.InvalidateVisual();
            MainWindow._MainWindow.markDownView.MarkDownView_Reload();
        }

        private void clearMarkDownsFolderMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Only a folder node can be cleared, and the node header's Tag holds its
            // MarkDownsFolderNode.
            if (MainWindow._MainWindow.markDownView.GetSelectedMarkDownsViewNodeName() == "MarkDownsSubFolder")
            {
                MarkDownsFolderNode folderNode = (MarkDownsFolderNode)MainWindow._MainWindow.markDownView.GetSelectedMarkDownsViewNode()._TreeNodeHeader.Tag;
                folderNode._MarkDownsFolder.ClearFolder(ref RightSpine._markDownsStore);
            }
        }

        private void refreshMarkDownsFolderMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow._MainWindow.markDownView.GetSelectedMarkDownsViewNodeName() == "MarkDownsSubFolder")
            {
                MarkDownsFolderNode folderNode = (MarkDownsFolderNode)MainWindow._MainWindow.markDownView.GetSelectedMarkDownsViewNode()._TreeNodeHeader.Tag;
                // The folder is re-read first; then the list rebinds to the store and the tree
                // repaints.
                folderNode._MarkDownsFolder.RefreshMarkDownsFolder();

                LoadMarkDownsFolderMarkDownInfo();
                MainWindow._MainWindow.markDownView.markDownTreeView.InvalidateVisual();
            }
        }

        public void DeleteSelectedMarkDown()
        {
            // Nothing is deleted while a tag node is selected, and duplicates in the selection are
            // dropped before deleting.
            if (markDownListView.SelectedItems.Count > 0 && MainWindow._isMarkDownTagNodeSeleted == false)
            {
                List<MarkDownInfo> selectItems = new List<MarkDownInfo>();
                foreach (object obj in markDownListView.SelectedItems)
                {
                    if (!selectItems.Contains(obj as MarkDownInfo))
                        selectItems.Add(obj as MarkDownInfo);
                }
                DeleteMarkDowns(selectItems);
            }
        }

        public void DeleteAllMarkDowns()
        {
            if (MainWindow._isMarkDownTagNodeSeleted == false)
            {
                List<MarkDownInfo> selectItems = new List<MarkDownInfo>();
                // Every note the view shows is deleted, so after a filter only the filtered notes
                // go.
                foreach (object obj in markDownListView.Items)
                    selectItems.Add(obj as MarkDownInfo);
                DeleteMarkDowns(selectItems);
            }
        }

        private void DeleteMarkDowns(List<MarkDownInfo> markDownInfos)
        {
            // The deletion goes through RightSpine's current folder and store. That folder is then
            // saved and the list rebinds to _markDownsStore.
            RightSpine._markDownsFolder.DeleteSeletedMarkDowns(markDownInfos, ref RightSpine._markDownsStore);
            RightSpine._markDownsFolder.SaveMarkDownsFolder();

            // Rebinding also resets the sort to newest first.
            LoadMarkDownsFolderMarkDownInfo();

            MainWindow._MainWindow.markDownView.markDownTreeView.InvalidateVisual();
        }

        private void btnColunmRedFlag_Click(object sender, RoutedEventArgs e)
        {
            // Each column button sorts by the MarkDownInfo property of that name.
            SortBy("RedFlag", (ToggleButton)sender);
        }

        private void btnColunmTitle_Click(object sender, RoutedEventArgs e)
        {
            SortBy("Title", (ToggleButton)sender);
        }

        private void btnColunmDate_Click(object sender, RoutedEventArgs e)
        {
            SortBy("Date", (ToggleButton)sender);
        }

        private void SortBy(string property, ToggleButton button)
        {
            markDownListView.Items.SortDescriptions.Clear();
            // An unchecked button sorts ascending, while a checked or indeterminate one sorts
            // descending. Each click replaces the previous sort, so only one column sorts at a
            // time.
            markDownListView.Items.SortDescriptions.Add(new SortDescription(property,
                button.IsChecked == false ? ListSortDirection.Ascending : ListSortDirection.Descending));
        }

        /// <summary>
        /// The filter starts from the view's current items, so a second filter narrows the first
        /// result.
        /// </summary>
        public void FilterMessages(FindMarkDownSettings findMarkDownSettings)
        {
            List<MarkDownInfo> newItems = new List<MarkDownInfo>();
            foreach (object obj in markDownListView.Items)
            {
                MarkDownInfo markDownInfo = obj as MarkDownInfo;
                if (!findMarkDownSettings.IsMarkDownFiltered(markDownInfo))
                {
                    // The first note kept becomes the note loaded into RightSpine.
                    if (newItems.Count == 0)
                    {
                        RightSpine._markDownInfo = markDownInfo;
                    }
                    newItems.Add(markDownInfo);
                }
            }

            _IsClearItemSource = true;
            markDownListView.ItemsSource = null;
            markDownListView.Items.Clear();
            _IsClearItemSource = false;
            // A plain List does not report changes, so notes added to the store later appear only
            // after LoadMarkDownsFolderMarkDownInfo rebinds the list.
            markDownListView.ItemsSource = newItems;
            markDownListView.InvalidateVisual();

            // When nothing matches, RightSpine keeps the note it had, and that note is loaded
            // again.
            MainWindow._MainWindow.rightSpine.LoadSelectedMarkDown();
        }

        private void markDownListView_LostFocus(object sender, RoutedEventArgs e)
        {
            MainWindow._MainWindow._LastLostFocuseControl = MainWindow.FOCUSE_CONTROL.MarkDownList;
        }

        private void markDownListView_GotFocus(object sender, RoutedEventArgs e)
        {
            MainWindow._MainWindow._LastGotFocuseControl = MainWindow.FOCUSE_CONTROL.MarkDownList;
        }
    }
}
