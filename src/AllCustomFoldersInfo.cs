/*
 * Keeps a list of custom folder records and stores the whole list as XML in one file. Load returns
 * null while MainWindow._MainWindow is null. It creates and saves an empty list when the file is
 * missing, and otherwise deserializes the file. The two add methods append a folder only when no
 * entry with the same ID is already in the list. Save and Load report errors in a message box
 * instead of throwing them.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Windows;
using System.Collections.Generic;

namespace SelteRex.DesktopClient.WPF
{
    public class AllCustomFoldersInfo
    {
        public AllCustomFoldersInfo()
        {
        }
        private List<CustomFolderInfo> _customfolderinfolist = new List<CustomFolderInfo>();
        public List<CustomFolderInfo> CustomFolderInfoList
        {
            get
            {
                // The getter rebuilds the list when a caller has set it to null, so reading the
                // property never yields null.
                if (this._customfolderinfolist == null)
                {
                    this._customfolderinfolist = new List<CustomFolderInfo>();
                }
                return this._customfolderinfolist;
            }
            set { this._customfolderinfolist = value; }
        }

        public static void Save(string file, AllCustomFoldersInfo c)
        {
            try
            {
                // The list is serialized before the old file is deleted, so that a failure keeps it.
                XmlSerializer xsSerialize = new XmlSerializer(c.GetType());
                MemoryStream memory = new MemoryStream();
                xsSerialize.Serialize(memory, c);

                if (File.Exists(file))
                {
                    File.Delete(file);
                }
                File.WriteAllBytes(file, memory.ToArray());


            }
            catch (Exception ex)
            {
                // The error is only shown and Save returns normally, so callers cannot tell that
                // the file was not written.
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }


        public static AllCustomFoldersInfo Load(string file)
        {
            // Callers must handle a null result here, which is distinct from an empty list.
            if (MainWindow._MainWindow == null)
            {
                return null;
            }

            if (!File.Exists(file))
            {
                AllCustomFoldersInfo a = new AllCustomFoldersInfo();
                Save(file, a);
                return a;
            }

            XmlSerializer xsSerialize =
                new XmlSerializer(typeof(AllCustomFoldersInfo));
            StreamReader sw = File.OpenText(file);
            AllCustomFoldersInfo c = new AllCustomFoldersInfo();
            c._customfolderinfolist.Clear();
            try
            {
                // If this throws, c remains the empty instance built above, so an unreadable file
                // loads as a list with no folders.
                c = (AllCustomFoldersInfo)xsSerialize.Deserialize(sw);
            }
            catch (Exception ex)
            {
                // The file that does not read is kept as <file>.bak before a save writes over it.
                File.Copy(file, file + ".bak", true);
                System.Windows.Forms.MessageBox.Show(ex.Message + "\n" + file + ".bak");
            }
            sw.Close();
            return c;
        }

        public Guid AddNewCustomFolderInfo(CustomFolderInfo ai)
        {
            if (this.CustomFolderInfoList == null)
            {
                this.CustomFolderInfoList = new List<CustomFolderInfo>();
            }
            // Any ID the caller set is overwritten, and the returned value is this new GUID, which
            // the scan below compares against.
            ai.ID = System.Guid.NewGuid();
            bool isFind = false;
            foreach (CustomFolderInfo s in this.CustomFolderInfoList)
            {
                if (s.ID == ai.ID)
                {
                    isFind = true; break;
                }
            }
            if (isFind == false)
            {
                this.CustomFolderInfoList.Add(ai);
            }
            return ai.ID;
        }

        public void AddNewCustomFoldersInfo(List<CustomFolderInfo> customfolderlist)
        {
            if (this.CustomFolderInfoList == null)
            {
                this.CustomFolderInfoList = new List<CustomFolderInfo>();
            }
            // Each item is checked against the list as it grows, so an ID repeated inside
            // customfolderlist is added only once; a null argument throws in the foreach.
            foreach (CustomFolderInfo item in customfolderlist)
            {
                bool isFind = false;
                foreach (CustomFolderInfo s in this.CustomFolderInfoList)
                {
                    if (s.ID == item.ID)
                    {
                        isFind = true; break;
                    }
                }
                if (isFind == false)
                {
                    // The folder keeps its own ID.
                    this.CustomFolderInfoList.Add(item);
                }

            }

        }
    }
}
