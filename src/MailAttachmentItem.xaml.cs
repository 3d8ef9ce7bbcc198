/*
 * An attachment entry whose Tag holds a file path. Double-clicking it or choosing the open menu
 * item starts that path through the shell. The download menu item copies the file into a folder
 * picked with the Windows Forms folder dialog, replacing any file of the same name there, and
 * reports the result in message boxes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// MailAttachmentItem.xaml 的交互逻辑
    /// </summary>
    public partial class MailAttachmentItem : System.Windows.Controls.UserControl
    {
        public object Tag;

        public MailAttachmentItem()
        {
            InitializeComponent();
        }

        private void MailAttachmentItemControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {            
            // UseShellExecute lets the operating system open the file with its associated
            // application rather than run it as an executable.
            Process.Start(new ProcessStartInfo(Tag.ToString()) { UseShellExecute = true });
        }

        private void DownloadMenuItem_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog browseDialog = new FolderBrowserDialog();
            browseDialog.Description = "请选择附件文件的下载目录";
            if (browseDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string filePath = this.Tag.ToString();
                // When the source file is missing, no copy is made and the download fails.
                if (File.Exists(filePath))
                {
                    FileInfo fileInfo = new FileInfo(filePath);
                    // The target keeps the source file name, for example C:\mail\x.pdf with folder
                    // D:\dl gives D:\dl\x.pdf.
                    string destFilePath = Path.Combine(browseDialog.SelectedPath, fileInfo.Name);
                    // In the folder that already holds it, the attachment itself is the download.
                    bool sameFile = string.Equals(Path.GetFullPath(destFilePath), fileInfo.FullName, StringComparison.OrdinalIgnoreCase);
                    if (File.Exists(destFilePath) && !sameFile)
                    {
                        try
                        {
                            // The existing file is deleted first because File.Copy without its
                            // overwrite flag throws when the target exists.
                            File.Delete(destFilePath);
                        }
                        catch (Exception)
                        {
                            // A delete that fails, for example on a locked file, aborts the
                            // download before any copy.
                            System.Windows.MessageBox.Show("存在重名文件！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                    }
                    try
                    {
                        if (!sameFile)
                            File.Copy(filePath, destFilePath);
                    }
                    catch (Exception)
                    {
                        System.Windows.MessageBox.Show("下载附件文件失败！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("下载附件文件失败！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // Reached only when no earlier step returned, including the same-file case where
                // nothing is copied.
                System.Windows.MessageBox.Show("已经下载附件到：" + browseDialog.SelectedPath + " 目录！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void openAttachmentMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo(Tag.ToString()) { UseShellExecute = true });
        }
    }
}
