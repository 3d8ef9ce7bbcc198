/*
 * Lets the user type one tag in a control shown inside a context menu and adds it to the attached
 * note. OK, or Return in the text box, checks in turn for a tag the note already has, for '<' or
 * '>', for blank text and for more than 20 characters, then shows the reason in labelMessage and
 * stops at the first failure. On success the trimmed tag goes to the note and to RightSpine's
 * static fields, _IsCloseOK is set and the menu closes. Cancel closes the menu with _IsCloseOK
 * false.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Interop;
using System.IO.IsolatedStorage;
using Smith.WPF.HtmlEditor;
using System.Windows.Threading;
using Markdown.Wpf.Editor;
using System.Windows.Controls;

namespace SelteRex.DesktopClient.WPF
{
	/// <summary>
	/// 添加标签控件
	/// </summary>
	public  partial class AddTagControl : System.Windows.Controls.UserControl
	{
		public NoteInfo _noteInfo = null;
		public System.Windows.Controls.ContextMenu _parentContextMenu = null;
		public bool _IsCloseOK = false;
        public bool _HasCloseMethod = false;
		public string _tagText = "";
		public AddTagControl()
		{
			this.InitializeComponent();
		}
       
		public void BtnOK_Click(object sender, RoutedEventArgs e)
		{
			// Checked in the trimmed form in which the tag is added.
			if (_noteInfo != null && _noteInfo.HaveTag(this.TxtTagText.Text.Trim()))
			{
				this.labelMessage.Content = "已有此标签，请修改！";
				return;
			}
			if (this.TxtTagText.Text.Contains("<") ||this.TxtTagText.Text.Contains(">"))
			{
				this.labelMessage.Content = "标签文字不能包含'<'或'>'字符，请修改！";
				return;
			}
			if (this.TxtTagText.Text.Trim() == "")
			{
				this.labelMessage.Content = "标签不能为空，请填写！";
				return;
			}
			// The length limit applies to the untrimmed text, so leading and trailing spaces count
			// toward the 20 characters.
			if (this.TxtTagText.Text.Length > 20)
			{
				this.labelMessage.Content = "标签文字数超出长度要求，请修改！";
				return;
			}
			this._tagText = this.TxtTagText.Text.Trim();
			if (_noteInfo != null)
			{
				RightSpine._isAddTagText = true;
				RightSpine._tagText = _tagText;
				_noteInfo.AddTags(_tagText);
			}
			_IsCloseOK = true;
			_parentContextMenu.IsOpen = false;
		}

		private void BtnCancel_Click(object sender, RoutedEventArgs e)
		{
			_IsCloseOK = false;
			_parentContextMenu.IsOpen = false;
		}

		private void TxtTagText_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Return)
			{
				BtnOK_Click(sender, e);
			}
			e.Handled = true;
		}

		private void _AddTagControl_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);
			e.Handled = true;
		}

		private void _AddTagControl_Loaded(object sender, RoutedEventArgs e)
		{
			this.TxtTagText.Focus();
		}

		/// <summary>
		/// Return is marked handled on key down so it goes no further; the text box's key-up
		/// handler is what runs the OK action.
		/// </summary>
		private void _AddTagControl_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Return)
			{
				e.Handled = true;
				return;
			}
            e.Handled = false;
		}
    }
}
