/*
 * Names a new note folder or, when _Node is set to an existing folder's tree node, renames that
 * folder. OK cleans the name, rejects empty names and case-insensitive duplicates, then registers
 * a new NotesFolderInfo, node and folder with NoteView._AllNotesFoldersNode and saves the config.
 * For a rename the old folder's files are copied into the new path on a background thread while a
 * RunningForm shows progress. _NewNode hands the created tree node back to the caller.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace SelteRex.DesktopClient.WPF
{
	public partial class NewNotesFolderDialog : Window
	{
		private string strFolderName = "";


		public TreeNodeExt _Node;
		public TreeNodeExt _NewNode;
		bool _IsRightClose;

		public NewNotesFolderDialog()
		{
			this.InitializeComponent();
			_IsRightClose = false;
		}

		/// <summary>
		/// Caps the name at 32 characters: a 33rd character restores the last accepted text, kept
		/// in strFolderName, and shows a message.
		/// </summary>
		private void TxtCustomFolderName_TextChanged(object sender, EventArgs e)
		{
			if ((TxtNotesFolderName.Text.Length) <= 32)
			{
				strFolderName = TxtNotesFolderName.Text;
			}
			else
			{
				TxtNotesFolderName.Text = strFolderName;
				MessageBox.Show("用户目录名长度超过限制！", "SelteRex Desktop Client", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}


		}

		private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Return)
			{
				BtnOK_Click(sender, e);
			}
		}

		private void BtnOK_Click(object sender, RoutedEventArgs e)
		{
			_IsRightClose = true;
			// The busy flag stays set while the dialog is open, until it ends, or a rename's copy
			// has finished (RunningForm.RenameNotesFolderFinished).
			Facade._IsSelteRexMailBusy = true;
			string strNewFolderName = TxtNotesFolderName.Text;

			if (strNewFolderName == "")
			{
				labelMessage.Content = "笔记目录名不能为空！";
				// Reset so that other ways of closing stay blocked while the dialog waits for a
				// valid name.
				_IsRightClose = false;

				return;
			}
			else
			{
				//remove invalid chars
				string invalidString = new string(System.IO.Path.GetInvalidFileNameChars());
				// Each character not allowed in file names becomes "_", so "a/b" turns into "a_b"
				// before the duplicate check.
				for (int i = 0; i < invalidString.Length; i++)
				{
					strNewFolderName = strNewFolderName.Replace(invalidString[i] + "", "_");
				}
			}

			//path exist?
			AllNotesFoldersNode _AllNotesFoldersNode = NoteView._AllNotesFoldersNode;
			bool duplicateFolder = false;
			foreach(NotesFolder notesFolder in _AllNotesFoldersNode._NotesFolderList)
			{
				// Names are compared after ToLower, so "Work" and "work" count as the same folder;
				// renaming to the current name in another case is rejected too.
				if(notesFolder._NotesFolderInfo._FolderName.ToLower() == strNewFolderName.ToLower())
				{
					duplicateFolder = true;
					break;
				}
			}
			if (duplicateFolder)
			{
				labelMessage.Content = "笔记文件夹重名，请重新输入！";
				TxtNotesFolderName.Text = strNewFolderName;
				_IsRightClose = false;
				return;
			}
			else
			{
				NotesFolderInfo foldInfo = new NotesFolderInfo();
				foldInfo._FolderName = strNewFolderName;
				// The path is the root config path, which ends in a backslash, plus the cleaned
				// name.
				foldInfo._FolderPath = NoteView._AllNotesFoldersNode._AllNotesFolderCfgPath;
				foldInfo._FolderPath += strNewFolderName;
				_AllNotesFoldersNode._AllNotesFoldersInfo.AddNewNotesFolderInfo(foldInfo);
				AllNotesFoldersInfo.Save(_AllNotesFoldersNode._AllNotesFolderCfgFileName, _AllNotesFoldersNode._AllNotesFoldersInfo);

				NotesFolderNode nfn = new NotesFolderNode(MainWindow._MainWindow.noteView.noteTreeView, foldInfo, _AllNotesFoldersNode, _AllNotesFoldersNode._AllNotesFoldersInfo);
				_AllNotesFoldersNode.NotesFolderNodeList.Add(nfn);
				NotesFolder notesfolder = new NotesFolder(foldInfo, nfn, _AllNotesFoldersNode._AllNotesFoldersInfo, _AllNotesFoldersNode);

				_AllNotesFoldersNode._NotesFolderList.Add(notesfolder);
				nfn.Add_PropertyChanged();
				_NewNode = nfn._Node;

				//load notesfolder 
				if (_Node == null)
				{
					// Only a new folder is loaded here; a renamed one gets its contents through
					// the background copy below.
					notesfolder.LoadNotesFolder();
				}

				bool isRename = false;
				if (_Node is not null && ((NotesFolderNode)_Node._TreeNodeHeader.Tag)._NotesFolderInfo._FolderName != strNewFolderName)
				{
					#region 置空清理
					// The open note and the editor are emptied before the copy starts.
					RightSpine._noteInfo = null;
					MainWindow._MainWindow.rightSpine.noteHtmlEditor.BodyHtml = "<html></html>";
					MainWindow._MainWindow.rightSpine.TxtNoteTitle.Text = "";
					#endregion

					#region notes folder rename

					isRename = true;
					string oldfoldername = ((NotesFolderNode)_Node._TreeNodeHeader.Tag)._NotesFolderInfo._FolderName;
					string oldFolderPath = ((NotesFolderNode)_Node._TreeNodeHeader.Tag)._NotesFolderInfo._FolderPath;

					// RUNNING FORM


					RunningForm frm = new RunningForm();
					// RunningForm's static fields carry the case number, the folder root, the old
					// folder name and the new node; the thread waits 500 ms, copies the old
					// directory into the new path and then sets _FinishedFlag.
					RunningForm._DisplayString = "重新命名笔记文件夹";
					RunningForm._RunCase = 4;
					RunningForm._UserParam = _AllNotesFoldersNode;
					RunningForm._UserFolderName = oldfoldername;
					RunningForm._UserParam_Ext = nfn;
					frm.Show();

					System.Threading.Thread taskThread = new System.Threading.Thread(() => {
						System.Threading.Thread.Sleep(500);
						FileSystem.CopyFolderTo(oldFolderPath, notesfolder._NotesFolderPath);
						frm._FinishedFlag = true;
					});
					taskThread.Start();

					#endregion
				}


				if (!isRename)
                {
					_AllNotesFoldersNode._Node.IsExpanded = true;
				}

				Facade._IsSelteRexMailBusy = isRename;
				DialogResult = true;
                Close();

			}

		}

		private void BtnCancel_Click(object sender, RoutedEventArgs e)
		{
			_IsRightClose = true;
			Facade._IsSelteRexMailBusy = false;
			DialogResult = false;
			this.Close();
		}

		/// <summary>
		/// When renaming, the box starts with the current folder name.
		/// </summary>
		private void Window_Loaded(Object sender, RoutedEventArgs e)
		{
			if (_Node != null)
			{
				TxtNotesFolderName.Text = _Node._TreeNodeHeader.Text;
			}
		}

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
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
