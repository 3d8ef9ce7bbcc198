/*
 * Creates a markdown folder, or renames one when _Node is set before the dialog is shown. OK
 * sanitizes and checks the name, adds a folder record, saves the folder config, and builds the
 * tree node and MarkDownsFolder for it. A new folder is loaded at once. For a rename, OK clears
 * the editor and opens a RunningForm whose static fields carry the old name and the new node. It
 * then copies the old folder's files on a background thread.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.IO;
using System.ComponentModel;
using System.Threading;
using System.Windows.Input;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// Interaction logic for NewMarkDownsFolderDialog.xaml
    /// </summary>
    public partial class NewMarkDownsFolderDialog : Window
    {
        public TreeNodeExt _Node;
        public TreeNodeExt _NewNode;
        private bool _IsRightClose;
        private string strFolderName = "";

        public NewMarkDownsFolderDialog()
        {
            InitializeComponent();
            this._IsRightClose = false;
        }

        /// <summary>
        /// Keeps the last text of at most 32 characters; a 33rd character puts that text back and
        /// shows a warning.
        /// </summary>
        private void TxtCustomFolderName_TextChanged(object sender, EventArgs e)
        {
            if (this.TxtMarkDownsFolderName.Text.Length <= 32)
            {
                this.strFolderName = this.TxtMarkDownsFolderName.Text;
            }
            else
            {
                this.TxtMarkDownsFolderName.Text = this.strFolderName;
                MessageBox.Show("用户目录名长度超过限制！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                BtnOK_Click(sender, e);
            }

        }
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {

            // Set before validation and reset on each early return so the dialog stays open for
            // another try. The busy flag stays set until the dialog ends, or a rename's copy has
            // finished (RunningForm.RenameMarkDownsFolderFinished).
            _IsRightClose = true;
            Facade._IsSelteRexMailBusy = true;

            string FolderName = this.TxtMarkDownsFolderName.Text;
            if (FolderName == "")
            {
                this.labelMessage.Content = "MarkDown笔记目录名不能为空！";
                this._IsRightClose = false;
                return;
            }

            // Every character not allowed in a file name becomes an underscore, so "a:b" is stored
            // as "a_b".
            string invalid = new string(System.IO.Path.GetInvalidFileNameChars());
            foreach (char c in invalid)
            {
                FolderName = FolderName.Replace(c.ToString(), "_");
            }

            AllMarkDownsFoldersNode _allMarkDownsFolders = MarkDownView._AllMarkDownsFoldersNode;

            bool checkrepeat = false;
            // Names are compared after ToLower, so "Work" is rejected when "work" exists; the
            // sanitized name is written back to the text box so the user sees what was compared.
            foreach (MarkDownsFolder markdownsfolder in _allMarkDownsFolders._MarkDownsFolderList)
            {
                if (markdownsfolder._MarkDownsFolderInfo._FolderName.ToLower() == FolderName.ToLower())
                {
                    checkrepeat = true;
                    break;
                }
            }
            if (checkrepeat)
            {
                this.labelMessage.Content = "MarkDown笔记文件夹重名，请重新输入！";
                this.TxtMarkDownsFolderName.Text = FolderName;
                this._IsRightClose = false;
                return;
            }

            MarkDownsFolderInfo mdf = new MarkDownsFolderInfo();
            mdf._FolderName = FolderName;
            // The name is appended with no separator added, so _AllMarkDownsFolderCfgPath must
            // already end in one for the folder to sit inside it.
            mdf._FolderPath = MarkDownView._AllMarkDownsFoldersNode._AllMarkDownsFolderCfgPath;
            mdf._FolderPath += FolderName;
            // The record is added and the config saved before any tree node exists, so the saved
            // file lists the new folder even if a later step throws.
            _allMarkDownsFolders._AllMarkDownsFoldersInfo.AddNewMarkDownsFolderInfo(mdf);
            AllMarkDownsFoldersInfo.Save(_allMarkDownsFolders._AllMarkDownsFolderCfgFileName, _allMarkDownsFolders._AllMarkDownsFoldersInfo);

            // The four-argument constructor puts the node under the root tree node and registers
            // it in MarkDownsFolderNodeList.
            MarkDownsFolderNode mdn = new MarkDownsFolderNode(MainWindow._MainWindow.markDownView.markDownTreeView, mdf, _allMarkDownsFolders, _allMarkDownsFolders._AllMarkDownsFoldersInfo);
            _allMarkDownsFolders.MarkDownsFolderNodeList.Add(mdn);
            MarkDownsFolder markdownsfolder_ = new MarkDownsFolder(mdf, mdn, _allMarkDownsFolders._AllMarkDownsFoldersInfo, _allMarkDownsFolders);
            _allMarkDownsFolders._MarkDownsFolderList.Add(markdownsfolder_);

            mdn.Add_PropertyChanged();

            _NewNode = mdn._Node;

            // Only a new folder is loaded here; a renamed folder's contents are still being
            // copied.
            if (_Node == null)
            {
                markdownsfolder_.LoadMarkDownsFolder();
            }

            bool blReload = false;
            // Rename path, taken only when the edited node's current name differs from the new
            // one.
            if (_Node != null && ((MarkDownsFolderNode)_Node._TreeNodeHeader.Tag)._MarkDownsFolderInfo._FolderName != FolderName)
            {
                RightSpine._markDownInfo = null;
                MainWindow._MainWindow.rightSpine.markDownEditor.Text = "";
                MainWindow._MainWindow.rightSpine.TxtMarkDownTitle.Text = "";

                blReload = true;
                string fromFolderName = ((MarkDownsFolderNode)_Node._TreeNodeHeader.Tag)._MarkDownsFolderInfo._FolderName;
                string oldFolderPath = ((MarkDownsFolderNode)_Node._TreeNodeHeader.Tag)._MarkDownsFolderInfo._FolderPath;
                RunningForm frm = new RunningForm();
                RunningForm._DisplayString = "重新命名MarkDown笔记文件夹";
                RunningForm._RunCase = 5;
                RunningForm._UserParam = _allMarkDownsFolders;
                RunningForm._UserFolderName = fromFolderName;
                RunningForm._UserParam_Ext = mdn;
                frm.Show();

                // Waits half a second, then copies the old folder into the new folder's path off
                // the UI thread and raises the form's finished flag; this code copies the old
                // folder but does not remove it.
                Thread _ReStoredMarkDowns = new Thread(new ThreadStart(() =>
                {
                    Thread.Sleep(500);
                    FileSystem.CopyFolderTo(oldFolderPath, markdownsfolder_._MarkDownsFolderPath);
                    frm._FinishedFlag = true;
                }));
                _ReStoredMarkDowns.Start();

            }
            if (blReload == false)
            {
                _allMarkDownsFolders._Node.IsExpanded = true;
            }
            // True only on the rename path, where the copy is still running; a plain create clears
            // the flag here.
            Facade._IsSelteRexMailBusy = blReload;
            DialogResult = true;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            _IsRightClose = true;
            Facade._IsSelteRexMailBusy = false;
            DialogResult = false;
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A preset _Node fills the box with that folder's current name.
            if (this._Node != null)
            {
                this.TxtMarkDownsFolderName.Text = this._Node._TreeNodeHeader.Text;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (DialogResult == true || this._IsRightClose)
            {
                e.Cancel = false;
            }
            else
            {
                e.Cancel = true;

            }
        }

    }
}
