/*
 * Declares the shared enums this WPF mail client uses to tell mail account protocols, icon keys,
 * message-compose modes, message list kinds and folder-tree node kinds apart. It also declares a
 * plain struct laid out for passing OS version data to native code.
 */
using ActiveUp.Net.Mail;

namespace SelteRex.DesktopClient.WPF
{
    public enum AccountType
    {
        POP3, IMAP
    }

    /// <summary>
    /// With no explicit values, members number from zero in declaration order, so inserting or
    /// reordering names shifts the numbers of every later member wherever they are stored as
    /// integers.
    /// </summary>
    public enum ICON_KEY_ENUM
    {
        Folder,
        WinFolder,
        FolderOpen,
        OutlookToday,
        Inbox,
        Read,
        Unread,
        Sent,
        Drafts,
        Reply,
        Delete,
        Junk,
        Recycle,
        Notes,
        Task,
        Tags,
        Tags_Red
    }

    public enum MailSenderType
    {
        NewMessage,
        Reply,
        ReplyToAll,
        Forward
    }

    public enum MessageListType
    {

        Inbox,
        Unread,
        Read,
        SentItems,
        DeletedItems,
        Drafts,
        JunkEmail,
        Outbox,
        SyncFailure,
        SearchFolders,
        RootFolder,
        ArchiveFolder,
        Empty,
        MailHome,
        Custom
    }

    public enum TREE_NODE_TYPE
    {
        AllMailBoxRoot,
        AllMailBox,
        MailAccount,
        MailBox,
        CustomFolderRoot,
        CustomFolder,
        NoteFolderRoot,
        NoteFolder,
        MarkDownFolderRoot,
        MarkDownFolder,
        TagRoot,
        Tag
    }

    /// <summary>
    /// The field order follows the Win32 OSVERSIONINFO layout, in which the first field carries the
    /// structure's byte size.
    /// </summary>
    public struct OSVersionInfo2
    {
        public int OSVersionInfoSize;
        public int MajorVersion;
        public int MinorVersion;
        public int BuildNumber;
        public int PlatformId;
        /// <summary>
        /// The string is marshaled inline as a fixed 128-character buffer rather than as a pointer,
        /// which keeps the structure's size constant. Longer text is cut to fit.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.ByValTStr,
            SizeConst = 128)]
        public string versionString;
    }
}
