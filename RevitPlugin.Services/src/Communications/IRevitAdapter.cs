/*
 * Declares how a client sends Revit actions, asks Revit for data and registers where one-way
 * responses are delivered.
 */
using System.Collections.Generic;

namespace RevitPlugin.Services.Communications
{
    public interface IRevitAdapter
    {
        void SetResponseCallback(IRevitCallback responseCallback);
        void DoRevitAction<T>(RevitAction action, T dataObj, IRevitDataExporter<T> exporter, Dictionary<string, string> additionalData = null) where T : IRevitExportable;
        void Cancel();
        string GetRevitData(RevitAction action);
    }
}
