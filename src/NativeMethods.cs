using System.Drawing;

namespace SelteRex
{
    public static class NativeMethods
    {
        /// <summary>
        /// The shell's icon for the file; throws when the shell has none.
        /// </summary>
        public static Bitmap GetSystemIcon(string fileName)
        {
            return SelteRex.DesktopClient.WPF.FileIcon.GetLargeIcon(fileName).ToBitmap();
        }
    }
}
