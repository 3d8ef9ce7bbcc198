/*
 * Keeps one shared instance, built on the first GetInstance call, whose constructor copies
 * MainWindow._NotesFolder into _notesInfoFolderPath at that moment. The other fields, for folder
 * info, tree node, folder list and current folder, are static and shared by every caller.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows.Threading;
using System.Windows;



namespace SelteRex.DesktopClient.WPF
{
    public class AllNotesFacade
    {

        private AllNotesFacade()
        {

            _notesInfoFolderPath = MainWindow._NotesFolder;

        }

        public static AllNotesFacade GetInstance()
        {
            if (_notesFacade == null)
            {
                _notesFacade = new AllNotesFacade();
            }
            return _notesFacade;
        }

        public static string _notesInfoFolderPath = "";

        public static AllNotesFoldersInfo _allNotesFoldersInfo = null;

        public static AllNotesFoldersNode _allNotesFolderNode = null;

        public static List<NotesFolder> _listNotesFolder = new List<NotesFolder>();

        public static AllNotesFacade _notesFacade = null;

        public static NotesFolder _currentNoteFolder = null;

        public static string _NoteRootFolderPath = "";
    }
}
