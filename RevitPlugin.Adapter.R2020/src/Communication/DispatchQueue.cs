/*
 * Routes requests from the service side into Revit. Most actions are queued for the Revit thread
 * to drain, while some act at once on the running worker. A cancel request presses Escape in the
 * Revit window. A new paint request during an active paint only replaces the worker's data.
 * ProcessQueue runs queued actions one by one, setting and then clearing the shared
 * RevitWorkManager data around each.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Autodesk.Revit.UI;
using RevitPlugin.Adapter.R2020.Worker;
using RevitPlugin.Services.Communications;
using SendKeys = System.Windows.Forms.SendKeys;

namespace RevitPlugin.Adapter.R2020.Communication
{
    public class DispatchQueue
    {
        #region Constants

        private const string CancelOperationKey = "{ESC}";

        #endregion

        #region Methods

        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        #endregion

        #region Properties

        private ConcurrentQueue<RevitQueuedAction> Queue { get; set; }

        public static DispatchQueue Instance => _instance;

        #endregion

        #region Private fields

        // Created with the type, so the service and Revit threads share one queue.
        private static readonly DispatchQueue _instance = new DispatchQueue();

        #endregion

        #region Public methods

        public static void Enqueue(RevitQueuedAction action)
        {
            // Cancel requests are never queued; they interrupt whatever Revit is doing now.
            if (IsCancelAction(action))
            {
                CancelCurrentRevitWorker();
                return;
            }

            // A paint arriving while a paint with data is active reuses that paint: its data is
            // replaced instead of queuing a second one.
            if (IsPaintWorker(action))
            {
                RevitWorkManager.SetData(action.Data, action.AdditionalData);
                FocusOnRevitWindow();
            }
            else if (IsFormerPaintWorker(action))
            {
                // An action left at the default RevitAction value during a paint first stops that
                // paint with Escape, then waits in the queue.
                CancelCurrentRevitWorker();
                Instance.Queue.Enqueue(action);
            }
            else
                Instance.Queue.Enqueue(action);
        }

        public static string ProcessImmediately<T>(UIApplication application, RevitAction action) where T : RevitWorker, new()
        {
            return RevitWorkManager.Get(application, action, new T());
        }

        public static void ProcessQueue<T>(UIApplication application) where T : RevitWorker, new()
        {
            // Actions run in arrival order, each with a fresh worker of type T.
            while (Instance.Queue.TryDequeue(out RevitQueuedAction action))
            {
                try
                {
                    RevitWorkManager.SetData(action.Data, action.AdditionalData);
                    RevitWorkManager.Work(application, action.Action, new T());
                }
                finally
                {
                    // Clearing in finally, even when Work throws, keeps HasData false between
                    // actions, so Enqueue's paint checks never see stale data.
                    RevitWorkManager.SetData(null,null);
                }
            }
        }

        #endregion

        #region Private methods

        private static void CancelCurrentRevitWorker()
        {
            // SendKeys delivers keystrokes to the active window, so Revit must be brought to the
            // front before Escape is sent.
            FocusOnRevitWindow();
            SendKeys.SendWait(CancelOperationKey);
        }

        private static void FocusOnRevitWindow()
        {
            IntPtr handle = Process.GetProcessById(AppBase.RevitProcessId).MainWindowHandle;
            SetForegroundWindow(handle);
        }

        private static bool IsCancelAction(RevitQueuedAction action)
        {
            return action.Action == RevitAction.Cancel;
        }

        private static bool IsPaintWorker(RevitQueuedAction action)
        {
            return RevitWorkManager.HasData() && action.Action == RevitAction.Paint && RevitWorkManager.RevitAction == RevitAction.Paint;
        }

        private static bool IsFormerPaintWorker(RevitQueuedAction action)
        {
            return RevitWorkManager.HasData() && action.Action == default(RevitAction) && RevitWorkManager.RevitAction == RevitAction.Paint;
        }

        private DispatchQueue()
        {
            Queue = new ConcurrentQueue<RevitQueuedAction>();
        }

        #endregion
    }
}
