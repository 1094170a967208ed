/*
 * Holds one command received over the pipe: its action, dynamic data and optional additional data,
 * as RevitConnector places it in the dispatch queue. Additional data may be null.
 */
using System.Collections.Generic;
using RevitPlugin.Adapter.R2020.Helpers;
using RevitPlugin.Services.Communications;

namespace RevitPlugin.Adapter.R2020.Communication
{
    public class RevitQueuedAction
    {
        public readonly DynamicDictionary Data;
        public readonly RevitAction Action;
        public readonly Dictionary<string, string> AdditionalData;

        public RevitQueuedAction(DynamicDictionary data, RevitAction action, Dictionary<string, string> additionalData = null)
        {
            Data = data;
            Action = action;
            AdditionalData = additionalData;
        }
    }
}
