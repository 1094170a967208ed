/*
 * Abstract base for workers that holds the Revit UI application, the active document and a temp
 * folder path. CleanupTempFiles does nothing until SetupTemporaryFolders has set that path.
 */
using System.IO;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using RevitPlugin.Adapter.R2020.Worker;
using Autodesk.Revit.UI;

namespace Obvivel.Revit2020.Worker
{
	public abstract class RevitWorker
	{
		protected const int NumRetries = 5;
		protected const int WaitTime = 1000;

		protected UIApplication RevitUIApp { get; private set; }

		protected Document ActiveDocument { get; set; }

		/// <summary>
		/// Static, so the path one worker sets is shared by every worker.
		/// </summary>
		protected static string TempFolderPath { get; private set; }

		protected void SetupTemporaryFolders()
		{
			TempFolderPath = Path.Combine(Path.GetTempPath(), variables.AppName);

			if (!Directory.Exists(TempFolderPath))
			{
				Directory.CreateDirectory(TempFolderPath);
			}

		}

		protected void CleanupTempFiles()
		{

			if (TempFolderPath == null)
			{
				return;
			}

			// Only files directly in the folder are deleted; each is retried, up to 5 retries one
			// second apart.
			foreach (var file in Directory.GetFiles(TempFolderPath))
			{
				RevitWorkManager.Execute(NumRetries, WaitTime, () =>
				{
					File.Delete(file);
				});
			}
		}
	}
}
