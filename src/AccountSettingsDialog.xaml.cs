/*
 * A WPF window that lists mail accounts and lets the user add, remove, edit, set the default and
 * reorder them. It keeps a private list of account entries whose order matches the ListBox rows,
 * so a selected row index is also the index into that list. Each action mirrors its change into
 * the static state on Facade (the account list, the per-email mailbox dictionary and the default
 * account) and then refreshes the main window's folder view and account combo box.
 * Facade._IsSelteRexMailBusy is set to true for the duration of each action. The window refuses to
 * close unless the close button was used.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// 管理账户设置的对话框
    /// </summary>
    public partial class AccountSettingsDialog : Window
    {
        /// <summary>
        /// Set only by btnClose_Click; Window_Closing cancels every close request made while this
        /// is still false, such as the title bar's close button.
        /// </summary>
        private bool _IsBtnClose = false;//是否是关闭按钮
        /// <summary>
        /// InitializeComponent builds the controls declared in the XAML, including lstAccounts,
        /// which the handlers below index into.
        /// </summary>
        public AccountSettingsDialog()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 重新加载账户设置列表
        /// </summary>
        public void ReloadListBox()
        {
            // The ListBox is cleared first, so calling this repeatedly redraws the rows instead of
            // appending duplicates.
            this.lstAccounts.Items.Clear();
            // Rows are added in list order, which keeps row i matched to _AccountInfoList[i];
            // removal, edit and reordering all rely on this.
            foreach (AccountSettings.AccountInfo accInfo in _AccountInfoList)
            {
                // The default account is recognised by email address alone, and the Facade's
                // default is looked up again for each row.
                if (accInfo.EmailAddress == Facade.GetInstance().GetDefaultAccountInfo().EmailAddress)
                {
                    //添加默认账户信息
                    string strDefaultAcc = "\"" + accInfo.UserName + "\" " + accInfo.EmailAddress + " 邮箱类型: " + accInfo.MailAccountType.ToString() + " (默认账户)";
                    this.lstAccounts.Items.Add(strDefaultAcc);
                }
                else
                {
                    //添加一般账户信息
                    string strAcc = "\"" + accInfo.UserName + "\" " + accInfo.EmailAddress + " 邮箱类型: " + accInfo.MailAccountType.ToString();
                    this.lstAccounts.Items.Add(strAcc);
                }
            }
        }
        /// <summary>
        /// 账户设置列表
        /// </summary>
        private List<AccountSettings.AccountInfo> _AccountInfoList = new List<SelteRex.DesktopClient.WPF.AccountSettings.AccountInfo>();

        //载入账户设置
        private void LoadAccountSettings()
        {
            //读取Facade中账户设置列表
            foreach (AccountSettings.AccountInfo accInfo in Facade._accSettings)
            {
                // The entries are copied in Facade's order, so index i here and in
                // Facade._accSettings name the same account; the move handlers swap both lists at
                // the same indices on that basis.
                this._AccountInfoList.Add(accInfo);
            }
            //将各账户设置显示到ListBox中
            ReloadListBox();
        }

        /// <summary>
        /// The flag must be set before Close, because Close raises Window_Closing, which checks it.
        /// </summary>
        void btnClose_Click(object sender, RoutedEventArgs e)
        {
            _IsBtnClose = true;
            this.Close();
        }

        void btnAddAccount_Click(object sender, RoutedEventArgs e)
        {
            AddAccountWizardDialog wizard = new AddAccountWizardDialog();
            // ShowDialog returns a nullable bool, so a cancelled or closed wizard (false or null)
            // changes nothing.
            if (wizard.ShowDialog() == true)
            {
                Facade._IsSelteRexMailBusy = true;

                AccountSettings.AccountInfo newAccInfo = wizard.NewAccountInfo;
                // The new entry is appended, so after ReloadListBox it appears as the last row.
                this._AccountInfoList.Add(newAccInfo);
                //更新账户设置列表，显示于ListBox中
                ReloadListBox();

                //更新账户ComboBox中的账户数据
                MainWindow._MainWindow.RefreshCurrAccountComboBox();

                //刷新文件夹控件
                MainWindow._MainWindow.folderView.FolderView_ReLoad();

                // The busy flag is set and cleared only inside the confirmed branch.
                Facade._IsSelteRexMailBusy = false;
            }
        }

        /// <summary>
        /// This fills the local list and the ListBox from Facade when the window loads.
        /// </summary>
        private void AccountSettingsDialog_Load(object sender, RoutedEventArgs e)
        {
            LoadAccountSettings();
        }

        private void lstAccounts_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {

        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when no row is selected, so the handler does nothing then.
            if (this.lstAccounts.SelectedIndex >= 0)
            {
                Facade._IsSelteRexMailBusy = true;

                // The index is kept so that the same position can later be removed from both the
                // local list and the ListBox.
                int selIndex = this.lstAccounts.SelectedIndex;
                // The selected row picks its account by position in the local list.
                AccountSettings.AccountInfo selAccInfo = this._AccountInfoList[this.lstAccounts.SelectedIndex];

                //删除账户设置于AccountSettings中
                Facade.GetInstance().DeleteAccountInfo(selAccInfo);
                {
                    //根据email地址取得删除对应的Mailbox对象
                    OneMailboxFacade selMailbox = null;
                    // The mailbox object is keyed by email address; if none is registered,
                    // selMailbox stays null and only the list entry is removed and the views
                    // reloaded.
                    Facade._DicOneMailboxFacade.TryGetValue(selAccInfo.EmailAddress, out selMailbox);
                    // Tree nodes, the dictionary entry, the stored file and the combined views are
                    // touched only when a mailbox object exists.
                    if (selMailbox != null)
                    {
                        //删除FolderViewTreeView_ItemsSource的Node
                        MainWindow._MainWindow.folderView.folderTreeView.Items.Remove(selMailbox._MailboxNode.MailboxHome);
                        //删除folderNode
                        MainWindow._MainWindow.folderView._MailboxNodes.Remove(selMailbox._MailboxNode);
                        //删除MailboxFacade(应用层)
                        Facade._DicOneMailboxFacade.Remove(selAccInfo.EmailAddress);
                        // An account added again receives as a new one.
                        string takenFile = System.IO.Path.Combine(selMailbox._AccountPath, Constants.TakenIdsFileName);
                        if (System.IO.File.Exists(takenFile))
                        {
                            // The file sits in the removed mailbox's account folder, found through
                            // its _AccountPath.
                            System.IO.File.Delete(takenFile);
                        }

                        //刷新MailAllMailboxFacade
                        Facade._AllMailboxFacade.LoadMessageStore("INBOX", Facade._AllMailboxFacade.GetMessageStore());
                        // The combined mailbox reloads each of its five folders (INBOX, Sent,
                        // Trash, Junk, Drafts) from the store its matching getter returns, after
                        // the mailbox has left the dictionary.
                        Facade._AllMailboxFacade.LoadMessageStore("Sent", Facade._AllMailboxFacade.GetMessageStoreSent());
                        Facade._AllMailboxFacade.LoadMessageStore("Trash", Facade._AllMailboxFacade.GetMessageStoreDelete());
                        Facade._AllMailboxFacade.LoadMessageStore("Junk", Facade._AllMailboxFacade.GetMessageStoreJunkEmail());
                        Facade._AllMailboxFacade.LoadMessageStore("Drafts", Facade._AllMailboxFacade.GetMessageStoreDrafts());
                    }

                    //账户设置从ListBox中移除.
                    this._AccountInfoList.RemoveAt(selIndex);
                    // ReloadTree followed by FolderView_ReLoad is the same refresh pair that
                    // setting the default and both move handlers run.
                    MainWindow._MainWindow.folderView.ReloadTree();
                    MainWindow._MainWindow.folderView.FolderView_ReLoad();
                }
                //更新ComoboBox
                MainWindow._MainWindow.RefreshCurrAccountComboBox();
                // The row is removed at the same saved index as the list entry, which keeps rows
                // and list aligned without a full reload.
                this.lstAccounts.Items.RemoveAt(selIndex);
                Facade._IsSelteRexMailBusy = false;
            }
        }

        private void btnProperties_Click(object sender, RoutedEventArgs e)
        {
            if (this.lstAccounts.SelectedIndex >= 0)
            {
                Facade._IsSelteRexMailBusy = true;
                // The selected entry is passed to the wizard as its starting data.
                AccountSettings.AccountInfo selAccInfo = this._AccountInfoList[this.lstAccounts.SelectedIndex];
                AddAccountWizardDialog wizard = new AddAccountWizardDialog();
                wizard.NewAccountInfo = selAccInfo;
                wizard._propertiesChange = true;//标识属性修改，为属性修改而开启对话框
                if (wizard.ShowDialog() == true)
                {
                    // The edited entry replaces the old one at the same index, so the account
                    // keeps its position in the list.
                    AccountSettings.AccountInfo newAccInfo = wizard.NewAccountInfo;

                    //重新保存账户设置于AccountSettings的帐户.
                    this._AccountInfoList[this.lstAccounts.SelectedIndex] = newAccInfo;

                    //更新账户列表在ListBox中
                    ReloadListBox();
                    // The wizard's edit reloaded the tree, which lost its selection.
                    MainWindow._MainWindow.RefreshCurrAccountComboBox();
                }
                // The busy flag is cleared whether the wizard was confirmed or cancelled.
                Facade._IsSelteRexMailBusy = false;
            }
        }

        private void btnSetDefault_Click(object sender, RoutedEventArgs e)
        {
            if (this.lstAccounts.SelectedIndex >= 0)
            {
                Facade._IsSelteRexMailBusy = true;
                AccountSettings.AccountInfo selAccInfo = this._AccountInfoList[this.lstAccounts.SelectedIndex];
                // The new default is saved straight away with the client settings.
                Facade.GetInstance().SetDefaultAccountInfo(selAccInfo);
                Facade.GetInstance().SaveClientSettings();
                MainWindow._MainWindow.folderView.ReloadTree();
                MainWindow._MainWindow.folderView.FolderView_ReLoad();

                //更新ComoboBox
                MainWindow._MainWindow.RefreshCurrAccountComboBox();


                // The rows are rebuilt here instead of by ReloadListBox, and the default is marked
                // by matching the selected entry's email. With rows A, B and C and B selected,
                // only B gets the (默认账户) suffix.
                this.lstAccounts.Items.Clear();
                foreach (AccountSettings.AccountInfo accInfo in this._AccountInfoList)
                {
                    if (selAccInfo.EmailAddress == accInfo.EmailAddress)
                    {
                        //添加默认账户信息
                        string strDefaultAcc = "\"" + accInfo.UserName + "\" " + accInfo.EmailAddress + " 邮箱类型: " + accInfo.MailAccountType.ToString() + " (默认账户)";
                        this.lstAccounts.Items.Add(strDefaultAcc);
                    }
                    else
                    {
                        //添加一般账户信息
                        string strAcc = "\"" + accInfo.UserName + "\" " + accInfo.EmailAddress + " 邮箱类型: " + accInfo.MailAccountType.ToString();
                        this.lstAccounts.Items.Add(strAcc);
                    }
                }
                Facade._IsSelteRexMailBusy = false;
            }
        }
        //账号往上排
        private void btnMoveUp_Click(object sender, RoutedEventArgs e)
        {
            // The condition rules out both no selection (-1) and the first row (0), since neither
            // can move up.
            if (this.lstAccounts.SelectedIndex > 0)
            {
                Facade._IsSelteRexMailBusy = true;
                //若账户未选择，或账户为第一选项不排序
                AccountSettings.AccountInfo little = this._AccountInfoList[this.lstAccounts.SelectedIndex - 1];
                AccountSettings.AccountInfo big = this._AccountInfoList[this.lstAccounts.SelectedIndex];
                //往前排序

                this._AccountInfoList[this.lstAccounts.SelectedIndex - 1] = big;
                // The selected entry and the one above it trade places in the local list.
                this._AccountInfoList[this.lstAccounts.SelectedIndex] = little;


                // The same two positions are swapped in Facade._accSettings, which assumes it has
                // the same order as the local list.
                little = Facade._accSettings[this.lstAccounts.SelectedIndex - 1];
                big = Facade._accSettings[this.lstAccounts.SelectedIndex];
                Facade._accSettings[this.lstAccounts.SelectedIndex - 1] = big;
                Facade._accSettings[this.lstAccounts.SelectedIndex] = little;


                // The mailbox dictionary is reordered by its position k in enumeration order.
                // Example: with the selection at 2, the first loop takes entry 1 as littleFacade
                // and entry 2 as bigFacade, and the second loop writes them back in swapped order
                // while leaving all other entries in place.
                OneMailboxFacade littleFacade = null;
                OneMailboxFacade bigFacade = null;

                List<OneMailboxFacade> MailboxFacadeMoveList = new List<OneMailboxFacade>();
                int k = 0;
                foreach (System.Collections.Generic.KeyValuePair<string, OneMailboxFacade> pair in Facade._DicOneMailboxFacade)
                {
                    if (k == this.lstAccounts.SelectedIndex - 1)
                    {
                        littleFacade = pair.Value;
                    }
                    else if (k == this.lstAccounts.SelectedIndex)
                    {
                        bigFacade = pair.Value;
                    }
                    k++;
                }
                k = 0;
                foreach (System.Collections.Generic.KeyValuePair<string, OneMailboxFacade> pair in Facade._DicOneMailboxFacade)
                {
                    if (k == this.lstAccounts.SelectedIndex - 1)
                    {
                        MailboxFacadeMoveList.Add(bigFacade);
                    }
                    else if (k == this.lstAccounts.SelectedIndex)
                    {
                        MailboxFacadeMoveList.Add(littleFacade);
                    }
                    else
                    {
                        MailboxFacadeMoveList.Add(pair.Value);
                    }
                    k++;
                }
                //重新添加
                Facade._DicOneMailboxFacade.Clear();
                foreach (OneMailboxFacade mailBox in MailboxFacadeMoveList)
                {
                    // Each key is taken from the mailbox's own account email, so the keys stay
                    // paired with their mailboxes after the reorder.
                    Facade._DicOneMailboxFacade.Add(mailBox._AccountInfo.EmailAddress, mailBox);
                }

               
                
                // The rows are redrawn from the swapped local list.
                ReloadListBox();
               

                // Both saves run after all three collections have been reordered.
                Facade.GetInstance().SaveClientSettings();
                Facade.GetInstance().SaveAllAccountSettings();
                MainWindow._MainWindow.folderView.ReloadTree();
                MainWindow._MainWindow.folderView.FolderView_ReLoad();
                MainWindow._MainWindow.RefreshCurrAccountComboBox();
                Facade._IsSelteRexMailBusy = false;
            }



        }
        //账号往下排
        private void btnMoveDown_Click(object sender, RoutedEventArgs e)
        {
            // The condition rules out no selection and the last row. With four rows, index 3 does
            // nothing, while index 2 swaps with index 3.
            if (this.lstAccounts.SelectedIndex >= 0 && this.lstAccounts.SelectedIndex < this.lstAccounts.Items.Count - 1)
            {
                Facade._IsSelteRexMailBusy = true;
                // This mirrors the move-up handler, with the partner at the index below the
                // selection instead of above it.
                AccountSettings.AccountInfo big = this._AccountInfoList[this.lstAccounts.SelectedIndex + 1];
                AccountSettings.AccountInfo little = this._AccountInfoList[this.lstAccounts.SelectedIndex];

                this._AccountInfoList[this.lstAccounts.SelectedIndex + 1] = little;
                this._AccountInfoList[this.lstAccounts.SelectedIndex] = big;

                big = Facade._accSettings[this.lstAccounts.SelectedIndex + 1];
                little = Facade._accSettings[this.lstAccounts.SelectedIndex];
                Facade._accSettings[this.lstAccounts.SelectedIndex + 1] = little;
                Facade._accSettings[this.lstAccounts.SelectedIndex] = big;

                OneMailboxFacade littleFacade = null;
                OneMailboxFacade bigFacade = null;

                List<OneMailboxFacade> MailboxFacadeMoveList = new List<OneMailboxFacade>();
                int k = 0;
                // Here the entry at the selected position becomes littleFacade and the one after
                // it becomes bigFacade; the second loop writes them back swapped.
                foreach (System.Collections.Generic.KeyValuePair<string, OneMailboxFacade> pair in Facade._DicOneMailboxFacade)
                {
                    if (k == this.lstAccounts.SelectedIndex)
                    {
                        littleFacade = pair.Value;
                    }
                    else if (k == this.lstAccounts.SelectedIndex + 1)
                    {
                        bigFacade = pair.Value;
                    }
                    k++;
                }
                k = 0;
                foreach (System.Collections.Generic.KeyValuePair<string, OneMailboxFacade> pair in Facade._DicOneMailboxFacade)
                {
                    if (k == this.lstAccounts.SelectedIndex)
                    {
                        MailboxFacadeMoveList.Add(bigFacade);
                    }
                    else if (k == this.lstAccounts.SelectedIndex + 1)
                    {
                        MailboxFacadeMoveList.Add(littleFacade);
                    }
                    else
                    {
                        MailboxFacadeMoveList.Add(pair.Value);
                    }
                    k++;
                }
                //重新添加
                Facade._DicOneMailboxFacade.Clear();
                foreach (OneMailboxFacade mailBox in MailboxFacadeMoveList)
                {
                    Facade._DicOneMailboxFacade.Add(mailBox._AccountInfo.EmailAddress, mailBox);
                }

               
                // The rows are redrawn from the reordered local list.
                ReloadListBox();
               

                // Both saves run after the local list, Facade._accSettings and the dictionary have
                // all been reordered.
                Facade.GetInstance().SaveClientSettings();
                Facade.GetInstance().SaveAllAccountSettings();

                MainWindow._MainWindow.folderView.ReloadTree();
                MainWindow._MainWindow.folderView.FolderView_ReLoad();
                MainWindow._MainWindow.RefreshCurrAccountComboBox();

                // The busy flag is cleared only on the path that actually moved an account.
                Facade._IsSelteRexMailBusy = false;
            }

        }

        /// <summary>
        /// Cancelling here keeps the window open for every close request except the one from
        /// btnClose_Click.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_IsBtnClose == false)
            {
                e.Cancel = true;
            }
            else
            {
                e.Cancel = false;
            }
        }
    }
}
