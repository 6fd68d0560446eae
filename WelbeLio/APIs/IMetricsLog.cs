namespace WelbeLio.APIs
{
    /// <summary>
    /// Records metric entries.
    /// </summary>
    public interface IMetricsLog
    {
        void LogItem(IMetricEntry metricEntry);

        void LogVCR(IMetricEntry metricEntry);

        void UpdateMetricsFile();
    }
}
