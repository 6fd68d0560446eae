using System.Collections.Generic;
using System.ServiceModel;
using WelbeLio.APIs.Notification;

namespace WelbeLio.APIs
{
    /// <summary>
    /// Calls the tray's notification host makes back to the process that asked for a notification.
    /// </summary>
    public interface INotificationCallback
    {
        [OperationContract(IsOneWay = true)]
        void OnUserActionCallback(List<NotificationItemState> itemsState);

        [OperationContract(IsOneWay = true)]
        void OnUserActionSelectedCallback(string result, bool NotShowAgain);
    }
}
