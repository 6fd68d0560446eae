using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using WelbeLio.APIs;
using WelbeLio.App;
using System.Timers;
using NotificationAPI;
using WelbeLio.WcfHelper;

namespace NotificationBL.Wcf
{
    /// <summary>
    /// Provides API functions by WCF service and non contracted function.
    /// </summary>
    public class NotificationHost : ProcessBridgeWcfHost<Notification, INotificationContract>
    {
        /// <summary>
        /// Binding and contract come from the generic base; this type only fixes Notification as
        /// the service and INotificationContract as the contract.
        /// </summary>
        public NotificationHost() : base() { }
    }
}
