/*
 * Holds the data of the current command in static fields and passes it to a RevitWorker. SetData
 * must run before Work, which throws while no data is set. It also offers a transaction wrapper
 * and a retry helper used by workers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitPlugin.Adapter.R2020.Helpers;
using RevitPlugin.Services.Communications;

namespace RevitPlugin.Adapter.R2020.Worker
{
    public static class RevitWorkManager
    {
        private static dynamic _data;
        private static Dictionary<string, string> _additionalData;
        private static RevitAction _revitAction;

        public static void Work(UIApplication uiApplication, RevitAction revitAction, RevitWorker worker)
        {
            if (_data == null)
                throw new InvalidOperationException("Data must be set before calling Work");

            _revitAction = revitAction;
            // The worker receives a function that reads _data each time it is called, so data
            // replaced later by SetData is seen by the worker's later reads.
            worker.DoWork(uiApplication, revitAction, () => _data, _additionalData);

        }

        public static string Get(UIApplication uiApplication, RevitAction revitAction, RevitWorker worker)
        {
            _revitAction = revitAction;
            return worker.DoGet(uiApplication, revitAction);
        }

        public static void SetData(DynamicDictionary data, Dictionary<string, string> additionalData)
        {
            Interlocked.Exchange(ref _data, data);
            Interlocked.Exchange(ref _additionalData, additionalData);
        }

        public static bool HasData()
        {
            return _data != null;
        }

        /// <summary>
        /// The action last passed to Work or Get.
        /// </summary>
        public static RevitAction RevitAction => _revitAction;

        public static void InTransaction(Document document, string name, Action<Document> action)
        {
            // If the action throws, disposing the started transaction rolls it back.
            using (Transaction transaction = new Transaction(document, name))
            {
                transaction.Start();
                action.Invoke(document);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Runs the action up to numRetries + 1 times, waiting waitTime ms after each failure. With
        /// 5 and 1000, a failing action is tried six times with five seconds of waiting in total,
        /// and the sixth exception is rethrown. With numRetries 0 the first exception is rethrown
        /// at once.
        /// </summary>
        public static void Execute(int numRetries, int waitTime, Action action)
        {
            bool retry = true;
            int currentRetry = 0;

            do
            {
                try
                {
                    action.Invoke();
                    retry = false;
                }
                catch (Exception)
                {
                    currentRetry++;

                    if (currentRetry > numRetries)
                        throw;

                    // Blocks the calling thread for the wait.
                    Delay(waitTime).Wait();
                }
            } while (retry && currentRetry <= numRetries);
        }

        private static Task Delay(int milliseconds)
        {
            // Task.Delay keeps its timer alive until it fires, then disposes it.
            return Task.Delay(milliseconds);
        }
    }
}
