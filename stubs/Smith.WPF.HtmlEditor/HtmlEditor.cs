// Stands in for the outside library Smith.WPF.HtmlEditor, which no registry serves: an HTML editor
// on the Windows Forms WebBrowser (an editable MSHTML document) with a small toolbar, holding only
// the members the program uses. Its toolbar calls the host's hooks; the host does the mail and
// note work.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Threading;

namespace Smith.WPF.HtmlEditor
{
    /// <summary>
    /// A WPF control hosting a Windows Forms WebBrowser whose MSHTML body is made editable, with
    /// toolbar buttons that hand the mail or note work to the delegates the host assigns. The
    /// _isNote flag picks the path: New, Save and image insertion call the note hooks or the mail
    /// hooks, and Open works for mail only. Mail open and save go through file dialogs that set
    /// _openedMessageString, _openMessageFileName or _saveMessageFileName before the hook runs, so
    /// the host reads those fields inside its handler. Every document load, BodyHtml write and
    /// ReadOnly change runs PrepareDocument, which refreshes _doc, contentEditable and the theme
    /// background. While the control is loaded, a one-second timer calls the host's verification
    /// hook whenever _HaveVerifyCopyRight is false, then sets the shared static _IsExpire.
    /// </summary>
    public delegate bool CopyRightVerifyMethod();
    public delegate void EditorMethod();
    public delegate void EditorHtmlMethod(string bodyHtml);

    public class HtmlEditor : UserControl
    {
        /// <summary>
        /// The trial length: no file of the program names one, so no day is granted.
        /// </summary>
        private const int TrialDays = 0;

        /// <summary>
        /// Dark theme on: documents get a light gray background, else white.
        /// </summary>
        public static bool _DarkThemeFlag = false;

        /// <summary>
        /// True while the last licence verification failed and the trial has run out; closed
        /// until the first verification.
        /// </summary>
        public static bool _IsExpire = true;

        public System.Windows.Forms.WebBrowser wb;
        public mshtml.HTMLDocument _doc;

        public bool _isNote = false;
        public bool _cantNewNote = false;
        public string _mailMessageSubject = "";
        public string _openMessageFileName = "";
        public string _openedMessageString = "";
        public string _saveMessageFileName = "";
        public string _needDisplayedString = "";
        public bool _needSaveMessage = false;
        public bool _needOpenMessage = false;
        public bool _needNewMessage = false;
        public string _noteImageFolderPath = "";
        public string _noteFilesFolderPath = "";
        public List<string> _noteImagesList = new List<string>();
        public List<string> ImagePathList = new List<string>();

        public bool _HaveVerifyCopyRight = false;
        public int _RunDaysWithoutCopyRight = 0;

        public CopyRightVerifyMethod _copyRightVerifyMethod;
        public EditorHtmlMethod _saveMailDelegateMethod;
        public EditorMethod _openMailDelegateMethod;
        public EditorMethod _newMailDelegateMethod;
        public EditorHtmlMethod _saveNoteDelegateMethod;
        public EditorMethod _newNoteDelegateMethod;
        public EditorMethod _insertImageDelegateMethod;
        public EditorMethod _screenShotHideDelegateMethod;
        public EditorMethod _screenShotFinishDelegateMethod;
        public EditorMethod _hideContextDelegateMethod;
        public EditorMethod _applicationDoEventsDelegateMethod;

        private bool _readOnly = false;
        private readonly TextBlock _wordCountText = new TextBlock() { Margin = new Thickness(8, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center };
        private readonly DispatcherTimer _verifyTimer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };

