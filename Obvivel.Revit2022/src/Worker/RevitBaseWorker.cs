/*
 * Handles temporary files for the material data and provides retry and transaction helpers.
 * CreateTemporaryMasterMaterial first empties the temporary folder and then makes sure it exists.
 * It then copies the material data file into that folder, retrying on failure. Deletions during
 * cleanup go through Execute, which repeats an action with a fixed delay. The copy's path is held
 * in a static field shared by all instances.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using RevitPlugin.Services.Communications;

namespace Obvivel.Revit2022.Worker
{
    public class RevitBaseWorker
    {
        /// <summary>
        /// With 15 retries and 1000 ms waits, an action is tried up to 16 times, with about 15
        /// seconds of waiting.
        /// </summary>
        protected const int NumRetries = 15;
        protected const int WaitTime = 1000;

        private static string _temporaryMasterMaterialPath;
        public void CreateTemporaryMasterMaterial()
        {
            // Clearing the folder first also removes any copy left by an earlier call.
            CleanupTempFiles();
            _temporaryMasterMaterialPath = variables.TempRevitMaterialPath;
            if (!Directory.Exists(variables.TempFolderPath))
            {
                Directory.CreateDirectory(variables.TempFolderPath);
            }
            RevitWorkManager.Execute(NumRetries, WaitTime, () =>
            {
                // Overwrite is set, so an existing file at the target does not stop the copy.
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
            // Only files directly in the folder are deleted; subfolders stay.
            foreach (string file in Directory.GetFiles(variables.TempFolderPath))
            {
                Execute(NumRetries, WaitTime, () =>
                {
                    File.Delete(file);
                });
            }
        }

        protected void Execute(int numRetries, int waitTime, Action action)
        {
            bool retry = true;
            int count = 0;
            do
            {
                try
                {
                    action();
                    retry = false;
                }
                catch (Exception)
                {
                    count++;
                    // Trace with numRetries 15: failures 1 to 15 each wait and loop again, and
                    // failure 16 makes count 16, which rethrows the last exception.
                    if (count > numRetries)
                    {
                        throw;
                    }
                    // Wait blocks the calling thread for the whole delay.
                    Delay(waitTime).Wait();
                }
            } while (retry && count <= numRetries);
        }

        protected void SetupTemporaryFolders()
        {
            if (!Directory.Exists(variables.TempFolderPath))
            {
                Directory.CreateDirectory(variables.TempFolderPath);
            }
        }

        private string TemporaryMasterMaterialPath => _temporaryMasterMaterialPath;
        protected static void DisplayErrorMessage(string message)
        {
            MessageBox.Show(message);
        }

        protected static void InTransaction(Document document, string name, Action<Document> action)
        {
            // An exception from action skips the commit, and disposing the started transaction
            // rolls it back.
            using (Transaction transaction = new Transaction(document, name))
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
