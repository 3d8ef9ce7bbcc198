/*
 * Gets Windows shell icons for files by calling SHGetFileInfo and builds preview images.
 * GetFileIcon picks a source by file kind. Pictures are loaded directly. An .mp4 file uses a
 * thumbnail cached in an "Images" folder next to it, or one made by VideoFileInfo, and falls back
 * to the shell's large icon. Any other file gets the shell's large icon. BitmapToBitmapImage then
 * turns a GDI+ Bitmap into a WPF BitmapImage for display.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

namespace SelteRex.DesktopClient.WPF
{
    public class FileIcon
    {
        /// <summary>
        /// Mirrors the native SHFILEINFO layout: field order and the fixed 260- and 80-character
        /// strings must match, because Marshal.SizeOf on this struct is passed as the buffer size.
        /// </summary>
        public struct FileInfoStruct
        {
            public IntPtr hIcon;
            public int iIcon;
            public int dwAttributes;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };

        /// <summary>
        /// The icon getters pass raw numbers rather than these names. 0x100|0x0 equals
        /// SHGFI_ICON|SHGFI_LARGEICON, and 0x100|0x1 equals SHGFI_ICON|SHGFI_SMALLICON.
        /// </summary>
        public enum FileInfoFlags : int
        {
            SHGFI_ICON = 0x000000100,     // get icon
            SHGFI_DISPLAYNAME = 0x000000200,     // get display name
            SHGFI_TYPENAME = 0x000000400,     // get type name
            SHGFI_ATTRIBUTES = 0x000000800,     // get attributes
            SHGFI_ICONLOCATION = 0x000001000,     // get icon location
            SHGFI_EXETYPE = 0x000002000,     // return exe type
            SHGFI_SYSICONINDEX = 0x000004000,     // get system icon index
            SHGFI_LINKOVERLAY = 0x000008000,     // put a link overlay on icon
            SHGFI_SELECTED = 0x000010000,     // show icon in selected state
            SHGFI_ATTR_SPECIFIED = 0x000020000,     // get only specified attributes
            SHGFI_LARGEICON = 0x000000000,     // get large icon
            SHGFI_SMALLICON = 0x000000001,     // get small icon
            SHGFI_OPENICON = 0x000000002,     // get open icon
            SHGFI_SHELLICONSIZE = 0x000000004,     // get shell size icon
            SHGFI_PIDL = 0x000000008,     // pszPath is a pidl
            SHGFI_USEFILEATTRIBUTES = 0x000000010,     // use passed dwFileAttribute
            SHGFI_ADDOVERLAYS = 0x000000020,     // apply the appropriate overlays
            SHGFI_OVERLAYINDEX = 0x000000040,     // Get the index of the overlay
        };

        /// <summary>
        /// Callers ignore the return value. When the lookup fails, hIcon stays zero,
        /// Icon.FromHandle then throws, and the catch returns null.
        /// </summary>
        [DllImport("shell32.dll ", EntryPoint = "SHGetFileInfo")]
        public static extern int GetFileInfo(
            string pszPath,
            int dwFileAttributes,
            ref FileInfoStruct psfi,
            int cbFileInfo,
            int uFlags);

        /// <summary>
        /// Both getters pass 0 for dwFileAttributes without SHGFI_USEFILEATTRIBUTES, so the shell
        /// reads the real file at the path instead of using these flags.
        /// </summary>
        public enum FileAttributeFlags : int
        {
            FILE_ATTRIBUTE_READONLY = 0x00000001,
            FILE_ATTRIBUTE_HIDDEN = 0x00000002,
            FILE_ATTRIBUTE_SYSTEM = 0x00000004,
            FILE_ATTRIBUTE_DIRECTORY = 0x00000010,
            FILE_ATTRIBUTE_ARCHIVE = 0x00000020,
            FILE_ATTRIBUTE_DEVICE = 0x00000040,
            FILE_ATTRIBUTE_NORMAL = 0x00000080,
            FILE_ATTRIBUTE_TEMPORARY = 0x00000100,
            FILE_ATTRIBUTE_SPARSE_FILE = 0x00000200,
            FILE_ATTRIBUTE_REPARSE_POINT = 0x00000400,
            FILE_ATTRIBUTE_COMPRESSED = 0x00000800,
            FILE_ATTRIBUTE_OFFLINE = 0x00001000,
            FILE_ATTRIBUTE_NOT_CONTENT_INDEXED = 0x00002000,
            FILE_ATTRIBUTE_ENCRYPTED = 0x00004000,
        };

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// The icon is a copy, and the shell's handle is destroyed.
        /// </summary>
        public static Icon GetLargeIcon(string pFilePath)
        {
            FileInfoStruct sfi = new FileInfoStruct();
            GetFileInfo(pFilePath, 0, ref sfi, Marshal.SizeOf(sfi), 0x000000100 | 0x000000000);
            try
            {
                Icon icon = (Icon)Icon.FromHandle(sfi.hIcon).Clone();
                DestroyIcon(sfi.hIcon);
                return icon;
            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// Same steps as GetLargeIcon with the small-icon flag. The caller owns the returned Icon.
        /// </summary>
        public static Icon GetSmallIcon(string pFilePath)
        {
            FileInfoStruct sfi = new FileInfoStruct();
            GetFileInfo(pFilePath, 0, ref sfi, Marshal.SizeOf(sfi), 0x000000100 | 0x000000001);
            try
            {
                Icon icon = (Icon)Icon.FromHandle(sfi.hIcon).Clone();
                DestroyIcon(sfi.hIcon);
                return icon;
            }
            catch
            {
                return null;
            }

        }


        public static Image GetFileIcon(string filepath)
        {
            Image image = null;

			// The picture is copied into a new Bitmap and the loaded Image is disposed, because
			// Image.FromFile keeps the file locked until it is disposed.
			if (FileValidation.IsPicture(filepath, GlobalClass._G_Pic_FileEx))
			{
                Image bkgrndOriginalImage = Image.FromFile(filepath);
                image = new Bitmap(bkgrndOriginalImage);
                bkgrndOriginalImage.Dispose();
            }
            else if (Path.GetExtension(filepath).ToLower() == ".mp4")
            {


                //获取所在目录
                string fp = Path.GetFullPath(filepath).Replace("\\" + Path.GetFileName(filepath), "");


                string newfolder = Path.Combine(fp, "Images");

                // The extension is replaced by a suffix in the Images subfolder: for example,
                // a.mp4 maps to C:\v\Images\a_GetPicFromVideo.jpg.
                string thumbnailPath = Path.Combine(newfolder, Path.GetFileName(filepath).Replace(Path.GetExtension(filepath), "_GetPicFromVideo.jpg"));


                //判断是否存在
                if (File.Exists(thumbnailPath))
                {
                    Image bkgrndOriginalImage = Image.FromFile(thumbnailPath);
                    image = new Bitmap(bkgrndOriginalImage);
                    bkgrndOriginalImage.Dispose();


                }
                else
                {
                    // The returned path is used only if a file exists there.
                    string returnfilepath = VideoFileInfo.GetPicFromVideo(filepath, fp, "256*256", "10s", "");

                    //判断是否存在
                    if (File.Exists(returnfilepath))
                    {
                        Image bkgrndOriginalImage = Image.FromFile(returnfilepath);
                        image = new Bitmap(bkgrndOriginalImage);
                        bkgrndOriginalImage.Dispose();


                    }
                    else
                    {
                         // If no thumbnail file comes back, the shell's large icon is used
                         // instead, or the application icon when the shell has none.
                         image = (GetLargeIcon(filepath) ?? SystemIcons.Application).ToBitmap();
                    }


                }
            }
            else
            {
 // Files that are neither pictures nor .mp4 get the shell's large icon, or the generic application
 // icon when the shell gives none.
 image = (GetLargeIcon(filepath) ?? SystemIcons.Application).ToBitmap();
            }



    

            return image;
        }

        /// <summary>
        /// Saving as PNG keeps the bitmap's alpha channel, so transparent icon areas stay
        /// transparent in the WPF image.
        /// </summary>
        public static BitmapImage BitmapToBitmapImage(Bitmap bitmap)
        {

            //把Bitmap转换为BitmapImage  
            MemoryStream ms = new MemoryStream();
            bitmap.Save(ms, ImageFormat.Png);
            // The decoder reads from the stream's start.
            ms.Position = 0;
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = ms;
            image.EndInit();
            return image;
        }
    }

}
