/*
 * Base for the workers that RevitWorkManager calls. DoWork and DoGet record the Revit UI
 * application, and DoWork also stores the data provider that AppData reads, so AppData works only
 * after DoWork has run. Temporary files use one static folder shared by all workers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitPlugin.Adapter.R2020.Helpers;
using RevitPlugin.Services.Communications;
using static RevitPlugin.Adapter.R2020.Worker.RevitWorkManager;

namespace RevitPlugin.Adapter.R2020.Worker
{
    public abstract class RevitWorker
    {
        protected const int NumRetries = 5;
        protected const int WaitTime = 1000;
        protected UIApplication RevitUIApp { get; private set; }
        protected Document ActiveDocument { get; set; }
        protected static string TempFolderPath { get; private set; }
        
        private Func<DynamicDictionary> _appDataFunc;
        protected dynamic AppData => _appDataFunc.Invoke();

        public virtual void DoWork(UIApplication uiApp, RevitAction action, Func<DynamicDictionary> getDataFunc, Dictionary<string, string> additionalData)
        {
            RevitUIApp = uiApp;
            _appDataFunc = getDataFunc;
        }

        public virtual string DoGet(UIApplication uiApp, RevitAction action)
        {
            RevitUIApp = uiApp;
            return null;
        }

        protected void SetupTemporaryFolders()
        {
            // The folder is the system temp path plus AppBase.AppName, e.g. %TEMP%\<AppName>.
            TempFolderPath = Path.Combine(Path.GetTempPath(), AppBase.AppName);
            if (!Directory.Exists(TempFolderPath))
            {
                Directory.CreateDirectory(TempFolderPath);
            }
        }

        protected void CleanupTempFiles()
        {
            if (TempFolderPath == null)
                return;

            // Only files directly in the folder are deleted. Each delete gets up to six attempts
            // one second apart, and a file still locked after that throws and stops the remaining
            // deletions.
            string[] fileNames = Directory.GetFiles(TempFolderPath);
            foreach (string fileName in fileNames)
            {
                Execute(NumRetries, WaitTime, () => { File.Delete(fileName); });
            }
        }
    }
}
