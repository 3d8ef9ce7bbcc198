/*
 * Keeps the mail for one user-created folder on disk: its .eml files, an XML index named "Custom
 * Folder.xml", and a cached HTML body (.mlb) for each message, with a per-message subdirectory for
 * extracted images and attachments. At startup LoadMessageStore rebuilds the in-memory store from
 * the index. RefreshFolder rescans the .eml files and rewrites the index, and SaveMailMessages
 * writes the index. AddNewMailMessages and DeleteSeletedMessages move, copy or remove files along
 * with their store entries. CreateMessageBodyFile_Ext turns a stored .eml into a local HTML page.
 * The message count setter raises a notification that CustomFolderNode uses to update its tree
 * counter.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel;
using System;
using System.IO;
using ActiveUp.Net.Mail;
using System.Data;
using System.Drawing;
using System.Reflection;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// 存储和管理新添加的用户邮件目录下的邮件
    /// 每个用户邮件目录对应一个此类的对象
    /// </summary>
    public class CustomFolder
    {
        /// <summary>
        /// Disk folder for this mail folder's .eml files, index XML, .mlb body caches and
        /// per-message subdirectories. The constructor copies it from the info object.
        /// </summary>
        public string _CustomFolderPath = "";
		/// <summary>
		/// In-memory message list and unread count. LoadMessageStore, RefreshFolder,
		/// AddNewMailMessages and DeleteSeletedMessages change it, and SaveMailMessages persists
		/// it.
		/// </summary>
		public MessageStore _store = new MessageStore();
		/// <summary>
		/// Full paths of the attachment files written by the last CreateMessageBodyFile_Ext call
		/// that built a body. Each call clears the list first, so it stays empty when a cached .mlb
		/// is reused.
		/// </summary>
		public List<string> AttFileNames = new List<string>();
        /// <summary>
        /// Same as AttFileNames, but for embedded images that were linked into the HTML body.
        /// </summary>
        public List<string> EmbeddedNames = new List<string>();

        public CustomFolderInfo _CustomFolderInfo;
        public CustomFolderNode _CustomFolderNode;
        public AllCustomFolderNodes _AllCustomFolderNodes;
        public AllCustomFoldersInfo _AllCustomFoldersInfo;

        /// <summary>
        /// 用户邮件目录下的所有邮件
        /// </summary>
        public int _messagescount = 0;
        /// <summary>
        /// Setting through this property raises "MessagesCount", which CustomFolderNode listens
        /// for. Writing _messagescount directly skips the notification.
        /// </summary>
        public int _MessagesCount
        {
            get
            {
                return _messagescount;
            }
            set
            {
                _messagescount = value;
                OnPropertyChanged("MessagesCount");
            }
        }
        /// <summary>
        /// Backing delegate for PropertyChanged; it is null while nobody subscribes.
        /// </summary>
        private event PropertyChangedEventHandler _changed;
        protected void OnPropertyChanged(String prop)
        {
            if (_changed != null)
            {
                _changed(this, new System.ComponentModel.PropertyChangedEventArgs(prop));
            }
        }

        /// <summary>
        /// Returns true when no handler is attached to PropertyChanged.
        /// </summary>
        public bool PropertyChangedISEmpty()
        {
            if (_changed != null)
                return false;
            else
                return true;
        }

        /// <summary>
        /// PropertyChanged event links the 
        /// controls automatically to this folder.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                _changed += new PropertyChangedEventHandler(value);
            }
            remove
            {
                _changed -= new PropertyChangedEventHandler(value);
            }
        }

		/// <summary>
		/// Keeps references to the shared collections. The folder path is copied once here, so
		/// later edits to info._FolderPath do not move this folder.
		/// </summary>
		public CustomFolder(CustomFolderInfo info, CustomFolderNode node, AllCustomFoldersInfo allcustomfoldersinfo, AllCustomFolderNodes allcustomfoldernodes)
        {
            _CustomFolderInfo = info;
            _CustomFolderPath = _CustomFolderInfo._FolderPath;

			_CustomFolderNode = node;
            _AllCustomFolderNodes = allcustomfoldernodes;
            _AllCustomFoldersInfo = allcustomfoldersinfo;
        }

        /// <summary>
        /// 本地程序关闭时保存已下载的用户邮件目录下的邮件
        /// </summary>
        public void SaveMailMessages()
        {
			// Creates the folder if needed, then overwrites the index with the current store
			// contents.
			if (!Directory.Exists(_CustomFolderPath))
				Directory.CreateDirectory(_CustomFolderPath);
			StreamWriter wr = new StreamWriter(Path.Combine(_CustomFolderPath, "Custom Folder.xml"));

            XmlSerializer sr = new XmlSerializer(typeof(BindingList<MailMessage>));
            XmlSerializerNamespaces xns = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace keeps XmlSerializer from writing its
            // default xsi and xsd namespace declarations on the root element.
            xns.Add(string.Empty, string.Empty);
            sr.Serialize(wr, _store.Messages, xns);

            wr.Close();
        }


		/// <summary>
		/// Writes the given list to the same index file instead of the store, for example a list
		/// returned by RefreshFolder_Ext.
		/// </summary>
		public void SaveMailMessages_Ext(SortableBindingList<MailMessage> mailMessages)
		{
			if (!Directory.Exists(_CustomFolderPath))
				Directory.CreateDirectory(_CustomFolderPath);
			StreamWriter wr = new StreamWriter(Path.Combine(_CustomFolderPath, "Custom Folder.xml"));

			XmlSerializer sr = new XmlSerializer(typeof(BindingList<MailMessage>));
			XmlSerializerNamespaces xns = new XmlSerializerNamespaces();
			xns.Add(string.Empty, string.Empty);
			sr.Serialize(wr, mailMessages, xns);

			wr.Close();
		}

		/// <summary>
		/// 本地程序启动，加载以前保存的用户邮件目录下的邮件
		/// </summary>
		public void LoadMessageStore()
		{
			// The list is replaced first, so a missing or empty index still leaves an empty,
			// non-null list.
			_store.Messages = new SortableBindingList<MailMessage>();

			Assembly _assembly = this.GetType().Assembly;
            MailMessage _msg;
			DataSet _ds = new DataSet();
            int _unreadcount = 0;
			int _baseindex = 0;
			
			// The typed columns come from a schema resource embedded in this assembly, looked up
			// by the type's namespace plus a fixed suffix.
			string _resname = GetType().Namespace + "Mail.Inbox.xsd";
			_ds.ReadXmlSchema(_assembly.GetManifestResourceStream(_resname));

			string pathsave = System.IO.Path.Combine(_CustomFolderPath, "Custom Folder.xml");
			if (!Directory.Exists(_CustomFolderPath))
				Directory.CreateDirectory(_CustomFolderPath);
			// On first run there is no index yet, so an empty one is written from the store
			// cleared above; the ReadXml below then has a file to read.
			if(!File.Exists(pathsave))
				SaveMailMessages();
			if (Directory.Exists(_CustomFolderPath) && File.Exists(pathsave))
            {
				_ds.ReadXml(pathsave);
				// An index with no rows can load no table. In that case the store stays empty with
				// zero unread.
				if (_ds.Tables.Count == 0)
				{
					_store.Messages.Clear();
					_store.UnreadCount = 0;
					return;
				}

				// Each row becomes one message. Every column is read as a string and then decoded
				// or parsed.
				foreach (DataRowView _rw in _ds.Tables[0].DefaultView)
				{
					_msg = new MailMessage();
					// If one field fails to parse, the fields after it keep their defaults, but
					// the partly filled message is still added below. For example, a bad SentDate
					// leaves Subject, Path, Read and every later field unset.
					try
					{
						_msg.Id = _rw["Id"] as string;
						_msg.Cc = Codec.DecodingEmailAddress(_rw["Cc"] as string);
						_msg.From = Codec.DecodingEmailAddress(_rw["From"] as string);
						_msg.To = Codec.DecodingEmailAddress(_rw["To"] as string);
						_msg.SentDate = DateTime.Parse(_rw["SentDate"] as string);
						_msg.Subject = ActiveUp.Net.Mail.Codec.RFC2047Decode(_rw["Subject"] as string); 
						_msg.Path = _rw["Path"] as string;
						_msg.Read = bool.Parse(_rw["Read"] as string);
						_msg.BaseIndex = int.Parse(_rw["BaseIndex"] as string);
						// This is a direct cast, unlike the as-casts around it, so a DBNull
						// ParentFolder throws and lands in the catch.
						_msg.ParentFolder = (string) _rw["ParentFolder"]; 
						_msg.AccountInfo = _rw["AccountInfo"] as string;
						_msg.Mailbox = _rw["Mailbox"] as string;
						_msg.Reply = _rw["Reply"] as string;
						_msg.RedFlag = bool.Parse(_rw["RedFlag"] as string);
						_msg.HasAttachment = bool.Parse(_rw["HasAttachment"] as string);
					}
					catch (Exception)
					{
						;
					}

					_store.Messages.Add(_msg);
					if (_msg.BaseIndex > _baseindex)
						_baseindex = _msg.BaseIndex;
					// The unread count is rebuilt from the Read flags of the loaded rows.
					if (!_msg.Read)
						_unreadcount++;
				}
				_store.UnreadCount = _unreadcount;
			}
		}

		/// <summary>
		/// Empties only the in-memory list; the index file keeps its contents until the next save.
		/// </summary>
		public void ClearFolder()
		{
			_store.Messages.Clear();
		}

		/// <summary>
		/// 获取当前用户电脑上此用户邮件目录下的所有邮件
		/// </summary>
		public void RefreshFolder()
		{
			// Rebuilds the store from the .eml files on disk, ignores every other file type, then
			// rewrites the index. Nothing happens when the folder is missing.
			if (Directory.Exists(_CustomFolderPath))
			{
				DirectoryInfo _info = new DirectoryInfo(_CustomFolderPath);
				FileInfo[] _fileinfo_array = _info.GetFiles();
				// A message found again keeps its read mark and its flag.
				List<MailMessage> _oldmessages = new List<MailMessage>(_store.Messages);
				_store.Messages.Clear();
				foreach (FileInfo _fileinfo in _fileinfo_array)
				{
					MailMessage _mailmsg = null;
					if (_fileinfo.Extension.ToLower() == ".eml")
					{
						// The whole file is parsed as text. A parse exception propagates out of
						// the rescan after the store has already been cleared.
						ActiveUp.Net.Mail.Message _msg = ActiveUp.Net.Mail.Parser.ParseMessage(File.ReadAllText(_fileinfo.FullName));
						_mailmsg = new MailMessage();
						_mailmsg.Id = _msg.MessageId;
						_mailmsg.From = Codec.DecodingEmailAddress(_msg.From.Merged);
						_mailmsg.Subject = Codec.RFC2047Decode(_msg.Subject);
						DateTime _result;
						// The date is copied only if its string form parses back; otherwise
						// SentDate keeps its default.
						if (DateTime.TryParse(_msg.Date.ToString(), out _result))
						{
							_mailmsg.SentDate = _msg.Date;
						}
						// Joins the To addresses with commas and no trailing comma, so recipients
						// a and b give "a,b". The joined text is then decoded as one string.
						int _addrindex = 1;
						foreach (ActiveUp.Net.Mail.Address _adr in _msg.To)
						{
							_mailmsg.To += _adr.Merged;
							if (_addrindex < _msg.To.Count)
								_mailmsg.To = _mailmsg.To + ",";
							++_addrindex;
						}
						_mailmsg.To = Codec.DecodingEmailAddress(_mailmsg.To);

						// Cc addresses are joined the same way as To.
						int _ccindex = 1;
						foreach (ActiveUp.Net.Mail.Address _adr in _msg.Cc)
						{
							_mailmsg.Cc += _adr.Merged;
							if (_ccindex < _msg.Cc.Count)
								_mailmsg.Cc = _mailmsg.Cc + ",";
							++_ccindex;
						}
						_mailmsg.Cc = Codec.DecodingEmailAddress(_mailmsg.Cc);

						// Path stays empty here; CreateMessageBodyFile_Ext later sets it to the
						// .mlb path.
						_mailmsg.Path = "";

						// 设置邮件属性
						MailMessage _oldmsg = _oldmessages.Find(_m => _m.Id == _mailmsg.Id);
						// Read and RedFlag carry over from an earlier entry with the same Id; a
						// message not seen before starts unread and unflagged.
						_mailmsg.Read = _oldmsg != null && _oldmsg.Read;
						_mailmsg.RedFlag = _oldmsg != null && _oldmsg.RedFlag;
						_mailmsg.Mailbox = "Custom Folders";
						_mailmsg.ParentFolder = _CustomFolderInfo._FolderName;
						// AccountInfo is the first To address, or empty when there are no
						// recipients.
						_mailmsg.AccountInfo = _msg.To.Count > 0 ? _msg.To[0].Email : "";
						_mailmsg.Reply = "None";
						// HasAttachment is only ever set to true here, never cleared.
						if (_msg.Attachments.Count  > 0)
							_mailmsg.HasAttachment = true;
					}
					if (_mailmsg != null)
					{
						// A file whose Message-Id matches one already added is skipped, so
						// duplicates count once.
						bool _ifexisted = false;
						foreach (MailMessage _md in _store.Messages)
						{
							if (_md.Id == _mailmsg.Id)
							{
								_ifexisted = true;
								break;
							}
						}
						if (_ifexisted == false)
						{
							// BaseIndex is 1-based and follows the order in which the kept files
							// were enumerated. For three .eml files where the second repeats the
							// first's Id, the kept messages get 1 and 2.
							_mailmsg.BaseIndex = _store.Messages.Count + 1;
							_store.Messages.Add(_mailmsg);
						}
					}
				}
				// Saves the rebuilt list so the next LoadMessageStore sees it.
				SaveMailMessages();
			}
        }

	
		/// <summary>
		/// Parses the folder's .eml files the same way as RefreshFolder but returns a new list
		/// without touching the store or the index. It returns null when the folder is missing.
		/// Unlike RefreshFolder, it keeps duplicate Ids, sets no BaseIndex and marks every message
		/// unread.
		/// </summary>
		public SortableBindingList<MailMessage> RefreshFolder_Ext()
		{
			SortableBindingList<MailMessage> newMailMessages = new SortableBindingList<MailMessage>();
			if (Directory.Exists(_CustomFolderPath))
			{
				DirectoryInfo _info = new DirectoryInfo(_CustomFolderPath);
				FileInfo[] _fileinfo_array = _info.GetFiles();
				foreach (FileInfo _fileinfo in _fileinfo_array)
				{
					MailMessage _mailmsg = null;
					if (_fileinfo.Extension.ToLower() == ".eml")
					{
						ActiveUp.Net.Mail.Message _msg = ActiveUp.Net.Mail.Parser.ParseMessage(File.ReadAllText(_fileinfo.FullName));
						_mailmsg = new MailMessage();
						_mailmsg.Id = _msg.MessageId;
						_mailmsg.From = Codec.DecodingEmailAddress(_msg.From.Merged);
						_mailmsg.Subject = Codec.RFC2047Decode(_msg.Subject);
						DateTime _result;
						if (DateTime.TryParse(_msg.Date.ToString(), out _result))
						{
							_mailmsg.SentDate = _msg.Date;
						}
						int _addrindex = 1;
						foreach (ActiveUp.Net.Mail.Address _adr in _msg.To)
						{
							_mailmsg.To += _adr.Merged;
							if (_addrindex < _msg.To.Count)
								_mailmsg.To = _mailmsg.To + ",";
							++_addrindex;
						}
						_mailmsg.To = Codec.DecodingEmailAddress(_mailmsg.To);

						int _ccindex = 1;
						foreach (ActiveUp.Net.Mail.Address _adr in _msg.Cc)
						{
							_mailmsg.Cc += _adr.Merged;
							if (_ccindex < _msg.Cc.Count)
								_mailmsg.Cc = _mailmsg.Cc + ",";
							++_ccindex;
						}
						_mailmsg.Cc = Codec.DecodingEmailAddress(_mailmsg.Cc);

						_mailmsg.Path = "";

						// 设置邮件属性
						_mailmsg.Read = false;
						_mailmsg.Mailbox = "Custom Folders";
						_mailmsg.ParentFolder = _CustomFolderInfo._FolderName;
						_mailmsg.AccountInfo = _msg.To.Count > 0 ? _msg.To[0].Email : "";
						_mailmsg.Reply = "None";
						if (_msg.Attachments.Count > 0)
							_mailmsg.HasAttachment = true;
					}
					if (_mailmsg != null)
					{
						newMailMessages.Add(_mailmsg);
					}
				}
				return newMailMessages;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// 删除选中的邮件
		/// </summary>
		/// <param name="mailMessages">要删除的邮件</param>
		/// <param name="destroy">是否要销毁</param>
		public void DeleteSeletedMessages(List<MailMessage> mailMessages, bool destroy)
		{
			// Messages leave the store only when the folder exists. With destroy false only the
			// store changes and the files stay on disk.
			string _folder = _CustomFolderPath;
			string _path = "";
			if (Directory.Exists(_folder))
			{
				foreach (MailMessage _mailmsg in mailMessages)
				{
					_store.Messages.Remove(_mailmsg);
					if (destroy)
					{
						// Each file operation has its own catch, so a locked .eml does not stop
						// the .mlb, the attachments or the next message from being handled.
						try
						{
							_path = Path.Combine(_folder, OneMailboxFacade.ToEmbeddedFileName(_mailmsg.Id) + ".eml");
							if (File.Exists(_path))
								File.Delete(_path);
							_path = Path.Combine(_folder, OneMailboxFacade.ToEmbeddedFileName(_mailmsg.Id) + ".mlb");
							if (File.Exists(_path))
								File.Delete(_path);
						}
						catch (Exception)
						{
							;
						}

						// Per-message subdirectory of extracted parts. Its files are deleted one
						// by one before the directory, because Directory.Delete without recursion
						// needs it empty.
						string _attpath = System.IO.Path.Combine(_CustomFolderPath, OneMailboxFacade.ToEmbeddedFileName(_mailmsg.Id));
						if (System.IO.Directory.Exists(_attpath))
						{
							System.IO.DirectoryInfo _info = new System.IO.DirectoryInfo(_attpath);
							System.IO.FileInfo[] _fileinfo_array = _info.GetFiles();
							foreach (System.IO.FileInfo _fileinfo in _fileinfo_array)
							{
								try
								{
									_fileinfo.Delete();
								}
								catch (Exception)
								{
									;
								}
							}
							try
							{
								System.IO.Directory.Delete(_attpath);
							}
							catch (Exception)
							{
								;
							}
						}

					}
				}
			}

		}

		/// <summary>
		/// Brings messages from another folder into this one. It updates their folder fields,
		/// copies the .eml and per-message subdirectory (or moves them when move is true), then
		/// adds each message to the store if absent. A null FolderName means the source is the
		/// account directory named by AccountInfo; otherwise it is that custom folder under
		/// MainWindow._MailMessageFolder.
		/// </summary>
		public void AddNewMailMessages(SortableBindingList<MailMessage> mailMessages, string FolderName, bool move = false)
		{
			foreach (MailMessage _mailmsg in mailMessages )
			{
				// These fields change on the caller's objects before the file step, so they stay
				// changed even if the copy fails.
				_mailmsg.ParentFolder = _CustomFolderInfo._FolderName;
				_mailmsg.Path = "";
				_mailmsg.Mailbox = "Custom Folders";
				// Any failure for a message skips the rest of that message, including adding it to
				// the store. Examples are a missing source file or an existing target, since
				// File.Copy and File.Move here do not overwrite.
				try
				{
					string _selectedfile = "";
					if (FolderName == null)
						_selectedfile = MainWindow._MailMessageFolder + "\\" + _mailmsg.AccountInfo + "\\";
					else
						_selectedfile = MainWindow._MailMessageFolder + "\\Custom Folders\\" + FolderName + "\\";
					string _selectedoldfile = _selectedfile + OneMailboxFacade.ToEmbeddedFileName(_mailmsg.Id) + ".eml";
					if (move)
						System.IO.File.Move(_selectedoldfile, System.IO.Path.Combine(_CustomFolderPath, OneMailboxFacade.ToEmbeddedFileName(_mailmsg.Id) + ".eml"));
					else
						System.IO.File.Copy(_selectedoldfile, System.IO.Path.Combine(_CustomFolderPath, OneMailboxFacade.ToEmbeddedFileName(_mailmsg.Id) + ".eml"));

					// The extracted-parts subdirectory is recreated here and its files are copied
					// or moved one by one; after a move the emptied source directory is removed.
					if (Directory.Exists(_selectedfile + OneMailboxFacade.ToEmbeddedFileName(_mailmsg.Id)))
					{
						System.IO.Directory.CreateDirectory(System.IO.Path.Combine(_CustomFolderPath, OneMailboxFacade.ToEmbeddedFileName(_mailmsg.Id)));
						DirectoryInfo _info = new DirectoryInfo(_selectedfile + OneMailboxFacade.ToEmbeddedFileName(_mailmsg.Id));
						FileInfo[] _fileinfo_array = _info.GetFiles();
						foreach (FileInfo _fileinfo in _fileinfo_array)
						{
							if (move)
								_fileinfo.MoveTo(System.IO.Path.Combine(System.IO.Path.Combine(_CustomFolderPath, OneMailboxFacade.ToEmbeddedFileName(_mailmsg.Id)), _fileinfo.Name));
							else
								_fileinfo.CopyTo(System.IO.Path.Combine(System.IO.Path.Combine(_CustomFolderPath, OneMailboxFacade.ToEmbeddedFileName(_mailmsg.Id)), _fileinfo.Name));
						}
						if (move)
							System.IO.Directory.Delete(_selectedfile + OneMailboxFacade.ToEmbeddedFileName(_mailmsg.Id));
					}

					// Contains stops the same object from being added twice when it is already in
					// this store.
					if (!_store.Messages.Contains(_mailmsg))
						_store.Messages.Add(_mailmsg);
				}
				catch(Exception)
				{
					;
				}
			}
		}

		/// <summary>
		/// Returns the HTML body for a message. The first call builds it and caches it as the .mlb
		/// file in this folder; later calls read the cached file. Every call sets mailMessage.Path
		/// to the .mlb and returns its text.
		/// </summary>
		public string CreateMessageBodyFile_Ext(MailMessage mailMessage)
		{

			AttFileNames.Clear();
			EmbeddedNames.Clear();
			ActiveUp.Net.Mail.Message _msg = null;

			string _exepath = _CustomFolderPath;

			string _bodyfilenameonly = OneMailboxFacade.ToEmbeddedFileName(mailMessage.Id) + ".mlb";
			string _bodyfilename = Path.Combine(_exepath, _bodyfilenameonly);
			// The .eml is parsed and its parts extracted only when no cache exists.
			if (!File.Exists(_bodyfilename))
			{
				_msg = GetLocalMessage(mailMessage);
				// If the .eml is missing nothing is written, and the read at the end then fails on
				// the absent .mlb.
				if (_msg != null)
				{
					string _html = _msg.BodyHtml.Text;
					// An HTML body gets its embedded objects and attachments saved locally, with
					// links to those parts replaced by local paths. A plain-text body takes the
					// else branch.
					if (_html != "")
					{
						foreach (MimePart _mp in _msg.EmbeddedObjects)
						{
							string _emfolder = _exepath + "\\" + OneMailboxFacade.ToEmbeddedFileName(_msg.MessageId);
							if (!Directory.Exists(_emfolder))
								Directory.CreateDirectory(_emfolder);

							string _emname = "";
							// The part's name comes from ContentName, or from Filename when
							// ContentName is null.
							if (_mp.ContentName != null)
								_emname = _mp.ContentName;
							else
								_emname = _mp.Filename;

							// When the name contains quotes, the text between the first pair is
							// used. For example, name="logo.png" splits into "name=", "logo.png"
							// and "", giving "logo.png".
							string[] _embeddedr = _emname.Split(new char[] { '"' });
							string _embeddedfullname = "";
							if (_embeddedr.Length > 1)
								_embeddedfullname = _emfolder + "\\" + ReplaceInvalidFileNameChars(_embeddedr[1]);
							else
								_embeddedfullname = _emfolder + "\\" + ReplaceInvalidFileNameChars(_embeddedr[0]);
							// Parts with an empty name are not written, and an existing file is
							// not overwritten, so a rebuild reuses parts extracted earlier.
							if (_emname != "" && !File.Exists(_embeddedfullname))
								_mp.StoreToFile(_embeddedfullname);

							string _imagetojpgname = "";
							// A PNG is also saved as a JPEG copy beside the original, and the HTML
							// links to that copy.
							if (Path.GetExtension(_embeddedfullname).ToLower() == ".png")
							{
								Bitmap _pic = (Bitmap)Bitmap.FromFile(_embeddedfullname);
								string _path = Path.GetDirectoryName(_embeddedfullname);
								_imagetojpgname = Path.GetFileNameWithoutExtension(_embeddedfullname);
								_imagetojpgname = _path + "\\" + _imagetojpgname + ".jpg";
								if (!File.Exists(_imagetojpgname))
									_pic.Save(_imagetojpgname, System.Drawing.Imaging.ImageFormat.Jpeg);
								_pic.Dispose();
							}

							// The width of image in HTML body.
							int _mailmessagewidth = RightSpine._SpineWidth - 50;

							if (_imagetojpgname != "")
							{
								if (File.Exists(_imagetojpgname))
								{
									if (GetImageWidth(_imagetojpgname) < _mailmessagewidth)
									{
										// Both lower- and upper-case src attributes are replaced;
										// other spellings such as Src stay unchanged.
										_html = _html.Replace("src=\"" + _mp.EmbeddedObjectLink + "\"", "src=\"" + _imagetojpgname + "\"");
										_html = _html.Replace("SRC=\"" + _mp.EmbeddedObjectLink + "\"", "src=\"" + _imagetojpgname + "\"");
									}
									else
									{
										_html = _html.Replace("src=\"" + _mp.EmbeddedObjectLink + "\"", "src=\"" + _imagetojpgname + "\" width=" + _mailmessagewidth);
										_html = _html.Replace("SRC=\"" + _mp.EmbeddedObjectLink + "\"", "src=\"" + _imagetojpgname + "\" width=" + _mailmessagewidth);
									}
									EmbeddedNames.Add(_imagetojpgname);
								}
							}
							else if (File.Exists(_embeddedfullname))
							{
								// GetImageWidth returns -1 for a file that is not a picture, which
								// is below the limit, so such a link is replaced without a width.
								if (GetImageWidth(_embeddedfullname) < _mailmessagewidth)
								{
									_html = _html.Replace("src=\"" + _mp.EmbeddedObjectLink + "\"", "src=\"" + _embeddedfullname + "\"");
									_html = _html.Replace("SRC=\"" + _mp.EmbeddedObjectLink + "\"", "src=\"" + _embeddedfullname + "\"");
								}
								else
								{
									_html = _html.Replace("src=\"" + _mp.EmbeddedObjectLink + "\"", "src=\"" + _embeddedfullname + "\" width=" + _mailmessagewidth);
									_html = _html.Replace("SRC=\"" + _mp.EmbeddedObjectLink + "\"", "src=\"" + _embeddedfullname + "\" width=" + _mailmessagewidth);
								}
								// Only parts that exist on disk are recorded in EmbeddedNames.
								EmbeddedNames.Add(_embeddedfullname);
							}
						}

						//Check for attachements.
						AttachmentCollection _attcollection = _msg.Attachments;
						List<string> _fullfilenames = new List<string>();
						foreach (MimePart _mp in _attcollection)
						{
							string _attfolder = _exepath + "\\" + OneMailboxFacade.ToEmbeddedFileName(_msg.MessageId);
							if (!Directory.Exists(_attfolder))
								Directory.CreateDirectory(_attfolder);
							string _attfullfilename = _attfolder + "\\";

							string _fn_without_ext = "";
							string _ext = "";
							// The extension is split at the last dot, so "report.final.pdf" gives
							// "report.final" and ".pdf". A name without a dot is first RFC 2047
							// decoded and then checked for a dot again.
							if (_mp.Filename.Contains("."))
							{
								_fn_without_ext = _mp.Filename.Substring(0, _mp.Filename.LastIndexOf("."));
								_ext = _mp.Filename.Substring(_mp.Filename.LastIndexOf("."), _mp.Filename.Length - _mp.Filename.LastIndexOf("."));
							}
							else
							{
								_fn_without_ext = Codec.RFC2047Decode(_mp.Filename);
								if (_fn_without_ext.Contains("."))
								{
									_ext = _fn_without_ext.Substring(_fn_without_ext.LastIndexOf("."), _fn_without_ext.Length - _fn_without_ext.LastIndexOf("."));
									_fn_without_ext = _fn_without_ext.Substring(0, _fn_without_ext.LastIndexOf("."));
								}
							}

							// Invalid file-name characters become underscores in both the name and
							// the extension, and an empty extension becomes ".eml".
							string _invalidchars = new string(System.IO.Path.GetInvalidFileNameChars());
							for (int _i = 0; _i < _invalidchars.Length; ++_i)
							{
								char _c = _invalidchars[_i];
								_fn_without_ext = _fn_without_ext.Replace(_c.ToString(), "_");
							}
							_attfullfilename = _attfullfilename + _fn_without_ext;
							_ext = ReplaceInvalidFileNameChars(_ext);
							if (_ext == "")
								_ext = ".eml";
							_attfullfilename = _attfullfilename + _ext;
							_fullfilenames.Add(_attfullfilename);

							// An existing attachment file is kept, not rewritten.
							if (!File.Exists(_attfullfilename))
								_mp.StoreToFile(_attfullfilename);

							// Every attachment path is recorded here, whether or not it is a
							// picture.
							AttFileNames.Add(_attfullfilename);

							string _imagetojpgname = "";
							// Unlike the embedded branch, this JPEG copy is written every time
							// without checking whether it already exists.
							if (Path.GetExtension(_attfullfilename).ToLower() == ".png")
							{
								Bitmap _pic = (Bitmap)System.Drawing.Image.FromFile(_attfullfilename);
								string _path = Path.GetDirectoryName(_attfullfilename);
								_imagetojpgname = Path.GetFileNameWithoutExtension(_attfullfilename);
								_imagetojpgname = _path + "\\" + _imagetojpgname + ".jpg";
								_pic.Save(_imagetojpgname, System.Drawing.Imaging.ImageFormat.Jpeg);
								_pic.Dispose();
							}

							// The width of image in HTML body.
							int _mailmessagewidth = RightSpine._SpineWidth - 50;

							if (_imagetojpgname != "")
							{
								// An attachment is linked into the HTML only when
								// FileValidation.IsPicture accepts the file, using the same width
								// rule as embedded images.
								if (File.Exists(_imagetojpgname) && FileValidation.IsPicture(_imagetojpgname, GlobalClass._G_Pic_FileEx))
								{
									if (GetImageWidth(_imagetojpgname) < _mailmessagewidth)
									{
										_html = _html.Replace("src=\"" + _mp.EmbeddedObjectLink + "\"", "src=\"" + _imagetojpgname + "\"");
										_html = _html.Replace("SRC=\"" + _mp.EmbeddedObjectLink + "\"", "src=\"" + _imagetojpgname + "\"");
									}
									else
									{
										_html = _html.Replace("src=\"" + _mp.EmbeddedObjectLink + "\"", "src=\"" + _imagetojpgname + "\" width=" + _mailmessagewidth);
										_html = _html.Replace("SRC=\"" + _mp.EmbeddedObjectLink + "\"", "src=\"" + _imagetojpgname + "\" width=" + _mailmessagewidth);
									}
								}
							}
							else if (File.Exists(_attfullfilename) && FileValidation.IsPicture(_attfullfilename, GlobalClass._G_Pic_FileEx))
							{
								if (GetImageWidth(_attfullfilename) < _mailmessagewidth)
								{
									_html = _html.Replace("src=\"" + _mp.EmbeddedObjectLink + "\"", "src=\"" + _attfullfilename + "\"");
									_html = _html.Replace("SRC=\"" + _mp.EmbeddedObjectLink + "\"", "src=\"" + _attfullfilename + "\"");
								}
								else
								{
									_html = _html.Replace("src=\"" + _mp.EmbeddedObjectLink + "\"", "src=\"" + _attfullfilename + "\" width=" + _mailmessagewidth);
									_html = _html.Replace("SRC=\"" + _mp.EmbeddedObjectLink + "\"", "src=\"" + _attfullfilename + "\" width=" + _mailmessagewidth);
								}
							}
						}
					}
					else
					{
						// A plain-text body is wrapped in a minimal HTML page with newlines turned
						// into <br>. An error reading the text leaves an empty page.
						_html = "<html><body>";
						try
						{
							if (_msg.BodyText.Text != null)
							{
								_html = _html + _msg.BodyText.Text;
								_html = _html.Replace("\n", "<br>");
							}
						}
						catch (Exception)
						{
							;
						}
						_html = _html + "</body></html>";
					}

					// The cache file is written only on this build path.
					File.WriteAllText(_bodyfilename, _html);
				}
			}

			// Path ends up pointing at the .mlb, whether it was built now or earlier.
			mailMessage.Path = _bodyfilename;
			return File.ReadAllText(_bodyfilename);
		}

		/// <summary>
		/// 根据用邮件目录中的邮件用户电脑上的文件，还原出邮件对象
		/// </summary>
		/// <param name="mailMessage"></param>
		/// <returns></returns>
		public ActiveUp.Net.Mail.Message GetLocalMessage(MailMessage mailMessage)
		{
			// Reads the message back from its .eml file in this folder; returns null when that
			// file is absent.
			return GetLocalMessageFromFile(mailMessage);
		}

		/// <summary>
		/// Replaces each character that is invalid in file names with an underscore, so a:b.png
		/// becomes a_b.png.
		/// </summary>
		private static string ReplaceInvalidFileNameChars(string name)
		{
			foreach (char _c in System.IO.Path.GetInvalidFileNameChars())
				name = name.Replace(_c, '_');
			return name;
		}

		private ActiveUp.Net.Mail.Message GetLocalMessageFromFile(MailMessage mailMessage)
		{
			ActiveUp.Net.Mail.Message _msg = null;
			string _folder = _CustomFolderPath + "\\";
			string _messagepath = _folder + OneMailboxFacade.ToEmbeddedFileName(mailMessage.Id) + ".eml";
			if (File.Exists(_messagepath))
			{
				_msg = ActiveUp.Net.Mail.Parser.ParseMessage(File.ReadAllText(_messagepath));
			}
			return _msg;
		}

		/// <summary>
		/// 获取图片的宽度
		/// </summary>
		/// <param name="filePath">图片内容</param>
		/// <returns></returns>
		public static int GetImageWidth(string filePath)
		{
			// Returns the pixel width, or -1 when FileValidation.IsPicture rejects the file or the
			// image cannot be loaded. Callers treat -1 as narrower than any limit.
			if (!FileValidation.IsPicture(filePath, GlobalClass._G_Pic_FileEx))
				return -1;
			System.Drawing.Image img = null;
			try
			{
				img = System.Drawing.Image.FromFile(filePath);
			}
			catch (Exception)
			{
				return -1;
			}
			int _width = img.Width;
			// Disposing releases the file handle that Image.FromFile keeps open.
			img.Dispose();
			return _width;
		}

		/// <summary>
		/// 判断文件是否是图片内容
		/// </summary>
		/// <param name="filePath">文件名全路径</param>
		/// <returns></returns>
		public static bool IsPicture(string filePath)
		{
			// Reads the first two bytes, joins their decimal values as text, and accepts the file
			// only if that text equals one of four fixed values. Any I/O error, including a file
			// shorter than two bytes, returns false. This check is separate from the
			// FileValidation.IsPicture used above.
			try
			{
				FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
				BinaryReader br = new BinaryReader(fileStream);

				string fileClass;
				Byte buffer = br.ReadByte();
				fileClass = buffer.ToString();
				buffer = br.ReadByte();
				fileClass += buffer.ToString();
				br.Close();
				fileStream.Close();
				if (((fileClass == "255216") || (fileClass == "7173") || (fileClass == "13780")) || (fileClass == "6677"))
					return true;
				else
					return false;
			}
			catch
			{
				return false;
			}
		}

    }
}
