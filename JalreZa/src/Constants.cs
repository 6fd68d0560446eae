/*
 * Holds the plugin name as a single compile-time string constant.
 */
namespace JalreZa
{
    internal class Constants
    {
        public const string PLUGIN_NAME = "Iolo";
    }
}
