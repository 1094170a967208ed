/*
 * Abstract base that holds the Revit UI application, the active document and a temp folder under
 * the system temp path named after the app. SetupTemporaryFolders sets the folder path and creates
 * the folder; until it runs, CleanupTempFiles does nothing. Cleanup deletes each file with
 * RevitWorkManager.Execute, using 5 retries and 1000 ms waits.
 */
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Obvivel.Revit2015.Worker
{
    public abstract class RevitWorker
    {
        protected const int NumRetries = 5;
        protected const int WaitTime = 1000;

        protected UIApplication RevitUIApp
        {
            get;
            private set;
        }
        protected Document ActiveDocument
        {
            get;
            set;
        }
        /// <summary>
        /// Static, so it is shared by every worker; it stays null until SetupTemporaryFolders runs.
        /// </summary>
        protected static string TempFolderPath
        {
            get;
            private set;
        }

        protected void SetupTemporaryFolders()
        {
            TempFolderPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), variables.AppName);

            if (!System.IO.Directory.Exists(TempFolderPath))
            {
                System.IO.Directory.CreateDirectory(TempFolderPath);
            }
        }

        protected void CleanupTempFiles()
        {
            if (TempFolderPath == null)
                return;

            foreach (string file in System.IO.Directory.GetFiles(TempFolderPath))
            {
                RevitWorkManager.Execute(NumRetries, WaitTime,
                    () =>
                    {
                        System.IO.File.Delete(file);
                    });
            }
        }
    }
}
