/*
 * Shows a progress window with an animated GIF and a label made of _DisplayString followed by one
 * to ten cycling dots while a long folder or data operation runs. Callers fill the static fields
 * with the inputs for that operation, choose a completion routine through _RunCase, then set
 * _FinishedFlag. A dispatcher timer started in the constructor redraws the label and keeps the
 * window's visibility in step with the main window. Once the flag is set, the timer runs the
 * chosen routine, resets the cursor, tells the main window the operation is over and closes the
 * form. The routines apply results to the mail, notes and markdown folder trees, or restart the
 * application after a data folder change.
 */
using System.Windows;

using ICSharpCode.SharpZipLib.Zip;

using System;
using System.Collections.Generic;
using System.Diagnostics;

using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Documents;



using Microsoft.Win32;

using System.Windows.Threading;

namespace SelteRex.DesktopClient.WPF
{
	/// <summary>
	/// Interaction logic for RunningForm.xaml
	/// </summary>
	public partial class RunningForm : Window
	{
        /// <summary>
        /// Static so that worker code can set the text and inputs without a reference to the
        /// window; the values persist between runs until a completion routine clears them.
        /// </summary>
        public static string _DisplayString = "";
        public static bool _UserFlag = false;
        /// <summary>
        /// Selects the completion routine in the timer tick: 0 data folder management, 1 archive, 2
        /// folder refresh, 3 custom folder rename, 4 notes folder rename, 5 markdown folder rename;
        /// any other value runs none of them.
        /// </summary>
        public static int _RunCase = 0;

        //For DataFolderManagementForm
        public static int _UserIndex = 0;
        public static string _UserFolderName = "";
        public static string _UserFolderPath = "";

        //For RenameFolder & RenameNotesFolder
        public static object _UserParam = null;
        public static object _UserParam_Ext = null;
        public static TreeNodeExt _UserOldNode = null;
        public static TreeNodeExt _UserNewNode = null;

        //For RefreshFolder
        public static SortableBindingList<MailMessage> _UserMailMessageList = new SortableBindingList<MailMessage>();
        public static MessageStore _UserMessageStore = null;
        public static CustomFolder _UserCustomFolderObj = null;

        /// <summary>
        /// Parallel lists read by index: message list i goes to custom folder i, so the folder list
        /// must have at least as many entries as the message lists.
        /// </summary>
        public static List<SortableBindingList<MailMessage>> _UserListOfMailMessageList = null; //For CustomFolders
        public static List<CustomFolder> _UserCustomFolderList = null;                          //For CustomFolders
        
        /// <summary>
        /// Set to true from outside so that the next tick runs the completion routine and closes
        /// the window.
        /// </summary>
        public bool _FinishedFlag;
        private bool _Closed = false;
        /// <summary>
        /// Drives the dot animation: a tick draws counting + 1 dots and then increments it; it is
        /// reset to 0 when it reaches 10.
        /// </summary>
        private int counting;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            PictureOfGif.Image = System.Drawing.Image.FromFile("Resources/Images/Running/dog_run.gif");
        }

        DispatcherTimer timerRunning = new DispatcherTimer();

        public RunningForm()
        {
            InitializeComponent();

            // 150 ticks of 100 nanoseconds each, per the TimeSpan(long) constructor.
            timerRunning.Interval = new TimeSpan(150);
            timerRunning.Tick += new EventHandler(timerRunning_Tick);
            // Unlike BusyForm, the timer and the wait cursor start as soon as the form is
            // constructed, before it is shown.
            timerRunning.IsEnabled = true;
            _FinishedFlag = false;
            this.Topmost = false;

            MainWindow._MainWindow.Cursor = Cursors.Wait;
        }

        private void timerRunning_Tick(object sender, EventArgs e)
        {
            MainWindow mainWindowPointer = MainWindow._MainWindow;

            labelText.Content = _DisplayString;

            // Visibility is no longer adjusted once Closing has run. As in BusyForm, a tick leaves
            // the form visible only when the main window is not minimized, is visible and has
            // _NeedActiveSmallDialog set.
            if (!_Closed)
            {
                if (((mainWindowPointer.WindowState == WindowState.Normal || mainWindowPointer.WindowState == WindowState.Maximized) && mainWindowPointer.IsVisible) ||
                    mainWindowPointer._NeedActiveSmallDialog)
                {
                    this.Activate();
                    this.Visibility = Visibility.Visible;
                    this.BringToFront();
                }
                if (mainWindowPointer.WindowState == WindowState.Minimized || !mainWindowPointer.IsVisible || !mainWindowPointer._NeedActiveSmallDialog)
                    this.Visibility = Visibility.Hidden;
            }
            
            // Trace: counting 0 draws one dot; counting 9 draws ten dots and becomes 10, so the
            // next tick resets it and draws one dot again.
            if (counting == 10)
                counting = 0;

            // Rewrites the base text on every tick so that dots from earlier ticks do not pile up.
            this.labelText.Content = _DisplayString;
            for (int i = 0; i <= counting; i++)
                this.labelText.Content += ".";
            counting++;

            if (_FinishedFlag)
            {
                // Cleared first so that a later tick cannot run the completion routine a second
                // time.
                _FinishedFlag = false;
                
                this.Topmost = true;
                switch (_RunCase)
                {
                    case 0:
                        DataFolderManagementFormRunningFinished(_UserIndex, _UserFlag);
                        MainWindow._dataFolderDialog = null;
                        break;

                    case 1:
                        ArchiveDataFileFinished();
                        break;

                    case 2:
                        RefreshFolderFinished();
                        break;

                    case 3:
                        RenameFolderFinished();
                        break;

                    case 4:
                        RenameNotesFolderFinished();
                        break;

                    case 5:
                        RenameMarkDownsFolderFinished();
                        break;
                }
                MainWindow._MainWindow.Cursor = Cursors.Arrow;
                // The cursor is reset and the main window notified for every _RunCase value; the
                // timer then stops so that no tick touches the closed window.
                mainWindowPointer.OperationShowFinished();
                timerRunning.IsEnabled = false;
                this.Close();
            }
        }

