namespace MetricsImprovementAPI
{
    /// <summary>
    /// The aggregation of a stat as the native aggregator numbers it.
    /// </summary>
    public enum AggregationType : uint
    {
        UnknownAggregation = 0,
        SumAggregation = 1,
        CountAggregation = 2,
        AverageAggregation = 3
    }
}
