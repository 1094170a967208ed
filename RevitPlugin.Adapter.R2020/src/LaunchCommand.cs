/*
 * Ribbon command that starts the external program, or activates its window if the process started
 * earlier is still running. The process is kept in a static field shared by all runs of the
 * command, and closing the document that was active at launch closes and kills that process.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using RevitPlugin.Adapter.R2020;

namespace RevitPlugin.Adapter.R2020
{
    [Transaction(TransactionMode.Manual)]
    public class LaunchCommand : IExternalCommand
    {
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetActiveWindow(IntPtr hWnd);
        private static Process _pluginProcess;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;

            // The process's main window handle is passed to SetActiveWindow; a running process
            // reused here gets no new DocumentClosing handler.
            if (IsPluginOpen())
            {
                SetActiveWindow(_pluginProcess.MainWindowHandle);
                return Result.Succeeded;
            }

            try
            {
                Process launched = _pluginProcess = AppBase.Launch();
                // Closing this document ends the process started on this line, not a later one.
                doc.DocumentClosing += (sender, eventArgs) => { CloseApp(launched); };
            }
            catch (Exception e)
            {
                // A launch failure is reported in a message box, yet the command still returns
                // Succeeded.
                MessageBox.Show($"Failed to launch:\n{e.Message}");
            }

            return Result.Succeeded;
        }

        private bool IsPluginOpen()
        {
            //System.InvalidOperationException: No process is associated with this object.
            try
            {
                // Any exception from HasExited clears the stored process, so the next run launches
                // a fresh one.
                return _pluginProcess != null && !_pluginProcess.HasExited;
            }
            catch (Exception)
            {
                _pluginProcess = null;
                return false;
            }
        }

        /// <summary>
        /// Asks the main window to close, then kills the process in every case; exceptions, such as
        /// killing a process that has already exited, are ignored, and the Process object is
        /// disposed.
        /// </summary>
        private void CloseApp(Process processToClose)
        {
            try
            {
                using (processToClose)
                {
                    if (!processToClose.HasExited)
                    {
                        processToClose.CloseMainWindow();
                    }

                    processToClose.Kill();
                }
            }
            catch (Exception)
            {
                //ignored
            }
        }
    }
}
