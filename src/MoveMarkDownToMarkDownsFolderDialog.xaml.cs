/*
 * Lets the user pick a markdown folder from a tree that the constructor fills by building an
 * AllMarkDownsFoldersNode over markDownsFolderTreeView and expanding its root. OK, or Return,
 * closes the dialog only once a node is selected, and stores the node's header text in
 * _SelectedFolder. Setting SelectedFolder selects the node with that text. Closing is cancelled
 * unless OK or Cancel started it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// Interaction logic for MoveMarkDownToMarkDownsFolderDialog.xaml
    /// </summary>
    public partial class MoveMarkDownToMarkDownsFolderDialog : Window
    {
        private bool _IsRightClose;
        public string _SelectedFolder = "";

        public MoveMarkDownToMarkDownsFolderDialog()
        {
            InitializeComponent();
            this._IsRightClose = false;
            AllMarkDownsFoldersNode markdownsroot = new AllMarkDownsFoldersNode(this.markDownsFolderTreeView, null);
            markdownsroot._Node.IsExpanded = true;
        }

        private bool ValidateFields()
        {
            bool b = true;

            if (markDownsFolderTreeView.SelectedItem == null)
            {
                b = false;
                MessageBox.Show("请选择一个文件夹节点", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            return b;
        }

        public string SelectedFolder
        {
            get
            {
                if (markDownsFolderTreeView.SelectedItem != null)
                {
                    // Returns the header's display text, not a path; empty when nothing is
                    // selected.
                    return ((TreeNodeExt)markDownsFolderTreeView.SelectedItem)._TreeNodeHeader.Text;
                }
                return "";
            }
            set
            {
                SelectNode(value);
            }
        }

        /// <summary>
        /// Each top-level node is searched and is expanded when a match lies inside it; deeper
        /// ancestors of a match are not expanded here.
        /// </summary>
        private void SelectNode(string nodeName)
        {
            foreach (TreeNodeExt rootchild in markDownsFolderTreeView.Items)
            {
                if (this.SelectNodeRecursive(rootchild, nodeName))
                {
                    rootchild.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// Compares with case-sensitive Equals. A matching node is selected and its children are
        /// not searched; once one child subtree matches, || skips the remaining siblings, so only
        /// the first match found depth-first in each subtree is selected.
        /// </summary>
        private bool SelectNodeRecursive(TreeNodeExt parent, string nodeName)
        {
            bool B = false;

            if (parent._TreeNodeHeader.Text.Equals(nodeName))
            {
                parent.IsSelected = true;
                B = true;

            }
            else
            {

                foreach (TreeNodeExt child in parent.Items)
                {
                    B = B || SelectNodeRecursive(child, nodeName);
                }
            }

            return B;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (this.ValidateFields())
            {
                this._IsRightClose = true;
                DialogResult = true;
                _SelectedFolder = this.SelectedFolder;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this._IsRightClose = true;
            DialogResult = false;
            this.Close();
        }

        private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnOk_Click(sender, e);
            }
        }

        /// <summary>
        /// A close from the title bar or Alt+F4 leaves DialogResult unset and _IsRightClose false,
        /// so it is cancelled.
        /// </summary>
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
