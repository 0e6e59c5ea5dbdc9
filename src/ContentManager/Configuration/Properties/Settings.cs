using System.Configuration;

namespace ContentManager.Configuration.Properties
{
    /// <summary>
    /// The user's settings: the UI language of the workers and the forensic mode that the transfer
    /// and backup rules read.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("en-US")]
        public string UILanguage
        {
            get { return (string)this["UILanguage"]; }
            set { this["UILanguage"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ForensicMode
        {
            get { return (bool)this["ForensicMode"]; }
            set { this["ForensicMode"] = value; }
        }
    }
}
