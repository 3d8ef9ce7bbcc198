/*
 * Typed access to user-scoped settings through ApplicationSettingsBase: each property reads and
 * writes the indexer under its own name, and the attribute supplies the default, converted from
 * its string to the property's type. Values come from the user's configuration file on first read,
 * and changes are written back only when Save is called on the instance. One shared instance is
 * reached through Default. The boolean flags control whether list columns are shown.
 */
namespace SelteRex.DesktopClient.WPF.Properties
{
    /// <summary>
    /// 用户设置，保存在用户配置文件中
    /// </summary>
    internal sealed partial class Settings : System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the new instance so reads and writes from several threads are
        /// serialized; it is built once, before the class is first used.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// "1900/01/01" until the first run.
        /// </summary>
        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("1900/01/01")]
        public string _AppFirstRunDateTime
        {
            // The indexer key must equal the property name; a different spelling throws a
            // settings-not-found exception at run time.
            get { return (string)this["_AppFirstRunDateTime"]; }
            set { this["_AppFirstRunDateTime"] = value; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("")]
        public string _AppCopyRight
        {
            get { return (string)this["_AppCopyRight"]; }
            set { this["_AppCopyRight"] = value; }
        }

        /// <summary>
        /// The default text "True" is converted to bool, so each column shows until the user turns
        /// it off.
        /// </summary>
        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("True")]
        public bool IsManColunmVisible
        {
            get { return (bool)this["IsManColunmVisible"]; }
            set { this["IsManColunmVisible"] = value; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("True")]
        public bool CompanyNameColumnVisible
        {
            get { return (bool)this["CompanyNameColumnVisible"]; }
            set { this["CompanyNameColumnVisible"] = value; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("True")]
        public bool TitleColunmVisible
        {
            get { return (bool)this["TitleColunmVisible"]; }
            set { this["TitleColunmVisible"] = value; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("True")]
        public bool RealAddressColumnVisible
        {
            get { return (bool)this["RealAddressColumnVisible"]; }
            set { this["RealAddressColumnVisible"] = value; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("True")]
        public bool PhoneCallColumnVisible
        {
            get { return (bool)this["PhoneCallColumnVisible"]; }
            set { this["PhoneCallColumnVisible"] = value; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("True")]
        public bool LastEmailSubjectColumnVisible
        {
            get { return (bool)this["LastEmailSubjectColumnVisible"]; }
            set { this["LastEmailSubjectColumnVisible"] = value; }
        }
    }
}
