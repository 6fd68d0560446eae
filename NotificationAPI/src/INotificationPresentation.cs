/*
 * Declares the calls the notification business object makes to show toasts, restart and action
 * prompts, and problem lists, and to set the tray icon, its animation and its tooltip. It also
 * declares an event for the user's action on a notification. Each call is named Async, and only
 * the shape of each call is fixed here.
 */
using System.Collections.Generic;
using WelbeLio.APIs;
using WelbeLio.APIs.Notification;

namespace NotificationAPI
{
    /// <summary>
    /// The tray-side presentation of notifications; the business object calls it on the UI thread.
    /// </summary>
    public interface INotificationPresentation
    {
        event NotificationPLActionChangedDelegate NotificationActionChanged;

        void NotifyUserAsync(bool pelvovanGatePriority, string notification, string action, NotificationType type, ToastDuration duration, string description, NotifyType notifyType);

        void NotifyUserRestartAsync(string notification);

        void SetSystemTrayIconAsync(SystemStateIcon iconState);

        void SetSytemTrayIconAnimationAsync(SystemStateIcon iconState, object[] icons, int msStepTime, TrayIconAnimationBehavior behavior);

        void SetSystemTrayTooltipAsync(string tooltip);

        void NotifyUserActionAsync(string title, string notification, string button1Txt, string button2Txt, bool showCheckbox);

        void NotifyUserForProblemsAsync(string notification, string action, List<NotificationItemState> itemsState, NotificationType type, ToastDuration duration, NotifyType notifyType);
    }
}
