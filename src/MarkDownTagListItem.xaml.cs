/*
 * A removable tag chip: TagText gives it its trimmed label, tooltip and owning MarkDownInfo, and
 * the close button hands the tag and info to RightSpine's static fields, then strips the tag from
 * the info's pipe-separated Tags string.
 */
namespace SelteRex.DesktopClient.WPF;

using System;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Controls.Primitives;

public partial class MarkDownTagListItem : UserControl
{
    public string _tagText = "";
    MarkDownInfo _markDownInfo;
    public string _toolTipText = "";

    StackPanel _Panel;

    public MarkDownTagListItem()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Must run before the close button is used, since the click handler reads the trimmed text and
    /// the stored MarkDownInfo.
    /// </summary>
    public void TagText(string text, ref MarkDownInfo markDownInfo)
    {
        _tagText = text.Trim();
        labelTagText.Text = this._tagText;
        this._markDownInfo = markDownInfo;
        _toolTipText = "标签: " + this._tagText;
        ToolTip = this._toolTipText;
    }

    private void BtnCloseTag_Click(object sender, RoutedEventArgs e)
    {
        // RightSpine's fields are set first and point at this same info object, which is then
        // edited in place.
        RightSpine._isAddMarkDownTagText = false;

        RightSpine._markDownTagText = this._tagText;
        RightSpine._markDownInfo = this._markDownInfo;

        string tags = "";

        if (this._markDownInfo != null)
        {
            if (this._markDownInfo.Tags != "")
            {
                string[] tagList = this._markDownInfo.Tags.Split('|');
            
                if (tagList.Length > 0)
                { 
                    foreach (string s in tagList)
                    {
                        // Entries are compared trimmed, so " a" matches "a" and goes.
                        if (s.Trim() != this._tagText)
                        {
                            // Survivors gain a leading '|': Tags "a| b|c" with tag "b" gives
                            // "|a|c", cut to "a|c" below. Every duplicate of the tag goes, and if
                            // none survive, Tags becomes "".
                            tags = tags + "|" + s.Trim();
                        }
                    }

                    // Removing first '|'.
                    if (tags.StartsWith( "|" ) )
                    {
                        tags = tags.Substring(1, tags.Length-1).Trim();
                    }

                    this._markDownInfo.Tags = tags.Trim();
                }
           }
       }
    }
}
