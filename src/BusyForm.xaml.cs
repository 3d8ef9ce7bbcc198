/*
 * Shows a small busy window with an animated GIF while background folder work runs. It also keeps
 * two static counters, one for pending notes-folder operations and one for markdown-folder
 * operations, and calls a static callback when either counter drops to zero. ShowMe sets a wait
 * cursor on the main window and starts a dispatcher timer. Each tick keeps the window's visibility
 * in step with the main window. Once _FinishedFlag is set, the tick resets the cursor, stops the
 * timer and closes the window; HideMe undoes ShowMe without closing.
 */
using System.Windows;

using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

using System;

using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;



using Microsoft.Win32;

using System.Windows.Threading;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// Interaction logic for BusyForm.xaml
    /// </summary>
    public partial class BusyForm : Window
    {
        bool _Closed = false;
        bool _IsShow = false;
        /// <summary>
        /// Set to true from outside to ask the next timer tick to close the window; that tick
        /// clears it again.
        /// </summary>
        public bool _FinishedFlag;

        /// <summary>
        /// Callback types run when the matching operation counter reaches zero; neither takes
        /// arguments.
        /// </summary>
        public delegate void NotesFolder_Operation_Finished_Func();
        public delegate void MarkDownsFolder_Operation_Finished_Func();

        /// <summary>
        /// The current count and the value from the previous set, which the setter compares to
        /// detect a fall to zero.
        /// </summary>
        private static int Count_Flag_NotesFolder_Operations = 0;
        private static int Count_Flag_NotesFolder_Operations_backup = 0;

        private static int Count_Flag_MarkDownsFolder_Operations = 0;
        private static int Count_Flag_MarkDownsFolder_Operations_backup = 0;

        /// <summary>
        /// Stored statically, so they are shared by every BusyForm; each must be assigned before
        /// its counter first falls to zero, because the setter calls it directly.
        /// </summary>
        public static NotesFolder_Operation_Finished_Func _NotesFolder_Operation_Finished_Func = null;
        public static MarkDownsFolder_Operation_Finished_Func _MarkDownsFolder_Operation_Finished_Func = null;

        public static int _Count_Flag_NotesFolder_Operations
        {
            get
            {
                return Count_Flag_NotesFolder_Operations;            
            }
            // Fires the callback only on a fall to zero: with the previous value 1, setting 0
            // calls it; setting 0 again finds a previous value of 0, so nothing fires; going from
            // 3 to 2 does nothing. The previous value is stored after the check so the next set
            // compares against this one.
            set
            {
                Count_Flag_NotesFolder_Operations = value;
                if (Count_Flag_NotesFolder_Operations_backup > Count_Flag_NotesFolder_Operations && Count_Flag_NotesFolder_Operations == 0)
                {
                    _NotesFolder_Operation_Finished_Func(); 
                }
                Count_Flag_NotesFolder_Operations_backup = value;
            }
        }

        public static int _Count_Flag_MarkDownsFolder_Operations
        {
            get
            {
                return Count_Flag_MarkDownsFolder_Operations;
            }
            // Same rule as the notes counter: the markdown callback runs only when the count goes
            // from a positive value to 0.
            set
            {
                Count_Flag_MarkDownsFolder_Operations = value;
                if (Count_Flag_MarkDownsFolder_Operations_backup > _Count_Flag_MarkDownsFolder_Operations && Count_Flag_MarkDownsFolder_Operations == 0)
                {
                    _MarkDownsFolder_Operation_Finished_Func();
                }
                Count_Flag_MarkDownsFolder_Operations_backup = value;
            }
        }

        DispatcherTimer timerRunning = new DispatcherTimer();

        public BusyForm()
        {
            InitializeComponent();

            this.Hide();

            // TimeSpan(long) counts 100-nanosecond ticks, so this interval is 150 ticks, or 15
            // microseconds.
            timerRunning.Interval = new TimeSpan(150);
            timerRunning.Tick += new EventHandler(timerRunning_Tick);
            _FinishedFlag = false;
            this.Topmost = false;
        }

        public void ShowMe()
        {
            timerRunning.IsEnabled = true;
            MainWindow._MainWindow.Cursor = Cursors.Wait;
            _IsShow = true;
            this.Show();
        }

        public void HideMe()
        {
            MainWindow._MainWindow.Cursor = Cursors.Arrow;
            timerRunning.IsEnabled = false;
            _IsShow = false;
            this.Hide();
        }

        private void timerRunning_Tick(object sender, EventArgs e)
        {
            MainWindow mainWindowPointer = MainWindow._MainWindow;
            
            // Net effect per tick: the window ends up visible only when the main window is not
            // minimized, is visible and has _NeedActiveSmallDialog set; otherwise the second check
            // hides it, even right after the first check showed it.
            if (_IsShow)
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

            if (_FinishedFlag)
            {
                // Cleared before Close so a later tick does not close the window a second time;
                // the timer stops, as the closed window can no longer be shown.
                _FinishedFlag = false;
                timerRunning.IsEnabled = false;
                _IsShow = false;

                this.Topmost = true;
                MainWindow._MainWindow.Cursor = Cursors.Arrow;

                this.Close();
            }
        }

        private void BusyForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this._Closed = true; 
        }

        private void BusyForm_Loaded(object sender, RoutedEventArgs e)
        {
            // The relative path is resolved against the process's current working directory.
            PictureOfGif.Image = System.Drawing.Image.FromFile("Resources/Images/Running/busy_001.gif");
        }
    }
}
