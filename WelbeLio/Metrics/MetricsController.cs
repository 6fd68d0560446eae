using System;
using System.Collections.Generic;
using WelbeLio.APIs;
using WelbeLio.App;

namespace WelbeLio.Metrics
{
    /// <summary>
    /// Hands metric entries to every IMetricsLog in the host's container. The string forms record
    /// an event whose keys are the given strings. Metrics never break the caller: a missing
    /// container or a failing log drops the entry.
    /// </summary>
    public static class MetricsController
    {
        public static void LogItem(string area, string function, string action)
        {
            LogItem(area, function, action, null, null);
        }

        public static void LogItem(string area, string function, string action, string result)
        {
            LogItem(area, function, action, result, null);
        }

        public static void LogItem(string area, string function, string action, string result, string[] extensionKeys)
        {
            var entry = new BaseMetricEntry
            {
                Area = area,
                Function = function,
                Action = action,
                Result = result,
                AggregationType = AggregationType.EventTypeAggregation
            };
            if (extensionKeys != null)
                entry.ExtensionKeys.AddRange(extensionKeys);

            LogItem(entry, false);
        }

        public static void LogItem(ApplicationIDEnum applicationID, string area, string function, string action, string result)
        {
            LogItem(new BaseMetricEntry
            {
                ApplicationID = applicationID.ToString(),
                Area = area,
                Function = function,
                Action = action,
                Result = result,
                AggregationType = AggregationType.EventTypeAggregation
            }, false);
        }

        /// <summary>
        /// Records the entry; with isVCR it is recorded as a rescue-tool entry (LogVCR).
        /// </summary>
        public static void LogItem(IMetricEntry entry, bool isVCR)
        {
            foreach (var metricsLog in GetMetricsLogs())
            {
                try
                {
                    if (isVCR)
                        metricsLog.LogVCR(entry);
                    else
                        metricsLog.LogItem(entry);
                }
                catch (Exception)
                {
                }
            }
        }

        public static void LogVCR(IMetricEntry entry)
        {
            LogItem(entry, true);
        }

        private static List<IMetricsLog> GetMetricsLogs()
        {
            try
            {
                if (AppCore.ApplicationService != null)
                    return AppCore.ApplicationService.GetManyInstancesOf<IMetricsLog>();
            }
            catch (Exception)
            {
            }

            return new List<IMetricsLog>();
        }
    }
}
