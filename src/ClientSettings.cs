using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// 客户端设置；新建对象的值就是初始设置
    /// </summary>
    public class ClientSettings
    {
        public ClientSettings()
        {
            // The first-run mark that MainWindow compares with: the trial starts at the first run.
            NeedParam = Convert.ToBase64String(Encoding.ASCII.GetBytes(DateTime.Parse("1900/1/1").ToString()));
            CopyRightString = "";
            DefaultMailMessagesFolder = "";
            FirstRun = true;
            ManualReceiveMail = false;
            NeedAnswerExit = true;
            NeedPassword = false;
            Password = "";
            Theme = "Dark";
            DefaultAccount = "";
        }

        public string NeedParam { get; set; }

        /// <summary>
        /// Base64 of the activation code.
        /// </summary>
        public string CopyRightString { get; set; }

        /// <summary>
        /// The data folder; "" is the program's folder.
        /// </summary>
        public string DefaultMailMessagesFolder { get; set; }

        public bool FirstRun { get; set; }

        public bool ManualReceiveMail { get; set; }

        public bool NeedAnswerExit { get; set; }

        public bool NeedPassword { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// "Light" or "Dark".
        /// </summary>
        public string Theme { get; set; }

        /// <summary>
        /// E-mail address of the default account.
        /// </summary>
        public string DefaultAccount { get; set; }

        public static void Save(string file, ClientSettings settings)
        {
            XmlSerializer xs = new XmlSerializer(typeof(ClientSettings));
            using (StreamWriter sw = File.CreateText(file))
            {
                xs.Serialize(sw, settings);
            }
        }

        /// <summary>
        /// 没有文件时返回初始设置；文件格式不正确时抛出异常
        /// </summary>
        public static ClientSettings Load(string file)
        {
            if (!File.Exists(file))
            {
                return new ClientSettings();
            }
            XmlSerializer xs = new XmlSerializer(typeof(ClientSettings));
            using (StreamReader sr = File.OpenText(file))
            {
                return (ClientSettings)xs.Deserialize(sr);
            }
        }
    }
}
