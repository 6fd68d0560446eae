namespace GalveVik.VIWrapper
{
    /// <summary>
    /// Define how to aggregate item's values.
    /// </summary>
    public enum AggregationType
    {
        /// <summary>
        /// Add origianl and new values.
        /// </summary>
        Sum,

        /// <summary>
        /// Select the bigger one from original and new values.
        /// </summary>
        Max,

        /// <summary>
        /// Select the smaller one from original and new values.
        /// </summary>
        Min,

        /// <summary>
        /// Caculate the average from original and new values.
        /// </summary>
        Average,
    }
}
