// Stand-in for the maker's analytics library BIMEdgeAppInsights: it keeps the tracked events in
// memory and Flush appends them to a local log file. Nothing is sent anywhere.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BIMEdgeAppInsights
{
    public class AnalyticsService : IAnalyticsService
    {
        private readonly List<string> _pending = new List<string>();
        private string _userName;
        private bool _isEnabled;

        /// <summary>
        /// The log file that Flush appends to.
        /// </summary>
        public string LogFile { get; } = Path.Combine(Path.GetTempPath(), "BIMEdgeAppInsights.log");

        public void SetupAnalytics(string instrumentationKey, string userName, bool isEnabled)
        {
            _userName = userName;
            _isEnabled = isEnabled;
        }

        public void TrackEvent(string eventName, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null)
        {
            if (!_isEnabled)
                return;
            var values = (properties ?? new Dictionary<string, string>()).Select(p => $"{p.Key}={p.Value}")
                .Concat((metrics ?? new Dictionary<string, double>()).Select(m => $"{m.Key}={m.Value}"));
            lock (_pending)
                _pending.Add($"{DateTime.UtcNow:o}\t{_userName}\t{eventName}\t{string.Join(";", values)}");
        }

        public void Flush()
        {
            lock (_pending)
            {
                File.AppendAllLines(LogFile, _pending);
                _pending.Clear();
            }
        }
    }
}
