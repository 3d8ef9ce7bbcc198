/*
 * Keeps an address book as a bindable list of Contact, with at most one entry for each
 * EmailAddress, and stores it as XML. Because the constructor is private, instances come from
 * Load, which either reads the file or, when no file exists, saves an empty book and returns it.
 * New entries go through AddContact and AddNewContacts, and Save writes the whole object back. Two
 * static regex checks for email and phone strings stand apart from the list.
 */
using System;

using System.Runtime.InteropServices;

using Microsoft.Win32;
using System.IO;

using System.Text.RegularExpressions;


using System.Xml.Serialization;

using System.Collections.Generic;
using System.Linq;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>

    /// Contacts 的摘要说明。

    /// </summary>

    /// 

    public class Contacts
    {

        /// <summary>
        /// Backing field for ContactsList. Its setter can replace the list, including with null,
        /// and that is why both add methods first rebuild an empty list when it is null.
        /// </summary>
        private SortableBindingList<Contact> _ContactsList;
        private Contacts()
        {
            ContactsList = new SortableBindingList<Contact>();
        }


        /// <summary>
        /// The ID is set before the duplicate check. A contact whose EmailAddress already matches
        /// an entry, compared with ==, still gets a new ID returned even though it is not added.
        /// </summary>
        public System.Guid AddContact(Contact ai)
        {
            if (ContactsList == null) ContactsList = new SortableBindingList<Contact>();

            ai.ID = System.Guid.NewGuid();

            bool bfound = false;
            foreach (Contact _i in ContactsList)
            {
                if (_i.EmailAddress == ai.EmailAddress)
                {
                    bfound = true;
                    break;
                }
            }

            if (!bfound)
            {
                ContactsList.Add(ai);
            }
            return ai.ID;
        }

        public SortableBindingList<Contact> ContactsList
        {
            get { return _ContactsList; }
            set { _ContactsList = value; }
        }

        /// <summary>
        /// 添加联系人
        /// </summary>
        /// <param name="contactList"></param>
        public void AddNewContacts(List<Contact> contactList)
        {
            if (ContactsList == null) ContactsList = new SortableBindingList<Contact>();

            // Contacts added earlier in this loop are already in ContactsList, so repeats inside
            // contactList are skipped too. Each added contact gets a new ID.
            foreach (Contact C in contactList)
            { 
                bool bfound = false;
                foreach (Contact _i in ContactsList)
                {
                    if (_i.EmailAddress == C.EmailAddress)
                    {
                        bfound = true;
                        break;
                    }
                }

                if (!bfound)
                {
                    this.AddContact(C);
                }
            
            }
        }


        /// <summary>
        /// Returns a new array, so adding to it or removing from it leaves ContactsList unchanged.
        /// It is null only when the list is null.
        /// </summary>
        public Contact[] _Contacts
        {
            get
            {
                if (ContactsList != null)
                {
                    return ContactsList.ToArray();
                }
                else
                {
                    return null;
                }

            }
        }

        /// <summary>
        /// 测试串是否是合法邮箱地址
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>

        public static bool IsTrueEmailAddress(string input)

        {
            bool return_value = false;

            Regex regex = new Regex("^\\s*([A-Za-z0-9_-]+(\\.\\w+)*@(\\w+\\.)+\\w{2,5})\\s*$");
            if (regex.IsMatch(input))
            {
                return_value = true;
            }
            else
            {
                return_value = false;
            }
            return return_value;
        }

        public static bool IsTruePhoneNo(string input)
        {
            bool return_value = false;

            // Spaces are not allowed here. "010-12345678" passes as an optional 3–4 digit prefix
            // with a hyphen and then 6–8 digits. RegMobile accepts 11 digits beginning 1 followed
            // by 3, 4, 5, 7 or 8, so "13812345678" passes and "16812345678" fails.
            Regex RegTel = new Regex(@"^(\d{3,4}-)?\d{6,8}$");//可匹配形式如：0000-0000000 或 000-00000000
            Regex RegMobile = new Regex(@"^1[34578]\d{9}$");
            if (RegTel.IsMatch(input) || RegMobile.IsMatch(input))
            {
                return_value = true;
            }
            else
            {
                return_value = false;
            }
            return return_value;
        }

        #region 将对象序列化成XML文件

        public static void Save(string file, Contacts c)
        {
            try
            {

                // The list is serialized before any existing file is deleted, so that a failure
                // keeps it. Errors are shown in a message box and not rethrown.
                XmlSerializer xs = new XmlSerializer(c.GetType());
                MemoryStream memory = new MemoryStream();
                xs.Serialize(memory, c);

                if (File.Exists(file))
                {
                    File.Delete(file);
                }
                File.WriteAllBytes(file, memory.ToArray());
            }
            catch (Exception exp)
            {
                System.Windows.Forms.MessageBox.Show(exp.Message);
            }
        }

        #endregion

        #region 从XML文件中反序列化成对象

        public static Contacts Load(string file)
        {
            // Returns null without touching the file until MainWindow._MainWindow has been set.
            if (MainWindow._MainWindow == null) return null;

            // The first load creates the file, so later loads find it. If that save fails, its
            // message is shown and the empty book is still returned.
            if (!File.Exists(file))
            {
                Contacts CS = new Contacts();
                Save(file, CS);
                return CS;
            }

            XmlSerializer xs = new XmlSerializer(typeof(Contacts));

            StreamReader sr = File.OpenText(file);
            Contacts ret = new Contacts();

            // If the XML cannot be read, an empty Contacts is returned instead, and the file is
            // kept as <file>.bak before a save writes over it.
            try
            {
                ret = (Contacts)xs.Deserialize(sr);
            }
            catch (Exception ex)
            {
                File.Copy(file, file + ".bak", true);
                System.Windows.Forms.MessageBox.Show(ex.Message + "\n" + file + ".bak");
            }
            sr.Close();
            return ret;
        }

        #endregion
    }


}
