using WelbeLio.APIs.Notification;

namespace WelbeLio.APIs
{
    /// <summary>
    /// Toasts and tray-icon changes for any plug-in; the calls reach the tray process.
    /// </summary>
    public interface INotification
    {
        void NotifyUserAsync(bool pelvovanGatePriority, string notification, string action, NotificationType type = NotificationType.Ordinary,
                             ToastDuration duration = ToastDuration.Long, string description = "", NotifyType notifyType = NotifyType.Everyone);

        void SetSystemTrayIconAsync(SystemStateIcon iconState);

        void SetSytemTrayIconAnimationAsync(SystemStateIcon iconState, object[] icons, int msStepTime = 250, TrayIconAnimationBehavior behavior = TrayIconAnimationBehavior.None);

        void SetSystemTrayTooltipAsync(string tooltip);
    }
}
