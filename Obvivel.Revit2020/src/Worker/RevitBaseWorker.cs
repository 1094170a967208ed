using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using RevitPlugin.Adapter.R2020.Worker;
using Form = System.Windows.Forms.Form;
using MessageBox = System.Windows.Forms.MessageBox;

namespace Obvivel.Revit2020.Worker
{

	/// <summary>
	/// File helpers for the temporary copy of the master material data, with retries for files that
	/// are briefly locked.
	/// </summary>
	public class RevitBaseWorker
	{

		#region Retry Logic

		/// <summary>
		/// Up to 16 attempts, with a 1 s wait after each failure, so about 15 s at most before
		/// giving up.
		/// </summary>
		protected const int NumRetries = 15;
		protected const int WaitTime = 1000;		// 1 Second

		#endregion

		#region Temporary Files Logic

		/// <summary>
		///     Populated in the CreateTemporaryMasterMaterial method below
		/// </summary>
		private static string _temporaryMasterMaterialPath;

		private string TemporaryMasterMaterialPath
		{
			get { return _temporaryMasterMaterialPath; }
		}

		/// <summary>
		///     Here we are creating the temp folders we need if they do not already exist
		/// </summary>
		public void CreateTemporaryMasterMaterial()
		{
			// Empties the temp folder first, so only the fresh copy remains.
			CleanupTempFiles();
			_temporaryMasterMaterialPath = variables.TempRevitMaterialPath;

			if (!Directory.Exists(variables.TempFolderPath))
			{
				Directory.CreateDirectory(variables.TempFolderPath);
			}

			// Retried because the destination may still be locked; overwrite is allowed.
			RevitWorkManager.Execute(NumRetries, WaitTime, () =>
			{
				File.Copy(variables.RevitFamilyDataPath, _temporaryMasterMaterialPath, true);
			});
		}

		/// <summary>
		///     Delete any data in the temp folder path we use to create family cache files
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
				// Each file is retried on its own. A file still locked after all retries throws
				// and stops the loop.
				Execute(NumRetries, WaitTime, () =>
				{
					File.Delete(file);
				});
			}
		}

		/// <summary>
		///     Runs the action, retrying after a wait while it throws, up to the given number of retries.
		/// </summary>
		/// <param name="action">Action to take.</param>
		protected void Execute(int numRetries, int waitTime, Action action)
		{
			var retry = true;
			var count = 0;
			do
			{
				try
				{
					action.Invoke();
					retry = false;
				}
				catch (Exception)
				{
					count++;
					// Example: with numRetries 15, the action runs at most 16 times and the last
					// exception is rethrown.
					if (count > numRetries)
					{
						throw;
					}
					// Blocks the calling thread for the wait.
					Delay(waitTime).Wait();
				}
			} while (retry && count <= numRetries);
		}

		private static Task Delay(int milliseconds)
		{
			// Task.Delay keeps its timer alive until it fires, then disposes it.
			return Task.Delay(milliseconds);
		}

		protected void SetupTemporaryFolders()
		{
			if (!Directory.Exists(variables.TempFolderPath))
			{
				Directory.CreateDirectory(variables.TempFolderPath);
			}
		}

		#endregion

		#region General Purpose Logic

		/// <summary>
		///     Helper method that throws an error out to a message box.
		/// </summary>
		/// <param name="message">Message to show.</param>
		protected static void DisplayErrorMessage(string message)
		{
			MessageBox.Show(message);
		}

		/// <summary>
		///     Top level helper method to simplify adding the transaction lines in code.
		/// </summary>
		/// <param name="document"></param>
		/// <param name="name"></param>
		/// <param name="action"></param>
		protected static void InTransaction(Document document, string name, Action<Document> action)
		{
			using (var t = new Transaction(document, name))
			{
				t.Start();
				// Commit is reached only when the action returns without throwing; otherwise
				// disposing the started transaction rolls it back.
				action(document);
				t.Commit();
			}
		}

		#endregion

	}
}
