/*
 * Modal picker for a destination note folder: the constructor fills notesFolderTreeView with its
 * own AllNotesFoldersNode, SelectedFolder can preselect a node by header text before showing, and
 * OK stores the chosen node's header text in _SelectedFolder. Window_Closing cancels every close
 * that did not come through OK or Cancel.
 */
using Smith.WPF.HtmlEditor;
using System;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Input;



namespace SelteRex.DesktopClient.WPF
{
	public partial class MoveNoteToNotesFolderDialog : Window
	{
		bool _IsRightClose;

		public MoveNoteToNotesFolderDialog()
		{
			this.InitializeComponent();
			_IsRightClose = false;
            AllNotesFoldersNode allNotesFoldersNode = new AllNotesFoldersNode(notesFolderTreeView);
			allNotesFoldersNode._Node.IsExpanded = true;
		}

		bool ValidateFields()
		{
			bool result = true;

			if (notesFolderTreeView.SelectedItem == null)
			{
				result = false;
				MessageBox.Show("请选择一个文件夹节点", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}




			return result;
		}
		/// <summary>
		/// Reads the selected node's header text, or "" when nothing is selected; setting it
		/// selects the first node, depth first, whose header text equals the value.
		/// </summary>
		public string SelectedFolder
        {
            set { SelectNode(value); }
            get { return notesFolderTreeView.SelectedItem is not null ?  ((TreeNodeExt)notesFolderTreeView.SelectedItem) ._TreeNodeHeader.Text : ""; }
        }

        private void SelectNode(string nodeName)
        {
            foreach (TreeNodeExt node in notesFolderTreeView.Items)
            {
                if (SelectNodeRecursive(node, nodeName))
                {
                    node.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// Returns true once parent or a descendant matches; || short-circuits, so later siblings
        /// are skipped after a match and only the first match is selected. SelectNode expands only
        /// top-level nodes.
        /// </summary>
        private bool SelectNodeRecursive(TreeNodeExt parent, string nodeName)
        {
            var result = false;
            // check if parent is the node that contains the seached item
            if (parent._TreeNodeHeader.Text.Equals(nodeName))
            {
                // indicate that you found the node an wind's up
                parent.IsSelected = true;
                result = true;
            }
            else
            {
                // else wind's down for next childnodes
                foreach (TreeNodeExt node in parent.Items)
                {
                    result = result || SelectNodeRecursive(node, nodeName);
                }

            }

            return result;
        }
        public string _SelectedFolder = "";

        /// <summary>
        /// With no node selected nothing happens; ValidateFields has already shown a message.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			if (ValidateFields())
			{
				_IsRightClose = true;
				DialogResult = true;
				_SelectedFolder = this.SelectedFolder;
			}
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			_IsRightClose = true;
			DialogResult = false;
			this.Close();
		}

		private void Window_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				btnOk_Click(sender, e);
			}	
		}

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
			// _IsRightClose is set only by OK and Cancel, so closing from the title bar is
			// cancelled.
			if (DialogResult == true || _IsRightClose)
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
