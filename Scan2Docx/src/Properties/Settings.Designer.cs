namespace Scan2Docx.Properties
{
    /// <summary>
    /// The program's user settings.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        /// <summary>
        /// The one instance.
        /// </summary>
        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The file type filter last chosen in the import dialog.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int ImportFilterIndex
        {
            get { return ((int)(this["ImportFilterIndex"])); }
            set { this["ImportFilterIndex"] = value; }
        }
    }
}
