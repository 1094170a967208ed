/*
 * Runs Revit work inside a named transaction and retries failing actions with a blocking pause
 * between attempts.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using Autodesk.Revit.DB;

namespace Obvivel.Revit2022.Worker
{
    public static class RevitWorkManager
    {
        public static void InTransaction(Document document, string name, Action<Document> action)
        {
            // If the action throws, disposing the started transaction rolls it back.
            using (var transaction = new Transaction(document, name))
            {
                transaction.Start();
                action(document);
                transaction.Commit();
            }
        }
        
        /// <summary>
        /// numRetries counts retries after the first call. With 2, the action runs up to three
        /// times and the third failure is rethrown.
        /// </summary>
        public static void Execute(int numRetries, int waitTime, Action action)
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
                    count += 1;
                    if (count > numRetries) throw;
                    // Wait blocks the calling thread for waitTime milliseconds before the next
                    // attempt.
                    Delay(waitTime).Wait();
                }
            } while (retry && count <= numRetries);
        }
      static Task Delay(int milliseconds)
        {
            // Task.Delay keeps its timer alive until it fires, then disposes it.
            return Task.Delay(milliseconds);
        }
    }
}
