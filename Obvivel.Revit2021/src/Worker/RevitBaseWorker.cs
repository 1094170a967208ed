/*
 * Manages the plugin's temporary folder and retries file operations that can fail for a while.
 * CreateTemporaryMasterMaterial empties the folder, makes sure it exists and copies the material
 * data file into it, overwriting any earlier copy. CleanupTempFiles deletes each file with its own
 * retry run. Execute supplies a retry loop, and InTransaction wraps a document change in a named
 * transaction.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitPlugin.Services.Communications;

namespace Obvivel.Revit2021.Worker
{
    public class RevitBaseWorker
    {
        protected const int NumRetries = 15;
        protected const int WaitTime = 1000;
        /// <summary>
        /// Static, so once any instance has run CreateTemporaryMasterMaterial, every instance
        /// shares the copied file's path.
        /// </summary>
        private static string _temporaryMasterMaterialPath;

        public void CreateTemporaryMasterMaterial()
        {
            // Runs before the directory check; if the folder does not exist yet, it returns at
            // once.
            CleanupTempFiles();
            _temporaryMasterMaterialPath = variables.TempRevitMaterialPath;
            if (!Directory.Exists(variables.TempFolderPath))
            {
                Directory.CreateDirectory(variables.TempFolderPath);
            }
            // Passes NumRetries and WaitTime (15 and 1000) to RevitWorkManager.Execute for the
            // copy.
            RevitWorkManager.Execute(NumRetries, WaitTime, () =>
            {
                File.Copy(variables.RevitFamilyDataPath, _temporaryMasterMaterialPath, true);
            });
        }

        public void CleanupTempFiles()
        {
            if (variables.TempFolderPath == null)
            {
                return;
            }

            if (!Directory.Exists(variables.TempFolderPath))
                {
                    return;
                }

            // Only files directly in the folder are deleted; subfolders and their contents stay.
            foreach (var theFile in Directory.GetFiles(variables.TempFolderPath))
            {
                Execute(NumRetries, WaitTime, () =>
                {
                    File.Delete(theFile);
                });
            }
        }

        /// <summary>
        /// After each failure it waits waitTime ms and tries again. With 15 and 1000, failures 1 to
        /// 15 each add a one-second wait, and the 16th raises iterations to 16, above 15, so the
        /// exception is rethrown with its original stack. The loop ends only on success or that
        /// rethrow.
        /// </summary>
        protected void Execute(int numRetries, int waitTime, System.Action action)
        {
            var retry = true;
            var iterations = 0;

            do
            {
                try
                {
                    action();
                    retry = false;
                }
                catch (Exception)
                {
                    iterations++;
                    if (iterations > numRetries)
                    {
                        throw;
                    }
                    // Wait blocks the calling thread for the whole delay.
                    Delay(waitTime).Wait();
                }
            } while (retry && iterations <= numRetries);
        }

        protected void SetupTemporaryFolders()
        {
            if (!Directory.Exists(variables.TempFolderPath))
            {
                Directory.CreateDirectory(variables.TempFolderPath);
            }
        }

        private string TemporaryMasterMaterialPath
        {
            get
            {
                return _temporaryMasterMaterialPath;
            }
        }

        protected static void DisplayErrorMessage(string message)
        {
            MessageBox.Show(message);
        }

        protected static void InTransaction(Document document, string name, Action<Document> action)
        {
            // If the action throws, disposing the started transaction rolls it back.
            using (var transaction = new Transaction(document, name))
            {
                transaction.Start();

                action(document);

                transaction.Commit();
            }
        }

        private static Task Delay(int milliseconds)
        {
            // Task.Delay keeps its timer alive until it fires, then disposes it.
            return Task.Delay(milliseconds);
        }
    }
}
