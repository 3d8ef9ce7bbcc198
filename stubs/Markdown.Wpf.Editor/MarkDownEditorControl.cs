// Stands in for the outside library Markdown.Wpf.Editor, which no registry serves: a Markdown text
// editor beside its rendered preview, holding only the members the program uses. The Markdig.Wpf
// package renders the Markdown.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Markdown.Wpf.Editor
{
    public delegate void SaveNoteMethod(string text);

    /// <summary>
    /// The text area: Background is its frame, EditorBackground the text itself.
    /// </summary>
    public class MarkDownTextEditor : UserControl
    {
        public readonly TextBox TextBox = new TextBox()
        {
            AcceptsReturn = true,
            AcceptsTab = true,
            TextWrapping = TextWrapping.Wrap,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            FontFamily = new FontFamily("Consolas")
        };

        public MarkDownTextEditor()
        {
            Padding = new Thickness(4);
            Content = TextBox;
        }

        public Brush EditorBackground
        {
            set { TextBox.Background = value; }
        }
    }

    public class MarkDownEditorControl : UserControl
    {
        public MarkDownTextEditor _editor = new MarkDownTextEditor();
        public SaveNoteMethod _saveNoteDelegateMethod;

        private readonly Markdig.Wpf.MarkdownViewer _viewer = new Markdig.Wpf.MarkdownViewer();

        public MarkDownEditorControl()
        {
            Button saveButton = new Button() { Content = "保存", Margin = new Thickness(2, 0, 2, 0) };
            saveButton.Click += (s, e) => Save();
            ToolBar toolBar = new ToolBar();
            toolBar.Items.Add(saveButton);

            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            Grid.SetColumn(_viewer, 1);
            grid.Children.Add(_editor);
            grid.Children.Add(_viewer);

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(toolBar, Dock.Top);
            panel.Children.Add(toolBar);
            panel.Children.Add(grid);
            Content = panel;

            _editor.TextBox.TextChanged += (s, e) => _viewer.Markdown = _editor.TextBox.Text;
            // Ctrl+S inside the control saves too.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, (s, e) => Save()));
            // The preview's own Print (Ctrl+P, its menu) would pass the host's licence gate: the
            // host prints through PrintMarkDown.
            CommandManager.AddPreviewExecutedHandler(this, (s, e) =>
            {
                if (e.Command == ApplicationCommands.Print)
                {
                    e.Handled = true;
                }
            });
        }

        /// <summary>
        /// The whole Markdown text.
        /// </summary>
        public string Text
        {
            get { return _editor.TextBox.Text; }
            set { _editor.TextBox.Text = value; }
        }

        public bool ThemeDark
        {
            set
            {
                _viewer.Background = value ? Brushes.LightGray : Brushes.White;
                _viewer.Foreground = value ? Brushes.White : Brushes.Black;
            }
        }

        private void Save()
        {
            if (_saveNoteDelegateMethod != null)
            {
                _saveNoteDelegateMethod(Text);
            }
        }

        /// <summary>
        /// Prints the rendered note.
        /// </summary>
        public void PrintMarkDown()
        {
            PrintDialog dialog = new PrintDialog();
            if (dialog.ShowDialog() == true)
            {
                FlowDocument document = Markdig.Wpf.Markdown.ToFlowDocument(Text);
                document.PageHeight = dialog.PrintableAreaHeight;
                document.PageWidth = dialog.PrintableAreaWidth;
                dialog.PrintDocument(((IDocumentPaginatorSource)document).DocumentPaginator, "MarkDown");
            }
        }
    }
}
