// Stand-in for the maker's analytics library BIMEdgeAppInsights (not obtainable here). Only the
// members the GUI calls; events are recorded locally and nothing is sent anywhere.
using System.Collections.Generic;

namespace BIMEdgeAppInsights
{
    public interface IAnalyticsService
    {
        void SetupAnalytics(string instrumentationKey, string userName, bool isEnabled);

        void TrackEvent(string eventName, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null);

        void Flush();
    }
}
