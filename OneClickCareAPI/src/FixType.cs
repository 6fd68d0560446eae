/*
 * Fix categories are single-bit flags that combine with bitwise OR; All holds all three, and two
 * aliases reuse bits.
 */
namespace OneClickCareAPI
{
    /// <summary>
    /// Fix Type
    /// </summary>
    public enum FixType
    {
        Performance = 1 << 0,

        SystemSettings = 1 << 1,

        Security = 1 << 2,

        All = Performance | SystemSettings | Security,

        FixSystemPerformance = Performance,

        OptimizeSystemShutdownTime = SystemSettings
    }
}
