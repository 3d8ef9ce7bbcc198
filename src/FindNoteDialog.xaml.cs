/*
 * Collects note search criteria in a modal window and returns them through the FindNoteSettings
 * property. LoadFindNoteSettings fills the controls, treating an empty date string as an unticked
 * bound. Find, or Enter released in the window, builds new settings from the controls and sets
 * DialogResult true; Cancel stores default settings and sets it false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// FindNoteDialog.xaml 的交互逻辑
    /// </summary>
    public partial class FindNoteDialog : Window
    {
        /// <summary>
        /// Holds the result of the last Find or Cancel, or whatever the caller assigned.
        /// </summary>
        private FindNoteSettings _findNoteSettings;

        public FindNoteDialog()
        {
            InitializeComponent();
        }

        public FindNoteSettings FindNoteSettings
        {
            set { _findNoteSettings = value; }
            get { return _findNoteSettings; }
        }

        public void LoadFindNoteSettings(FindNoteSettings findNoteSettings)
        {
            // A null argument leaves every control at its current value.
            if (findNoteSettings == null)
            {
                return;
            }
            this.txtBody.Text = findNoteSettings.Body;
            this.txtTitle.Text = findNoteSettings.Title;
            this.chkAttachments.IsChecked = findNoteSettings.Attachment;
            this.chkRedFlag.IsChecked = findNoteSettings.RedFlag;
            this.chkIgnoreFilter.IsChecked = findNoteSettings.IgnoreFilter;
            // An empty DateFrom unticks the bound and leaves the picker's text untouched.
            if (findNoteSettings.DateFrom.Equals(string.Empty))
            {
                this.chkFromDate.IsChecked = false;
            }
            else
            {
                this.chkFromDate.IsChecked = true;
                this.datePickerFrom.Text = findNoteSettings.DateFrom;
            }
            if (findNoteSettings.DateTo.Equals(string.Empty))
            {
                this.chkToDate.IsChecked = false;
            }
            else
            {
                this.chkToDate.IsChecked = true;
                this.datePickerTo.Text = findNoteSettings.DateTo;
            }
        }

        private void chkFromDate_CheckedChanged(
            object sender, RoutedEventArgs e)
        {
            // Keeps the picker usable only while its bound is ticked.
            datePickerFrom.IsEnabled = (bool)chkFromDate.IsChecked;
        }

        private void chkToDate_CheckedChanged(object sender,
            RoutedEventArgs e)
        {
            datePickerTo.IsEnabled = (bool)chkToDate.IsChecked;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Drops any earlier settings, so a caller reading the property after Cancel gets
            // defaults rather than the loaded criteria.
            _findNoteSettings = new FindNoteSettings();
            this.DialogResult = false;
        }

        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            string body = this.txtBody.Text;
            string title = this.txtTitle.Text;
            bool attachment = (bool)this.chkAttachments.IsChecked;
            bool redFlag = (bool)this.chkRedFlag.IsChecked;
            bool ignoreFilter = (bool)this.chkIgnoreFilter.IsChecked;
            // An unticked bound is stored as an empty string, the form LoadFindNoteSettings reads
            // back as unticked.
            string dateFrom = string.Empty;
            if (chkFromDate.IsChecked == true)
            {
                dateFrom = datePickerFrom.Text;
            }
            string dateTo = string.Empty;
            if (chkToDate.IsChecked == true)
            {
                dateTo = datePickerTo.Text;
            }

            this._findNoteSettings = new FindNoteSettings(title, body,
                dateFrom, dateTo, attachment, redFlag, ignoreFilter);
            this.DialogResult = true;
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            // Releasing Enter anywhere in the window, text boxes included, runs the same path as
            // clicking Find.
            if (e.Key == Key.Enter)
            {
                btnFind_Click(sender, e);
            }
        }
    }
}