        /// <summary>
        /// Removes the custom folder named _UserFolderName from the AllCustomFolderNodes held in
        /// _UserParam and expands its tree node. The inputs are cleared so a later run does not
        /// delete again, and the busy flag is cleared whether or not they were set.
        /// </summary>
        public void RenameFolderFinished()
        {
            if (_UserParam != null && _UserFolderName != "")
            {
                ((AllCustomFolderNodes)_UserParam).DeleteCustomFolder(_UserFolderName);
                ((AllCustomFolderNodes)_UserParam)._Node.IsExpanded = true;

                _UserParam = null;
                _UserFolderName= "";
            }
            Facade._IsSelteRexMailBusy = false;
        }

        /// <summary>
        /// _UserParam holds the parent AllNotesFoldersNode and _UserParam_Ext holds the
        /// NotesFolderNode to select. The folder is loaded and refreshed before its counter is set,
        /// so the count shown comes from the refreshed contents.
        /// </summary>
        public void RenameNotesFolderFinished()
        {
            if (_UserParam != null && _UserParam_Ext != null && _UserFolderName != "")
            {
                NotesFolderNode child = (NotesFolderNode)_UserParam_Ext;

                child._NotesFolder.LoadNotesFolder();
                child._NotesFolder.RefreshNotesFolder();

                ((AllNotesFoldersNode)_UserParam).DeleteNotesFolder(_UserFolderName);
                ((AllNotesFoldersNode)_UserParam)._Node.IsExpanded = true;

                child._Node._TreeNodeHeader.SetCounter(child._NotesFolder._NotesCount);
                child._Node.IsSelected = true;
                MainWindow._MainWindow.noteView.noteTreeView.InvalidateVisual();
                MainWindow._MainWindow.noteList.LoadNotesFolderNoteInfo_Ext();

                _UserParam = null;
                _UserFolderName = "";

                // The whole notes and tags trees reload last, after the single node has been
                // updated.
                NoteView._AllNotesFoldersNode.ReLoad();
                NoteView._AllTagsNode.ReLoad();
            }

            Facade._IsSelteRexMailBusy = false;
        }

        /// <summary>
        /// Mirrors RenameNotesFolderFinished for markdown folders: it reloads and refreshes the
        /// folder, removes _UserFolderName from the parent, updates the counter and selection, then
        /// reloads the folder and tag trees. The busy flag is cleared in every case.
        /// </summary>
        public void RenameMarkDownsFolderFinished()
        {
            if (_UserParam != null && _UserParam_Ext != null && _UserFolderName != "")
            {
                MarkDownsFolderNode child = (MarkDownsFolderNode)_UserParam_Ext;

                child._MarkDownsFolder.LoadMarkDownsFolder();
                child._MarkDownsFolder.RefreshMarkDownsFolder();

                ((AllMarkDownsFoldersNode)_UserParam).DeleteMarkDownsFolder(_UserFolderName);
                ((AllMarkDownsFoldersNode)_UserParam)._Node.IsExpanded = true;

                child._Node._TreeNodeHeader.SetCounter(child._MarkDownsFolder._MarkDownsCount);
                child._Node.IsSelected = true;
                MainWindow._MainWindow.markDownView.markDownTreeView.InvalidateVisual();
                MainWindow._MainWindow.markDownList.LoadMarkDownsFolderMarkDownInfo();

                _UserParam = null;
                _UserFolderName = "";

                MarkDownView._AllMarkDownsFoldersNode.ReLoad();
                MarkDownView._AllMarkDownTagsNode.ReLoad();
            }

            Facade._IsSelteRexMailBusy = false;
        }

