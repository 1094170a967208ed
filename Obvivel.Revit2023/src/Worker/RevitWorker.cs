/*
 * An abstract base for workers that holds the Revit UI application, the active document and a temp
 * folder for generated files. SetupTemporaryFolders sets the static folder path and creates the
 * folder. CleanupTempFiles returns at once while that path is null, so the setup method must run
 * first for cleanup to have any effect.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using RevitPlugin.Services.Communications;
using File = System.IO.File;
using System.Runtime.CompilerServices;
using Autodesk.Revit.ApplicationServices;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Obvivel.Revit2023.Worker
{
    public abstract class RevitWorker
    {
        protected Autodesk.Revit.UI.UIApplication RevitUIApp { get; private set; }
        protected Autodesk.Revit.DB.Document ActiveDocument { get; set; }


        protected const int NumRetries = 5;
        protected const int WaitTime = 1000;

        /// <summary>
        /// Static, so one value is shared by all worker instances once any of them sets it up.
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


        /// <summary>
        /// Removes any files made before so that we always have a new
        /// rfa file to work from. 
        /// </summary>
        protected void CleanupTempFiles()
        {
            if (TempFolderPath == null)
            {
                return;
            }


            // Each file's deletion is handed to RevitWorkManager.Execute with NumRetries and
            // WaitTime. In this class those are 5 retries and 1000, not the 15 used by
            // RevitBaseWorker.
            foreach (var file in Directory.GetFiles(TempFolderPath))
            {
                RevitWorkManager.Execute(NumRetries, WaitTime, () => File.Delete(file));
            }
        }
    }
}
