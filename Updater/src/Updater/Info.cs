namespace Updater
{
    /// <summary>
    /// Class for storing update data
    /// </summary>
    public class Info
    {
        /// <summary>
        /// Setters are internal, so only this assembly can fill the fields.
        /// </summary>
        public System.Version LatestVersion { get; internal set; }
        public string Changelog { get; internal set; }
        public string DownloadURL { get; internal set; }

        public Info()
        {
            LatestVersion = new System.Version(0, 0, 0, 0);
            Changelog = "";
            DownloadURL = "";
        }

        public Info(System.Version latest, string changes, string url)
        {
            LatestVersion = latest;
            Changelog = changes;
            DownloadURL = url;
        }
    }
}
