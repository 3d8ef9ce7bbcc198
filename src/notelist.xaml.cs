/*
 * Shows the notes of the current folder or tag in a sortable WPF list view and keeps the
 * right-hand note pane (RightSpine) in step with the row the user picks. Loading binds the list to
 * the static _notesStore.Notes sorted newest first. Selection changes and cell clicks copy the
 * chosen note into RightSpine._noteInfo and ask that pane to show it. Context-menu handlers flag,
 * delete, clear, refresh, filter, print, move and copy notes; move and copy run on a worker thread
 * that hands the final folder refresh back to the UI dispatcher. Each swap of ItemsSource is
 * wrapped in _IsClearItemSource so the selection handler ignores the selection changes the swap
 * causes.
 */
namespace SelteRex.DesktopClient.WPF
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for NoteList.xaml
    /// </summary>
    public partial class NoteList : UserControl
    {
        private Font _font = null;                       // The font used to display the messages.
        public bool _needRePainting;                     // Indicates whether the repainting of all messages needed or not.

        public static NotesFolder _notesFolder = null;      // The current notes folder obj
        /// <summary>
        /// LoadNotesFolderNoteInfo and LoadNotesFolderNoteInfo_Ext bind the list to this store's
        /// Notes, so it must be assigned before either is called. Being static, it is shared by
        /// every NoteList instance.
        /// </summary>
        public static NotesStore _notesStore = null;        // The current notes store contains all the notes infos for the current notes folder.
        public static NotesFolderInfo _notesFolderInfo = null;// Current notes folder's infomation obj.
        public static NotesFolderNode _notesFolderNode = null;// Current notes folder's node obj.
        public bool _focusNewNoteInfoPos;    //If true,after notes list refreshed then set cursor focus to the new notes message's position
        public bool _focuseCurrNoteInfoPos;                 //If true,after notes list refreshed then set cursor focus to the current notes message's position
        /// <summary>
        /// This is a position in the list's sorted, filtered view, not in the store.
        /// ProcessCellClick sets it through GotoNoteInfoIndex, which gives -1 for a note the view
        /// does not hold, and the selection handler sets it from SelectedIndex, which is -1 when
        /// nothing is selected.
        /// </summary>
        public int _CurrNoteInfoIndex;                   // The index val of the current notes message in notes index folder
        public int _CurrTagNodeNoteInfoIndex;            // The index val of the current notes message in the current tag node

        public bool _isTagNodeNotesStore;                // If true,indicates the notes store of a tag node
        /// <summary>
        /// This is true only while ItemsSource is being replaced. noteListView_SelectionChanged
        /// returns at once while it is set, so the selection cleared by the swap does not overwrite
        /// RightSpine._noteInfo.
        /// </summary>
        public bool _IsClearItemSource;


        /// <summary>
        /// The form is created once, when the type is first used, and shared by all instances. Move
        /// and copy show it with ShowMe, and MoveCopyFinished hides it with HideMe.
        /// </summary>
        public static BusyForm busyForm = new BusyForm();

        /// <summary>
        /// This is a parameterless delegate type; the move and copy code wraps its anonymous
        /// methods in it so they can be passed to Dispatcher.Invoke.
        /// </summary>
        public delegate void DoTask();


        public NoteList()
        {
            this.InitializeComponent();

            // The shared busy form starts hidden and is shown only while a move or copy is
            // running.
            busyForm.Hide();
            // Each NoteList that is built adds its own MoveCopyFinished to BusyForm's static
            // finished delegate. The static delegate therefore holds a reference to every NoteList
            // that has been constructed.
            BusyForm._NotesFolder_Operation_Finished_Func += new BusyForm.NotesFolder_Operation_Finished_Func(this.MoveCopyFinished);
        }

        //Load notes folder note informatin to the 'FrmNoteList'.
        public void LoadNotesFolderNoteInfo()
        {

            // The flag is raised before ItemsSource is cleared, because clearing deselects the row
            // and raises SelectionChanged.
            _IsClearItemSource = true;

            this.noteListView.ItemsSource = null;
            // ItemsSource must be null before Items.Clear, because WPF rejects Items.Clear while a
            // source is bound.
            this.noteListView.Items.Clear();
            _IsClearItemSource = false;

            // The view sorts the store's Notes, so the store itself keeps its own order.
            this.noteListView.ItemsSource = _notesStore.Notes;

            //按降序排序
            this.noteListView.Items.SortDescriptions.Clear();
            // Any column sort chosen earlier with the header buttons is replaced here by Date,
            // newest first.
            this.noteListView.Items.SortDescriptions.Add(
                    new System.ComponentModel.SortDescription("Date", System.ComponentModel.ListSortDirection.Descending));

            // The count label is updated after binding, so it reflects the rows that were just
            // loaded.
            MainWindow._MainWindow.UpdateMessageCountLabel();
        }
        /// <summary>
        /// Runs the same steps as LoadNotesFolderNoteInfo, one for one.
        /// </summary>
        public void LoadNotesFolderNoteInfo_Ext()
        {
            _IsClearItemSource = true;

            this.noteListView.ItemsSource = null;
            this.noteListView.Items.Clear();
            _IsClearItemSource = false;

            this.noteListView.ItemsSource = _notesStore.Notes;

            //按降序排序
            this.noteListView.Items.SortDescriptions.Clear();
            this.noteListView.Items.SortDescriptions.Add(
                    new System.ComponentModel.SortDescription("Date", System.ComponentModel.ListSortDirection.Descending));
           
            MainWindow._MainWindow.UpdateMessageCountLabel();
        }


        //Process single cell clicked event
        public void ProcessCellClick(NoteInfo noteInfo, int refreshIndex)
        {
            // The index is the note's position in the view; a note that the view does not show is
            // not loaded.
            _CurrNoteInfoIndex = GotoNoteInfoIndex(noteInfo);
            if (_CurrNoteInfoIndex < 0)
            {
                return;
            }

            // The main window is switched to its note mode before the right pane is told which
            // note to show.
            MainWindow._MainWindow._ActionInterFace = MainWindow.ActionInterFace.NoteInterFace;
            // The note is read back from the view at the index just found. It is the same object
            // as noteInfo, located through IndexOf.
            RightSpine._noteInfo = noteListView.Items[_CurrNoteInfoIndex] as NoteInfo;

            // refreshIndex is passed unchanged to RightSpine.NeedRefreshIndex, and this is done
            // before ShowNoteContent renders the note.
            RightSpine.NeedRefreshIndex(refreshIndex);

            MainWindow._MainWindow.rightSpine.ShowNoteContent();

            MainWindow._MainWindow.rightSpine.TxtNoteTitle.Text = RightSpine._noteInfo.Title;

            // The title box and the tag panel are refreshed after the content, from the same
            // RightSpine._noteInfo.
            MainWindow._MainWindow.rightSpine.RefreshTagListPanel();
        }

        //Get notes list count
        public int GetNotesCount()
        {
            // This counts the rows the view shows, so after FilterMessages it is the filtered
            // count, not the store's count.
            return noteListView.Items.Count;
        }

        //Go to notes index position by the given notes informaion object.
        public int GotoNoteInfoIndex(NoteInfo noteInfo)
        {
            // IndexOf searches the sorted and filtered view. A note that the view does not hold
            // gives -1.
            int index = noteListView.Items.IndexOf(noteInfo);
            // MoveCurrentToPosition is skipped on an empty list; the index is -1 there.
            if (noteListView.Items.Count > 0)
                noteListView.Items.MoveCurrentToPosition(index);

            // Besides returning the index, this moves the view's current item, which DateText then
            // reads.
            return index;
        }


        // Format and return a string containing the date/time.
        public string DateText()
        {
            
            // This reads the view's current item, the one that GotoNoteInfoIndex last moved to,
            // not necessarily the selected row.
            DateTime date = (noteListView.Items.CurrentItem as NoteInfo).Date;
            DateTime now = System.DateTime.Now;
            // A note from today shows only its time. At 14:05, a note dated today at 09:30 shows
            // "09:30", while one from yesterday shows its date and its time. The exact format
            // follows the current culture.
            if (date.Day == now.Day && date.Month == now.Month && date.Year == now.Year)
            {
                return date.ToShortTimeString();
            }
            else
            {
                return date.ToShortDateString() + " " + date.ToShortTimeString();
            }
        }

        // Handle if user selects a new message in the list.
        private void noteListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_IsClearItemSource) return;

            // SelectedIndex is -1 when the selection becomes empty. RightSpine._noteInfo then
            // becomes null, and the title and content are left as they were.
            _CurrNoteInfoIndex = this.noteListView.SelectedIndex;
            MainWindow._MainWindow._ActionInterFace = MainWindow.ActionInterFace.NoteInterFace;
            RightSpine._noteInfo = noteListView.SelectedItem as NoteInfo;

            // The right pane is marked for a full refresh before its tag panel and content are
            // redrawn for the new note.
            RightSpine.NeedRefreshAllRightNoteSpine();

            MainWindow._MainWindow.rightSpine.RefreshTagListPanel();

            if (RightSpine._noteInfo != null)
            {
                MainWindow._MainWindow.rightSpine.TxtNoteTitle.Text = RightSpine._noteInfo.Title;
                MainWindow._MainWindow.rightSpine.ShowNoteContent();
 
            }

            // The selected notes are offered as drag data with the Move effect, when the selection
            // changes under the pressed left button; the call does not return until the drag ends.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
                System.Windows.DragDrop.DoDragDrop(noteListView, noteListView.SelectedItems, System.Windows.DragDropEffects.Move);
        }

        /// <summary>
        /// The tooltip is rebuilt on every mouse move from the row's NoteInfo, so it shows the
        /// note's current flag and tags.
        /// </summary>
        private void ListViewItem_MouseMove(object sender, MouseEventArgs e)
        {
            ListViewItem item = sender as ListViewItem;
            item.ToolTip = MakeListViewItemToolTipText(item.Content as NoteInfo);
        }
        private void ListViewItem_MouseLeftButtonDown(object sender, MouseEventArgs e)
        {
        }
        /// <summary>
        /// Creating a note is left entirely to the right pane.
        /// </summary>
        private void newNoteMenuItem_Click(object sender, RoutedEventArgs e)
        {

            MainWindow._MainWindow.rightSpine.NewNote();

        }

        /// <summary>
        /// Saving works on the note open in the right pane, not on the selected rows.
        /// </summary>
        private void saveNoteMenuItem_Click(object sender, RoutedEventArgs e)
        {

            MainWindow._MainWindow.rightSpine.SaveNote();

        }

        private void deleteNoteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Deletion acts on the selected rows; the checks are in DeleteSelectedNote.
            DeleteSelectedNote();

        }

        private void redFlagNoteMenuItem_Click(object sender, RoutedEventArgs e)
        {

            // Without a current note in the right pane, neither the current note nor the selected
            // rows are flagged.
            if (RightSpine._noteInfo == null)

                return;

            // The current note is saved to the folder when its flag changes, and then every
            // selected row gets the flag too, saved in its own folder.
            if (!RightSpine._noteInfo.RedFlag)
            {
                // The steps run in order: set the flag, rebuild the note's entry in the folder's
                // store, save the folder file, then save the note itself.
                RightSpine._noteInfo.RedFlag = true;
                RightSpine._notesFolder.RebuildNotesStore(RightSpine._noteInfo);
                RightSpine._notesFolder.SaveNotesFolder();
                MainWindow._MainWindow.rightSpine.SaveNote();
            }

            // If the current note is also selected, it is set and saved again here through its own
            // folder.
            if ((noteListView.SelectedItems.Count > 0))
            {
                foreach (object item in noteListView.SelectedItems)
                    SetSelectedNoteRedFlag(item as NoteInfo, true);
            }
        }

        private void unRedFlagNoteMenuItem_Click(object sender, RoutedEventArgs e)
        {

            if (RightSpine._noteInfo == null)

                return;

            // This mirrors the flag handler.
            if (RightSpine._noteInfo.RedFlag)
            {
                // The same four steps as in the flag handler, with the flag cleared.
                RightSpine._noteInfo.RedFlag = false;
                RightSpine._notesFolder.RebuildNotesStore(RightSpine._noteInfo);
                RightSpine._notesFolder.SaveNotesFolder();
                MainWindow._MainWindow.rightSpine.SaveNote();
            }

            if ((noteListView.SelectedItems.Count > 0))
            {
                foreach (object item in noteListView.SelectedItems)
                    SetSelectedNoteRedFlag(item as NoteInfo, false);
            }
        }

        /// <summary>
        /// A selected note's flag, kept in its own folder's list file.
        /// </summary>
        private void SetSelectedNoteRedFlag(NoteInfo noteInfo, bool redFlag)
        {
            noteInfo.RedFlag = redFlag;
            // The folder is found by the note's FolderName. This lets rows from a tag view, which
            // can mix folders, each be saved in the folder that owns them.
            NotesFolder notesFolder = NoteView._AllNotesFoldersNode.GetNotesFolderByName(noteInfo.FolderName);
            notesFolder.RebuildNotesStore(noteInfo);
            notesFolder.SaveNotesFolder();
        }

        private void moveNoteMenuItem_Click(object sender, RoutedEventArgs e)
        {

            if (RightSpine._noteInfo == null) return;

            // Passing null makes MoveSelectedNote ask for the target folder in a dialog.
            MoveSelectedNote(null);

        }

        /// <summary>
        /// Runs when the shared operation count goes back to zero, and is also called directly when
        /// a move or copy changed nothing. It hides the busy form, redraws the list and reloads the
        /// note tree.
        /// </summary>
        public void MoveCopyFinished()
        {
            if (busyForm != null)
                busyForm.HideMe();

            noteListView.InvalidateVisual();
            MainWindow._MainWindow.noteView.NoteView_Reload();
        }

        /// <summary>
        /// With no node, the target is chosen in a dialog and only a selected folder node is
        /// handled. With a given node, the node's header text names the target, and both folder and
        /// tag nodes are handled.
        /// </summary>
        public void MoveSelectedNote(TreeNodeExt selectFolderNode = null)
        {
            if (selectFolderNode == null)
            {
                MoveNoteToNotesFolderDialog dlg = new MoveNoteToNotesFolderDialog();
                if (dlg.ShowDialog() == true)
                {
                    string folderName = dlg.SelectedFolder;
                    // The target is compared with the tree's selected folder by its displayed
                    // text, and choosing that same folder is refused with a message.
                    if (MainWindow._MainWindow.noteView.GetSelectedNotesViewNodeName() == "NotesSubFolder" && MainWindow._MainWindow.noteView.GetSelectedNotesViewNodeText() == folderName)
                    {
                        MessageBox.Show("不能在本笔记文件夹进行此操作！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }

                    // The editor is emptied first, because the note it shows may be moved away.
                    MainWindow._MainWindow.rightSpine.noteHtmlEditor.BodyHtml = "<html><body></body></html>";


                    TreeNodeExt treeNodeExt = MainWindow._MainWindow.noteView.GetSelectedNotesViewNode();
                    // In the dialog path only a selected folder node leads to a move; any other
                    // kind of selected tree node does nothing.
                    if (treeNodeExt.Name == "NotesSubFolder")
                    {
                        if (noteListView.SelectedItems.Count > 0)
                        {
                            NotesFolder notesFolder =
                                NoteView._AllNotesFoldersNode.GetNotesFolderByName(treeNodeExt._TreeNodeHeader.Text);
                            NotesFolder targetNotesFolder =
                                NoteView._AllNotesFoldersNode.GetNotesFolderByName(folderName);

                            if (notesFolder != null && targetNotesFolder != null)
                            {
                                // The selection is copied on the UI thread, because the worker
                                // thread cannot touch the ListView, and the selection can change
                                // while the worker runs.
                                List<NoteInfo> selectItems = new List<NoteInfo>();
                                foreach (object obj in noteListView.SelectedItems)
                                    selectItems.Add(obj as NoteInfo);

                                if (busyForm != null)
                                    busyForm.ShowMe();

                                List<NoteInfo> newItems = new List<NoteInfo>();

                                // The worker performs the moves off the UI thread and counts each
                                // one in BusyForm's static operation counter.
                                Thread thread = new Thread(delegate()
                                {
                                    foreach (NoteInfo obj in selectItems)
                                    {
                                        // This test compares the target with the source folder,
                                        // which is the same for every note, so either every
                                        // selected note is moved or none is.
                                        if (folderName != notesFolder._NotesFolderInfo._FolderName)
                                        {
                                            BusyForm._Count_Flag_NotesFolder_Operations++;
                                            newItems.Add(notesFolder.MoveNoteToTargetNotesFolder(obj, targetNotesFolder));
                                        }
                                    }

                                    // A second thread hands the refresh to the UI dispatcher at
                                    // Background priority. Invoke blocks only that second thread
                                    // until the refresh has run.
                                    Thread newThread = new Thread(delegate()
                                    {
                                        Application.Current.Dispatcher.Invoke(new DoTask(delegate()
                                        {
                                            // After the counter is reset, the source folder, the
                                            // target folder and the tag tree are reloaded from
                                            // their stores.
                                            BusyForm._Count_Flag_NotesFolder_Operations = 0;
                                            notesFolder.RefreshNotesFolder();
                                            targetNotesFolder.RefreshNotesFolder();
                                            NoteView._AllTagsNode.ReLoad();
                                        }), System.Windows.Threading.DispatcherPriority.Background, null);
                                    });
                                    newThread.Start();

                                });
                                thread.Start();
                            }
                        }
                    }

                    // This runs straight away on the UI thread, before the worker has finished.
                    noteListView.InvalidateVisual();
                }
            }
            else
            {
                // Here the target is the given node's header text, not a dialog choice.
                string folderName = selectFolderNode._TreeNodeHeader.Text;
                if (selectFolderNode.Name == "NotesSubFolder")
                {
                    if (noteListView.SelectedItems.Count > 0)
                    {

                        // As in the dialog path, the editor is emptied before any note can leave
                        // the folder.
                        MainWindow._MainWindow.rightSpine.noteHtmlEditor.BodyHtml = "<html><body></body></html>";

                        // The source is the folder selected in the tree, looked up by its
                        // displayed text.
                        NotesFolder notesFolder =
                               NoteView._AllNotesFoldersNode.GetNotesFolderByName(MainWindow._MainWindow.noteView.GetSelectedNotesViewNodeText());
                        NotesFolder targetNotesFolder =
                            NoteView._AllNotesFoldersNode.GetNotesFolderByName(folderName);

                        if (notesFolder != null && targetNotesFolder != null)
                        {
                            List<NoteInfo> selectItems = new List<NoteInfo>();
                            foreach (object obj in noteListView.SelectedItems)
                                selectItems.Add(obj as NoteInfo);


                            if (busyForm != null)
                            busyForm.ShowMe();

                            List<NoteInfo> newItems = new List<NoteInfo>();

                            Thread thread = new Thread(delegate()
                            {
                                foreach (NoteInfo obj in selectItems)
                                {
                                    // Here the test is per note, against the note's own folder.
                                    // When the target is "A", notes already in A are skipped and
                                    // notes from any other folder are moved.
                                    if (folderName != obj.FolderName)
                                    {
                                        BusyForm._Count_Flag_NotesFolder_Operations++;
                                        newItems.Add(notesFolder.MoveNoteToTargetNotesFolder(obj, targetNotesFolder));
                                    }
                                }
                                Thread newThread = new Thread(delegate()
                                {
                                    Application.Current.Dispatcher.Invoke(new DoTask(delegate()
                                    {
                                        BusyForm._Count_Flag_NotesFolder_Operations = 0;
                                        notesFolder.RefreshNotesFolder();
                                        targetNotesFolder.RefreshNotesFolder();
                                        NoteView._AllTagsNode.ReLoad();
                                        // Going back to zero raises MoveCopyFinished, unless
                                        // nothing was moved.
                                        if (newItems.Count == 0)
                                            MoveCopyFinished();
                                    }), System.Windows.Threading.DispatcherPriority.Background, null);
                                });
                                newThread.Start();
                            });
                            thread.Start();

                        }


                    }
                }
                else
                    if (selectFolderNode.Name == "NoteTag")
                    {
                        // For a tag node, the node's header text is looked up as a notes folder
                        // name. When no folder has that name, nothing happens.
                        if (noteListView.SelectedItems.Count > 0)
                        {

                            MainWindow._MainWindow.rightSpine.noteHtmlEditor.BodyHtml = "<html><body></body></html>";

                            NotesFolder targetNotesFolder =
                                NoteView._AllNotesFoldersNode.GetNotesFolderByName(folderName);

                            if (targetNotesFolder != null)
                            {
                                List<NoteInfo> selectItems = new List<NoteInfo>();
                                foreach (object obj in noteListView.SelectedItems)
                                    selectItems.Add(obj as NoteInfo);

                                if (busyForm != null)
                                    busyForm.ShowMe();

                                List<NoteInfo> newItems = new List<NoteInfo>();

                                Thread thread = new Thread(delegate()
                                {
                                    foreach (NoteInfo obj in selectItems)
                                    {
                                        // Each note's source is looked up from its own FolderName,
                                        // because a tag view can hold notes from several folders.
                                        // Notes whose folder is not found are skipped.
                                        NotesFolder notesFolder = NoteView._AllNotesFoldersNode.GetNotesFolderByName(obj.FolderName);
                                        if (notesFolder != null)
                                            if (folderName != notesFolder._NotesFolderInfo._FolderName)
                                            {
                                                BusyForm._Count_Flag_NotesFolder_Operations++;
                                                newItems.Add(notesFolder.MoveNoteToTargetNotesFolder(obj, targetNotesFolder));
                                            }
                                    }
                                    Thread newThread = new Thread(delegate()
                                    {
                                        Application.Current.Dispatcher.Invoke(new DoTask(delegate()
                                        {
                                            // In this branch only the target folder is refreshed,
                                            // and the tag tree is not reloaded.
                                            BusyForm._Count_Flag_NotesFolder_Operations = 0;
                                            targetNotesFolder.RefreshNotesFolder();
                                            if (newItems.Count == 0)
                                                MoveCopyFinished();
                                        }), System.Windows.Threading.DispatcherPriority.Background, null);
                                    });
                                    newThread.Start();
                                    
                                });
                                thread.Start();
                            }
                        }
                    }

            }
        }

        private void copyNoteMenuItem_Click(object sender, RoutedEventArgs e)
        {

            // Copying also needs a current note in the right pane, even though it acts on the
            // selected rows.
            if (RightSpine._noteInfo == null) return;

            CopySelectedNote();
        }

        /// <summary>
        /// Follows MoveSelectedNote's dialog path step for step, but calls
        /// CopyNoteToTargetNotesFolder. It also handles a selected tag node, which the move dialog
        /// path does not.
        /// </summary>
        public void CopySelectedNote()
        {
 
            MoveNoteToNotesFolderDialog dlg = new MoveNoteToNotesFolderDialog();
            // The move dialog is reused, with its title and label changed to describe a copy.
            dlg.Title = "拷贝笔记到指定的笔记文件夹";
            dlg.lblName.Content = "拷贝笔记到指定的笔记文件夹";

            if (dlg.ShowDialog() == true)
            {
                // A copy leaves the current note where it is, so the editor keeps showing it.
                string folderName = dlg.SelectedFolder;
                if (MainWindow._MainWindow.noteView.GetSelectedNotesViewNodeName() == "NotesSubFolder"
                         && MainWindow._MainWindow.noteView.GetSelectedNotesViewNodeText() == folderName)
                {
                    MessageBox.Show("不能在本笔记文件夹进行此操作！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }


                TreeNodeExt treeNodeExt = MainWindow._MainWindow.noteView.GetSelectedNotesViewNode();
                if (treeNodeExt.Name == "NotesSubFolder")
                {
                    if (noteListView.SelectedItems.Count > 0)
                    {
                        NotesFolder notesFolder =
                            NoteView._AllNotesFoldersNode.GetNotesFolderByName(treeNodeExt._TreeNodeHeader.Text);
                        NotesFolder targetNotesFolder =
                            NoteView._AllNotesFoldersNode.GetNotesFolderByName(folderName);

                        if (notesFolder != null && targetNotesFolder != null)
                        {
                            List<NoteInfo> selectItems = new List<NoteInfo>();
                            foreach (object obj in noteListView.SelectedItems)
                                selectItems.Add(obj as NoteInfo);

                            
                            if (busyForm != null)
                                busyForm.ShowMe();

                            List<NoteInfo> newItems = new List<NoteInfo>();

                            Thread thread = new Thread(delegate()
                            {
                                foreach (NoteInfo obj in selectItems)
                                {
                                    // As in the move path, one source folder is compared for every
                                    // note, so either all selected notes are copied or none.
                                    if (folderName != notesFolder._NotesFolderInfo._FolderName)
                                    {
                                        BusyForm._Count_Flag_NotesFolder_Operations++;
                                        newItems.Add(notesFolder.CopyNoteToTargetNotesFolder(obj, targetNotesFolder));
                                    }
                                }

                                Thread newThread = new Thread(delegate()
                                {
                                    Application.Current.Dispatcher.Invoke(new DoTask(delegate()
                                    {
                                        BusyForm._Count_Flag_NotesFolder_Operations = 0;
                                        // Both folders are refreshed after the copy: the source's
                                        // store is reloaded as well as the target's.
                                        notesFolder.RefreshNotesFolder();
                                        targetNotesFolder.RefreshNotesFolder();
                                        NoteView._AllTagsNode.ReLoad();
                                    }), System.Windows.Threading.DispatcherPriority.Background, null);
                                });
                                newThread.Start();
                            });
                            thread.Start();
                        }


                    }
                }
                else
                    if (treeNodeExt.Name == "NoteTag")
                    {
                        if (noteListView.SelectedItems.Count > 0)
                        {

                            NotesFolder targetNotesFolder =
                                NoteView._AllNotesFoldersNode.GetNotesFolderByName(folderName);

                            if (targetNotesFolder != null)
                            {
                                List<NoteInfo> selectItems = new List<NoteInfo>();
                                foreach (object obj in noteListView.SelectedItems)
                                    selectItems.Add(obj as NoteInfo);

                                if (busyForm != null)
                                    busyForm.ShowMe();

                                List<NoteInfo> newItems = new List<NoteInfo>();

                                Thread thread = new Thread(delegate()
                                {
                                    foreach (NoteInfo obj in selectItems)
                                    {
                                        // In a tag view, each note is copied from its own folder,
                                        // and notes whose folder name is not found are skipped.
                                        NotesFolder notesFolder = NoteView._AllNotesFoldersNode.GetNotesFolderByName(obj.FolderName);
                                        if (notesFolder != null)
                                            if (folderName != notesFolder._NotesFolderInfo._FolderName)
                                            {
                                                BusyForm._Count_Flag_NotesFolder_Operations++;
                                                newItems.Add(notesFolder.CopyNoteToTargetNotesFolder(obj, targetNotesFolder));
                                            }
                                    }

                                    Thread newThread = new Thread(delegate()
                                    {
                                        Application.Current.Dispatcher.Invoke(new DoTask(delegate()
                                        {
                                            BusyForm._Count_Flag_NotesFolder_Operations = 0;
                                            targetNotesFolder.RefreshNotesFolder();
                                            // Here MoveCopyFinished runs before the tag tree is
                                            // reloaded, so the busy form can close while the
                                            // reload is still running.
                                            if (newItems.Count == 0)
                                                MoveCopyFinished();
                                            NoteView._AllTagsNode.ReLoad();
                                        }), System.Windows.Threading.DispatcherPriority.Background, null);
                                    });
                                    newThread.Start();
                                    
                                });
                                thread.Start();
                            }
                        }
                    }

                // This redraw runs straight away, while the copy worker may still be running.
                noteListView.InvalidateVisual();
            }
        }

        private void clearNotesFolderMenuItem_Click(object sender, RoutedEventArgs e)
        {

            // Clearing is offered only when a folder node is selected in the tree. For any other
            // node the handler does nothing.
            if (MainWindow._MainWindow.noteView.GetSelectedNotesViewNodeName() == "NotesSubFolder")
            {
                // The folder node object is kept in the Tag of the tree node's header.
                NotesFolderNode folderNode = (NotesFolderNode)MainWindow._MainWindow.noteView.GetSelectedNotesViewNode()._TreeNodeHeader.Tag;
                // The store is passed by ref, so ClearFolder may assign a new store to
                // RightSpine._notesStore.
                folderNode._NotesFolder.ClearFolder(ref RightSpine._notesStore);
            }
        }

        private void refreshNotesFolderMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow._MainWindow.noteView.GetSelectedNotesViewNodeName() == "NotesSubFolder")
            {
                NotesFolderNode folderNode = (NotesFolderNode)MainWindow._MainWindow.noteView.GetSelectedNotesViewNode()._TreeNodeHeader.Tag;
                // The folder is reloaded from its source first. The list is then rebound through
                // the main window's NoteList, and the tree is redrawn so any count it shows is
                // updated.
                folderNode._NotesFolder.RefreshNotesFolder();
  
                MainWindow._MainWindow.noteList.LoadNotesFolderNoteInfo();
                MainWindow._MainWindow.noteView.noteTreeView.InvalidateVisual();

            }
        }


        public void DeleteSelectedNote()
        {
            // Deletion is refused while a tag node is selected, because the delete works on
            // RightSpine._notesFolder, a single folder.
            if ((noteListView.SelectedItems.Count > 0)
                    && (MainWindow._isTagNodeSeleted == false))
            {
                List<NoteInfo> selectItems = new List<NoteInfo>();
                foreach (object obj in noteListView.SelectedItems)
                {
                    // Contains filters out duplicate entries, so each note is passed to the delete
                    // only once.
                    if (!selectItems.Contains(obj as NoteInfo))
                        selectItems.Add(obj as NoteInfo);
                }

                if (selectItems.Count > 0)
                    RightSpine._notesFolder.DeleteSeletedNotes(selectItems, ref RightSpine._notesStore);

                // The folder file is saved after the delete, and then the list is rebound, so the
                // removed rows disappear.
                RightSpine._notesFolder.SaveNotesFolder();

                LoadNotesFolderNoteInfo();

                MainWindow._MainWindow.noteView.noteTreeView.InvalidateVisual();
            }
        }

        public void DeleteAllNotes()
        {
            if (MainWindow._isTagNodeSeleted == false)
            {
                List<NoteInfo> selectItems = new List<NoteInfo>();
                // Items holds only what the view shows. After FilterMessages, only the notes that
                // matched the filter are deleted, not the whole folder.
                foreach (object obj in noteListView.Items)
                {

                    selectItems.Add(obj as NoteInfo);

                }

                // Unlike DeleteSelectedNote, the delete is called even when the list is empty.
                RightSpine._notesFolder.DeleteSeletedNotes(selectItems, ref RightSpine._notesStore);

                RightSpine._notesFolder.SaveNotesFolder();

                LoadNotesFolderNoteInfo();

                MainWindow._MainWindow.noteView.noteTreeView.InvalidateVisual();

            }

        }
        private void btnColunmRedFlag_Click(object sender, RoutedEventArgs e)
        {
            // Each column button replaces the whole sort with its single key. An unchecked button
            // sorts ascending. A checked button sorts descending, and so does an indeterminate
            // (null) one, because only false selects ascending.
            noteListView.Items.SortDescriptions.Clear();

            noteListView.Items.SortDescriptions.Add(
                                new SortDescription(
                                    "RedFlag",
                                    (((ToggleButton)sender).IsChecked == false ? ListSortDirection.Ascending : ListSortDirection.Descending)));
        }

        private void btnColunmAttachments_Click(object sender, RoutedEventArgs e)
        {
            noteListView.Items.SortDescriptions.Clear();

            noteListView.Items.SortDescriptions.Add(
                                new SortDescription(
                                    "HasAttachments",
                                    (((ToggleButton)sender).IsChecked == false ? ListSortDirection.Ascending : ListSortDirection.Descending)));
        }

        private void btnColunmTitle_Click(object sender, RoutedEventArgs e)
        {
            noteListView.Items.SortDescriptions.Clear();

            noteListView.Items.SortDescriptions.Add(
                                new SortDescription(
                                    "Title",
                                    (((ToggleButton)sender).IsChecked == false ? ListSortDirection.Ascending : ListSortDirection.Descending)));
        }

        private void btnColunmDate_Click(object sender, RoutedEventArgs e)
        {
            noteListView.Items.SortDescriptions.Clear();

            noteListView.Items.SortDescriptions.Add(
                                new SortDescription(
                                    "Date",
                                    (((ToggleButton)sender).IsChecked == false ? ListSortDirection.Ascending : ListSortDirection.Descending)));
        }

        private string MakeListViewItemToolTipText(NoteInfo noteInfo)
        {
            // A null note gives an empty tooltip.
            string strToolTipText = "";

            if (noteInfo != null)
            {
                bool redFlag = noteInfo.RedFlag;
                bool hasAttachments = noteInfo.HasAttachments;
                string str = noteInfo.Tags;

                string strTags = "";
                if ((str != null) && (str.Trim() != ""))
                {
                    // Tags are stored as one '|'-separated string. "work|home" becomes "{work}
                    // {home} ", and a null or blank string shows the placeholder text instead.
                    string[] tags = str.Trim().Split('|');
                    if (tags.Length > 0)
                    {
                        foreach (string tag in tags)
                        {
                            strTags += "{" + tag + "}" + " ";
                        }
                    }
                }
                else
                {
                    strTags = "<无标签...>";

                }

                strToolTipText += "标题:           " + noteInfo.Title + "\n";
                strToolTipText += "重要笔记:     " + ((redFlag) ? "重要" : "普通") + "\n";

                strToolTipText += "笔记文件夹:  " + noteInfo.FolderName + "\n";
                strToolTipText += "笔记标签:     " + strTags + "\n";
                // The creation time is shown in full here, date and time, whatever the day, unlike
                // DateText.
                strToolTipText += "创建时间:     " + noteInfo.Date.ToShortDateString() + " " + noteInfo.Date.ToShortTimeString() + "\n";
                strToolTipText += "附件:           " + ((hasAttachments) ? "有" : "无") + "\n";
                strToolTipText += "笔记ID:        " + noteInfo.Id;
            }

            return strToolTipText;

        }

        /// <summary>
        /// Keeps only the rows for which IsNoteFiltered is false, and makes the first kept row the
        /// right pane's note. Because it starts from what the view shows, a second call narrows the
        /// previous result; LoadNotesFolderNoteInfo brings back the whole store.
        /// </summary>
        public void FilterMessages(FindNoteSettings findNoteSettings)
        {
            bool firstMessageSelected = false;

            List<NoteInfo> selectItems = new List<NoteInfo>();

            // The rows are copied in the view's current sort order, so the filtered list keeps
            // that order.
            foreach (object obj in noteListView.Items)
               selectItems.Add(obj as NoteInfo);

            List<NoteInfo> newItems = new List<NoteInfo>();
            foreach (NoteInfo obj in selectItems)
            {
               if (!findNoteSettings.IsNoteFiltered(obj))
                {
                    newItems.Add(obj);
                    if (!firstMessageSelected)
                    {
                        firstMessageSelected = true;
                        // If no note passes the filter, RightSpine._noteInfo keeps its old value.
                        RightSpine._noteInfo = obj;
                    }
                }
            }


            // _IsClearItemSource keeps noteListView_SelectionChanged out while the source is
            // swapped.
            _IsClearItemSource = true;
            noteListView.ItemsSource = null;
            noteListView.Items.Clear();
            _IsClearItemSource = false;

            // The new source is a separate list, so the store is left untouched by filtering.
            noteListView.ItemsSource = newItems;
            noteListView.InvalidateVisual();

            // The right pane shows the first matching note, which is chosen above rather than by
            // selecting a row.
            MainWindow._MainWindow.rightSpine.LoadSelectedNote();

        }

        private void noteListView_LostFocus(object sender, RoutedEventArgs e)
        {
            // The main window records that the list was the last control to lose focus.
            MainWindow._MainWindow._LastLostFocuseControl = MainWindow.FOCUSE_CONTROL.NoteList;
        }

        private void noteListView_GotFocus(object sender, RoutedEventArgs e)
        {
            // The main window records that the list was the last control to gain focus.
            MainWindow._MainWindow._LastGotFocuseControl = MainWindow.FOCUSE_CONTROL.NoteList;
        }

        private void printNoteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Printing is handed to the main window's print button handler, with the same sender
            // and event data.
            MainWindow._MainWindow.btnPrint_Click(sender, e);
        }




    }
}
