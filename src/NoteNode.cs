/*
 * A folder tree node for a WinForms tree view that sets its image index at construction.
 */
using System.Windows.Forms;
using System.Windows;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// 文件夹节点类
    /// </summary>
    public class NoteNode : TreeNode
    {
        /// <summary>
        /// 文件夹节点构造函数
        /// </summary>
        public NoteNode()
        {
            ImageIndex = 13;
        }
    }
}
