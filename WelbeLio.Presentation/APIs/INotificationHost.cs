using System.Windows;
using WelbeLio.APIs.Notification;

namespace WelbeLio.APIs
{
    /// <summary>
    /// The tray's toast window and notify icon, driven by the notification presentation.
    /// </summary>
    public interface INotificationHost
    {
        event NotificationActionChangedDelegate NotificationActionChanged;

        void DisplayToast(UIElement toast, ToastDuration duration);

        void SetIcon(SystemStateIcon iconState, object icon);

        void SetIconAnimation(SystemStateIcon iconState, object[] icons, int msStepTime, TrayIconAnimationBehavior behavior);

        void SetTooltip(string tooltip);
    }
}
