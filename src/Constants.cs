/*
 * Holds the fixed strings and numbers that the desktop client shares: mail folder names, tree view
 * icon paths, the folder, node and extension names for notes and MarkDown notes, failure limits
 * and two HTML snippets. Every member is a const, so its value is compiled into each place that
 * uses it, and code in another assembly must be rebuilt to see a change.
 */
using System.Windows.Forms;
using ActiveUp.Net.Mail;

namespace SelteRex.DesktopClient.WPF
{
    public class Constants
    {
        public const string Piracy = "Piracy";
        public const string MessageBoxTitle = "SelteRex Desktop Client";

        /// <summary>
        /// Mail folder names. Inbox alone is in capitals. ArquiveFolders is spelled as it stands,
        /// and any change to a value changes the name that is matched or shown.
        /// </summary>
        public const string Inbox = "INBOX";
        public const string Messages = "Messages";
        public const string Read = "Read";
        public const string SentItems = "Sent";
        public const string Unread = "Unread";
        public const string DeletedItems = "Trash";
        public const string Drafts = "Drafts";
        public const string JunkEmail = "Junk";
        public const string Outbox = "Outbox";
        public const string SyncFailures = "Sync Failures";
        public const string SearchFolders = "Search Folders";
        public const string RootFolder = "Root Folder";
        public const string ArquiveFolders = "Arquive Folders";
        public const string Empty = "Empty";
        public const string MailHome = "Mail Home";
        /// <summary>
        /// In each account's folder: the ids of the messages received from the server, one a line.
        /// </summary>
        public const string TakenIdsFileName = "Taken Ids.txt";


        /// <summary>
        /// This is the icon folder as a path with forward slashes and a slash at each end, so a
        /// file name can be added straight onto it. TreeViewIconsPath below is the same folder with
        /// a backslash and no end slashes.
        /// </summary>
        public const string TreeViewIconsPathStr = "/Resources/TreeViewIcons/";

        /// <summary>
        /// Display text for the custom folders node. CustomFolders and AllCustomFoldersStr below
        /// are its plain names.
        /// </summary>
        public const string CustomFoldersText = "所有用户自定义目录";

        public const string CustomFolders = "Custom Folders";

        public const string AllCustomFoldersStr = "All_Custom_Folders";

        /// <summary>
        /// CustomFolderStr and _CustomFolder hold the same prefix, so changing only one of them
        /// makes them differ.
        /// </summary>
        public const string CustomFolderStr = "__Custom_Folder_";
        public const string _CustomFolder = "__Custom_Folder_";

        public const string None = "None";
        public const string Reply = "Reply";
        public const string Forward = "Forward";
        public const string TreeViewIconsPath = "Resources\\TreeViewIcons";


        // notes
        public const string NotesFolderDir = "Notes";
        /// <summary>
        /// The notes group and the MarkDown group mirror each other: the Text values are shown to
        /// the user and the Name values name tree nodes. Every image folder name here is "Images",
        /// which is also the literal folder FileIcon uses for video thumbnails.
        /// </summary>
        public const string NoteRootFolderText = "笔记根文件夹";
        public const string NoteRootFolderName = "NotesRootFolder";
        public const string NoteRootTagNodeText = "标签";
        public const string NoteRootTagNodeName = "NotesRootTag";
        public const string NoteTagNodeName = "NoteTag";
        public const string NotesSubFolderName = "NotesSubFolder";
        public const string NoteImageFolderName = "Images";
        public const string ImageFolderName = "Images";
        public const string NoteFileExtension = ".note";
        public const string MarkDownsFolderDir = "MarkDowns";
        public const string MarkDownRootFolderText = "MarkDown笔记根文件夹";
        public const string MarkDownRootFolderName = "MarkDownsRootFolder";
        public const string MarkDownRootTagNodeText = "标签";
        public const string MarkDownRootTagNodeName = "MarkDownsRootTag";
        public const string MarkDownTagNodeName = "MarkDownTag";
        public const string MarkDownsSubFolderName = "MarkDownsSubFolder";
        public const string MarkDownImageFolderName = "Images";
        public const string MarkDownFileExtension = ".markdown";


        // overall 
        public const int MaxFailureCount = 9;
        public const int MaxFailureRestartCount = 100;

        /// <summary>
        /// The smallest empty HTML document.
        /// </summary>
        public const string BlankHtml = "<html><body></body></html>";
        public const string CopyRightString = @"<P><FONT size=4></FONT>&nbsp;</P>< P >< FONT size=4></FONT>&nbsp;</P><P><FONT size = 4 ></ FONT > &nbsp;</P><P align = center >< FONT color=#ff0000 size=7>软件使用已过期，请购买正版授权！</FONT></P>";

    }
}