        /// <summary>
        /// Installs the messages loaded by a refresh, choosing the target from the inputs. With
        /// _UserFlag and _UserParam set, every custom folder under that parent gets its list by
        /// index. With _UserFlag set and no _UserParam, one custom folder gets
        /// _UserMailMessageList; without _UserFlag, the message store gets it. The single-target
        /// paths clear the old collection before assigning the new list, and each path nulls the
        /// inputs it consumed. If a path's inputs are null no messages change, but the cursor is
        /// still reset.
        /// </summary>
        public void RefreshFolderFinished()
        {
            if (_UserFlag)
            {
                if (_UserParam != null)//CustomFolderNode
                {
                    if (_UserCustomFolderList != null && _UserListOfMailMessageList != null)
                    {
                        for(int i = 0; i < _UserListOfMailMessageList.Count; i++)
                        {
                            _UserCustomFolderList[i]._store.Messages = _UserListOfMailMessageList[i];
                        }

                        _UserListOfMailMessageList = null;
                        _UserCustomFolderList = null;
                    }
                    ((AllCustomFolderNodes)_UserParam)._Node.IsExpanded = true;
                    _UserParam = null;
                }
                else if (_UserMailMessageList != null && _UserCustomFolderObj != null)//CustomFolder
                {
                    _UserCustomFolderObj._store.Messages.Clear();
                    _UserCustomFolderObj._store.Messages = _UserMailMessageList;
                    _UserMailMessageList = null;
                    _UserCustomFolderObj = null;
                }
            }
            else if (_UserMailMessageList != null && _UserMessageStore != null)
            {
                _UserMessageStore.Messages.Clear();
                _UserMessageStore.Messages = _UserMailMessageList;
                _UserMessageStore = null;
                _UserMailMessageList = null;
            }

            MainWindow._MainWindow.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Reports the result of archiving: a non-empty _archiveDataFileError on the main window is
        /// shown as an error; otherwise an information message names the target folder from
        /// _UserFolderName.
        /// </summary>
        public void ArchiveDataFileFinished()
        {
            MainWindow._MainWindow.Cursor = Cursors.Arrow;

            if(MainWindow._MainWindow._archiveDataFileError != "")
            {
                MessageBox.Show(MainWindow._MainWindow._archiveDataFileError, "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Error); 
            }
            else
                MessageBox.Show("已经保存数据目录压缩文件到：" + _UserFolderName + " 目录！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Information);     
        }

        /// <summary>
        /// index 0 copies, 1 moves and 2 relocates the data folder, as the case comments say. Each
        /// case points the settings at _UserFolderName and saves them, warns the user, then starts
        /// a new instance from Environment.ProcessPath and shuts this one down. copycfg gates
        /// ChangeLocalDataFolder for copy and relocate, while a move always calls it. For any other
        /// index only the busy flag and the cursor are reset.
        /// </summary>
        public void DataFolderManagementFormRunningFinished(int index, bool copycfg)
        {
            switch (index)
            {
                case 0://复制数据目录
                    if (copycfg)
                    {
                        MainWindow._MainWindow.ChangeLocalDataFolder(_UserFolderName);
                    }
                    Facade._clientSettings.DefaultMailMessagesFolder = _UserFolderName;
                    Facade.GetInstance().SaveClientSettings();

                    MessageBox.Show("数据目录已复制，需要重新定位数据目录，并需要重启应用！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Warning); 
                    
                    MainWindow._dataFolderDialog = null;
                    Facade._clientSettings.NeedPassword = false;
                    Process.Start(Environment.ProcessPath);
                    System.Windows.Application.Current.Shutdown();

                    break;
                case 1://移动数据目录
                    MainWindow._MainWindow.ChangeLocalDataFolder(_UserFolderName);
                    Facade._clientSettings.DefaultMailMessagesFolder = _UserFolderName;
                    Facade.GetInstance().SaveClientSettings();

                    MessageBox.Show("数据目录已移动，需要重新定位数据目录，并需要重启应用！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Warning); 
                    
                    MainWindow._dataFolderDialog = null;
                    Facade._clientSettings.NeedPassword = false;
                    Process.Start(Environment.ProcessPath);
                    System.Windows.Application.Current.Shutdown();

                    break;
                case 2://重新定位数据目录
                    if (copycfg)
                    {
                        MainWindow._MainWindow.ChangeLocalDataFolder(_UserFolderName);
                    }
                    Facade._clientSettings.DefaultMailMessagesFolder = _UserFolderName;
                    Facade.GetInstance().SaveClientSettings();

                    MessageBox.Show("需要重新定位数据目录，并需要重启应用！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Warning); 

                    MainWindow._dataFolderDialog = null;
                    Facade._clientSettings.NeedPassword = false;
                    Process.Start(Environment.ProcessPath);
                    System.Windows.Application.Current.Shutdown();

                    break;
            }

            Facade._IsSelteRexMailBusy = false;
            MainWindow._MainWindow.Cursor = Cursors.Arrow;
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            // Losing activation clears the main window's flag, so the next tick hides this form
            // until the flag is true again.
            MainWindow._MainWindow._NeedActiveSmallDialog = false;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Ends the tick's visibility handling for a form that is closing.
            this._Closed = true; 
        }

    }
}
