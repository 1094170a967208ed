/*
 * Manages the add-in's temporary folder and retried file operations. CreateTemporaryMasterMaterial
 * empties the folder, creates it if needed and copies the material data file into it with retries.
 * Execute retries any action with a fixed wait, and InTransaction wraps an action in a named
 * transaction that commits only when the action returns.
 */
using Autodesk.Revit.DB;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Obvivel.Revit2024.Worker
{
    public class RevitBaseWorker
    {
        protected const int NumRetries = 15;
        protected const int WaitTime = 1000;

        /// <summary>
        /// Static, so every instance shares the last copied path.
        /// </summary>
        private static string _temporaryMasterMaterialPath;

        public void CreateTemporaryMasterMaterial()
        {
            CleanupTempFiles();
            _temporaryMasterMaterialPath = variables.TempRevitMaterialPath;

            if (!System.IO.Directory.Exists(variables.TempFolderPath))
            {
                System.IO.Directory.CreateDirectory(variables.TempFolderPath);
            }

            // Copy overwrites an earlier copy; retries go through RevitWorkManager with this
            // class's 15 retries and 1000 ms wait.
            RevitWorkManager.Execute(NumRetries, WaitTime, () =>
            {
                System.IO.File.Copy(variables.RevitFamilyDataPath, _temporaryMasterMaterialPath, true);
            });
        }

        public void CleanupTempFiles()
        {
            // Nothing is deleted when the path is unset or the folder is missing; otherwise each
            // file is deleted with Execute's retries.
            if (variables.TempFolderPath == null)
            {
                return;
            }

            if (!System.IO.Directory.Exists(variables.TempFolderPath))
            {
                return;
            }

            var files = System.IO.Directory.GetFiles(variables.TempFolderPath);

            foreach (string file in files)
            {
                Execute(
                    NumRetries,
                    WaitTime,
                    () =>
                    {
                        System.IO.File.Delete(file);
                    });
            }
        }

        /// <summary>
        /// Runs the action once plus up to numRetries retries, waiting waitTime ms after each
        /// failure: with 15 and 1000, a file that stays locked is tried 16 times over about 15 s
        /// and the 16th exception is rethrown.
        /// </summary>
        protected void Execute(int numRetries, int waitTime, Action action)
        {
            bool retry = true;
            int attempts = 0;

            do
            {
                try
                {
                    action.Invoke();
                    retry = false;
                }
                catch (Exception)
                {
                    attempts++;
                    if (attempts > numRetries)
                    {
                        throw;
                    }

                    // Wait before the next attempt.
                    Delay(waitTime).Wait();
                }
            }
            while (retry && attempts <= numRetries);
        }

        protected void SetupTemporaryFolders()
        {
            if (!System.IO.Directory.Exists(variables.TempFolderPath))
            {
                System.IO.Directory.CreateDirectory(variables.TempFolderPath);
            }
        }

        private string TemporaryMasterMaterialPath => _temporaryMasterMaterialPath;

        /// <summary>
        /// Blocks with a WinForms message box until the user closes it.
        /// </summary>
        protected static void DisplayErrorMessage(string message)
        {
            System.Windows.Forms.MessageBox.Show(message);
        }

        protected static void InTransaction(Document document, string name, Action<Document> action)
        {
            // If the action throws, disposing the started transaction rolls it back.
            using (var transaction = new Transaction(document, name))
            {
                transaction.Start();
                action.Invoke(document);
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
