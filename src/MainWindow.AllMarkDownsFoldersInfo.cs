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
                // The old file is removed first, so if serialization then fails, the settings file
                // is gone and only a message box reports the error.
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
                XmlSerializer writer = new XmlSerializer(n.GetType());
                StreamWriter sw = File.CreateText(file);
                writer.Serialize(sw, n);
                sw.Flush();
                sw.Close();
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
                    // A corrupt or unreadable file is ignored and the empty instance is returned
                    // instead, so loading never throws on bad XML.
                    n = (AllMarkDownsFoldersInfo)writer.Deserialize(sr);
                }
                catch (Exception)
                {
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
            // Folders whose ID is already listed are skipped; the rest are added through
            // AddNewMarkDownsFolderInfo, which gives each of them a new ID.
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
                    AddNewMarkDownsFolderInfo(folder);
                }
            }
        }
    }
}
