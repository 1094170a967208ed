/*
 * Abstract base that holds the Revit application, the active document and a temporary folder path
 * for workers. The folder path is static, so every subclass shares it. It starts null, and
 * CleanupTempFiles does nothing until SetupTemporaryFolders has set it.
 */
using System.IO;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI.Events;
using RevitPlugin.Adapter.R2022.Helpers;
using RevitPlugin.Adapter.R2022.Worker;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Document = Autodesk.Revit.DB.Document;

namespace Obvivel.Revit2022.Worker
{
    public abstract class RevitWorker
    {
        protected const int NumRetries = 5;
        protected const int WaitTime = 1000;
        protected UIApplication RevitUIApp { get; private set; }
        protected Document ActiveDocument { get; set; }
        /// <summary>
        /// Set only by SetupTemporaryFolders, and shared by all workers.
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
            // Each top-level file is deleted on its own retry, at five retries and one-second
            // waits.
            foreach (string file in Directory.GetFiles(TempFolderPath))
            {
                RevitWorkManager.Execute(NumRetries, WaitTime, () =>
                {
                    File.Delete(file);
                });
            }
        }
    }
}
