using System;

namespace Solution.Types.InferenceEngine.Enums
{
    /// <summary>
    /// The allowed time units for user/inferred feedback, etc.
    /// </summary>
    [Flags]
    public enum TimeUnit
    {
        /// <summary>
        /// The values are sequential (0 to 3), not separate bits, so they should be compared for
        /// equality rather than combined.
        /// </summary>
        Seconds = 0x00,
        Minutes = 0x01,
        Hours = 0x02,
        Days = 0x03
    }
}
