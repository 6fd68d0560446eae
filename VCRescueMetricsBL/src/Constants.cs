/*
 * Defines the plugin name as a compile-time constant visible within this assembly.
 */
namespace VCRescueMetricsBL
{
    internal class Constants
    {
        public const string PLUGIN_NAME = "VCRescueMetrics";
    }
}
