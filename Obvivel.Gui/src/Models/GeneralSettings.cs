namespace Obvivel.Gui.Models
{
    /// <summary>
    /// No defaults are set here, so every flag starts false and LatestVersionNumber starts null
    /// until settings are loaded.
    /// </summary>
    public class GeneralSettings
    {
        /// <summary>
        /// Minimizes the source wall box
        /// </summary>
        public bool IsAutoMinimized { get; set; }

        /// <summary>
        /// Whether to show the help text when opening the app
        /// </summary>
        public bool ShowHelpOnStartup { get; set; }

        /// <summary>
        /// The latest version available on the server
        /// </summary>
        public string LatestVersionNumber { get; set; }

        public bool ShowExportButton { get; set; }

        /// <summary>
        /// Whether the latest version is an upgrade
        /// If it is not an upgrade, then it is an update either
        /// for a new row, or for the old updates in the version text
        /// </summary>
        public bool IsUpgrade { get; set; }
    }
}
