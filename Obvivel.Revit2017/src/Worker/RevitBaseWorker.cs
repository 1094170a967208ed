/*
 * Manages a temporary copy of the material family data file and retries file operations that may
 * fail. CreateTemporaryMasterMaterial clears the temp folder, makes sure it exists and copies the
 * data file into it, overwriting any copy left behind. CleanupTempFiles deletes each file through
 * the retry helper Execute, which repeats the action until it succeeds or the attempts run out.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.IO;

using Autodesk.Revit.DB;       // 获取UIDocument，UIApplication

namespace Obvivel.Revit2017.Worker
{

    public class RevitBaseWorker
    {
        /// <summary>
        /// With Execute, 15 retries of 1000 ms each mean up to 16 attempts and about 15 seconds of
        /// waiting before the last error is rethrown.
        /// </summary>
        protected const int NumRetries = 15;
        protected const int WaitTime = 1000;

        /// <summary>
        /// Static, so the path set by one instance is seen by every instance.
        /// </summary>
        private static string _temporaryMasterMaterialPath;
        private string TemporaryMasterMaterialPath
        {
            get { return _temporaryMasterMaterialPath; }
        }


        public void CreateTemporaryMasterMaterial() 
        {
            // Clearing first removes every file in the temp folder, not just an earlier material
            // copy.
            CleanupTempFiles();    // on the way in we check for any existing temp files and clean them up.

            _temporaryMasterMaterialPath = variables.TempRevitMaterialPath;

            if (!Directory.Exists(variables.TempFolderPath))
            {
                Directory.CreateDirectory(variables.TempFolderPath);
            }

            RevitWorkManager.Execute(NumRetries, WaitTime, () => { File.Copy(variables.RevitFamilyDataPath, TemporaryMasterMaterialPath, true);
            });
        }

        public void CleanupTempFiles()
        {
            // Only files directly in the folder are deleted; subfolders stay.
            if (variables.TempFolderPath == null || !Directory.Exists(variables.TempFolderPath))
                return;

            foreach (var theFile in Directory.GetFiles(variables.TempFolderPath))
            {
                Execute(NumRetries, WaitTime, () => File.Delete(theFile));
            }
        }

        protected static void DisplayErrorMessage(string message)
        {
            MessageBox.Show(message);
        }

        /// <summary>
        /// The action runs inside the open transaction, which is committed afterwards. If the
        /// action throws, disposing the started transaction rolls it back.
        /// </summary>
        protected static void InTransaction(Document document, string name, Action<Document> action)
        {
            using (var transaction = new Transaction(document, name))
            {
                transaction.Start();

                action(document);

                transaction.Commit();
            }
        }

        protected void Execute(int numRetries, int waitTime, Action action)
        {
            var retry = true;
            var count = 0;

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
                    // count counts failures. With numRetries 2, failures 1 and 2 each wait and the
                    // third failure throws, so at most three attempts run; with 0, the first
                    // failure is rethrown.
                    if (count > numRetries) throw;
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

        private static Task Delay(int milliseconds)
        {
            // Task.Delay keeps its timer alive until it fires, then disposes it.
            return Task.Delay(milliseconds);
        }
    }
}
