using System;
using System.IO;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// 全局参数
    /// </summary>
    public static class GlobalParams
    {
        /// <summary>
        /// The program's folder, with its trailing separator, as MainWindow's fallback data folder.
        /// </summary>
        public static string _ApplicationPath = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// How many times receiving mail has failed since the start.
        /// </summary>
        public static int _Max_Failure_Restart_Count = 0;

        /// <summary>
        /// The account whose receive failed last.
        /// </summary>
        public static string _Failure_Mail_Account = "";

        /// <summary>
        /// When this build of the program was made.
        /// </summary>
        public static DateTime AppCreateDateTime()
        {
            return File.GetLastWriteTime(typeof(GlobalParams).Assembly.Location);
        }

        public static void ShutDownApplication()
        {
            System.Windows.Application.Current.Shutdown();
        }
    }

    public static class GlobalClass
    {
        /// <summary>
        /// 图片文件的扩展名
        /// </summary>
        public static string[] _G_Pic_FileEx = new string[] { ".jpg", ".jpeg", ".gif", ".png", ".bmp" };
    }

    public static class FileValidation
    {
        /// <summary>
        /// 判断文件是否是图片：扩展名在列表中，内容也是图片
        /// </summary>
        public static bool IsPicture(string filePath, string[] extensions)
        {
            string extension = Path.GetExtension(filePath ?? "").ToLower();
            return Array.IndexOf(extensions, extension) >= 0 && CustomFolder.IsPicture(filePath);
        }
    }
}
