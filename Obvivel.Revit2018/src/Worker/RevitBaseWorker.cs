/*
 * Manages a temporary copy of the master material data file and the temporary folder that holds
 * it, retrying file operations that fail. It also has a helper that runs an action inside a Revit
 * transaction. Creating the copy first empties the temporary folder, so each copy replaces all
 * earlier files there.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Obvivel.Revit2018.Worker
{
    public class RevitBaseWorker
    {
        /// <summary>
        /// With 15 retries and 1000 ms between tries, a stuck file is attempted 16 times over about
        /// 15 seconds before the error is passed on.
        /// </summary>
        protected const int NumRetries = 15;
        protected const int WaitTime = 1000;
        /// <summary>
        /// Static, so the path set by the last CreateTemporaryMasterMaterial call is shared by
        /// every instance.
        /// </summary>
        private static string _temporaryMasterMaterialPath;

        public void CreateTemporaryMasterMaterial()
        {
            CleanupTempFiles();
            _temporaryMasterMaterialPath = variables.TempRevitMaterialPath;

            if (!Directory.Exists(variables.TempFolderPath))
            {
                Directory.CreateDirectory(variables.TempFolderPath);
            }

            // The final true lets the copy overwrite a file already at the target path.
            RevitWorkManager.Execute(NumRetries, WaitTime, () => File.Copy(variables.RevitFamilyDataPath, _temporaryMasterMaterialPath, true));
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
            

            // Only files directly in the folder are deleted; subfolders are left.
            var files = Directory.GetFiles(variables.TempFolderPath);
            foreach (string theFile in files)
            {
                Execute(NumRetries, WaitTime, () => File.Delete(theFile));
            }
        }

        protected void Execute(int numRetries, int waitTime, Action action)
        {
            bool keepTrying = true;
            int retries = 0;
            do
            {
                try
                {
                    action();
                    keepTrying = false;
                }
                catch (Exception)
                {
                    retries++;
                    // Trace with numRetries 2: two failures raise retries to 1 and then 2, with a
                    // wait after each. A third failure makes retries 3, which is above 2, so the
                    // exception is rethrown.
                    if (retries > numRetries)
                    {
                        throw;
                    }
                    // Wait blocks the calling thread for the whole delay.
                    Delay(waitTime).Wait();
                }
            }
            while (keepTrying && retries <= numRetries);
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

        /// <summary>
        /// Commits only when the action returns without throwing. Otherwise disposing the started
        /// transaction rolls it back.
        /// </summary>
        protected static void InTransaction(Document document, string name, Action<Document> action)
        {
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
