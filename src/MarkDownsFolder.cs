/*
 * Keeps one Markdown notes folder's in-memory note list (_markDownsStore) in step with its
 * directory on disk. LoadMarkDownsFolder reads the XML list file into the store,
 * RefreshMarkDownsFolder rebuilds the store from the content files actually present, and
 * SaveMarkDownsFolder writes the store back to the list file. CreateNewMarkDown,
 * DeleteSeletedMarkDowns and AddNewMarkDowns change only the store and the files, so the list file
 * lags until a save. Copy and move edit the list files directly and bypass both folders' stores. A
 * note's files are always found by its Id under this folder's path.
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
    /// 存储和管理用户MarkDown笔记文件夹下的笔记
    /// 每个用户MarkDown笔记文件夹对应一个此类的对象
    /// The folder's directory holds its list file (the notes' title, tags, flags and dates),
    /// each note's text as &lt;Id&gt;.markdown and its images in &lt;Id&gt;\Images\.
    /// </summary>
    public class MarkDownsFolder
    {
        /// <summary>
        /// Joined to the folder path by ListFile; ReadList and WriteList treat it as an XML
        /// serialized List&lt;MarkDownInfo&gt;.
        /// </summary>
        private const string MarkDownsListFileName = "MarkDowns Folder.xml";

        /// <summary>
        /// Copied from the info object once, in the constructor; every file path of this folder is
        /// built from it, so a later change to _MarkDownsFolderInfo._FolderPath does not move the
        /// folder.
        /// </summary>
        public string _MarkDownsFolderPath = "";
        /// <summary>
        /// The in-memory notes, cleared and refilled by Load and Refresh and handed back to callers
        /// through the ref parameter of the delete methods.
        /// </summary>
        public MarkDownsStore _markDownsStore = new MarkDownsStore();

        public MarkDownsFolderInfo _MarkDownsFolderInfo;
        public MarkDownsFolderNode _MarkDownsFolderNode;
        public AllMarkDownsFoldersInfo _AllMarkDownsFoldersInfo;
        public AllMarkDownsFoldersNode _AllMarkDownsFoldersNode;

        private int _markdownscount = 0;
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is unchanged;
        /// it is set after Load, Refresh, create and delete change the store's size.
        /// </summary>
        public int _MarkDownsCount
        {
            get { return _markdownscount; }
            set
            {
                _markdownscount = value;
                OnPropertyChanged("MarkDownsCount");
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
        /// Sets the tree node's back-reference to this folder, so node must not be null. No files
        /// are read here; LoadMarkDownsFolder or RefreshMarkDownsFolder fills the store.
        /// </summary>
        public MarkDownsFolder(MarkDownsFolderInfo info, MarkDownsFolderNode node, AllMarkDownsFoldersInfo allMarkDownsFoldersInfo, AllMarkDownsFoldersNode allMarkDownsFoldersNode)
        {
            _MarkDownsFolderInfo = info;
            _MarkDownsFolderPath = _MarkDownsFolderInfo._FolderPath;

            _MarkDownsFolderNode = node;
            _MarkDownsFolderNode._MarkDownsFolder = this;
            _AllMarkDownsFoldersInfo = allMarkDownsFoldersInfo;
            _AllMarkDownsFoldersNode = allMarkDownsFoldersNode;
        }

        private string ListFile
        {
            get { return Path.Combine(_MarkDownsFolderPath, MarkDownsListFileName); }
        }

        /// <summary>
        /// Folder path, then Id plus Constants.MarkDownFileExtension; note must not be null since
        /// its Id is read.
        /// </summary>
        private string ContentFile(MarkDownInfo note)
        {
            return Path.Combine(_MarkDownsFolderPath, note.Id + Constants.MarkDownFileExtension);
        }

        /// <summary>
        /// A missing file yields an empty list rather than an error, so a folder that was never
        /// saved can still be read; malformed XML makes Deserialize throw
        /// InvalidOperationException.
        /// </summary>
        private static List<MarkDownInfo> ReadList(string file)
        {
            if (!File.Exists(file))
            {
                return new List<MarkDownInfo>();
            }
            XmlSerializer xs = new XmlSerializer(typeof(List<MarkDownInfo>));
            using (StreamReader sr = File.OpenText(file))
            {
                return (List<MarkDownInfo>)xs.Deserialize(sr);
            }
        }

        /// <summary>
        /// File.CreateText creates or truncates the file, so the list is replaced rather than
        /// appended, and the directory must already exist. The notes are copied into a List because
        /// the serializer was built for that exact type.
        /// </summary>
        private static void WriteList(string file, IEnumerable<MarkDownInfo> notes)
        {
            XmlSerializer xs = new XmlSerializer(typeof(List<MarkDownInfo>));
            using (StreamWriter sw = File.CreateText(file))
            {
                xs.Serialize(sw, new List<MarkDownInfo>(notes));
            }
        }

        /// <summary>
        /// 加载MarkDown笔记文件夹：从列表文件读取笔记信息
        /// </summary>
        public void LoadMarkDownsFolder()
        {
            // When the list file is missing it is first written from the current store, so the
            // read below has a file; the store is then cleared and refilled from disk, which drops
            // any unsaved in-memory changes.
            if (!File.Exists(ListFile))
            {
                SaveMarkDownsFolder();
            }
            _markDownsStore.MarkDowns.Clear();
            foreach (MarkDownInfo note in ReadList(ListFile))
            {
                // Whatever folder name was stored in the file is overwritten with the current
                // folder info's name.
                note.FolderName = _MarkDownsFolderInfo._FolderName;
                _markDownsStore.MarkDowns.Add(note);
            }
            _MarkDownsCount = _markDownsStore.MarkDowns.Count;
        }

        /// <summary>
        /// 刷新MarkDown笔记文件夹：每个笔记文件对应一个笔记，笔记信息取自内存，其次取自列表文件
        /// </summary>
        public void RefreshMarkDownsFolder()
        {
            // GetFiles below needs the folder to exist; CreateDirectory does nothing when it
            // already does.
            Directory.CreateDirectory(_MarkDownsFolderPath);
            List<MarkDownInfo> saved = ReadList(ListFile);
            List<MarkDownInfo> notes = new List<MarkDownInfo>();
            // Content files decide which notes exist. For example, with a.markdown known only to
            // the list file and b.markdown known to neither, the result holds the list's entry for
            // a and a new entry for b dated by b's last write time, while a store entry with no
            // file is dropped. Order follows Directory.GetFiles, not the previous store order.
            foreach (string file in Directory.GetFiles(_MarkDownsFolderPath, "*" + Constants.MarkDownFileExtension))
            {
                string id = Path.GetFileNameWithoutExtension(file);
                MarkDownInfo note = FindById(_markDownsStore.MarkDowns, id) ?? FindById(saved, id);
                if (note == null)
                {
                    note = new MarkDownInfo() { Id = id, Date = File.GetLastWriteTime(file) };
                }
                note.FolderName = _MarkDownsFolderInfo._FolderName;
                notes.Add(note);
            }
            // The store is cleared only after the scan, because FindById above still reads its old
            // contents.
            _markDownsStore.MarkDowns.Clear();
            foreach (MarkDownInfo note in notes)
            {
                _markDownsStore.MarkDowns.Add(note);
            }
            _MarkDownsCount = _markDownsStore.MarkDowns.Count;
            SaveMarkDownsFolder();
        }

        /// <summary>
        /// Linear search returning the first note with a matching Id, or null; combined with ?? so
        /// the store is tried before the saved list.
        /// </summary>
        private static MarkDownInfo FindById(IEnumerable<MarkDownInfo> notes, string id)
        {
            foreach (MarkDownInfo note in notes)
            {
                if (note.Id == id)
                {
                    return note;
                }
            }
            return null;
        }

        /// <summary>
        /// 保存MarkDown笔记文件夹的笔记信息到列表文件
        /// </summary>
        public void SaveMarkDownsFolder()
        {
            // CreateText in WriteList fails with DirectoryNotFoundException when the folder is
            // missing, hence this step.
            Directory.CreateDirectory(_MarkDownsFolderPath);
            WriteList(ListFile, _markDownsStore.MarkDowns);
        }

        /// <summary>
        /// The note with this Id becomes the given object; a note of another folder changes
        /// nothing.
        /// </summary>
        public void RebuildMarkDownsStore(MarkDownInfo note)
        {
            // Matching is by Id, so the replacing object need not be the same instance as the one
            // in the store.
            int index = GetMarkDownInfoIndex(note);
            if (index >= 0)
            {
                _markDownsStore.MarkDowns[index] = note;
            }
        }

        /// <summary>
        /// The new note goes only into the store; no content file or list entry exists until
        /// SaveMarkDownContent and SaveMarkDownsFolder are called.
        /// </summary>
        public MarkDownInfo CreateNewMarkDown()
        {
            MarkDownInfo note = new MarkDownInfo();
            note.NewMarkDownInfo();
            note.FolderName = _MarkDownsFolderInfo._FolderName;
            _markDownsStore.MarkDowns.Add(note);
            _MarkDownsCount = _markDownsStore.MarkDowns.Count;
            return note;
        }

        public void SaveMarkDownContent(MarkDownInfo note, string text)
        {
            if (note == null)
            {
                return;
            }
            Directory.CreateDirectory(_MarkDownsFolderPath);
            // Replaces the whole file; Encoding.UTF8 writes a byte order mark, which
            // File.ReadAllText in OpenMarkDownBodyText recognizes.
            File.WriteAllText(ContentFile(note), text, Encoding.UTF8);
        }

        /// <summary>
        /// The note's Markdown text ("" for none), with its file folder and its image folder.
        /// </summary>
        public string OpenMarkDownContent(ref MarkDownInfo note, ref string filesFolderPath, ref string imageFolderPath)
        {
            // On null the ref paths keep the caller's values. The paths are only computed, not
            // created, so they may name folders that do not exist.
            if (note == null)
            {
                return "";
            }
            filesFolderPath = Path.Combine(_MarkDownsFolderPath, note.Id);
            imageFolderPath = Path.Combine(filesFolderPath, Constants.MarkDownImageFolderName);
            return OpenMarkDownBodyText(note);
        }

        /// <summary>
        /// The note's Markdown text; "" when it has none.
        /// </summary>
        public string OpenMarkDownBodyText(MarkDownInfo note)
        {
            // note must not be null, since ContentFile reads its Id.
            return File.Exists(ContentFile(note)) ? File.ReadAllText(ContentFile(note)) : "";
        }

        /// <summary>
        /// 清空MarkDown笔记文件夹：删除所有笔记
        /// </summary>
        public void ClearFolder(ref MarkDownsStore store)
        {
            // A copy is passed because the delete loop removes entries from the store while
            // walking the list it was given. The save afterwards is needed since the delete method
            // does not write the list file.
            DeleteSeletedMarkDowns(new List<MarkDownInfo>(_markDownsStore.MarkDowns), ref store);
            SaveMarkDownsFolder();
        }

        /// <summary>
        /// 删除选中的笔记和它们的文件
        /// </summary>
        public void DeleteSeletedMarkDowns(List<MarkDownInfo> notes, ref MarkDownsStore store)
        {
            // Files are deleted whether or not the note is in the store; File.Delete raises no
            // error for a missing file.
            foreach (MarkDownInfo note in notes)
            {
                int index = GetMarkDownInfoIndex(note);
                if (index >= 0)
                {
                    _markDownsStore.MarkDowns.RemoveAt(index);
                }
                File.Delete(ContentFile(note));
                FileSystem.DeleteFolder(Path.Combine(_MarkDownsFolderPath, note.Id));
            }
            _MarkDownsCount = _markDownsStore.MarkDowns.Count;
            // store receives this folder's own store object, not a copy. The list file is not
            // written here.
            store = _markDownsStore;
        }

        public int GetMarkDownInfoIndex(MarkDownInfo note)
        {
            // Returns the first index whose Id equals note.Id, or -1; a null note throws.
            for (int i = 0; i < _markDownsStore.MarkDowns.Count; i++)
            {
                if (_markDownsStore.MarkDowns[i].Id == note.Id)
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
        public MarkDownInfo MoveMarkDownToTargetMarkDownsFolder(MarkDownInfo note, MarkDownsFolder target)
        {
            // The copy runs first, so if it throws, the source files and list entry stay in place.
            // The source entry is removed by rewriting the list file from disk, so this folder's
            // store keeps the note until it is refreshed or reloaded.
            MarkDownInfo moved = CopyMarkDownToTargetMarkDownsFolder(note, target);
            File.Delete(ContentFile(note));
            FileSystem.DeleteFolder(Path.Combine(_MarkDownsFolderPath, note.Id));
            List<MarkDownInfo> notes = ReadList(ListFile);
            notes.RemoveAll(n => n.Id == note.Id);
            WriteList(ListFile, notes);
            return moved;
        }

        /// <summary>
        /// Runs on a worker thread: copies the note's files to the target folder and adds its
        /// information to the target's list file. The caller refreshes the target afterwards.
        /// </summary>
        public MarkDownInfo CopyMarkDownToTargetMarkDownsFolder(MarkDownInfo note, MarkDownsFolder target)
        {
            // The content file and the note's own folder are each copied only if present;
            // File.Copy with true overwrites a same-named file in the target.
            Directory.CreateDirectory(target._MarkDownsFolderPath);
            if (File.Exists(ContentFile(note)))
            {
                File.Copy(ContentFile(note), target.ContentFile(note), true);
            }
            if (Directory.Exists(Path.Combine(_MarkDownsFolderPath, note.Id)))
            {
                FileSystem.CopyFolderTo(Path.Combine(_MarkDownsFolderPath, note.Id), Path.Combine(target._MarkDownsFolderPath, note.Id));
            }
            // The target's list is read from disk and any entry with the same Id removed before
            // the clone is appended, so repeating the copy leaves one entry; the target's store is
            // not touched.
            MarkDownInfo copy = note.Clone(note);
            copy.FolderName = target._MarkDownsFolderInfo._FolderName;
            List<MarkDownInfo> notes = ReadList(target.ListFile);
            notes.RemoveAll(n => n.Id == note.Id);
            notes.Add(copy);
            WriteList(target.ListFile, notes);
            return copy;
        }

        /// <summary>
        /// Copies (or moves) the notes' files from the folder oldFolderName of the notes root into
        /// this folder and adds the notes; a note whose files fail is left out. The caller saves.
        /// </summary>
        public void AddNewMarkDowns(SortableBindingList<MarkDownInfo> notes, string oldFolderName, bool move = false)
        {
            // Source paths are built under MainWindow._MarkDownsFolder, and the note keeps its Id,
            // so its files get the same names here as they had there.
            string oldFolderPath = Path.Combine(MainWindow._MarkDownsFolder, oldFolderName);
            foreach (MarkDownInfo note in notes)
            {
                try
                {
                    // A missing source content file makes Move or Copy throw, and the catch then
                    // skips the note. The note's folder is copied only after the content file, and
                    // in move mode the source folder is deleted only after its copy.
                    string oldContent = Path.Combine(oldFolderPath, note.Id + Constants.MarkDownFileExtension);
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
                        FileSystem.CopyFolderTo(oldFiles, Path.Combine(_MarkDownsFolderPath, note.Id));
                        if (move)
                        {
                            FileSystem.DeleteFolder(oldFiles);
                        }
                    }
                    // A note whose Id is already in the store gets its FolderName updated but is
                    // not added a second time.
                    note.FolderName = _MarkDownsFolderInfo._FolderName;
                    if (GetMarkDownInfoIndex(note) < 0)
                    {
                        _markDownsStore.MarkDowns.Add(note);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
