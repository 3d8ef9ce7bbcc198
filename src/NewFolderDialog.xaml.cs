/*
 * Creates a custom mail folder, or renames one when _Node is set. A rename builds a new folder
 * under the new name and copies the old folder's messages into it on a worker thread. The OK
 * handler checks the name for emptiness and replaces invalid characters. It then rejects
 * duplicates, saves the folder info and wires up the new node and folder before loading its store.
 * The name box is capped at 32 characters. Closing is blocked unless a button set _IsRightClose or
 * DialogResult is true.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SelteRex.DesktopClient.WPF {
    /// <summary>
    /// Interaction logic for NewFolderDialog.xaml
    /// </summary>
    public partial class NewFolderDialog : Window {
        /// <summary>
        /// When set by the caller, its header text prefills the name box and OK treats the entry as
        /// a rename from that name.
        /// </summary>
        public TreeNodeExt _Node;
        private Boolean _IsRightClose;
        /// <summary>
        /// Last accepted text of at most 32 characters, restored when an edit goes over the limit.
        /// </summary>
        private String strFolderName = "";

        public NewFolderDialog() {
            InitializeComponent();
            _IsRightClose = false;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e) {
            this._IsRightClose = true;
            Facade._IsSelteRexMailBusy = false;
            this.DialogResult = false;
            this.Close();
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e) {
            // Set first so the Close at the end is not cancelled; each failed check resets it to
            // false so the dialog stays open.
            this._IsRightClose = true;

            // This stays true even when validation fails and the dialog remains open, until the
            // dialog ends, or a rename's copy has finished (RunningForm.RenameFolderFinished).
            Facade._IsSelteRexMailBusy = true;

            String FolderName = TxtCustomFolderName.Text;
            if(FolderName == "") {
                labelMessage.Content = "用户目录名不能为空！";
                this._IsRightClose = false;
                return;
            }
            // 替换文件路径不合法的字符
            char[] invalid_Path_Chars = System.IO.Path.GetInvalidFileNameChars();
            for(int i = 0; i < invalid_Path_Chars.Length; i++) {
                FolderName = FolderName.Replace(invalid_Path_Chars[i].ToString(), "_");
            }

            AllCustomFolderNodes allcfn = MainWindow._MainWindow.folderView._AllCustomFolderNodes;

            Boolean bExisted = false;
            foreach(CustomFolder existingFolder in allcfn._CustomFolderList) {
                // Compared in lower case, so "Work" and "work" clash.
                if(existingFolder._CustomFolderInfo._FolderName.ToLower() == FolderName.ToLower()) {
                    bExisted = true;
                    break;
                }
            }
            if(bExisted) {
                labelMessage.Content = "用户目录重名，请重新输入！";
                // Puts the sanitized name back in the box so the user sees the name that was
                // compared.
                TxtCustomFolderName.Text = FolderName;
                this._IsRightClose = false;
                return;
            }

            CustomFolderInfo folderInfo = new CustomFolderInfo();
            folderInfo._FolderName = FolderName;
            // Joined by string concatenation, so the path is exactly the configured base text
            // followed by the name.
            folderInfo._FolderPath = MainWindow._MainWindow.folderView._AllCustomFolderNodes._AllCustomFolderCfgPath;
            folderInfo._FolderPath += FolderName;

            allcfn._AllCustomFoldersInfo.AddNewCustomFolderInfo(folderInfo);
            // The updated folder list is saved to the config file before any node or folder object
            // is built.
            AllCustomFoldersInfo.Save(allcfn._AllCustomFolderCfgFileName, allcfn._AllCustomFoldersInfo);

            // The node is created first and the folder receives it. node._CustomFolder then
            // completes the link before the property-changed hook is added and the store is
            // loaded.
            CustomFolderNode node = new CustomFolderNode(MainWindow._MainWindow.folderView.folderTreeView, folderInfo, allcfn, allcfn._AllCustomFoldersInfo);
            allcfn.CustomFolderNodeList.Add(node);

            CustomFolder folder = new CustomFolder(folderInfo, node, allcfn._AllCustomFoldersInfo, allcfn);
            allcfn._CustomFolderList.Add(folder);
            node._CustomFolder = folder;
            node.Add_PropertyChanged();
            folder.LoadMessageStore();

            Boolean IsReNamed = false;
            if(_Node != null) {
                // An unchanged name never gets here, because the duplicate check already matched
                // the old folder's own name.
                if(_Node._TreeNodeHeader.Text != FolderName) {
                    foreach(CustomFolder f in allcfn._CustomFolderList) {
                        if(f._CustomFolderInfo._FolderName == _Node._TreeNodeHeader.Text) {
                            // The message view is emptied before the old folder's messages are
                            // copied.
                            MainWindow._MainWindow.rightSpine._mailMessage = null;
                            MainWindow._MainWindow.rightSpine.mailHtmlEditor.BodyHtml = "<html><body></body></html>";

                            IsReNamed = true;
                            RunningForm frm = new RunningForm();
                            RunningForm._DisplayString = "重新命名用户邮件文件夹";
                            // Case 3 receives the folder collection and the old name through
                            // RunningForm's statics.
                            RunningForm._RunCase = 3;
                            RunningForm._UserParam = allcfn;
                            RunningForm._UserFolderName = _Node._TreeNodeHeader.Text;
                            frm.Show();

                            Thread th = new Thread(() => {
                                // The worker waits 500 ms, copies the old folder's messages under
                                // the new name and then sets the finished flag.
                                Thread.Sleep(500);
                                allcfn.CopyMessagesToCustomFolder(f._store.Messages, FolderName, _Node._TreeNodeHeader.Text);
                                frm._FinishedFlag = true;
                            });
                            th.Start();

                            // Only the first folder with the old name is copied.
                            break;
                        }
                    }
                }
            }

            // A plain create expands the root so the new folder is visible.
            if(!IsReNamed)
                allcfn._Node.IsExpanded = true;

            // For example, a plain create leaves the flag false here, while a started rename
            // leaves it true.
            Facade._IsSelteRexMailBusy = IsReNamed;
            this.DialogResult = true;
            this.Close();
        }

        private void TxtCustomFolderName_TextChanged(object sender, TextChangedEventArgs e) {
            // A 33rd character, whether typed or pasted, restores the previous text and shows the
            // length message.
            if(TxtCustomFolderName.Text.Length <= 32) {
                strFolderName = TxtCustomFolderName.Text;
            } else {
                TxtCustomFolderName.Text = strFolderName;
                labelMessage.Content = "用户目录名长度超过限制！";
            }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e) {
            if(_Node != null)
                TxtCustomFolderName.Text = _Node._TreeNodeHeader.Text;
        }

        /// <summary>
        /// Enter runs the same validation as the OK button.
        /// </summary>
        private void Form_KeyUp(object sender, KeyEventArgs e) {
            if(e.Key == Key.Enter)
                this.BtnOK_Click(sender, e);
        }

        /// <summary>
        /// Only a true DialogResult or a button that set _IsRightClose lets the window close.
        /// </summary>
        private void Form_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // 对话框确认
            // OR
            // 按钮关闭
            // 则关闭，否则取消关闭操作。
            if(this.DialogResult == true || this._IsRightClose) {
                e.Cancel = false;
            } else {
                e.Cancel = true;
            }
        }
    }
}
