/*
 * Runs a small tag-entry form hosted in a context menu. The OK path checks the typed tag and, when
 * a MarkDownInfo is attached, adds it there and records it in RightSpine's static fields, then
 * closes the menu. The caller sets _markDownInfo and _parentContextMenu first, and afterwards
 * reads _tagText and _IsCloseOK. Return in the text box acts like OK.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// AddMarkDownTagControl.xaml 的交互逻辑
    /// </summary>
    public partial class AddMarkDownTagControl : UserControl
    {
        /// <summary>
        /// Used to check for duplicates and to receive the new tag; when null, OK only stores the
        /// text in _tagText and closes the menu.
        /// </summary>
        public MarkDownInfo _markDownInfo = null;
        public string _tagText = "";
        /// <summary>
        /// OK and Cancel close the host menu through IsOpen, so this must be set before either
        /// button is used.
        /// </summary>
        public ContextMenu _parentContextMenu = null;
        public bool _IsCloseOK = false;

        public bool _HasCloseMethod = false;

        public AddMarkDownTagControl()
        {
            InitializeComponent();
        }

        public void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // The duplicate check uses the trimmed text that is stored; the length check uses the
            // untrimmed text.
            if (_markDownInfo != null && _markDownInfo.HaveTag(TxtTagText.Text.Trim()))
            {
                labelMessage.Content = "已有此标签，请修改！";
                return;
            }
            else if (TxtTagText.Text.Contains("<") == true ||
                TxtTagText.Text.Contains(">") == true)
            {
                labelMessage.Content = "标签文字不能包含'<'或'>'字符，请修改！";
                return;
            }
            else if (TxtTagText.Text.Trim() == "")
            {
                labelMessage.Content = "标签不能为空，请填写！";
                return;
            }
            else if (TxtTagText.Text.Length > 20)
            {
                labelMessage.Content = "标签文字数超出长度要求，请修改！";
                return;
            }

            _tagText = TxtTagText.Text.Trim();

            if (_markDownInfo != null)
            {
                RightSpine._isAddMarkDownTagText = true;
                RightSpine._markDownTagText = _tagText;

                _markDownInfo.AddTags(_tagText);

            }

            _IsCloseOK = true;
            this._parentContextMenu.IsOpen = false;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            _IsCloseOK = false;
            this._parentContextMenu.IsOpen = false;
        }

        private void TxtTagText_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                BtnOK_Click(sender, e);
            }
            // Every key up is marked handled, not only Return, so none of them bubble past the
            // text box.
            e.Handled = true;
        }

        private void _AddTagControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // Marks the release handled so it stops here instead of bubbling further up the
            // element tree.
            e.Handled = true;
        }

        private void _AddTagControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.TxtTagText.Focus();
        }

        private void _AddTagControl_KeyDown(object sender, KeyEventArgs e)
        {
            // A Return key down is stopped here; the submit itself happens on key up in the text
            // box.
            if (e.Key == Key.Return)
            {
                e.Handled = true;
            }
            else
            {
                e.Handled = false;
            }
        }
    }
}
