/*
 * Holds one note's metadata (id, title, folder, tags, red flag, attachments, date) as a bindable
 * object whose setters raise change notifications through a private event. The date is stored as
 * text and parsed on every read. Tags live in one '|'-joined string: AddTags appends to it, and
 * HaveTag and ParseTags split it. The public PropertyChanged accessor adds handlers only if the
 * method name last passed to PropertyChangedRegister or PropertyChangedISEmpty allows it.
 * NewNoteInfo gives a note a fresh random id and the current time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SelteRex.DesktopClient.WPF
{
    public class NoteInfo : INotifyPropertyChanged
    {
        #region 变量

        #region 成员变量

        /// <summary>
        /// 唯一标志符，每次从本地读取时生成一次
        /// </summary>
        private string _id = "";
        /// <summary>
        /// 题目
        /// </summary>
        public string _title = "";
        /// <summary>
        /// 部门
        /// </summary>
        private string _folderName = "";
        /// <summary>
        /// 标签
        /// </summary>
        public string _tags = "";
        /// <summary>
        /// 是否有附件
        /// </summary>
        private bool _hasAttachments;

        /// <summary>
        /// 是否有红旗
        /// </summary>
        public bool _redflag;

        /// <summary>
        /// 日期
        /// </summary>
        private string _date = "";
        #endregion

        private bool _Have_PropertyChanged;

        /// <summary>
        /// 记录_PropertyChanged事件绑定的方法名
        /// </summary>
        private string _MethodName = "";

        /// <summary>
        /// 唯一标志符字符
        /// </summary>
        private const string NameStringChar =
            "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYabcdefghijklmnopqrstuvwxyz";

        #endregion

        /// <summary>
        /// A new instance has an empty id until NewNoteInfo runs or Id is set, and Date reads as
        /// DateTime.MinValue until it is assigned.
        /// </summary>
        public NoteInfo()
        {
            _id = "";
            _title = "";
            _folderName = "";
            _tags = "";
            _hasAttachments = false;
            _redflag = false;
            // Stored through ToString in the current culture, which is the same culture the Date
            // getter parses with.
            _date = DateTime.MinValue.ToString();
        }

        #region 外部设置接口
        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                OnPropertyChanged("Id");
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public string FolderName
        {
            get { return _folderName; }
            set
            {
                _folderName = value;
                OnPropertyChanged("FolderName");
            }
        }

        public string Tags
        {
            get { return _tags; }
            set
            {
                _tags = value;
                OnPropertyChanged("Tags");
            }
        }

        public bool RedFlag
        {
            get { return _redflag; }
            set
            {
                _redflag = value;
                OnPropertyChanged("RedFlag");
            }
        }

        public bool HasAttachments
        {
            get
            {
                return _hasAttachments;
            }
            set
            {
                _hasAttachments = value;
                OnPropertyChanged("HasAttachments");
            }
        }

        /// <summary>
        /// 对date的属性包装
        /// </summary>
        public System.DateTime Date
        {
            get
            {
                DateTime _time = DateTime.MinValue;
                // On failure TryParse sets _time to default(DateTime), which equals MinValue, so
                // unparsable text reads as MinValue.
                DateTime.TryParse(_date, out _time);
                return _time;
            }
            set
            {
                // The default ToString format drops fractional seconds, so reading Date back gives
                // the value cut to whole seconds.
                _date = value.ToString();
                OnPropertyChanged("Date");
            }
        }

        public void Reset()
        {
            // A null property name in PropertyChangedEventArgs means every property changed, so
            // bound views refresh all of their values.
            OnPropertyChanged(null);
        }

        /// <summary>
        /// 检查是否有_PropertyChanged事件发生
        /// </summary>
        /// <param name="methodName"></param>
        /// <returns></returns>
        public bool PropertyChangedISEmpty(string methodName)
        {
            // Recording the name is a side effect that also decides whether the add accessor
            // accepts later subscriptions.
            _MethodName = methodName;

            bool IsEmpty = true;

            // Compares only the method of the last handler in the invocation list; with no
            // subscriber it is empty.
            if (_changed != null && _changed.Method.Name == methodName)
            {
                IsEmpty = false;
            }

            return IsEmpty;
        }

        /// <summary>
        /// 记录_PropertyChanged事件绑定的方法
        /// </summary>
        /// <param name="methodName"></param>
        public void PropertyChangedRegister(string methodName)
        {
            _MethodName = methodName;
        }

        /// <summary>
        /// 属性改变事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Handlers are dropped only while the last name passed to PropertyChangedRegister or
            // PropertyChangedISEmpty is "NoteInfo_PropertyChanged", so register the name before
            // subscribing.
            add
            {
                if (_MethodName != "NoteInfo_PropertyChanged")
                {
                    _changed += new PropertyChangedEventHandler(value);
                }
            }
            remove
            {
                // Removal is unconditional. Removing a handler that was never added leaves the
                // delegate unchanged.
                _changed -= new PropertyChangedEventHandler(value);
            }
        }

        /// <summary>
        /// 生成ID
        /// </summary>
        /// <returns></returns>
        public string GenerateIdString()
        {
            // Month and day are not zero-padded, so the date part varies in length. It is followed
            // by '_' and ten random characters.
            return DateTime.Now.Year + "-" + DateTime.Now.Month + "-" + DateTime.Now.Day + "_" + RandomFileName();
        }

        /// <summary>
        /// 生成随机唯一字符串
        /// </summary>
        /// <returns></returns>
        private string RandomFileName()
        {
            string _sRandomFileName = "";
            Random _random = new Random();
            for (int i = 0; i < 10; i++)
            {
                // Taking a non-negative random integer modulo the alphabet length gives a valid
                // index, and Substring picks one character from it.
                _sRandomFileName += NameStringChar.Substring(_random.Next(0, Int32.MaxValue) % NameStringChar.Length, 1);
            }
            return _sRandomFileName;
        }
        #endregion

        #region 属性变化触发函数

        /// <summary>
        /// The backing delegate that OnPropertyChanged invokes. Only the public accessor adds to
        /// it.
        /// </summary>
        private event PropertyChangedEventHandler _changed;

        /// <summary>
        /// 属性变化函数
        /// </summary>
        protected void OnPropertyChanged(string prop)
        {
            // With no subscribers the notification is skipped.
            if (_changed != null)
            {
                _changed(this, new PropertyChangedEventArgs(prop));
            }
        }
        #endregion

        /// <summary>
        /// 生成笔记对象
        /// </summary>
        public void NewNoteInfo()
        {
            // Writes the fields directly, so no PropertyChanged fires for the new id or date.
            _id = GenerateIdString();
            _date = DateTime.Now.ToString();
        }

        /// <summary>
        /// 添加标签 ‘|'已经用来作为分隔符，所以不能包含‘|<>’
        /// </summary>
        /// <param name="tag"></param>
        public bool AddTags(string tag)
        {
            //去除无效的标签：含有'|'，'<'，'>'

            if (tag.Contains("|") || tag.Contains("<") || tag.Contains(">"))
            {
                return false;
            }

            // Rejected tags return before this point, leaving _tags unchanged. Only the new tag is
            // trimmed, and duplicates are not checked. For example, "" plus " work " gives "work",
            // and then adding "home" gives "work|home".
            string tagText = _tags;
            if (tagText != "")
            {
                tagText += "|" + tag.Trim();
            }
            else
            {
                tagText += tag.Trim();
            }
            // Assigned through the property so that listeners get a Tags notification.
            Tags = tagText;

            return true;
        }

        /// <summary>
        /// 判断是否有某一标签
        /// </summary>
        /// <param name="tagtext"></param>
        /// <returns></returns>
        public bool HaveTag(string tagtext)
        {
            if (_tags != "")
            {
                // Matching is exact and case-sensitive against each segment. tagtext itself is not
                // trimmed, so " work" does not match "work".
                string[] sArrayTag = _tags.Trim().Split('|');
                if (sArrayTag.Length > 0)
                {
                    foreach (string str in sArrayTag)
                    {
                        if (str == tagtext)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 对标签进行解析
        /// </summary>
        /// <returns></returns>
        public List<string> ParseTags()
        {
             List<string> listTags = new List<string>();

            // Empty segments and repeats are dropped, and the first occurrence order is kept. For
            // example, "a||b|a" gives [a, b], and an empty _tags gives an empty list.
            string[] sArrayTag = _tags.Trim().Split('|');
            if (sArrayTag.Length > 0)
            {
                foreach (string str in sArrayTag)
                {
                    if (str != "" && !listTags.Contains(str))
                    {
                        listTags.Add(str);
                    }
                }
            }

            return listTags;
        }

        /// <summary>
        /// Copies the argument, not this instance. Because the new object has no subscribers yet,
        /// its initializer raises no events. Date passes through its parse, so the copy's stored
        /// text is re-formatted from the parsed value.
        /// </summary>
        public NoteInfo Clone(NoteInfo noteInfo)
        {
            NoteInfo noteinfo = new NoteInfo()
            {
                Id = noteInfo.Id,
                Title = noteInfo.Title,
                FolderName = noteInfo.FolderName,
                _tags = noteInfo.Tags,
                RedFlag = noteInfo.RedFlag,
                HasAttachments = noteInfo.HasAttachments,
                Date = noteInfo.Date
            };
            return noteinfo;
        }
    }
}
