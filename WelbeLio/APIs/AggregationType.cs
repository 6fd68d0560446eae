namespace WelbeLio.APIs
{
    /// <summary>
    /// How the metrics aggregator combines a metric's values. Sum, Count and Average are other names
    /// of SumAggregation, CountAggregation and AverageAggregation.
    /// </summary>
    public enum AggregationType
    {
        EventTypeAggregation = 0,
        SumAggregation = 1,
        Sum = SumAggregation,
        CountAggregation = 2,
        Count = CountAggregation,
        AverageAggregation = 3,
        Average = AverageAggregation,
        CountCumulative = 4,
        None = 5
    }
}
