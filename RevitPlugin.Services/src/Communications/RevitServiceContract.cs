/*
 * Defines the duplex pipe contract: DoCommand is one-way, so the client does not wait and the
 * reply arrives through IRevitCallback.RecieveResponse, while GetCommand returns its string
 * directly. Sessions are required, and RevitConnector keeps one instance per session.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace RevitPlugin.Services.Communications
{
    [ServiceContract(Namespace = "Revit", SessionMode = SessionMode.Required, CallbackContract = typeof(IRevitCallback))]
    public interface IRevitConnector
    {
        [OperationContract(IsOneWay = true)]
        void DoCommand(RevitAction action, Dictionary<string, string> data, Dictionary<string, string> additionalData = null);

        [OperationContract(IsOneWay = false)]
        string GetCommand(RevitAction action);
    }

    public interface IRevitCallback
    {
        [OperationContract(IsOneWay = true)]
        void RecieveResponse(RevitAction action, string response);
    }

    public enum RevitAction
    {
        Save,
        Paint,
        Cancel,
        GetAvailableMaterials
    }
}
