namespace MetricsImprovementBL
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using MetricsImprovementAPI;
    using MiteVel.Utilities.KeyUtilities;
    using MiteVel.Utilities.VCUtilities;
    using WelbeLio.APIs;
    using WelbeLio.App;
    using WelbeLio.HighPrivilegeCommonFunc;
    using WelbeLio.Metrics;
    using AggregationType = WelbeLio.APIs.AggregationType;

    /// <summary>
    /// Implements the Metrics Log API.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IMetricsLog))]
    public class MetricsLog : IMetricsLog, IDisposable
    {
        /// <summary> Number of seconds over which to sample the Intel Call Center Metric. </summary>
        private const int ResolutionSeconds = 0;

        /// <summary> Application identification for PELVOVAN Improve. </summary>
        private static string _ApplicationId;

        /// <summary> true if log has been initialized or not </summary>
        private static bool _LogInitialized;

        /// <summary> Indicates whether the log has been initialized. </summary>
        private static bool _PELVOVANImproveInitialized;

        /// <summary> Flag indicating if this instance is disposing. </summary>
        private bool _isDisposing;

        /// <summary>
        /// Record a stat entry for this subsession.
        /// </summary>
        /// <param name="metricEntry">MetricEntry object, which inherits from IMetricEntry.</param>
        public void LogVCR(IMetricEntry metricEntry)
        {
            //  Be sure we're using the client (Mantis 22434):
            if (_ApplicationId == null)
            {
                // The first entry to arrive fixes the application id for every later Initialize
                // and Finalize call, even when later entries carry a different ApplicationID.
                _ApplicationId = metricEntry.ApplicationID;
            }
            // When initialization fails the entry is dropped silently; nothing is queued for a
            // later retry.
            if (InitializeLogging())
            {
                List<string> keyList = GetKeyList(metricEntry);
                switch (metricEntry.AggregationType)
                {
                    case AggregationType.EventTypeAggregation:
                        // An event here sends only the first extension key; Area, Function,
                        // Action, Result and the built key list are not used on this path.
                        if (metricEntry.ExtensionKeys.Count > 0)
                        {
                            MetricsImprovementWrapper.SubmitEventAsync(metricEntry.ApplicationID, metricEntry.ExtensionKeys[0]);
                        }
                        break;

                    default:
                        // ResolutionSeconds is the constant 0 here, whereas LogItem passes the
                        // entry's own resolution. A missing EndTicks falls back to StartTicks,
                        // making a zero-length interval, and a missing Value is sent as 0.
                        MetricsImprovementWrapper.SubmitStatAsync(
                            metricEntry.ApplicationID,
                            keyList.Count,
                            keyList.ToArray(),
                            (uint)ConvertAggregationType(metricEntry.AggregationType),
                            ResolutionSeconds,
                            (SystemTime)metricEntry.StartTicks,
                            (SystemTime)(metricEntry.EndTicks ?? metricEntry.StartTicks),
                            metricEntry.Value.GetValueOrDefault());
                        break;
                }
            }
        }

        /// <summary>
        /// Record a stat entry for PELVOVAN Improve intel module.
        /// </summary>
        /// <param name="metricEntry">MetricEntry object, which inherits from IMetricEntry.</param>
        public void LogItem(IMetricEntry metricEntry)
        {
            //  Be sure we're using the client (Mantis 22434):
            if (_ApplicationId == null)
            {
                _ApplicationId = metricEntry.ApplicationID;
            }
            // When initialization fails the entry is dropped; the caller gets no signal.
            if (!InitializeLogging())
            {
                return;
            }
            List<string> keyList = GetKeyList(metricEntry);
            switch (metricEntry.AggregationType)
            {
                case AggregationType.EventTypeAggregation:
                    // Unlike LogVCR, an event here sends the whole key list, extension keys
                    // included.
                    MetricsImprovementWrapper.SubmitEventAsync(
                        metricEntry.ApplicationID,
                        keyList.Count,
                        keyList.ToArray());
                    break;

                default: 
                    // A missing EndTicks is sent as StartTicks and a missing Value as 0.
                    MetricsImprovementWrapper.SubmitStatAsync(
                        metricEntry.ApplicationID,
                        keyList.Count,
                        keyList.ToArray(),
                        (uint)ConvertAggregationType(metricEntry.AggregationType),
                        metricEntry.ResolutionInSeconds,
                        (SystemTime)metricEntry.StartTicks,
                        (SystemTime)(metricEntry.EndTicks ?? metricEntry.StartTicks),
                        metricEntry.Value.GetValueOrDefault());
                    break;
            }
        }

        /// <summary>
        /// Convert the aggregation type to the PELVOVANImprove Aggregation Type
        /// </summary>
        /// <param name="sourceAggregationType">Source type to convert to the PELVOVANImprove type.</param>
        /// <returns>The PELVOVAN Improve aggregation type.</returns>
        private static MetricsImprovementAPI.AggregationType ConvertAggregationType(AggregationType sourceAggregationType)
        {
            // Only sum, count and average have counterparts; every other source type, including
            // event aggregation, maps to UnknownAggregation.
            MetricsImprovementAPI.AggregationType aggregationType;

            switch (sourceAggregationType)
            {
                case AggregationType.SumAggregation:
                    aggregationType = MetricsImprovementAPI.AggregationType.SumAggregation;
                    break;

                case AggregationType.CountAggregation:
                    aggregationType = MetricsImprovementAPI.AggregationType.CountAggregation;
                    break;

                case AggregationType.AverageAggregation:
                    aggregationType = MetricsImprovementAPI.AggregationType.AverageAggregation;
                    break;

                default:
                    aggregationType = MetricsImprovementAPI.AggregationType.UnknownAggregation;
                    break;
            }
            return aggregationType;
        }

        /// <summary>
        /// Gets the key list.
        /// </summary>
        /// <param name="metricEntry">The metric entry.</param>
        /// <returns>List of keys for the metric.</returns>
        private static List<string> GetKeyList(IMetricEntry metricEntry)
        {
            // Keys keep a fixed order of Area, Function, Action, Result, exception text, then
            // extensions. Blank or whitespace strings are skipped, so positions shift when a field
            // is empty. Nothing here enforces the four-key limit.
            List<string> keyList = new List<string>();

            // At most four of these keys should be present (Mantis 11046):
            //
            if (!string.IsNullOrWhiteSpace(metricEntry.Area))
            {
                keyList.Add(metricEntry.Area);
            }
            if (!string.IsNullOrWhiteSpace(metricEntry.Function))
            {
                keyList.Add(metricEntry.Function);
            }
            if (!string.IsNullOrWhiteSpace(metricEntry.Action))
            {
                keyList.Add(metricEntry.Action);
            }
            if (!string.IsNullOrWhiteSpace(metricEntry.Result))
            {
                keyList.Add(metricEntry.Result);
            }
            if (metricEntry.Exception != null)
            {
                // The whole ToString output, stack trace included, is added as a single key.
                keyList.Add(metricEntry.Exception.ToString());
            }

            // Include the extension keys, as well:
            //
            if (metricEntry.ExtensionKeys.Count > 0)
            {
                // ExtensionKeys must not be null; a null collection throws here.
                keyList.AddRange(metricEntry.ExtensionKeys.Where(e => !string.IsNullOrWhiteSpace(e)));
            }
            return keyList;
        }

        /// <summary>
        /// Initializes PELVOVAN Improve and creates the initial log entries.
        /// </summary>
        /// <returns>True if initialization successful, false otherwise.</returns>
        private bool InitializeLogging()
        {
            // The initial entries run before the library is initialized, and their LogItem calls
            // go through this same method. The guard flag set first in CreateInitialLogEntries is
            // what stops that from recursing.
            CreateInitialLogEntries();
            return InitializePELVOVANImprove();
        }

        /// <summary>
        /// Creates the initial log entries.
        /// </summary>
        private void CreateInitialLogEntries()
        {
            // This is a static flag, so the entries are written once per process, not once per
            // instance.
            if (_LogInitialized)
            {
                return;
            }
            // The flag is set before the work starts, so a failure partway through is never
            // retried, and the nested LogItem calls below do not re-enter this method.
            _LogInitialized = true;

            try
            {
                VCCommonFunc commonFn = VCCommonFunc.Instance;

                string fullVersion = commonFn.GetVersion();
                // ResponseCode0 is the PELVOVAN Care version.
                //
                string responseCode0;
                if (!string.IsNullOrWhiteSpace(fullVersion))
                {
                    // Trim off the revision. 6.4.0.4 => 6.4.0
                    //
                    Version miteVelVersion = new Version(fullVersion);
                    // Version requires two to four numeric parts; other input throws, and the
                    // catch below then skips every remaining entry. If only two parts are given,
                    // Build is -1 and the result looks like "6.4.-1".
                    responseCode0 = string.Format("{0}.{1}.{2}",
                        miteVelVersion.Major.ToString(MetricsUtility.USCulture),
                        miteVelVersion.Minor.ToString(MetricsUtility.USCulture),
                        miteVelVersion.Build.ToString(MetricsUtility.USCulture));
                }
                else
                {
                    responseCode0 = "unknown";
                }

                // Now, add any additional data at this point in time:
                //
                string osCaption = string.Empty;
                string modelName = string.Empty;

                // When the high-privilege service is unavailable, the OS and Model entries are
                // still logged, but with empty Action values.
                IHighPrivilegeCommonFunc hpCommonFunc = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                if (hpCommonFunc != null)
                {
                    hpCommonFunc.GetOSCaption(ref osCaption);
                    hpCommonFunc.GetModelName(ref modelName);
                }

                var osVersion = Environment.OSVersion;
                // Trim the service pack and revision. 6.1.7600.0 => 6.1.7600, for example:
                //
                string osBuildVersion = string.Format("{0}.{1}.{2}",
                    osVersion.Version.Major.ToString(MetricsUtility.USCulture),
                    osVersion.Version.Minor.ToString(MetricsUtility.USCulture),
                    osVersion.Version.Build.ToString(MetricsUtility.USCulture));

                // A second instance writes the entries. This works because all logging state is
                // static and shared.
                MetricsLog metricsLog = new MetricsLog();

                string fullBuildVersion = commonFn.GetBuildVersion();

                // Only this entry sets ApplicationID. If it is the first one logged, it also fixes
                // _ApplicationId to "PELVOVAN Care".
                BaseMetricEntry metricEntry = new BaseMetricEntry
                {
                    ApplicationID = "PELVOVAN Care",
                    Area = fullBuildVersion,
                    Function = "Information",
                    Action = "Version",
                    Result = responseCode0
                };
                metricsLog.LogItem(metricEntry);

                // .Offset is the time zone offset in hours: -8:00:00 or -1.5 or 0 or 8.25, for example
                //
                TimeZone tz = TimeZone.CurrentTimeZone;
                // These entries have no ApplicationID, so they are submitted with a null id.
                // TotalHours is formatted in the current culture, so the decimal separator can
                // vary, for example "5.5" or "5,5".
                metricEntry = new BaseMetricEntry
                {
                    Area = "Information",
                    Function = "UTCOffset",
                    Action = tz.GetUtcOffset(DateTime.Now).TotalHours.ToString()
                };
                metricsLog.LogItem(metricEntry);

                // Ex: PST
                //
                metricEntry = new BaseMetricEntry
                {
                    Area = "Information",
                    Function = "Timezone",
                    Action = tz.StandardName
                };
                metricsLog.LogItem(metricEntry);

                // Ex: North America
                //
                metricEntry = new BaseMetricEntry
                {
                    Area = "Information",
                    Function = "Region",
                    Action = commonFn.GetRegionEnumValue().ToString()
                };
                metricsLog.LogItem(metricEntry);

                // Ex: 65832F2A-4B43-4973-8A2E-0D689FA1514D
                //
                metricEntry = new BaseMetricEntry
                {
                    Area = "Information",
                    Function = "GUID",
                    Action = MetricsBase.MetricsGUID
                };
                metricsLog.LogItem(metricEntry);

                // Ex: VPCEG3F4E
                //
                metricEntry = new BaseMetricEntry
                {
                    Area = "Information",
                    Function = "Model",
                    Action = modelName
                };
                metricsLog.LogItem(metricEntry);

                // Ex: en-US
                //
                metricEntry = new BaseMetricEntry
                {
                    Area = "Information",
                    Function = "Lang",
                    Action = commonFn.CultureFolder
                };
                metricsLog.LogItem(metricEntry);

                // Ex: Microsoft(R) Windows (R)  7, Home Premium 6.1.7600 64-bit
                //
                metricEntry = new BaseMetricEntry
                {
                    Area = "Information",
                    Function = "OS",
                    Action = osCaption
                };
                metricsLog.LogItem(metricEntry);

                // Ex: 6.1.7600
                //
                metricEntry = new BaseMetricEntry
                {
                    Area = "Information",
                    Function = "OSVersion",
                    Action = osBuildVersion
                };
                metricsLog.LogItem(metricEntry);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Initializes the v AI o improve.
        /// </summary>
        /// <returns>True if initialization successful, false otherwise.</returns>
        private static bool InitializePELVOVANImprove()
        {
            // If initialization fails it is retried on every log call, because the flag stays
            // false.
            if (!_PELVOVANImproveInitialized)
            {
                try
                {
                    MetricsImprovementWrapper.Initialize(_ApplicationId);
                    _PELVOVANImproveInitialized = true;
                }
                catch
                {
                }
            }
            return _PELVOVANImproveInitialized;
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Don't allow for re-entry in the Dispose() function while its awaiting the upload task's completion
            //
            if (_isDisposing)
            {
                return;
            }
            // The flag is never reset, so this instance cannot be disposed a second time.
            _isDisposing = true;

            // Properly finalize and shutdown PELVOVANImprove:
            //
            if (_PELVOVANImproveInitialized)
            {
                // The shared flag is cleared before Finalize runs. Later log calls from any
                // instance will initialize the library again.
                _PELVOVANImproveInitialized = false;
                // Finalize is given at most 2000 ms to finish.
                const uint milliSecondsTimeout = 2000;
                MetricsImprovementWrapper.Finalize(_ApplicationId, milliSecondsTimeout);
            }
        }

        /// <summary>
        /// Updates the metrics file.
        /// </summary>
        public void UpdateMetricsFile()
        {
        }
    }
}
