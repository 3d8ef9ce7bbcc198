/*
 * Builds tree view items whose header is a horizontal panel holding an icon, a text and a counter.
 * Settings on TreeNodeHeader must be set before TreeNodeExt's constructor calls
 * CreateTreeNodeHeader. Item and header are linked both ways through Tag and Parent. Selection
 * swaps the shown icon to the open folder, and losing focus swaps it back. SetCounter updates the
 * count text afterwards.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;


namespace SelteRex.DesktopClient.WPF
{
    public class TreeNodeExt : TreeViewItem
    {
        public TREE_NODE_TYPE _TreeNodeType;
        public TreeNodeHeader _TreeNodeHeader;
        public TreeNodeExt(TreeNodeHeader header)
        {
            _TreeNodeHeader = header;
            // The node type is read once here, when the item is constructed.
            _TreeNodeType = header._TreeNodeType;
            this.Header = header.CreateTreeNodeHeader();
            // A WPF Name takes letters, digits and '_' only; an address may hold '-' or '+'.
            this.Name = System.Text.RegularExpressions.Regex.Replace(header.Name, @"\W", "_");
            this.ToolTip = header.ToolTipText;
            this.Tag = header;
            // The back link lets code that holds only the header reach its tree item.
            header.Parent = this;
            this.Selected += TreeNodeExt_Selected;
            this.LostFocus += TreeNodeExt_LostFocus;

        }

        /// <summary>
        /// The icon reverts whenever focus leaves the item, even if the item stays selected in the
        /// tree.
        /// </summary>
        private void TreeNodeExt_LostFocus(object sender, RoutedEventArgs e)
        {
            ((TreeNodeHeader)((TreeViewItem)sender).Tag).UnSelect();
        }

        /// <summary>
        /// Selected is a bubbling routed event, so ancestor TreeNodeExt items also run this handler
        /// with themselves as sender and show their open icon too.
        /// </summary>
        private void TreeNodeExt_Selected(object sender, RoutedEventArgs e)
        {
            ((TreeNodeHeader)((TreeViewItem)sender).Tag).Selected();

        }
    }

    public class TreeNodeHeader
    {
        public StackPanel _StackPanel = new StackPanel();
        public Image IconShow = new Image();
            public Image Icon=new Image();
            public Image IconSelected = new Image();
            public TextBlock Content = new TextBlock();
        public bool IsTextBold = false;
        public FontWeight TextFontWeight = FontWeights.Normal;
            public TextBlock CounterText = new TextBlock();
            public string Name = "";
            public string Text = "";
            public Color CounterTextColor = Colors.Black;

            public string AccountString = "";

            public int Counter = 0;
            public int IconSize = 25;
            public int FontSize = 14;
            public string ToolTipText = "";

            public Object Tag;

            public TreeNodeExt Parent;

            public TREE_NODE_TYPE _TreeNodeType = TREE_NODE_TYPE.MailBox;



            /// <summary>
            /// Only IconShow is placed in the panel; Icon and IconSelected just hold the closed and
            /// open sources that IconShow switches between.
            /// </summary>
            public TreeNodeHeader()
            {
                Icon.Source = new BitmapImage(new Uri("/Resources/TreeViewIcons/Folder_32.png", UriKind.Relative));
                IconSelected.Source = new BitmapImage(new Uri("/Resources/TreeViewIcons/FolderOpen_32.png", UriKind.Relative));


                IconShow.Source = this.Icon.Source;

                this.Content.Name = "Content";
            }

            /// <summary>
            /// Call this only once per header, because each call adds the same three elements to
            /// the panel again.
            /// </summary>
            public StackPanel CreateTreeNodeHeader()
            {

                _StackPanel.Orientation = Orientation.Horizontal;
                if (IsTextBold == true)
                {
                    Content.FontWeight = FontWeights.Bold;
                }
                else
                {
                    Content.FontWeight = FontWeights.Normal;
                }


                    // The two leading spaces separate the text from the icon.
                    this.Content.Text = "  " + this.Text;
                    this.Content.FontSize = FontSize;
                    this.Content.VerticalAlignment = VerticalAlignment.Center;
                    this.Content.HorizontalAlignment = HorizontalAlignment.Center;
                    this.Content.Foreground = Brushes.Gray;

                    this.Icon.Width = IconSize;
                    this.Icon.Height = IconSize;

                    this.IconShow.Width = IconSize;
                    this.IconShow.Height = IconSize;

                    
                    // For example, Counter 3 gives "  [3]", while zero or a negative count shows
                    // nothing.
                    this.CounterText.Text = Counter > 0 ? "  [" + Counter + "]" : "";
                    this.CounterText.FontSize = FontSize;
                    this.CounterText.VerticalAlignment = VerticalAlignment.Center;
                    this.CounterText.HorizontalAlignment = HorizontalAlignment.Center;
                    this.CounterText.Foreground = new SolidColorBrush(CounterTextColor);;

                    this._StackPanel.Children.Add(IconShow);
                    this._StackPanel.Children.Add(Content);
                    this._StackPanel.Children.Add(CounterText);

                    // This picks up any Icon.Source assigned after the constructor ran.
                    this.IconShow.Source = this.Icon.Source;
                
                return this._StackPanel;
            }

            /// <summary>
            /// Only the text changes; font size and colour keep the values set when the header was
            /// built.
            /// </summary>
            public void SetCounter(int counter)
            {
                Counter = counter;
                this.CounterText.Text = Counter > 0 ? "  [" + Counter + "]" : "";
                
            }

            public void Selected()
            {
                this.IconShow.Source= this.IconSelected.Source;
            }

            public void UnSelect()
            {
                this.IconShow.Source = this.Icon.Source;
            }
        


    }
}
