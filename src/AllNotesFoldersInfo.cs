/*
 * Reads, writes and extends a list of notes-folder records kept in an XML file. The list lives in
 * the static _listNotesFolderInfo, which NotesFolderInfoList reads and writes on every instance,
 * so all instances share one list, including the one Load returns. Load makes and saves an empty
 * file when none exists. Save, and the deserialize step in Load, show errors in a message box
 * rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

namespace SelteRex.DesktopClient.WPF
{
    public class AllNotesFoldersInfo
    {
        /// <summary>
        /// Static, so a list assigned through one instance's NotesFolderInfoList replaces it for
        /// all instances.
        /// </summary>
        public static List<NotesFolderInfo> _listNotesFolderInfo = new List<NotesFolderInfo>();

        public List<NotesFolderInfo> NotesFolderInfoList
        {
            get
            {
                if (_listNotesFolderInfo == null)
                {
                    _listNotesFolderInfo = new List<NotesFolderInfo>();
                }

                return _listNotesFolderInfo;
            }

            set
            {
                _listNotesFolderInfo = value;
            }
        }
        /// <summary>
        /// Errors end in a message box and are not rethrown, so a caller cannot tell a failed save
        /// from a successful one.
        /// </summary>
        public static void Save(string file, AllNotesFoldersInfo n)
        {

            try
            {
                // The list is serialized before the old file is deleted, so that a failure keeps
                // the previous list.
                XmlSerializer xmlserializer = new XmlSerializer(n.GetType());
                MemoryStream memory = new MemoryStream();
                xmlserializer.Serialize(memory, n);

                if (File.Exists(file))
                {
                    File.Delete(file);
                }
                File.WriteAllBytes(file, memory.ToArray());
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        public static AllNotesFoldersInfo Load(string file)
        {
            // Returns null without touching the file while no main window exists.
            if (MainWindow._MainWindow == null)
            {
                return null;
            }
            // A missing file is created at once with an empty list, so the next Load finds it.
            if (!File.Exists(file))
            {
                AllNotesFoldersInfo an = new AllNotesFoldersInfo();

                Save(file, an);

                return an;
            }

            XmlSerializer xmlserializer = new XmlSerializer(typeof(AllNotesFoldersInfo));

            StreamReader streamReader = File.OpenText(file);

            AllNotesFoldersInfo newnotesfolder = new AllNotesFoldersInfo();
            // Empties the shared static list before reading, which also empties the list seen
            // through any earlier instance.
            newnotesfolder.NotesFolderInfoList.Clear();
            try
            {
                // A malformed file gives an instance with an empty list, and is kept as .bak.
                newnotesfolder = (AllNotesFoldersInfo)xmlserializer.Deserialize(streamReader);
            }
            catch (Exception ex)
            {
                // The file that does not read is kept as <file>.bak before a save writes over it.
                File.Copy(file, file + ".bak", true);
                System.Windows.Forms.MessageBox.Show(ex.Message + "\n" + file + ".bak");
            }
            streamReader.Close();

            return newnotesfolder;
        }

        /// <summary>
        /// Overwrites any ID the caller set on ni with a new Guid, then checks the stored list for
        /// that ID and adds ni when none matches; the new ID is returned either way.
        /// </summary>
        public Guid AddNewNotesFolderInfo(NotesFolderInfo ni)
        {
            if (NotesFolderInfoList == null)
            {
                NotesFolderInfoList = new List<NotesFolderInfo>();
            }

            ni.ID = Guid.NewGuid();

            bool blrepeat = false;

            foreach (NotesFolderInfo notesfolderinfo in NotesFolderInfoList)
            {
                if (notesfolderinfo.ID == ni.ID)
                {
                    blrepeat = true;
                    break;
                }
            }
            if (blrepeat == false)
            {
                NotesFolderInfoList.Add(ni);
            }
            return ni.ID;
        }

        /// <summary>
        /// Skips items whose ID is already stored; each added item keeps its ID.
        /// </summary>
        public void AddNewNotesFoldersInfo(List<NotesFolderInfo> Notesfolderlist)
        {
            if (NotesFolderInfoList == null)
            {
                NotesFolderInfoList = new List<NotesFolderInfo>();
            }
            // Items added earlier in this same loop are already in NotesFolderInfoList, so of two
            // input items sharing an ID only the first is added.
            foreach (NotesFolderInfo ni in Notesfolderlist)
            {
                bool blrepeat = false;

                foreach (NotesFolderInfo notesinfo in NotesFolderInfoList)
                {
                    if (notesinfo.ID == ni.ID)
                    {
                        blrepeat = true;
                        break;
                    }
                }
                if (blrepeat == false)
                {
                    NotesFolderInfoList.Add(ni);
                }
            }
        }  
    }
}
