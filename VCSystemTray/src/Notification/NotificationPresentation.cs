/*
 * Builds WPF toast content for notifications and hands it to the imported INotificationHost, which
 * also receives tray icon, animation and tooltip changes. Each toast goes through Display, which
 * subscribes ReportItems to the host's NotificationActionChanged on the first call and then shows
 * the content. Clicks and buttons call into the INotificationBusiness import, then close the toast
 * through the host cast to IToastController. The problem list from the latest
 * NotifyUserForProblemsAsync is held until one report passes it to NotificationActionChanged
 * subscribers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NotificationAPI;
using WelbeLio.APIs;
using WelbeLio.APIs.Notification;

namespace VCSystemTray
{
    /// <summary>
    /// Shows the notifications the notification plug-in hands over in the tray's toast window and
    /// changes the tray icon. Clicking a toast runs its action; closing it, or its timing out,
    /// reports the problems shown as closed by the user.
    /// </summary>
    [Export(typeof(INotificationPresentation))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class NotificationPresentation : INotificationPresentation
    {
        /// <summary>
        /// Subfolder of the application base directory that LoadIcon reads .ico files from.
        /// </summary>
        private const string ICON_FOLDER = "Icons";

        /// <summary>
        /// Besides the host calls, this import is cast to IToastController to close the current
        /// toast.
        /// </summary>
        [Import]
        private INotificationHost _host = null;

        /// <summary>
        /// AllowDefault lets composition leave this null when no INotificationBusiness export is
        /// found.
        /// </summary>
        [Import(AllowDefault = true)]
        private INotificationBusiness _notification = null;

        /// <summary>
        /// Problems of the latest problem notification, held until ReportItems hands them on and
        /// clears the field. A newer problem notification replaces them.
        /// </summary>
        private List<NotificationItemState> _itemsState;
        /// <summary>
        /// Set on the first Display so the host event gets this handler only once; a second
        /// subscription would make each host report run ReportItems twice.
        /// </summary>
        private bool _hostEventHooked;

        public event NotificationPLActionChangedDelegate NotificationActionChanged;

        public void NotifyUserAsync(bool pelvovanGatePriority, string notification, string action, NotificationType type, ToastDuration duration, string description, NotifyType notifyType)
        {
            // Clicking the toast passes the action string to ExecuteNotificationAction.
            ShowToast(notification, description, duration, () => _notification.ExecuteNotificationAction(action));
        }

        public void NotifyUserRestartAsync(string notification)
        {
            // Fixed keeps the restart toast up until the user closes it; clicking calls
            // ExecuteNotificationRestart.
            ShowToast(notification, null, ToastDuration.Fixed, () => _notification.ExecuteNotificationRestart());
        }

        public void NotifyUserForProblemsAsync(string notification, string action, List<NotificationItemState> itemsState, NotificationType type, ToastDuration duration, NotifyType notifyType)
        {
            _itemsState = itemsState;
            // Each problem title becomes one line of the description. Titles A and B give "A",
            // newline, "B", while an empty list gives no description line.
            string problems = string.Join(Environment.NewLine, itemsState.Select(item => item.ProblemTitle));
            ShowToast(notification, problems, duration, () => _notification.ExecuteNotificationAction(action));
        }

        public void NotifyUserActionAsync(string title, string notification, string button1Txt, string button2Txt, bool showCheckbox)
        {
            StackPanel content = NewContent(title, notification);
            // The checkbox is always added but collapsed unless showCheckbox is set, so the button
            // handlers can still read it.
            CheckBox notShowAgain = new CheckBox { Content = "Do not show again", Visibility = showCheckbox ? Visibility.Visible : Visibility.Collapsed };
            content.Children.Add(notShowAgain);
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            // Only non-empty texts become buttons, so the toast shows zero, one or two buttons.
            foreach (string buttonText in new[] { button1Txt, button2Txt }.Where(text => !string.IsNullOrEmpty(text)))
            {
                string result = buttonText;
                Button button = new Button { Content = buttonText, MinWidth = 70, Margin = new Thickness(4) };
                button.Click += (sender, e) =>
                {
                    // IsChecked is nullable, so only a ticked box reports true. The clicked
                    // button's own text is sent as the result.
                    _notification.NotifyActionResult(result, notShowAgain.IsChecked == true);
                    ((IToastController)_host).ToastClosed();
                };
                buttons.Children.Add(button);
            }
            content.Children.Add(buttons);
            // Action toasts always use Fixed, so they stay until the user acts.
            Display(content, ToastDuration.Fixed);
        }

        public void SetSystemTrayIconAsync(SystemStateIcon iconState)
        {
            // Looks for Icons\<state name>.ico, for example Warning.ico. If that file is missing,
            // it falls back to the embedded _256 resource.
            _host.SetIcon(iconState, LoadIcon(iconState + ".ico") ?? Properties.Resources._256);
        }

        public void SetSytemTrayIconAnimationAsync(SystemStateIcon iconState, object[] icons, int msStepTime, TrayIconAnimationBehavior behavior)
        {
            // Each entry is used as an Icon or treated as a file name under Icons. Names with no
            // matching file are dropped.
            Icon[] frames = icons.Select(icon => icon as Icon ?? LoadIcon(Convert.ToString(icon))).Where(icon => icon != null).ToArray();
            // The animation starts only if at least one frame remains; otherwise the call does
            // nothing.
            if (frames.Length > 0)
            {
                _host.SetIconAnimation(iconState, frames, msStepTime, behavior);
            }
        }

        public void SetSystemTrayTooltipAsync(string tooltip)
        {
            _host.SetTooltip(tooltip);
        }

        private void ShowToast(string notification, string description, ToastDuration duration, Action click)
        {
            StackPanel content = NewContent(notification, description);
            content.Cursor = System.Windows.Input.Cursors.Hand;
            // Releasing the left button anywhere on the panel runs the action, then closes the
            // toast.
            content.MouseLeftButtonUp += (sender, e) =>
            {
                click();
                ((IToastController)_host).ToastClosed();
            };
            Button close = new Button { Content = "x", HorizontalAlignment = HorizontalAlignment.Right };
            close.Click += (sender, e) =>
            {
                e.Handled = true;
                // Closing with the x button marks any held problem items as Dismissed and reports
                // them before the toast closes.
                ReportItems(ActionTriggerType.Dismissed);
                ((IToastController)_host).ToastClosed();
            };
            // Inserted at index 0 so the x button sits above the title.
            content.Children.Insert(0, close);
            Display(content, duration);
        }

        private static StackPanel NewContent(string title, string text)
        {
            // Builds a padded panel with a bold, wrapped title. A wrapped body line is added only
            // when the text is non-empty.
            StackPanel content = new StackPanel { Margin = new Thickness(8) };
            content.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap });
            if (!string.IsNullOrEmpty(text))
            {
                content.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap });
            }
            return content;
        }

        private void Display(UIElement content, ToastDuration duration)
        {
            if (!_hostEventHooked)
            {
                _host.NotificationActionChanged += ReportItems;
                _hostEventHooked = true;
            }
            _host.DisplayToast(content, duration);
        }

        private void ReportItems(ActionTriggerType triggerType)
        {
            // The list is taken and cleared before the checks, so each problem list is reported at
            // most once. It is dropped even when nobody subscribes.
            List<NotificationItemState> itemsState = _itemsState;
            _itemsState = null;
            if (itemsState == null || NotificationActionChanged == null)
            {
                return;
            }
            foreach (NotificationItemState item in itemsState)
            {
                // Every item gets the same trigger type, for example Dismissed from the x button
                // or whatever value the host reports.
                item.TriggerType = triggerType;
            }
            NotificationActionChanged(itemsState);
        }

        private static Icon LoadIcon(string name)
        {
            // A null name resolves to the Icons folder itself, and File.Exists is false for a
            // folder, so null comes back.
            string file = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ICON_FOLDER), name ?? string.Empty);
            // A missing file gives null, so callers can fall back to a default icon or skip the
            // frame.
            return File.Exists(file) ? new Icon(file) : null;
        }
    }
}
