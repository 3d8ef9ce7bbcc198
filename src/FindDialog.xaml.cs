/*
 * Modal dialog that edits mail search criteria. LoadFindSettings copies a FindSettings into the
 * controls, and the Find button, or Enter, reads them back into a new FindSettings. The caller
 * opens it with ShowDialog and then reads FindSettings, which after Cancel is a fresh default
 * object rather than null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// FindDialog.xaml 的交互逻辑
    /// </summary>
    public partial class FindDialog : Window
    {
        /// <summary>
        /// Holds only what Find or Cancel last produced, or what a caller set through the property;
        /// LoadFindSettings does not store its argument here.
        /// </summary>
        private FindSettings _findSettings;

        public FindDialog()
        {
            InitializeComponent();
        }

        public FindSettings FindSettings
        {
            set { _findSettings = value; }
            get { return _findSettings; }
        }

        public void LoadFindSettings(FindSettings findSettings)
        {
            // A null argument leaves the controls as the XAML defines them.
            if (findSettings == null)
            {
                return;
            }
            this.txtFrom.Text = findSettings.From;
            this.txtSubject.Text = findSettings.Subject;
            this.txtBody.Text = findSettings.Body;
            this.chkAttachments.IsChecked = findSettings.Attachment;
            this.chkRedFlag.IsChecked = findSettings.RedFlag;
            this.chkIgnoreFilter.IsChecked = findSettings.IgnoreFilter;
            // An empty date string means no bound: its box is unticked and the picker keeps its
            // old text.
            if (findSettings.DateFrom.Equals(string.Empty))
            {
                this.chkFromDate.IsChecked = false;
            }
            else
            {
                this.chkFromDate.IsChecked = true;
                this.datePickerFrom.Text = findSettings.DateFrom;
            }
            if (findSettings.DateTo.Equals(string.Empty))
            {
                this.chkToDate.IsChecked = false;
            }
            else
            {
                this.chkToDate.IsChecked = true;
                this.datePickerTo.Text = findSettings.DateTo;
            }
        }

        private void chkFromDate_CheckedChanged(
            object sender, RoutedEventArgs e)
        {
            // Keeps the picker usable only while its box is ticked.
            datePickerFrom.IsEnabled = (bool)chkFromDate.IsChecked;
        }

        private void chkToDate_CheckedChanged(object sender,
            RoutedEventArgs e)
        {
            datePickerTo.IsEnabled = (bool)chkToDate.IsChecked;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            _findSettings = new FindSettings();
            // Setting DialogResult closes the window and makes ShowDialog return false; it throws
            // if the window was opened with Show.
            this.DialogResult = false;
        }

        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            string from = this.txtFrom.Text;
            string subject = this.txtSubject.Text;
            string body = this.txtBody.Text;
            bool attachment = (bool)this.chkAttachments.IsChecked;
            bool redFlag = (bool)this.chkRedFlag.IsChecked;
            bool ignoreFilter = (bool)this.chkIgnoreFilter.IsChecked;
            // An unticked bound stays empty, the same marker LoadFindSettings tests for.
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

            // A new object is built each time, so a FindSettings handed to LoadFindSettings is
            // never changed by the dialog.
            this._findSettings = new FindSettings(from, subject, body,
                dateFrom, dateTo, attachment, redFlag, ignoreFilter);
            this.DialogResult = true;
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter anywhere in the window, including inside a text box, runs the search and
                // closes the dialog.
                btnFind_Click(sender, e);
            }
        }
    }
}
