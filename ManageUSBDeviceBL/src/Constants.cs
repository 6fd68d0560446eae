/*
 * Holds the plugin name as a constant for this module.
 */
namespace ManageUSBDeviceBL
{
    class Constants
    {
        public const string PLUGIN_NAME = "ManageUSBDevice";
    }
}
