using System.Collections.Generic;
using System.ServiceModel;

namespace RevitPlugin.Services.Communications
{
    /// <summary>
    /// Dictates the Revit action to interact with
    /// </summary>
    public enum RevitAction
    {
        Save = 0,
        Paint = 1,
        /// <summary>
        /// Cancel is sent by IRevitAdapter.Cancel with empty data.
        /// </summary>
        Cancel = 2,
        GetAvailableMaterials = 3,
    }

    /// <summary>
    /// Contract for revit communication adapter
    /// </summary>
	[ServiceContract(Namespace = @"Revit", SessionMode = SessionMode.Required, CallbackContract = typeof(IRevitCallback))]
    public interface IRevitConnector
    {
        /// <summary>
        /// Does a command
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void DoCommand(RevitAction action, Dictionary<string, string> data, Dictionary<string, string> additionalData = null);

        /// <summary>
        /// Gets data for an action
        /// </summary>
        [OperationContract(IsOneWay = false, AsyncPattern = false)]
        string GetCommand(RevitAction action);
    }
}
