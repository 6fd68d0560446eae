/*
 * Holds the plugin's display name as a compile-time constant.
 */
namespace MetricsPL
{
    internal class Constants
    {
        public const string PLUGIN_NAME = "Metrics";
    }
}
