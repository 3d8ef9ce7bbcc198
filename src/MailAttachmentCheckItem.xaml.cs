/*
 * A checkable attachment entry: the IsChecked property pushes its value into the inner checkBox,
 * and the Checked and Unchecked handlers copy the box's state back into the isChecked field.
 * Double-clicking the control opens the path held in Tag through the shell.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// MailAttachmentCheckItem.xaml 的交互逻辑
    /// </summary>
    public partial class MailAttachmentCheckItem : UserControl
    {
        private bool isChecked;
        /// <summary>
        /// A public field separate from FrameworkElement.Tag; its ToString() result is used as the
        /// path to open.
        /// </summary>
        public object Tag;

        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                this.isChecked = value;
                // Setting the box raises Checked or Unchecked, whose handlers write the same value
                // back to isChecked.
                this.checkBox.IsChecked = isChecked;
            }
        }
        public MailAttachmentCheckItem()
        {
            InitializeComponent();
        }

        private void checkBox_Checked(object sender, RoutedEventArgs e)
        {
            this.isChecked = checkBox.IsChecked.Value;
        }

        private void mailAttachmentCheckItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Process.Start(new ProcessStartInfo(Tag.ToString()) { UseShellExecute = true });
        }

        private void checkBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Marking the double-click as handled stops it bubbling to the control's double-click
            // handler, so clicking the checkbox never opens the file.
            e.Handled = true;
        }

        private void checkBox_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        private void checkBox_UnChecked(object sender, RoutedEventArgs e)
        {
            this.isChecked = checkBox.IsChecked.Value;
        }
    }
}
