namespace RevitPlugin.Services.Utility
{
	/// <summary>
	/// Implements a banner downloader. 
	/// </summary>
	public interface IBannerDownloader
	{
		/// <summary>
		/// Returns the image as a string
		/// </summary>
		string GetImage();

		/// <summary>
		/// Returns the link as a string
		/// </summary>
		string GetLink();
	}
}
