/*
 * Holds the module's plugin name as a compile-time string constant.
 */
namespace ContactAndSupportBL
{
    class Constants
    {
        public const string PLUGIN_NAME = "ContactAndSupportBL";
    }
}
