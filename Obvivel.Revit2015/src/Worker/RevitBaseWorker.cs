/*
 * Keeps a temporary copy of the master material data file and runs file operations with retries.
 * CreateTemporaryMasterMaterial clears the temp folder, makes sure it exists, then copies the
 * resources .dat file to the temp .rfa path. CleanupTempFiles deletes every file in that folder,
 * retrying each one. InTransaction wraps a document change so that it is committed only when the
 * change succeeds.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Autodesk.Revit.DB;

namespace Obvivel.Revit2015.Worker
{
    public class RevitBaseWorker
    {
        protected const int NumRetries = 15;
        protected const int WaitTime = 1000;
        /// <summary>
        /// Static, so every instance shares it; set by CreateTemporaryMasterMaterial.
        /// </summary>
        private static string _temporaryMasterMaterialPath;
        public void CreateTemporaryMasterMaterial()
        {
            // Clears files left from earlier runs before the new copy is made.
            CleanupTempFiles();

            _temporaryMasterMaterialPath = variables.TempRevitMaterialPath;

            if (!System.IO.Directory.Exists(variables.TempFolderPath))
            {
                System.IO.Directory.CreateDirectory(variables.TempFolderPath);
            }
            // The copy goes through RevitWorkManager.Execute with the same retry count and wait
            // time as this class.
            RevitWorkManager.Execute(NumRetries,WaitTime, 
                () =>
            {
                // Overwrite is true, so a copy already at the target path is replaced.
                System.IO.File.Copy(variables.RevitFamilyDataPath, _temporaryMasterMaterialPath, true);
            });
        }

        public void CleanupTempFiles()
        {
            if (variables.TempFolderPath == null)
                return;

            if (!System.IO.Directory.Exists(variables.TempFolderPath))
                return;

            // Each file gets its own retry budget. A file that still fails after all retries
            // throws and stops the remaining deletions.
            foreach (string file in System.IO.Directory.GetFiles(variables.TempFolderPath))
            {
                Execute(NumRetries, WaitTime,
                    () =>
                    {
                        System.IO.File.Delete(file);
                    });
            }
        }
        /// <summary>
        /// Makes one first attempt plus up to numRetries retries. With 15 and 1000, a failure on
        /// attempt 16 makes tries 16, which exceeds 15, so the exception is rethrown after about 15
        /// seconds of waiting. Success on any attempt ends the loop.
        /// </summary>
        protected void Execute(int numRetries, int waitTime, Action action)
        {
            bool retry = true;
            int tries = 0;
            do
            {
                try
                {
                    action.Invoke();
                    retry = false;
                }
                catch (Exception)
                {
                    tries++;
                    if (tries > numRetries)
                    {
                        throw;
                    }
                    else
                        Delay(waitTime).Wait();
                }
            }
            while (retry && tries <= numRetries);
        }

        protected void SetupTemporaryFolders()
        {
            if (!System.IO.Directory.Exists(variables.TempFolderPath))
            {
                System.IO.Directory.CreateDirectory(variables.TempFolderPath);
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
        /// <summary>
        /// The transaction is committed only if the action returns without throwing; otherwise
        /// disposing the started transaction rolls it back.
        /// </summary>
        protected static void InTransaction(Document document, string name, Action<Document> action)
        {
            using (Transaction transaction = new Transaction(document, name))
            {
                transaction.Start();

                action.Invoke(document);

                transaction.Commit();
            }
        }


        static Task Delay(int milliseconds)
        {
            // Task.Delay keeps its timer alive until it fires, then disposes it.
            return Task.Delay(milliseconds);
        }
    }
}
