using System.ServiceModel;

namespace RevitPlugin.Services.Communications
{
    /// <summary>
    /// Callback contract for revit actions
    /// </summary>
    public interface IRevitCallback
    {
        #region Action responses
        /// <summary>
        /// When a request is finished. Some requests (get) will not call this.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void RecieveResponse(RevitAction action, string response);
        #endregion
    }
}
