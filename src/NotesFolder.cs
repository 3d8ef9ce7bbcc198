/*
 * Keeps one notes folder's in-memory note list (_noteStore) in step with its directory on disk,
 * where each note's content is stored as HTML. LoadNotesFolder reads the XML list file into the
 * store, RefreshNotesFolder rebuilds the store from the content files actually present, and
 * SaveNotesFolder writes the store back. CreateNewNote, DeleteSeletedNotes and AddNewNotes change
 * only the store and the files, so the list file lags until a save. Copy and move edit the list
 * files directly and bypass both folders' stores.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// 存储和管理用户笔记文件夹下的笔记
    /// 每个用户笔记文件夹对应一个此类的对象
    /// The folder's directory holds its list file (the notes' title, tags, flags and dates),
    /// each note's content as &lt;Id&gt;.note, its attachments in &lt;Id&gt;\ and its images in
    /// &lt;Id&gt;\Images\.
    /// </summary>
    public class NotesFolder
    {
        /// <summary>
        /// Joined to the folder path by ListFile; ReadList and WriteList treat it as an XML
        /// serialized List&lt;NoteInfo&gt;.
        /// </summary>
        private const string NotesListFileName = "Notes Folder.xml";

        /// <summary>
        /// Copied from the info object once, in the constructor; all file paths of this folder are
        /// built from it, so later changes to _NotesFolderInfo._FolderPath do not move the folder.
        /// </summary>
        public string _NotesFolderPath = "";
        /// <summary>
        /// The in-memory notes, cleared and refilled by Load and Refresh and handed back to callers
        /// through the ref parameter of the delete methods.
        /// </summary>
        public NotesStore _noteStore = new NotesStore();

        public NotesFolderInfo _NotesFolderInfo;
        public NotesFolderNode _NotesFolderNode;
        public AllNotesFoldersInfo _AllNotesFoldersInfo;
        public AllNotesFoldersNode _AllNotesFoldersNode;

        private int _notescount = 0;
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public int _NotesCount
        {
            get { return _notescount; }
            set
            {
                _notescount = value;
                OnPropertyChanged("NotesCount");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        /// <summary>
        /// Sets the tree node's back-reference to this folder, so node must not be null; no files
        /// are read until Load or Refresh.
        /// </summary>
        public NotesFolder(NotesFolderInfo info, NotesFolderNode node, AllNotesFoldersInfo allNotesFoldersInfo, AllNotesFoldersNode allNotesFoldersNode)
        {
            _NotesFolderInfo = info;
            _NotesFolderPath = _NotesFolderInfo._FolderPath;

            _NotesFolderNode = node;
            _NotesFolderNode._NotesFolder = this;
            _AllNotesFoldersInfo = allNotesFoldersInfo;
            _AllNotesFoldersNode = allNotesFoldersNode;
        }

        private string ListFile
        {
            get { return Path.Combine(_NotesFolderPath, NotesListFileName); }
        }

        /// <summary>
        /// Folder path, then Id plus Constants.NoteFileExtension; note must not be null.
        /// </summary>
        private string ContentFile(NoteInfo note)
        {
            return Path.Combine(_NotesFolderPath, note.Id + Constants.NoteFileExtension);
        }

        /// <summary>
        /// A missing file yields an empty list, so a never-saved folder reads as empty; malformed
        /// XML makes Deserialize throw InvalidOperationException.
        /// </summary>
        private static List<NoteInfo> ReadList(string file)
        {
            if (!File.Exists(file))
            {
                return new List<NoteInfo>();
            }
            XmlSerializer xs = new XmlSerializer(typeof(List<NoteInfo>));
            using (StreamReader sr = File.OpenText(file))
            {
                return (List<NoteInfo>)xs.Deserialize(sr);
            }
        }

        /// <summary>
        /// File.CreateText creates or truncates the file, so the list is replaced, and the
        /// directory must already exist.
        /// </summary>
        private static void WriteList(string file, IEnumerable<NoteInfo> notes)
        {
            XmlSerializer xs = new XmlSerializer(typeof(List<NoteInfo>));
            using (StreamWriter sw = File.CreateText(file))
            {
                xs.Serialize(sw, new List<NoteInfo>(notes));
            }
        }

        /// <summary>
        /// 加载笔记文件夹：从列表文件读取笔记信息
        /// </summary>
        public void LoadNotesFolder()
        {
            // A missing list file is first written from the current store so the read below
            // succeeds; the store is then refilled from disk, dropping unsaved in-memory changes.
            if (!File.Exists(ListFile))
            {
                SaveNotesFolder();
            }
            _noteStore.Notes.Clear();
            foreach (NoteInfo note in ReadList(ListFile))
            {
                // The folder name from the file is overwritten with the current folder info's
                // name.
                note.FolderName = _NotesFolderInfo._FolderName;
                _noteStore.Notes.Add(note);
            }
            _NotesCount = _noteStore.Notes.Count;
        }

        /// <summary>
        /// 刷新笔记文件夹：每个笔记文件对应一个笔记，笔记信息取自内存，其次取自列表文件
        /// </summary>
        public void RefreshNotesFolder()
        {
            // GetFiles below needs the folder to exist.
            Directory.CreateDirectory(_NotesFolderPath);
            List<NoteInfo> saved = ReadList(ListFile);
            List<NoteInfo> notes = new List<NoteInfo>();
            // Content files decide which notes exist. For example, with x.note known only to the
            // list file and y.note known to neither, the result holds the list's entry for x and a
            // new entry for y dated by its last write time, while a store entry without a file is
            // dropped.
            foreach (string file in Directory.GetFiles(_NotesFolderPath, "*" + Constants.NoteFileExtension))
            {
                string id = Path.GetFileNameWithoutExtension(file);
                NoteInfo note = FindById(_noteStore.Notes, id) ?? FindById(saved, id);
                if (note == null)
                {
                    note = new NoteInfo() { Id = id, Date = File.GetLastWriteTime(file) };
                }
                note.FolderName = _NotesFolderInfo._FolderName;
                notes.Add(note);
            }
            // Cleared only after the scan, because FindById above still reads the old store.
            _noteStore.Notes.Clear();
            foreach (NoteInfo note in notes)
            {
                _noteStore.Notes.Add(note);
            }
            _NotesCount = _noteStore.Notes.Count;
            SaveNotesFolder();
        }

        /// <summary>
        /// Linear search for the first note with this Id, or null; used with ?? so the store wins
        /// over the saved list.
        /// </summary>
        private static NoteInfo FindById(IEnumerable<NoteInfo> notes, string id)
        {
            foreach (NoteInfo note in notes)
            {
                if (note.Id == id)
                {
                    return note;
                }
            }
            return null;
        }

        /// <summary>
        /// 保存笔记文件夹的笔记信息到列表文件
        /// </summary>
        public void SaveNotesFolder()
        {
            // WriteList's CreateText fails when the folder is missing, hence this step.
            Directory.CreateDirectory(_NotesFolderPath);
            WriteList(ListFile, _noteStore.Notes);
        }

        /// <summary>
        /// The note with this Id becomes the given object; a note of another folder changes
        /// nothing.
        /// </summary>
        public void RebuildNotesStore(NoteInfo note)
        {
            // Matching is by Id, so the replacing object need not be the same instance.
            int index = GetNoteInfoIndex(note);
            if (index >= 0)
            {
                _noteStore.Notes[index] = note;
            }
        }

        /// <summary>
        /// The note exists only in the store until SaveNoteContent and SaveNotesFolder write its
        /// content file and list entry.
        /// </summary>
        public NoteInfo CreateNewNote()
        {
            NoteInfo note = new NoteInfo();
            note.NewNoteInfo();
            note.FolderName = _NotesFolderInfo._FolderName;
            _noteStore.Notes.Add(note);
            _NotesCount = _noteStore.Notes.Count;
            return note;
        }

        public void SaveNoteContent(NoteInfo note, string html)
        {
            if (note == null)
            {
                return;
            }
            Directory.CreateDirectory(_NotesFolderPath);
            // Replaces the whole file, with a UTF-8 byte order mark that File.ReadAllText
            // recognizes on reading.
            File.WriteAllText(ContentFile(note), html, Encoding.UTF8);
        }

        /// <summary>
        /// The note's HTML, with its attachment folder, its image folder and its images.
        /// </summary>
        public string OpenNoteContent(ref NoteInfo note, ref List<string> images, ref string filesFolderPath, ref string imageFolderPath)
        {
            if (note == null)
            {
                // On null every ref argument keeps the caller's value.
                return Constants.BlankHtml;
            }
            filesFolderPath = Path.Combine(_NotesFolderPath, note.Id);
            imageFolderPath = Path.Combine(filesFolderPath, Constants.NoteImageFolderName);
            // Holds the paths of every file in the image folder, or an empty list when the folder
            // is missing; a missing content file gives Constants.BlankHtml, as a null note does.
            images = Directory.Exists(imageFolderPath) ? new List<string>(Directory.GetFiles(imageFolderPath)) : new List<string>();
            return File.Exists(ContentFile(note)) ? File.ReadAllText(ContentFile(note)) : Constants.BlankHtml;
        }

        /// <summary>
        /// The note's content without its markup; "" when it has none.
        /// </summary>
        public string OpenNoteBodyText(NoteInfo note)
        {
            if (!File.Exists(ContentFile(note)))
            {
                return "";
            }
            // Only tags are removed, entities stay encoded: "<p>Hi &amp; bye</p>" becomes "Hi
            // &amp; bye". A null note throws in ContentFile.
            return System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(ContentFile(note)), "<[^>]*>", "");
        }

        /// <summary>
        /// 清空笔记文件夹：删除所有笔记
        /// </summary>
        public void ClearFolder(ref NotesStore store)
        {
            // A copy is passed because the delete loop removes entries from the store while
            // walking its input; the delete method does not write the list file, hence the save.
            DeleteSeletedNotes(new List<NoteInfo>(_noteStore.Notes), ref store);
            SaveNotesFolder();
        }

        /// <summary>
        /// 删除选中的笔记和它们的文件
        /// </summary>
        public void DeleteSeletedNotes(List<NoteInfo> notes, ref NotesStore store)
        {
            // Files are deleted whether or not the note is in the store; File.Delete raises no
            // error for a missing file.
            foreach (NoteInfo note in notes)
            {
                int index = GetNoteInfoIndex(note);
                if (index >= 0)
                {
                    _noteStore.Notes.RemoveAt(index);
                }
                File.Delete(ContentFile(note));
                FileSystem.DeleteFolder(Path.Combine(_NotesFolderPath, note.Id));
            }
            _NotesCount = _noteStore.Notes.Count;
            // store receives this folder's own store object; the list file is not written here.
            store = _noteStore;
        }

        public int GetNoteInfoIndex(NoteInfo note)
        {
            // Returns the first index whose Id equals note.Id, or -1; a null note throws.
            for (int i = 0; i < _noteStore.Notes.Count; i++)
            {
                if (_noteStore.Notes[i].Id == note.Id)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Runs on a worker thread: moves the note's files to the target folder and its
        /// information from this folder's list file to the target's. The caller refreshes both
        /// folders afterwards.
        /// </summary>
        public NoteInfo MoveNoteToTargetNotesFolder(NoteInfo note, NotesFolder target)
        {
            // The copy runs first, so if it throws, the source stays intact. The source entry is
            // removed by rewriting the list file from disk, so this folder's store keeps the note
            // until refreshed or reloaded.
            NoteInfo moved = CopyNoteToTargetNotesFolder(note, target);
            File.Delete(ContentFile(note));
            FileSystem.DeleteFolder(Path.Combine(_NotesFolderPath, note.Id));
            List<NoteInfo> notes = ReadList(ListFile);
            notes.RemoveAll(n => n.Id == note.Id);
            WriteList(ListFile, notes);
            return moved;
        }

        /// <summary>
        /// Runs on a worker thread: copies the note's files to the target folder and adds its
        /// information to the target's list file. The caller refreshes the target afterwards.
        /// </summary>
        public NoteInfo CopyNoteToTargetNotesFolder(NoteInfo note, NotesFolder target)
        {
            // The content file and the attachment folder are each copied only if present; existing
            // target files are overwritten.
            Directory.CreateDirectory(target._NotesFolderPath);
            if (File.Exists(ContentFile(note)))
            {
                File.Copy(ContentFile(note), target.ContentFile(note), true);
            }
            if (Directory.Exists(Path.Combine(_NotesFolderPath, note.Id)))
            {
                FileSystem.CopyFolderTo(Path.Combine(_NotesFolderPath, note.Id), Path.Combine(target._NotesFolderPath, note.Id));
            }
            NoteInfo copy = note.Clone(note);
            copy.FolderName = target._NotesFolderInfo._FolderName;
            // Any target entry with the same Id is removed before the clone is appended, so
            // repeated copies leave one entry; the target's store is not touched.
            List<NoteInfo> notes = ReadList(target.ListFile);
            notes.RemoveAll(n => n.Id == note.Id);
            notes.Add(copy);
            WriteList(target.ListFile, notes);
            return copy;
        }

        /// <summary>
        /// Copies (or moves) the notes' files from the folder oldFolderName of the notes root into
        /// this folder and adds the notes; a note whose files fail is left out. The caller saves.
        /// </summary>
        public void AddNewNotes(SortableBindingList<NoteInfo> notes, string oldFolderName, bool move = false)
        {
            // Source paths are built under MainWindow._NotesFolder, and the note keeps its Id, so
            // its files get the same names here.
            string oldFolderPath = Path.Combine(MainWindow._NotesFolder, oldFolderName);
            foreach (NoteInfo note in notes)
            {
                try
                {
                    // A missing source content file makes Move or Copy throw and the catch skips
                    // the note; in move mode the source folder is deleted only after it was
                    // copied.
                    string oldContent = Path.Combine(oldFolderPath, note.Id + Constants.NoteFileExtension);
                    string oldFiles = Path.Combine(oldFolderPath, note.Id);
                    if (move)
                    {
                        File.Move(oldContent, ContentFile(note), true);
                    }
                    else
                    {
                        File.Copy(oldContent, ContentFile(note), true);
                    }
                    if (Directory.Exists(oldFiles))
                    {
                        FileSystem.CopyFolderTo(oldFiles, Path.Combine(_NotesFolderPath, note.Id));
                        if (move)
                        {
                            FileSystem.DeleteFolder(oldFiles);
                        }
                    }
                    // A note whose Id is already in the store gets its FolderName updated but is
                    // not added twice.
                    note.FolderName = _NotesFolderInfo._FolderName;
                    if (GetNoteInfoIndex(note) < 0)
                    {
                        _noteStore.Notes.Add(note);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
