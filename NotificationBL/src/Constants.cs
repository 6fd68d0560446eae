/*
 * Holds the plugin name used to register the notification service host.
 */
namespace NotificationBL
{
    class Constants
    {
        public const string PLUGIN_NAME = "Notification";
    }
}
