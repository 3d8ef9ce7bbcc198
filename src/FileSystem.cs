/*
 * Recursive helpers over directory trees: listing every file below a folder, moving or copying a
 * tree into another folder, deleting a tree, and formatting a file's length as size text. Each
 * tree walk handles the files of one folder first, then calls itself once per subfolder with the
 * matching source and target paths, so the target tree is built level by level. Files with the
 * .mlb extension never reach the target: a move deletes them from the source and a copy skips
 * them. The two delete helpers differ in how failure shows: one swallows every exception, the
 * other returns false.
 */
using System;
using System.Collections.Generic;
using System.IO;
namespace SelteRex.DesktopClient.WPF
{
    public class FileSystem
    {
        /// <summary>
        /// 取得傳入資料夾底下所有的檔案
        /// </summary>
        public static List<FileInfo> GetAllFilesInDirectory(string strDirectory)
        {
            // The result is depth-first: a folder's own files come before those of each subfolder,
            // in the order GetFiles and GetDirectories return them; a missing folder makes
            // GetDirectories throw DirectoryNotFoundException.
            List<FileInfo> lst = new List<FileInfo>();
            DirectoryInfo diPath = new DirectoryInfo(strDirectory);
            DirectoryInfo[] subDirectory = diPath.GetDirectories();
            FileInfo[] subFiles = diPath.GetFiles();
            if (subFiles.Length != 0)
            {
                lst.AddRange(subFiles);
            }
            for (int i = 0; i < subDirectory.Length; i++)
            {
                lst.AddRange(GetAllFilesInDirectory((subDirectory[i]).FullName));
            }
            return lst;
        }
        /// <summary>
        /// Moves files and keeps one backup of any file it replaces. Example: moving a.txt onto a
        /// target holding a.txt and a.txt.bak deletes a.txt.bak, renames a.txt to a.txt.bak, then
        /// moves the new a.txt in. The final non-recursive dir.Delete works only because the file
        /// loop and the recursive calls have emptied the source folder; anything left makes it
        /// throw.
        /// </summary>
        public static void MoveFolderTo(string directorySource, string directoryTarget)
        {
            if (!Directory.Exists(directoryTarget))
            {
                Directory.CreateDirectory(directoryTarget);
            }
            DirectoryInfo dir = new DirectoryInfo(directorySource);
            foreach (FileInfo fis in dir.GetFiles())
            {
                if (fis.Extension.ToLower() ==".mlb")
                {
                    fis.Delete();
                }
                else
                {
                    if (File.Exists(Path.Combine(directoryTarget, fis.Name)))
                    {
                        if (File.Exists(Path.Combine(directoryTarget,fis.Name+".bak")))
                        {
                            File.Delete(Path.Combine(directoryTarget, fis.Name + ".bak"));
                        }
                        File.Move(Path.Combine(directoryTarget, fis.Name), Path.Combine(directoryTarget, fis.Name + ".bak"));
                    }
                    fis.MoveTo(Path.Combine(directoryTarget, fis.Name));
                }
            }
            foreach (DirectoryInfo dis in dir.GetDirectories())
            {
                MoveFolderTo(Path.Combine(directorySource, dis.Name), Path.Combine(directoryTarget, dis.Name));
            }
            dir.Delete();
        }
        /// <summary>
        /// Copies like MoveFolderTo but keeps the source and makes no backup. An existing target
        /// file is deleted before the copy, and both steps swallow their exceptions, so a file that
        /// can't be removed or copied is skipped and the walk goes on.
        /// </summary>
        public static void CopyFolderTo(string directorySource, string directoryTarget)
        {
            if (!Directory.Exists(directoryTarget))
            {
                Directory.CreateDirectory(directoryTarget);
            }

            DirectoryInfo dir = new DirectoryInfo(directorySource);
            foreach (FileInfo fis in dir.GetFiles())
            {
                if (fis.Extension.ToLower() != ".mlb")
                {
                    if (File.Exists(Path.Combine(directoryTarget, fis.Name)))
                    {
                        try
                        {
                            File.Delete(Path.Combine(directoryTarget, fis.Name));
                        }
                        catch (Exception ex)
                        { }
                    }
                    try
                    {
                        fis.CopyTo(Path.Combine(directoryTarget, fis.Name));
                    }
                    catch (Exception ex)
                    { }
                }
            }
            foreach (DirectoryInfo dis in dir.GetDirectories())
            {
                CopyFolderTo(Path.Combine(directorySource, dis.Name), Path.Combine(directoryTarget, dis.Name));
            }
        }

