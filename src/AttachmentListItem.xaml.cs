/*
 * Shows one note attachment as a list row with its icon, name and size, hover tooltips, open on
 * double-click, delete, and save-a-copy actions. ShowListItem must run first: it stores the path
 * and name, loads the icon and creates the tooltip that every hover handler rewrites and then
 * opens or closes. Opening goes through the shell's file association. Deleting removes the file
 * from disk and asks the right-side panel to rebuild its attachment list, clearing the note's
 * attachment flag when none remain. Saving copies the file into a folder the user picks.
 */
using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Controls.Primitives;

using SelteRex;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.CodeDom.Compiler;


namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// 附件列表项控件
    /// </summary>
    public partial class AttachmentListItem : UserControl
    {
        /// <summary>
        /// Full path set by ShowListItem; the open, delete, save and hover handlers all read it.
        /// </summary>
        public string _filePath = "";
        public string _fileName = "";
        public long _fileSize;
        /// <summary>
        /// Holds the shell icon image; its Source is also copied to PicIcon.
        /// </summary>
        public Image _fileIcon = new Image();
        /// <summary>
        /// Created in ShowListItem and shared by every hover handler, which swap its Content; a
        /// hover before ShowListItem runs finds it null.
        /// </summary>
        private ToolTip _toolTip;
        public ContextMenu _contextMenu;

        /// <summary>
        /// 构造函数
        /// </summary>
        public AttachmentListItem()
        {
            InitializeComponent();
            // The menu defined in XAML becomes this control's context menu and is also exposed
            // through _contextMenu.
            this.ContextMenu = addTagContextMenu;
            _contextMenu = addTagContextMenu;
        }

        /// <summary>
        /// 显示附件控件
        /// </summary>
        public void ShowListItem(string filepath)
        {
            _filePath = filepath;
            _fileName = Path.GetFileName(filepath);
            // Failures in icon lookup or conversion are swallowed, so the row still shows name and
            // size, with an empty icon.
            try
            {
                _fileIcon.Source = SelteRex.DesktopClient.WPF.FileIcon.BitmapToBitmapImage(new System.Drawing.Bitmap(SelteRex.DesktopClient.WPF.FileIcon.GetFileIcon(filepath)));
                 PicIcon.Source=_fileIcon.Source;
            }
            catch (Exception) { }

            labelFileName.Content = "文件名: " + _fileName;
            labelFileSize.Content = "大小: " + FileSystem.GetFileSizeText(_filePath);

            // Starts with generic text; each hover handler replaces the content before opening it.
            this._toolTip = new ToolTip();
            this._toolTip.FontSize = 14;
            this._toolTip.Content = "附件文件";
            this.ToolTip = this._toolTip;
        }

        /// <summary>
        /// Encodes the bitmap as PNG into an in-memory stream and uses that stream as the
        /// BitmapImage source.
        /// </summary>
        public BitmapImage BitmapToBitmapImage(System.Drawing.Bitmap bitmap)
        {
            MemoryStream stream = new MemoryStream();
            bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);

            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = stream;
            image.EndInit();

            return image;
        }

        /// <summary>
        /// Returns null instead of throwing when the native lookup fails, so callers must check for
        /// null.
        /// </summary>
        public static System.Drawing.Bitmap GetAttachmentIcons(string fileName)
        {
            try
            {
                return SelteRex.NativeMethods.GetSystemIcon(fileName);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void BtnDelFile_Click(object sender, EventArgs e)
        {
            
                // Nothing happens unless the user confirms with OK; a path that no longer exists
                // also leads to no deletion and no refresh.
                if (MessageBox.Show("您确定要删除附件文件?\n" + this._fileName, "SelteRex Desktop Client", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                {
                    if (File.Exists(_filePath))
                    {
                        try
                        {

                            File.Delete(_filePath);
                        }
                        catch (Exception)
                        {
                            // A locked or otherwise undeletable file stops here before the
                            // refresh, so the row stays in the list.
                            MessageBox.Show("附件文件被锁定，删除失败！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                        // Rebuilds the right-side attachment list, which is how this row leaves
                        // the panel after its file is gone.
                        MainWindow._MainWindow.rightSpine.RefreshNoteAttachments();

                        // If no rows remain after the refresh, the note is marked as having no
                        // attachments.
                        if (MainWindow._MainWindow.rightSpine.AttachmentsListPanel.Children.Count == 0)
                        {
                            RightSpine._noteInfo.HasAttachments = false;
                        }
                    }
                }
        }

        private void labelFileName_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {

            // Size text is computed again on each hover rather than cached, so it tracks the
            // file's current size.
            string TipText = "文件名: " + _fileName + "\n文件大小: " + FileSystem.GetFileSizeText(_filePath);
            _toolTip.Content = TipText;
            _toolTip.IsOpen = true;
        }

        private void labelFileName_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            _toolTip.IsOpen = false;
        }

        private void labelFileSize_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            string TipText = "文件名: " + _fileName + "\n文件大小: " + FileSystem.GetFileSizeText(_filePath);
            _toolTip.Content = TipText;
            _toolTip.IsOpen = true;
        }

        private void labelFileSize_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            _toolTip.IsOpen = false;
        }

        private void PicIcon_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.IO.FileInfo fileinfo = new FileInfo(this._filePath);
            // For example, "report.pdf" gives ".pdf", which becomes "PDF"; a file without an
            // extension shows an empty type.
            string TipText = "文件类型 :   " + fileinfo.Extension.Trim().Replace(".", "").ToUpper();
            _toolTip.Content = TipText;
            _toolTip.IsOpen = true;
        }

        private void PicIcon_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            _toolTip.IsOpen = false;
        }

        private void BtnDelFile_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            string TipText = "删除附件文件";
            _toolTip.Content = TipText;
            _toolTip.IsOpen = true;
        }

        private void BtnDelFile_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            _toolTip.IsOpen = false;
        }

        private void AttachmentListItem_DoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (File.Exists(this._filePath))
            {
                // UseShellExecute lets the shell open the file in its associated application
                // instead of starting it as a process image.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(this._filePath) { UseShellExecute = true });
            }
        }

        /// <summary>
        /// Bound to a manipulation (touch) start event rather than a mouse double-click, but it
        /// performs the same open action.
        /// </summary>
        private void PicIcon_DoubleClick(object sender, System.Windows.Input.ManipulationStartingEventArgs e)
        {
            if (File.Exists(this._filePath))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(this._filePath) { UseShellExecute = true });
            }
        }

        private void labelFileName_DoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (File.Exists(this._filePath))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(this._filePath) { UseShellExecute = true });
            }
        }

        private void labelFileSize_DoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (File.Exists(this._filePath))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(this._filePath) { UseShellExecute = true });
            }
        }

        private void openMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (File.Exists(this._filePath))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(this._filePath) { UseShellExecute = true });
            }
        }

        private void deleteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Reuses the button handler, so the menu gets the same confirmation, error message and
            // refresh steps.
            BtnDelFile_Click(sender, e);
        }

        private void saveMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (File.Exists(this._filePath))
            {
                System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
                dlg.Description = "请选择附件文件的下载目录";
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The copy keeps the original file name: folder C:\Out with "a.txt" gives
                    // C:\Out\a.txt.
                    string fileNameString = Path.Combine(dlg.SelectedPath, this._fileName);
                    if (File.Exists(fileNameString))
                    {
                        // An existing file with the same name is removed first, because File.Copy
                        // without overwrite throws when the target exists; if removal fails, a
                        // message is shown and the copy is still attempted.
                        try { File.Delete(fileNameString); }
                        catch (Exception)
                        {
                            MessageBox.Show("存在重名文件！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                    try
                    {
                        File.Copy(this._filePath, fileNameString);
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("下载附件文件失败！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Error);
                        // Returning here skips the success message after a failed copy.
                        return;
                    }
                    MessageBox.Show("已经下载附件到：" + dlg.SelectedPath + " 目录！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
        }

    }
}
