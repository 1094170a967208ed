/*
 * Base for worker types that share a temporary folder under the system temp path, named after the
 * application, and can empty it with retried deletes.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitPlugin.Adapter.R2018;
using RevitPlugin.Adapter.R2018.Worker;
using RevitPlugin.Services.Communications;
using System.IO;

namespace Obvivel.Revit2018.Worker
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
            foreach (string theFile in files)
            {
                // Uses 5 retries at 1000 ms, fewer than the 15 in RevitBaseWorker.
                RevitWorkManager.Execute(NumRetries, WaitTime, () => File.Delete(theFile));
            }
        }
    }
}
