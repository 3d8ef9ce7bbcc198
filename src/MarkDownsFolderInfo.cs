/*
 * Holds a folder's name, directory path and ID; MarkDownsFolder copies the path and stamps the
 * name onto each note.
 */
using System;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// 存储和管理用户MarkDown笔记文件夹的基本信息
    /// 每个用户MarkDown笔记文件夹对应一个此类的对象
    /// </summary>
    public class MarkDownsFolderInfo
    {
        public string _FolderName = "";
        public string _FolderPath = "";
        public Guid ID = Guid.Empty;

        public MarkDownsFolderInfo()
        {

        }

    }
}
