using WelbeLio.APIs;

namespace NotificationAPI
{
    /// <summary>
    /// The notification business object: the plug-in API, the service the tray hosts and the
    /// callback its client side receives.
    /// </summary>
    public interface INotificationBusiness : INotification, INotificationContract, INotificationCallback
    {
        void NotifyActionResult(string result, bool NotShowAgain);
    }
}
