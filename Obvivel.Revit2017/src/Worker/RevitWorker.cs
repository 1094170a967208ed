/*
 * Holds the Revit application, the active document and a shared temp folder for worker subclasses.
 * Its cleanup deletes the folder's files, passing five retries to RevitWorkManager.
 */
using System.IO;
using System.Windows.Forms;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using Obvivel.Revit2017;

namespace Obvivel.Revit2017.Worker
{
    public abstract class RevitWorker
    {
        protected const int NumRetries = 5;
        protected const int WaitTime = 1000;

        protected UIApplication RevitUIApp { get; private set; }

        protected Document ActiveDocument { get; set; }

        /// <summary>
        /// Static and null until SetupTemporaryFolders runs, so CleanupTempFiles does nothing
        /// before that.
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
        /// 删除临时文件
        /// </summary>
        protected void CleanupTempFiles()
        {
            if (TempFolderPath == null)
                return;

            foreach (var theFile in Directory.GetFiles(TempFolderPath))
            {
                RevitWorkManager.Execute(NumRetries, WaitTime, () => File.Delete(theFile));
            }
        }
    }
}