        /// <summary>
        /// Deletes bottom-up: files first, then subfolders through recursion, then the emptied
        /// folder itself. Every failure is swallowed, so a locked file leaves it and its parent
        /// folders in place with no sign to the caller. A missing folder is a no-op.
        /// </summary>
        public static void DeleteFolder(string directory)
        {
            if (Directory.Exists(directory))
            {
                DirectoryInfo dir = new DirectoryInfo(directory);
                foreach (FileInfo fis in dir.GetFiles())
                {
                    if (File.Exists(Path.Combine(directory, fis.Name)))
                    {
                        try
                        {
                            File.Delete(Path.Combine(directory, fis.Name));
                        }
                        catch (Exception ex)
                        { }
                    }
                }
                foreach (DirectoryInfo dis in dir.GetDirectories())
                {
                    DeleteFolder(Path.Combine(directory, dis.Name));
                }
                try
                {
                    Directory.Delete(directory);
                }
                catch (Exception ex)
                { }
            }
        }

        /// <summary>
        /// Returns false when deleting a file or this folder throws. A subfolder that couldn't be
        /// emptied still leads to false here, since this folder is then not empty and its
        /// Directory.Delete throws. A missing folder counts as success.
        /// </summary>
        public static bool DeleteFolderAndFiles(string directory)
        {
            if (Directory.Exists(directory))
            {
                DirectoryInfo dir = new DirectoryInfo(directory);
                foreach (FileInfo fis in dir.GetFiles())
                {
                    if (File.Exists(Path.Combine(directory, fis.Name)))
                    {
                        try
                        {
                            File.Delete(Path.Combine(directory, fis.Name));
                        }
                        catch (Exception ex)
                        { return false; }
                    }
                }
                foreach (DirectoryInfo dis in dir.GetDirectories())
                {
                    DeleteFolderAndFiles(Path.Combine(directory, dis.Name));
                }
                try
                {
                    Directory.Delete(directory);
                }
                catch (Exception ex)
                { return false; }
                return true;
            }
            else
                return true;
        }

        /// <summary>
        /// Picks a unit by length in steps of 1024, with one decimal for KB and MB and two for GB,
        /// TB and PB, using the current culture's separator. Example: 1536 bytes gives 1536 / 1024
        /// = 1.5, shown as "1.5KB", while 1023 bytes stays "1023B". Lengths of 1152921504606846976
        /// or more match no branch and return an empty string. A missing file makes Length throw.
        /// </summary>
        public static string GetFileSizeText(string fileName)
        {
            string strShow = "";
            long fileSize = 0;
            FileInfo ofileInfo = new FileInfo(fileName);
            fileSize = ofileInfo.Length;

            float floatFactSize = 0;
            if (fileSize >= 0 && fileSize < 1024)
            {
                strShow = fileSize.ToString() + "B";
            }
            else if (fileSize >= 1024 && fileSize < 1048576)
            {
                floatFactSize = (fileSize) / 1024.0f;
                strShow = string.Format("{0:0.0}", floatFactSize) + "KB";
            }
            else if (fileSize >= 1048576 && fileSize < 1073741824)
            {
                floatFactSize = (fileSize) / 1048576.0f;
                strShow = string.Format("{0:0.0}", floatFactSize) + "MB";
            }
            else if (fileSize >= 1073741824 && fileSize < 1099511627776)
            {
                floatFactSize = (fileSize) / 1073741824.0f;
                strShow = string.Format("{0:0.00}", floatFactSize) + "GB";
            }
            else if (fileSize >= 1099511627776 && fileSize < 1125899906842624)
            {
                floatFactSize = (fileSize) / 1099511627776.0f;
                strShow = string.Format("{0:0.00}", floatFactSize) + "TB";
            }
            else if (fileSize >= 1125899906842624 && fileSize < 1152921504606846976)
            {
                floatFactSize = (fileSize) / 1125899906842624.0f;
                strShow = string.Format("{0:0.00}", floatFactSize) + "PB";
            }
            return strShow;
        }
    }
}
