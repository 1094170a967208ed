namespace RevitPlugin.Services.Utility
{
	public interface IPluginSettingsManager
	{
		/// <summary>
		/// Checks if update service should do updates
		/// </summary>
		bool? DoUpdates
		{
			// Null means no choice has been stored yet.
			get; set;
		}

		/// <summary>
		/// Saves configuration file to disk
		/// </summary>
		void Save();
	}
}
