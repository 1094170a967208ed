using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Autodesk.Revit.DB;


namespace Obvivel.Revit2023.Worker
{
    /// <summary>
    /// Helpers for the temporary copy of the material data file, with retrying file operations.
    /// </summary>
    public class RevitBaseWorker
    {
        #region Protected Properties
        /// <summary>
        /// 15 retries at 1000 ms each allow up to 16 attempts and about 15 seconds of waiting
        /// before the last exception escapes.
        /// </summary>
        protected const int NumRetries = 15;
        protected const int WaitTime = 1000;
        private static string _temporaryMasterMaterialPath;

        #endregion

        /// <summary>
        /// The temp folder is cleared first, so each run works from a fresh copy. The copy
        /// overwrites any existing file and is retried against transient failures such as a locked
        /// file.
        /// </summary>
        public void CreateTemporaryMasterMaterial()
        {
            CleanupTempFiles();

            _temporaryMasterMaterialPath = variables.TempRevitMaterialPath;

            if (!Directory.Exists(variables.TempFolderPath))
            {
                Directory.CreateDirectory(variables.TempFolderPath);
            }


            RevitWorkManager.Execute(NumRetries, WaitTime, () =>
            {
                File.Copy(variables.RevitFamilyDataPath,
                    _temporaryMasterMaterialPath, true);
            });
        }

        /// <summary>
        /// Removes any files made before so that we always have a new
        /// rfa file to work from. 
        /// </summary>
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
            foreach (var file in Directory.GetFiles(variables.TempFolderPath))
            {

                Execute(NumRetries, WaitTime, () => File.Delete(file));
            }
        }

        #region Protected Methods


        /// <summary>
        /// Runs action up to numRetries + 1 times. After the last failure, the original exception
        /// is rethrown with its stack trace. With numRetries 0 there is one attempt.
        /// </summary>
        protected void Execute(int numRetries, int waitTime, Action action)
        {



            var doRetry = true;
            var retried = 0;
            do
            {
                try
                {
                    action();
                    doRetry = false;
                }
                catch (Exception)
                {
                    retried++;
                    if (retried > numRetries)
                    {
                        throw;
                    }

                    // Blocks the calling thread for waitTime milliseconds between attempts.
                    Delay(waitTime).Wait();
                }
            } while (doRetry && retried <= numRetries);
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
            get { return _temporaryMasterMaterialPath; }
        }


        /// <summary>
        /// Displays an error message. Centralized method so that we can change the implementation of 
        /// how we show an error later on if we decide to not use a winforms messagebox
        /// </summary>
        /// <param name="message"></param>
        protected static void DisplayErrorMessage(string message)
        {
            MessageBox.Show(message);
        }
     

        /// <summary>
        /// Convenience method to open a transaction and perform an action and close a transaction
        /// </summary>
        /// <param name="document"></param>
        /// <param name="name"></param>
        /// <param name="action"></param>
        protected static void InTransaction(Document document, string name, Action<Document> action)
        {
            // Commits only if action returns normally; otherwise disposing the started
            // transaction rolls it back.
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
        #endregion Protected Methods



        #region Public Methods


        #endregion
    }
}
