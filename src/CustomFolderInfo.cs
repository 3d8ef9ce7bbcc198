/*
 * Data holder for one custom folder's display name, disk path and identifier, read by CustomFolder
 * and CustomFolderNode.
 */
using System;
using System.Windows.Controls;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// 存储和管理新添加的用户邮件目录的基本信息
    /// 每个用户邮件目录对应一个此类的对象
    /// </summary>
    public class CustomFolderInfo
    {
        public string _FolderName = "";
        public string _FolderPath = "";
        public Guid ID = Guid.Empty;

        public CustomFolderInfo()
        {

        }

    }
}
