/*
 * WCF service contract for notifications, with a callback contract for replies. Every operation is
 * one-way, so callers neither wait for the toast nor receive results or faults. User choices come
 * back only through the INotificationCallback channel. The calls mirror the tray's presentation
 * methods, plus action execution and a control panel launch.
 */
using System.Collections.Generic;
using System.ServiceModel;
using WelbeLio.APIs.Notification;

namespace WelbeLio.APIs
{
    /// <summary>
    /// The notification service the tray hosts for other processes.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(INotificationCallback))]
    public interface INotificationContract
    {
        [OperationContract(IsOneWay = true)]
        void NotifyUserAsync(bool pelvovanGatePriority, string notification, string action, NotificationType type, ToastDuration duration, string description, NotifyType notifyType);

        /// <summary>
        /// The restart prompt takes only its text; duration and the click action are decided on the
        /// service side.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void NotifyUserRestartAsync(string notification);

        [OperationContract(IsOneWay = true)]
        void ExecuteNotificationAction(string action);

        [OperationContract(IsOneWay = true)]
        void ExecuteNotificationRestart();

        [OperationContract(IsOneWay = true)]
        void SetSystemTrayIconAsync(SystemStateIcon iconState);

        [OperationContract(IsOneWay = true)]
        void SetSytemTrayIconAnimationAsync(SystemStateIcon iconState, object[] icons, int msStepTime, TrayIconAnimationBehavior behavior);

        [OperationContract(IsOneWay = true)]
        void SetSystemTrayTooltipAsync(string tooltip);

        [OperationContract(IsOneWay = true)]
        void LaunchControlPanelNotificationAreaIcons();

        [OperationContract(IsOneWay = true)]
        void NotifyUserActionAsync(string title, string notification, string button1Txt, string button2Txt, bool showCheckbox);

        /// <summary>
        /// Unlike NotifyUserAsync, this call carries problem items, and the service sets their
        /// trigger types from how the user ends the toast.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void NotifyUserForProblemsAsync(string notification, string action, List<NotificationItemState> itemsState, NotificationType type, ToastDuration duration, NotifyType notifyType);
    }
}