        public HtmlEditor()
        {
            wb = new EditorBrowser();
            // The browser's own menu offers printing past the host's licence gate: this one has
            // the editing commands only.
            wb.IsWebBrowserContextMenuEnabled = false;
            wb.ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
            wb.ContextMenuStrip.Items.Add("剪切", null, (s, e) => Cut());
            wb.ContextMenuStrip.Items.Add("复制", null, (s, e) => Copy());
            wb.ContextMenuStrip.Items.Add("粘贴", null, (s, e) => Paste());
            // Subscribed before any host, so _doc is set when the hosts' handlers run.
            wb.DocumentCompleted += Wb_DocumentCompleted;

            ToolBar toolBar = new ToolBar();
            toolBar.Items.Add(ToolButton("新建", (s, e) => New()));
            toolBar.Items.Add(ToolButton("打开", (s, e) => Open()));
            toolBar.Items.Add(ToolButton("保存", (s, e) => Save()));
            toolBar.Items.Add(ToolButton("插入图片", (s, e) => InsertImage()));
            toolBar.Items.Add(ToolButton("截图", (s, e) => ScreenShot()));
            toolBar.Items.Add(_wordCountText);

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(toolBar, Dock.Top);
            panel.Children.Add(toolBar);
            panel.Children.Add(new WindowsFormsHost() { Child = wb });
            Content = panel;

            // The licence is verified through the host once the host has attached its hook, and
            // again whenever the host clears _HaveVerifyCopyRight.
            _verifyTimer.Tick += (s, e) => VerifyCopyRight();
            Loaded += (s, e) => _verifyTimer.Start();
            Unloaded += (s, e) => _verifyTimer.Stop();
        }

        /// <summary>
        /// The browser without its own Ctrl+P, which would print past the host's licence gate;
        /// the other shortcuts (copy, cut, paste ...) stay.
        /// </summary>
        private class EditorBrowser : System.Windows.Forms.WebBrowser
        {
            public override bool PreProcessMessage(ref System.Windows.Forms.Message msg)
            {
                const int WM_KEYDOWN = 0x0100;
                if (msg.Msg == WM_KEYDOWN && (System.Windows.Forms.Keys)(int)msg.WParam == System.Windows.Forms.Keys.P
                    && (System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Control) != 0)
                {
                    return true;
                }
                return base.PreProcessMessage(ref msg);
            }
        }

        private static Button ToolButton(string text, RoutedEventHandler click)
        {
            Button button = new Button() { Content = text, Margin = new Thickness(2, 0, 2, 0) };
            button.Click += click;
            return button;
        }

        private void VerifyCopyRight()
        {
            if (!_HaveVerifyCopyRight && _copyRightVerifyMethod != null)
            {
                bool verified = _copyRightVerifyMethod();
                _HaveVerifyCopyRight = true;
                // A negative day count (the clock set back, or a future trial mark) is no trial.
                _IsExpire = !verified && (_RunDaysWithoutCopyRight < 0 || _RunDaysWithoutCopyRight >= TrialDays);
            }
        }

        private void Wb_DocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            PrepareDocument();
        }

        /// <summary>
        /// Takes the browser's current document, with the theme's background and the editing
        /// state.
        /// </summary>
        private void PrepareDocument()
        {
            if (wb.Document == null)
            {
                return;
            }
            _doc = (mshtml.HTMLDocument)wb.Document.DomDocument;
            if (wb.Document.Body != null)
            {
                wb.Document.Body.SetAttribute("contentEditable", _readOnly ? "false" : "true");
                _doc.body.style.setAttribute("background", _DarkThemeFlag ? "lightgray" : "white", 0);
            }
        }

        /// <summary>
        /// The whole document; setting it replaces the document at once.
        /// </summary>
        public string BodyHtml
        {
            get
            {
                if (wb.Document == null || wb.Document.Body == null)
                {
                    return "";
                }
                return wb.Document.Body.Parent.OuterHtml;
            }
            set
            {
                if (wb.Document == null)
                {
                    wb.DocumentText = value;
                    return;
                }
                wb.Document.OpenNew(true).Write(value);
                PrepareDocument();
            }
        }

        public string BodyInnerText
        {
            get { return wb.Document == null || wb.Document.Body == null ? null : wb.Document.Body.InnerText; }
        }

