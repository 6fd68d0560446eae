namespace WelbeLio.Metrics
{
    /// <summary>
    /// Application IDs under which MetricsController reports an entry.
    /// </summary>
    public enum ApplicationIDEnum
    {
        ADVANCED_TOOLS,
        UTILITY,
        OneClickCare
    }
}
