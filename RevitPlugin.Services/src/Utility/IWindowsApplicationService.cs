namespace RevitPlugin.Services.Utility
{
    /// <summary>
    /// Interface for WindowsApplicationService
    /// </summary>
	public interface IWindowsApplicationService
	{
		/// <summary>
		/// Shuts down the application
		/// </summary>
		void ShutDownApplication();

        /// <summary>
        /// Opens default system browser and opens links 
        /// </summary>
        /// <param name="url"></param>
        void OpenBrowserLink(string url);
	}
}