        public bool ReadOnly
        {
            get { return _readOnly; }
            set
            {
                _readOnly = value;
                PrepareDocument();
            }
        }

        public void WordCount()
        {
            string text = BodyInnerText ?? "";
            int count = text.Split(new char[] { ' ', '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries).Length;
            _wordCountText.Text = "字数: " + count;
        }

        public void Undo() { Command("Undo"); }
        public void Cut() { Command("Cut"); }
        public void Copy() { Command("Copy"); }
        public void Paste() { Command("Paste"); }
        public void SelectAll() { Command("SelectAll"); }

        private void Command(string command, object value = null)
        {
            if (wb.Document != null)
            {
                wb.Document.ExecCommand(command, false, value);
            }
        }

        private void New()
        {
            if (_isNote)
            {
                if (!_cantNewNote && _newNoteDelegateMethod != null)
                {
                    _newNoteDelegateMethod();
                }
            }
            else if (_newMailDelegateMethod != null)
            {
                _newMailDelegateMethod();
            }
        }

        private void Open()
        {
            if (_isNote || _openMailDelegateMethod == null)
            {
                return;
            }
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog() { Filter = "邮件文件 (*.eml)|*.eml" };
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                _openedMessageString = File.ReadAllText(dialog.FileName);
                _openMessageFileName = Path.GetFileName(dialog.FileName);
                _openMailDelegateMethod();
            }
        }

        private void Save()
        {
            if (_isNote)
            {
                if (_saveNoteDelegateMethod != null)
                {
                    _saveNoteDelegateMethod(BodyHtml);
                }
                return;
            }
            if (_saveMailDelegateMethod == null)
            {
                return;
            }
            string name = _mailMessageSubject != "" ? _mailMessageSubject : Path.GetFileNameWithoutExtension(_openMessageFileName);
            System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog() { Filter = "邮件文件 (*.eml)|*.eml", FileName = name };
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                _saveMessageFileName = dialog.FileName;
                _saveMailDelegateMethod(BodyHtml);
            }
        }

        private void InsertImage()
        {
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog() { Filter = "图片 (*.jpg;*.jpeg;*.gif;*.png;*.bmp)|*.jpg;*.jpeg;*.gif;*.png;*.bmp" };
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                AddImage(dialog.FileName);
            }
        }

        /// <summary>
        /// An open note keeps its images in its own image folder; a mail lists them in
        /// ImagePathList.
        /// </summary>
        private void AddImage(string file)
        {
            if (_readOnly)
            {
                return;
            }
            if (_isNote && _noteImageFolderPath != "")
            {
                Directory.CreateDirectory(_noteImageFolderPath);
                string noteImage = Path.Combine(_noteImageFolderPath, Path.GetFileName(file));
                if (!File.Exists(noteImage))
                {
                    File.Copy(file, noteImage);
                }
                file = noteImage;
                if (!_noteImagesList.Contains(file))
                {
                    _noteImagesList.Add(file);
                }
            }
            else
            {
                ImagePathList.Add(file);
            }
            Command("InsertImage", file);
            if (_isNote && _insertImageDelegateMethod != null)
            {
                _insertImageDelegateMethod();
            }
        }

        private void ScreenShot()
        {
            if (_screenShotHideDelegateMethod != null)
            {
                _screenShotHideDelegateMethod();
            }
            string folder = _isNote && _noteImageFolderPath != "" ? _noteImageFolderPath : Path.GetTempPath();
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "ScreenShot_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".png");
            System.Drawing.Rectangle bounds = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(bounds.Width, bounds.Height))
            {
                using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
                {
                    graphics.CopyFromScreen(bounds.Location, System.Drawing.Point.Empty, bounds.Size);
                }
                bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            }
            if (_screenShotFinishDelegateMethod != null)
            {
                _screenShotFinishDelegateMethod();
            }
            AddImage(file);
        }
    }
}
