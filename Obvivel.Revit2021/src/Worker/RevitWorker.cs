/*
 * Base for workers that holds the Revit UI application, the active document and a temp folder
 * path, which is static and so shared by every subclass. SetupTemporaryFolders must run before
 * CleanupTempFiles; until it does, the path is null and cleanup does nothing.
 */
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitPlugin.Services.Communications;

namespace Obvivel.Revit2021.Worker
{
    public abstract class RevitWorker
    {
        protected const int NumRetries = 5;
        protected const int WaitTime = 1000;

        protected UIApplication RevitUIApp { get; private set; }
        protected Document ActiveDocument { get; set; }
        protected static string TempFolderPath { get; private set; }

        protected void SetupTemporaryFolders()
        {
            // Same location as variables.TempFolderPath.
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

            foreach (var theFile in Directory.GetFiles(TempFolderPath))
            {
                // Each deletion is passed on its own to RevitWorkManager.Execute with NumRetries 5
                // and WaitTime 1000.
                RevitWorkManager.Execute(NumRetries, WaitTime, () =>
                {
                    File.Delete(theFile);
                });
            }
        }
    }
}
