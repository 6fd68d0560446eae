using System;
using System.Collections.Generic;
using MetricsImprovementAPI;

namespace GalveVik.Utilities
{
    /// <summary>
    /// Hands aggregated KT records to the improvement programme's aggregator through
    /// MetricsImprovementAPI: one weekly statistic per record, keyed by the record key followed by
    /// the record's values. Nothing is recorded unless the user opted in (CollectData = "1").
    /// </summary>
    public static class RecordToVI
    {
        private const uint FINALIZE_TIMEOUT = 10000;

        private static readonly List<string> _initializedApplications = new List<string>();

        public static bool IsEnable()
        {
            return MetricsImprovementWrapper.IsEnabled();
        }

        /// <summary>
        /// Submits the record for the period begin to end (of the given kind); false when the
        /// aggregator is not there or refuses it.
        /// </summary>
        public static bool RecordDataToVI(string key, string applicationID, string[] values, DateTime begin, DateTime end, DateTimeKind kind)
        {
            List<string> keyList = new List<string>();
            keyList.Add(key);
            keyList.AddRange(values);
            begin = DateTime.SpecifyKind(begin, kind);
            end = DateTime.SpecifyKind(end, kind);

            lock (_initializedApplications)
            {
                if (!_initializedApplications.Contains(applicationID))
                {
                    PELVOVANImprovement.Initialize(applicationID);
                    _initializedApplications.Add(applicationID);
                }
            }
            return PELVOVANImprovement.SubmitStat(applicationID, keyList.Count, keyList.ToArray(), (uint)AggregationType.SumAggregation,
                (int)(end - begin).TotalSeconds, new SystemTime(begin), new SystemTime(end), 1) == 0;
        }

        /// <summary>
        /// Flushes and closes every application the records went to.
        /// </summary>
        public static void UnInitialize()
        {
            lock (_initializedApplications)
            {
                foreach (string applicationID in _initializedApplications)
                {
                    PELVOVANImprovement.Finalize(applicationID, FINALIZE_TIMEOUT);
                }
                _initializedApplications.Clear();
            }
        }
    }
}
