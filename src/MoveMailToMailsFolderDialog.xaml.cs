/*
 * Lets the user pick one custom mail folder from a tree and returns its header text in
 * _SelectedFolder. The constructor fills the tree, and OK accepts only when a node is selected.
 * Enter on the window acts as OK. Closing is blocked unless a button set _IsRightClose or
 * DialogResult is true.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace SelteRex.DesktopClient.WPF {
    /// <summary>
    /// Interaction logic for MoveMailToMailsFolderDialog.xaml
    /// </summary>
    public partial class MoveMailToMailsFolderDialog : Window {
        private Boolean _IsRightClose;
        public String _SelectedFolder = "";

        public MoveMailToMailsFolderDialog() {
            InitializeComponent();
            _IsRightClose = false;

            // Passing this dialog's tree view makes AllCustomFolderNodes build its nodes here; the
            // root is expanded so the folders are visible.
            AllCustomFolderNodes allcfn = new AllCustomFolderNodes(null, folderTreeView);
            allcfn._Node.IsExpanded = true;
        }

        /// <summary>
        /// Checks only that some node is selected, so the root node also passes.
        /// </summary>
        private Boolean ValidateFields() {
            Boolean bRet = true;

            // 检查是否选择了用户目录节点。
            if((folderTreeView.SelectedItem == null)) {
                bRet = false;
                MessageBox.Show("请选择一个用户目录节点", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            return bRet;
        }

        private void btnOk_Click(object sender, EventArgs e) {
            if(this.ValidateFields()) {
                this._IsRightClose = true;
                this.DialogResult = true;
                _SelectedFolder = SelectedFolder;
            }
        }

        private void btnCancel_Click(object sender, EventArgs e) {
            this._IsRightClose = true;
            this.DialogResult = false;
        }

        /// <summary>
        /// The getter returns the selected node's header text, or "" when nothing is selected; the
        /// setter selects by header text through SelectNode.
        /// </summary>
        public string SelectedFolder {
            get {
                if(folderTreeView.SelectedItem != null)
                    return ((TreeNodeExt)(folderTreeView.SelectedItem))._TreeNodeHeader.Text;
                else
                    return "";
            }
            set {
                this.SelectNode(value);
            }
        }

        private void SelectNode(String nodeName) {
            foreach(TreeNodeExt node in folderTreeView.Items) {
                // Only the top-level node that contains the match is expanded; the levels between
                // it and the match are not expanded here.
                Boolean IsSelected = SelectNodeRecursive(node, nodeName);
                if(IsSelected)
                    node.IsExpanded = true;
            }
        }

        /// <summary>
        /// Depth-first search by exact header text that returns true when this node or a descendant
        /// matched. Because of the short-circuiting ||, once one child matches, the later siblings
        /// are skipped, so only the first match below a parent gets selected.
        /// </summary>
        private Boolean SelectNodeRecursive(TreeNodeExt parent, String nodeName) {
            Boolean bRet = false;

            if(parent._TreeNodeHeader.Text.Equals(nodeName)) {
                parent.IsSelected = true;
                bRet = true;
            } else {
                foreach(TreeNodeExt node in parent.Items) {
                    bRet = bRet || SelectNodeRecursive(node, nodeName);
                }
            }

            return bRet;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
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

        /// <summary>
        /// Enter runs the same path as clicking OK, including validation.
        /// </summary>
        private void Window_KeyUp(object sender, KeyEventArgs e) {
            if(e.Key == Key.Enter)
                this.btnOk_Click(sender, e);
        }
    }
}
