/*
 * Shows one tag of a note, with a close button. TagText must be called before a click, because it
 * sets the shown text, the tooltip and the note. Clicking close first hands the tag and note to
 * RightSpine's static fields. It then rewrites the note's '|'-separated Tags without that tag.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// TagListItem.xaml 的交互逻辑
    /// </summary>
    public partial class TagListItem : UserControl
    {
        public TagListItem()
        {
            InitializeComponent();

        }
        private NoteInfo _noteInfo;
        public string _tagText = "";
        public string _toolTipText = "";
        private StackPanel _Panel;

        /// <summary>
        /// The text is trimmed so that it can match the trimmed pieces compared in
        /// BtnCloseTag_Click.
        /// </summary>
        public void TagText(string text,ref NoteInfo noteinfo)
        {
            _tagText = text.Trim();
            labelTagText.Text = _tagText;
                _noteInfo = noteinfo;
            
            _toolTipText = "标签: " + _tagText;
            this.ToolTip = _toolTipText;

        }

        private void BtnCloseTag_Click(object sender, RoutedEventArgs e)
        {
           

            RightSpine._isAddTagText = false;
            RightSpine._tagText = _tagText;
            RightSpine._noteInfo = _noteInfo;




            string noeinfotext="";

            if (_noteInfo != null)
            {
                if (_noteInfo.Tags != "")
                {
                    string[] t_noteinfotext = _noteInfo.Tags.Split('|');
                    if (t_noteinfotext.Length > 0)
                    {
                        foreach (string s in t_noteinfotext)
                        {
                            // Every piece equal to the tag is dropped. For example, Tags "a| b |c"
                            // with tag "b" builds "|a|c", and the leading '|' is then cut to give
                            // "a|c".
                            if (s.Trim() != _tagText)
                            {
                                noeinfotext += "|" + s.Trim();
                            }

                        }
                        if (noeinfotext.StartsWith("|"))
                        {
                            noeinfotext = noeinfotext.Substring(1,noeinfotext.Length -1).Trim();

                        }
                       
                        _noteInfo.Tags = noeinfotext.Trim();
                    }


                }
            

            }

        

        }
    }
}
