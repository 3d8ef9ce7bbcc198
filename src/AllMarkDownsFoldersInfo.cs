using System;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;
namespace SelteRex.DesktopClient.WPF
{
    public class AllMarkDownsFoldersInfo
    {
        /// <summary>
        /// The backing list is static, so every instance, including one produced by XmlSerializer,
        /// shares and replaces the same list.
        /// </summary>
        public List<MarkDownsFolderInfo> MarkDownsFolderInfoList
        {
            get
            {
                if (_listMarkDownsFolderInfo == null)
                {
                    _listMarkDownsFolderInfo = new List<MarkDownsFolderInfo>();
                }
                return _listMarkDownsFolderInfo;
            }

            set { _listMarkDownsFolderInfo = value; }
        }

        public static List<MarkDownsFolderInfo> _listMarkDownsFolderInfo = new List<MarkDownsFolderInfo>();

        public static void Save(string file, AllMarkDownsFoldersInfo n)
        {
            try
            {
                // The list is serialized before the old file is removed, so that a failure keeps the
                // settings file and only a message box reports the error.
                XmlSerializer writer = new XmlSerializer(n.GetType());
                MemoryStream memory = new MemoryStream();
                writer.Serialize(memory, n);
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
                File.WriteAllBytes(file, memory.ToArray());
            }
            catch (Exception e)
            {

                System.Windows.Forms.MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Returns null when the main window does not exist yet; callers must handle a null result.
        /// </summary>
        public static AllMarkDownsFoldersInfo Load(string file)
        {
            if (MainWindow._MainWindow == null)
                return null;
            if (!File.Exists(file))
            {
                // A missing file is created at once with an empty folder list, so the next start
                // reads a valid document.
                AllMarkDownsFoldersInfo n = new AllMarkDownsFoldersInfo();
                AllMarkDownsFoldersInfo.Save(file, n);
                return n;
            }
            else
            {
                XmlSerializer writer = new XmlSerializer(typeof(AllMarkDownsFoldersInfo));
                StreamReader sr = File.OpenText(file);
                AllMarkDownsFoldersInfo n = new AllMarkDownsFoldersInfo();
                // Because the list is static, this clears the folders held by every other instance
                // as well.
                n.MarkDownsFolderInfoList.Clear();
                try
                {
                    // A corrupt or unreadable file gives the empty instance, so loading never throws
                    // on bad XML; the file is kept as .bak.
                    n = (AllMarkDownsFoldersInfo)writer.Deserialize(sr);
                }
                catch (Exception ex)
                {
                    // The file that does not read is kept as <file>.bak before a save writes over it.
                    File.Copy(file, file + ".bak", true);
                    System.Windows.Forms.MessageBox.Show(ex.Message + "\n" + file + ".bak");
                }
                sr.Close();
                return n;
            }
        }

        /// <summary>
        /// 添加新的MarkDown笔记配置信息
        /// </summary>
        public Guid AddNewMarkDownsFolderInfo(MarkDownsFolderInfo ni)
        {
            if (MarkDownsFolderInfoList == null)
            {
                MarkDownsFolderInfoList = new List<MarkDownsFolderInfo>();
            }
            // A fresh GUID is always assigned, which overwrites any ID the caller set, so the
            // duplicate search below normally finds nothing.
            ni.ID = Guid.NewGuid();
            bool found = false;
            foreach (MarkDownsFolderInfo info in MarkDownsFolderInfoList)
            {
                if (info.ID == ni.ID)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                MarkDownsFolderInfoList.Add(ni);
            }
            return ni.ID;
        }

        public void AddNewMarkDownsFoldersInfo(List<MarkDownsFolderInfo> MarkDownsfolderlist)
        {
            if (MarkDownsFolderInfoList == null)
            {
                MarkDownsFolderInfoList = new List<MarkDownsFolderInfo>();
            }
            // Folders whose ID is already listed are skipped; the rest are added with their IDs.
            foreach (MarkDownsFolderInfo folder in MarkDownsfolderlist)
            {
                bool found = false;
                foreach (MarkDownsFolderInfo info in MarkDownsFolderInfoList)
                {
                    if (info.ID == folder.ID)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    MarkDownsFolderInfoList.Add(folder);
                }
            }
        }
    }
}
