using System.Configuration;

namespace winVEXOSUtil.Properties
{
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>The last package chosen with Browse.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string FWPath
        {
            get { return (string)this["FWPath"]; }
            set { this["FWPath"] = value; }
        }

        /// <summary>The firmware server; the default is the stand-in of stubs/server.py.</summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("http://localhost:8008/")]
        public string ServerURL
        {
            get { return (string)this["ServerURL"]; }
        }
    }
}
