/*
 * Abstract base that gives Revit workers a temporary folder under the system temp path, named
 * after variables.AppName, and retried deletion of the files in it.
 */
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Obvivel.Revit2024.Worker
{
    public abstract class RevitWorker
    {
        protected const int NumRetries = 5;
        protected const int WaitTime = 1000;

        protected UIApplication RevitUIApp { get; private set; }

        protected Document ActiveDocument { get; set; }

        /// <summary>
        /// Static and null until SetupTemporaryFolders runs, so CleanupTempFiles does nothing
        /// before then.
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

            var files = Directory.GetFiles(TempFolderPath);

            foreach (string file in files)
            {
                // Each file is deleted through RevitWorkManager with 5 retries and a 1000 ms wait.
                RevitWorkManager.Execute(
                    NumRetries,
                    WaitTime,
                    () => File.Delete(file));
            }
        }
    }
}
