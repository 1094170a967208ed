/*
 * Runs an action inside a named Revit transaction on the document, committing only if the action
 * returns without throwing.
 */
using System;
using Autodesk.Revit.DB;

namespace RevitPlugin.Adapter.R2020.Helpers
{
    public class TransactionHelper
    {
        public static void InTransaction(Document document, string name, Action<Document> action)
        {
            using (Transaction transaction = new Transaction(document, name))
            {
                transaction.Start();
                action.Invoke(document);
                transaction.Commit();
            }
        }
    }
}
