/*
 * Implements the pipe service: one-way commands are queued for Revit and acknowledged through the
 * caller's callback channel, while material requests are answered from AppBase.CurrentMaterials.
 */
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using RevitPlugin.Adapter.R2020.Helpers;
using RevitPlugin.Services.Communications;

namespace RevitPlugin.Adapter.R2020.Communication
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class RevitConnector : IRevitConnector
    {
        /// <summary>
        /// Valid only inside a service operation, since it reads the current OperationContext.
        /// </summary>
        private IRevitCallback Callback => OperationContext.Current.GetCallbackChannel<IRevitCallback>();

        public void DoCommand(RevitAction action, Dictionary<string, string> data, Dictionary<string, string> additionalData = null)
        {
            // String values are boxed into an object dictionary wrapped in DynamicDictionary; a
            // null data argument makes ToDictionary throw.
            DispatchQueue.Enqueue(new RevitQueuedAction(new DynamicDictionary(data.ToDictionary(key => key.Key, value => (object)value.Value)), action, additionalData));
            Callback.RecieveResponse(action, $"Command queued successfully in Revit with {data.Count} key/value pair(s) in sent data.");
        }

        public string GetCommand(RevitAction action)
        {
            if (action == RevitAction.GetAvailableMaterials)
                return AppBase.CurrentMaterials;

            return null;
        }
    }
}
