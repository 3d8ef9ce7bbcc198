/*
 * Keeps the mail accounts as an ordered list of AccountInfo records and reads or writes them as
 * one XML file. Facade loads the file once through Load, edits the list through Add, Remove and
 * the indexer, and writes it back with Save. The order of the list is the order of the accounts
 * and of the file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using ActiveUp.Net.Mail;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// 所有邮箱账户的设置，按账户的排列顺序保存
    /// XmlSerializer writes it as the list of its accounts.
    /// </summary>
    public class AccountSettings : IEnumerable<AccountSettings.AccountInfo>
    {
        /// <summary>
        /// 一个邮箱账户的设置
        /// </summary>
        public class AccountInfo
        {
            /// <summary>
            /// A new account has empty strings instead of nulls and plaintext encryption. Its port
            /// numbers are 0 with their Enabled flags off, and every other flag is false.
            /// </summary>
            public AccountInfo()
            {
                EmailAddress = "";
                UserName = "";
                Password = "";
                IncomingServerName = "";
                LoginName = "";
                OutgoingServerName = "";
                EncType = EncryptionType.Plaintext;
            }

            public string EmailAddress { get; set; }
            public string UserName { get; set; }
            public string Password { get; set; }
            public bool RememberPassword { get; set; }
            public AccountType MailAccountType { get; set; }
            public string IncomingServerName { get; set; }
            public int InPort { get; set; }
            public bool InPortEnabled { get; set; }
            public bool IncomingIsSSL { get; set; }
            public string LoginName { get; set; }
            public string OutgoingServerName { get; set; }
            public int OutPort { get; set; }
            public bool OutPortEnabled { get; set; }
            public bool OutgoingIsSSL { get; set; }
            public bool OutgoingServerNeedsAuthentication { get; set; }
            public EncryptionType EncType { get; set; }
            public bool IsExpand { get; set; }
        }

        /// <summary>
        /// AccountInfo does not override Equals, so entries compare by reference; Remove and
        /// Facade's current-account check rely on that.
        /// </summary>
        private readonly List<AccountInfo> _accounts = new List<AccountInfo>();

        public AccountInfo this[int index]
        {
            get { return _accounts[index]; }
            set { _accounts[index] = value; }
        }

        public int Count
        {
            get { return _accounts.Count; }
        }

        /// <summary>
        /// When loading, XmlSerializer rebuilds the list through this method, one call per account
        /// in file order; duplicate addresses are not checked.
        /// </summary>
        public void Add(AccountInfo info)
        {
            _accounts.Add(info);
        }

        /// <summary>
        /// Removes the first entry that is the same object; an account not in the list is ignored.
        /// </summary>
        public void Remove(AccountInfo info)
        {
            _accounts.Remove(info);
        }

        public IEnumerator<AccountInfo> GetEnumerator()
        {
            return _accounts.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public static void Save(string file, AccountSettings settings)
        {
            XmlSerializer xs = new XmlSerializer(typeof(AccountSettings));
            // File.CreateText replaces any existing file, so each save writes the whole list anew.
            using (StreamWriter sw = File.CreateText(file))
            {
                xs.Serialize(sw, settings);
            }
        }

        /// <summary>
        /// 没有文件时返回空的账户设置
        /// </summary>
        public static AccountSettings Load(string file)
        {
            if (!File.Exists(file))
            {
                return new AccountSettings();
            }
            // A file that is not valid XML for this type makes Deserialize throw
            // InvalidOperationException, which reaches the caller.
            XmlSerializer xs = new XmlSerializer(typeof(AccountSettings));
            using (StreamReader sr = File.OpenText(file))
            {
                return (AccountSettings)xs.Deserialize(sr);
            }
        }
    }
}
