/*
 * Client end of a duplex WCF contract over net.tcp, with callbacks delivered to the
 * InstanceContext the caller supplies. Each contract method forwards its arguments unchanged to
 * Channel while holding one static lock, so calls from any thread and on any proxy reach the host
 * one at a time. WaitForEvent builds a proxy for VCHostProcess.Launch and keeps retrying Open
 * until the host accepts the connection or the attempts run out.
 */
using System;
using System.ServiceModel;
using WelbeLio.APIs;
using System.Runtime.Remoting.Messaging;
using WelbeLio.App;
using WelbeLio.WcfHelper;

namespace NotificationBL.Wcf
{
    /// <summary>
    /// WCF client proxy class for notification host.
    /// </summary>
    public class NotificationProxy : DuplexClientBase<INotificationContract>, INotificationContract
    {
        
        /// <summary>
        /// Both timeouts are unlimited in practice, so an idle duplex session is never closed for
        /// inactivity and a slow host call never times out on this side. The send timeout is the
        /// longest a socket takes in milliseconds, as Mono hands it to the socket and
        /// TimeSpan.MaxValue overflows there.
        /// </summary>
        public NotificationProxy(InstanceContext callbackInstance, VCHostProcess hostProcess) 
            : base(callbackInstance, new NetTcpBinding(){ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.FromMilliseconds(int.MaxValue)}, 
            NotificationHost.EndpointAddress(hostProcess))
        {
        }
       
        /// <summary>
        /// Static, so it is shared by every proxy instance and by WaitForEvent; a forwarded call
        /// cannot overlap another call or a proxy that is being opened.
        /// </summary>
        private static object _sync = new object();
       
        public void NotifyUserAsync(bool pelvovanGatePriority, string notification, string action, NotificationType type, ToastDuration duration
            , string description, WelbeLio.APIs.Notification.NotifyType notifyType = WelbeLio.APIs.Notification.NotifyType.OnlyBalloon)
        {
            lock (_sync)
            {
                // notifyType defaults to OnlyBalloon when the caller omits it.
                Channel.NotifyUserAsync(pelvovanGatePriority, notification, action, type, duration, description, notifyType);
            }
        }
        
        public void NotifyUserRestartAsync(string notification)
        {
            lock (_sync)
            {
                Channel.NotifyUserRestartAsync(notification);
            }
        }
        
        public void ExecuteNotificationAction(string action)
        {
            lock (_sync)
            {
                Channel.ExecuteNotificationAction(action);
            }
        }
        
        public void ExecuteNotificationRestart()
        {
            lock (_sync)
            {
                Channel.ExecuteNotificationRestart();
            }
        }
        
        public void SetSystemTrayIconAsync(SystemStateIcon iconState)
        {
            lock (_sync)
            {
                Channel.SetSystemTrayIconAsync(iconState);
            }
        }
        
        public void SetSytemTrayIconAnimationAsync(SystemStateIcon iconState, Object[] icons, int msStepTime, TrayIconAnimationBehavior behavior)
        {
            lock (_sync)
            {
                Channel.SetSytemTrayIconAnimationAsync(iconState, icons, msStepTime, behavior);
            }
        }
        
        public void SetSystemTrayTooltipAsync(string tooltip)
        {
            lock (_sync)
            {
                Channel.SetSystemTrayTooltipAsync(tooltip);
            }
        }
        
        public void LaunchControlPanelNotificationAreaIcons()
        {
            lock (_sync)
            {
                Channel.LaunchControlPanelNotificationAreaIcons();
            }
        }
        
        public void NotifyUserActionAsync(string title, string notification, string button1Txt, string button2Txt, bool showCheckbox)
        {
            lock (_sync)
            {
                Channel.NotifyUserActionAsync(title, notification, button1Txt, button2Txt, showCheckbox);
            }
        }
        
        /// <summary>
        /// Returns true once a proxy opens. Through ref, instance always ends up holding the latest
        /// proxy built; on failure that is a fresh, unopened one.
        /// </summary>
        public static bool WaitForEvent(InstanceContext callbackInstance, ref NotificationProxy instance)
        {
            bool opened = false;

            // The lock is held for the whole retry loop, so calls through any proxy wait until
            // opening succeeds or gives up.
            lock (_sync)
            {
                int attempts = 0;
                instance = new NotificationProxy(callbackInstance, VCHostProcess.Launch);

                // At most 50 tries with a 500 ms pause after each failure: about 25 seconds plus
                // the time each Open takes.
                for (; attempts < 50; ++attempts)
                {
                    try
                    {
                        instance.Open();
                        break;
                    }
                    catch
                    {
                        // A WCF object whose Open failed cannot be opened again, so it is aborted
                        // and a new proxy is built for the next try.
                        instance.Abort();
                        instance = new NotificationProxy(callbackInstance, VCHostProcess.Launch);
                       System.Threading.Thread.Sleep(500);
                    }
                }

                // attempts reaches 50 only when every Open failed; a success leaves the loop
                // through break with a lower count.
                if (attempts != 50)
                {
                    opened = true;
                }
            }
            return opened;
        }
        
        public void NotifyUserForProblemsAsync(string notification, string action, System.Collections.Generic.List<WelbeLio.APIs.Notification.NotificationItemState> itemsState,
            NotificationType type = NotificationType.Alert, ToastDuration duration = ToastDuration.UntilUserActs,
            WelbeLio.APIs.Notification.NotifyType notifyType = WelbeLio.APIs.Notification.NotifyType.OnlyBalloon)
        {
            lock (_sync)
            {
                // Without the optional arguments, this sends an Alert that lasts UntilUserActs,
                // shown as OnlyBalloon.
                Channel.NotifyUserForProblemsAsync(notification, action, itemsState, type, duration, notifyType);
            }
        }
    }
}
