/*
 * Shows notifications and sets the tray icon, animation and tooltip, either locally or by
 * forwarding each request over WCF to the system tray process. When the instance runs in the
 * system tray host process (_isRightProcess), each request is handed to the presentation component
 * on the UI dispatcher; in any other process it is sent through _proxy after making sure the tray
 * process is launched and the channel is usable. The asynchronous methods each do their work on a
 * new background STA thread and log any exception instead of passing it to the caller. While
 * pop-ups are suppressed, NotifyUserAsync and NotifyUserForProblemsAsync save their toasts through
 * Utility, and ResendNotification replays them after the next toast that is shown. The user's
 * answer comes back through NotifyActionResult to the callbacks stored in _actionCompeleted or
 * _diagnosticActionCompeleted. That return path is either a direct call in the same process or the
 * WCF callback channel of the stored OperationContext.
 */
using System;
using System.Diagnostics;
using System.ComponentModel.Composition;
using System.Text;
using NotificationAPI;
using MiteVel.Utilities.KeyUtilities;
using WelbeLio;
using WelbeLio.APIs;
using WelbeLio.App;
using WelbeLio.Logger;
using WelbeLio.VGNotification;
using System.Collections.Generic;
using System.Threading;
using WelbeLio.APIs.Notification;
using System.ServiceModel;
using WelbeLio.Metrics;
using MiteVel.Utilities;
using System.Windows.Threading;

namespace NotificationBL.Wcf
{
    /// <summary>
    ///     Implementation of the INotificationContracts
    /// </summary>
    [Export(typeof(INotification))]
    [Export(typeof(INotificationBusiness))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public class Notification : INotificationBusiness
    {
        #region HostProcess flag
        /// <summary>
        /// Set to true only by the constructor, and only when running in the system tray host
        /// process. Every public method branches on it: true means display locally, false means
        /// forward through _proxy.
        /// </summary>
        private readonly bool _isRightProcess;
        #endregion

        #region Callback - Mechanism

        /// <summary>
        /// Static, so it is shared by every instance. NotifyUserForProblemsAsync stores the first
        /// item's ProblemId here, and ExecuteNotificationAction appends it once to a help or
        /// solution-center argument and then clears it.
        /// </summary>
        private static string issueID = string.Empty;
        /// <summary>
        /// Taken again from Context each time a result has to go back to the client process, so it
        /// only holds the most recent channel.
        /// </summary>
        private INotificationCallback _callBack;

        public event NotificationActionChangedDelegate NotificationActionChanged;
        #endregion

        #region Proxy Server
        /// <summary>
        /// WCF client to the system tray process, created only outside that process, so it stays
        /// null inside it. NotifyActionResult relies on that null to know it is on the serving
        /// side. It is aborted and rebuilt whenever ProxyIsBroken reports it unusable.
        /// </summary>
        private NotificationProxy _proxy;

        #endregion

        #region IocContainer

        /// <summary>
        /// AllowDefault lets composition leave this null when no presentation part is exported.
        /// Each method therefore also resolves it lazily from AppCore.ApplicationService and checks
        /// for null again before use.
        /// </summary>
        [Import(AllowRecomposition = true, AllowDefault = true)]
        private INotificationPresentation _notificationPL = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Shared helper for the pop-up (quiet time) check, launching the tray process and starting
        /// norlalia.exe. Quiet-time saving and replay use their own new Utility instances instead.
        /// </summary>
        private readonly Utility _utility = new Utility();

        /// <summary>
        ///     Constructors
        /// </summary>
        public Notification()
        {
            // Outside the tray process, the proxy is built with an InstanceContext over this
            // object. The tray service can then call back into OnUserActionSelectedCallback and
            // OnUserActionCallback on this instance.
            if (AppCore.HostProcess != VCHostProcess.SystemTray)
            {
                _proxy = new NotificationProxy(new InstanceContext(this), VCHostProcess.SystemTray);
            }
            else
            {
                // In the tray process no proxy is created. The null _proxy is what
                // NotifyActionResult checks before answering.
                _isRightProcess = true;
                // When WCF creates this instance for a client session, the current
                // OperationContext is stored both here and on the shared instance from the
                // application service. Either object can then reach the callback channel of the
                // latest client. With no current context (a plain in-process construction),
                // Context stays null and results are delivered to the local callbacks.
                if (OperationContext.Current != null)
                {
                    var notification = AppCore.ApplicationService.GetInstanceOf<INotificationBusiness>();
                    ((Notification)notification).Context = OperationContext.Current;
                    Context = OperationContext.Current;
                }
            }
        }
        #endregion

        #region Notification Methods

        /// <summary>
        ///     Notifies the user Async.
        /// </summary>
        /// <param name="pelvovanGatePriority">use toast otherwise PELVOVANGate if show().</param>
        /// <param name="notification"></param>
        /// <param name="action"></param>
        /// <param name="type"></param>
        public void NotifyUserAsync(bool pelvovanGatePriority, string notification, string action, NotificationType type = NotificationType.Ordinary, 
                                        ToastDuration duration = ToastDuration.Long, string description = "", NotifyType notifyType = NotifyType.Everyone)
        {
            // The caller returns at once; the work runs on a background thread that does not keep
            // the process alive. The apartment state is set before Start, because it cannot be
            // changed once the thread is running.
            var t = new Thread(() =>
            {
                try
                {
                    if (this._isRightProcess)
                    {
                        bool isDisplay = true;

                        // With pelvovanGatePriority set, the message is first registered through
                        // SendMessageToPelvovanGate, which blocks this thread until it finishes.
                        // The toast is shown only if that registration returns false. For example,
                        // a successful registration leaves isDisplay false, so nothing is shown
                        // and nothing is replayed.
                        if (pelvovanGatePriority)
                        {
                            isDisplay = !SendMessageToPelvovanGate(notification, action, description);
                        }
                        if (isDisplay)
                        {
                            // When pop-ups are off, the request is saved and not shown, unless its
                            // type is NonStop, which always displays. NotificationAPI holds the
                            // key that ResendNotification's switch matches. PelvovanGateFlag is
                            // saved as false, so the replay passes false as the priority flag.
                            if (!this._utility.PopUpNotification() && type != NotificationType.NonStop)
                            {
                                NotificationInformation notificationInfo = new NotificationInformation();
                                notificationInfo.NotificationAPI = "NotifyUserAsync";
                                notificationInfo.PelvovanGateFlag = false;
                                notificationInfo.Notification = notification;
                                notificationInfo.Action = action;
                                notificationInfo.Type = type;
                                notificationInfo.Duration = duration;
                                notificationInfo.Description = description;
                                notificationInfo.ItemsState = null;
                                notificationInfo.Displayed = false;
                                notificationInfo.NotifyTp = notifyType;

                                Utility notifyUtility = new Utility();
                                notifyUtility.SaveNotificationDuringQuietTime(notificationInfo);
                                return;
                            }
                            // Lazy fallback when composition has not filled the import; it may
                            // still be null afterwards, hence the check inside the action.
                            if (this._notificationPL == null)
                            {
                                this._notificationPL = AppCore.ApplicationService.GetInstanceOf<INotificationPresentation>();
                            }

                            Action showNotify = () =>
                            {
                                if (this._notificationPL != null)
                                {
                                    _notificationPL.NotifyUserAsync(pelvovanGatePriority,notification,action,type,duration,description,notifyType);
                                }
                            };
                            // Invoke is synchronous, so this worker thread waits until the UI
                            // thread has run showNotify at DataBind priority, and only then
                            // replays saved notifications.
                            AppCore.UIDispatcher.Invoke(showNotify, DispatcherPriority.DataBind);
                            // Replaying happens only after a notification has actually been shown,
                            // so saved items wait for the next displayed toast.
                            ResendNotification();
                        }
                    }
                    else
                    {
                        // Forwarding needs a running tray process; if it cannot be launched, the
                        // request is dropped without logging.
                        if (this._utility.LaunchVCSystemTrayProcess())
                        {
                            // A channel that is Closed, Closing or Faulted cannot carry more
                            // calls, so it is aborted and a fresh proxy with a new callback
                            // context replaces it.
                            if (ProxyIsBroken())
                            {
                                this._proxy.Abort();
                                this._proxy = new NotificationProxy(new InstanceContext(this), VCHostProcess.SystemTray);
                            }
                            // WaitForEvent receives the proxy by reference and may replace it. The
                            // call is forwarded only when it returns true.
                            if (NotificationProxy.WaitForEvent(new InstanceContext(this), ref this._proxy))
                            {
                                this._proxy.NotifyUserAsync(pelvovanGatePriority, notification, action, type,duration,description,notifyType);
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    // Only the exception message is logged; the caller of the asynchronous method
                    // is never told of the failure.
                    ILogger logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                    logger.Log("Notification: " + ex.Message, Category.Exception, Priority.High);
                }
            });
            t.SetApartmentState(ApartmentState.STA);
            t.IsBackground = true;
            t.Start();

        }

        /// <summary>
        ///     Asynchronously display notification requesting restart.
        /// </summary>
        /// <param name="notification"></param>
        /// <returns></returns>
        public void NotifyUserRestartAsync(string notification)
        {
            var t = new System.Threading.Thread(() =>
            {
                try
                {
                    if (this._isRightProcess)
                    {
                        // Unlike NotifyUserAsync, a restart request made while pop-ups are off is
                        // dropped, not saved; it has no NonStop exception and no replay step.
                        if (!this._utility.PopUpNotification())
                        {
                            return;
                        }
                        if (this._notificationPL == null)
                        {
                            this._notificationPL = AppCore.ApplicationService.GetInstanceOf<INotificationPresentation>();
                        }

                        Action showNotify = () =>
                        {
                            if (this._notificationPL != null)
                            {
                                this._notificationPL.NotifyUserRestartAsync(notification);
                            }
                        };
                        AppCore.UIDispatcher.Invoke(showNotify, DispatcherPriority.DataBind);
                    }
                    else
                    {
                        if (this._utility.LaunchVCSystemTrayProcess())
                        {
                            if (ProxyIsBroken())
                            {
                                this._proxy.Abort();
                                this._proxy = new NotificationProxy(new InstanceContext(this), VCHostProcess.SystemTray);
                            }
                            if (NotificationProxy.WaitForEvent(new InstanceContext(this), ref this._proxy))
                            {
                                this._proxy.NotifyUserRestartAsync(notification);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ILogger logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                    logger.Log("Notification: " + ex.Message, Category.Exception, Priority.High);
                }
            });
            t.SetApartmentState(ApartmentState.STA);
            t.IsBackground = true;
            t.Start();
        }


        /// <summary>
        ///     Execute PELVOVAN Shell, SOLUTION CENTER, HELP AND SUPPORT
        /// </summary>
        /// <param name="action"></param>
        public void ExecuteNotificationAction(string action)
        {
            // Runs synchronously on the caller's thread. Only the tray process launches
            // norlalia.exe; other processes forward the unchanged action string, so the argument
            // is built on the tray side.
            if (this._isRightProcess)
            {
                try
                {
                    string strActionArgument = string.Empty;

                    // A null or empty action leaves the argument empty, and norlalia.exe is
                    // started with no arguments.
                    if (!String.IsNullOrEmpty(action))
                    {
                        // Defencive for "ViewAward, OpenManual..."
                        // If not have "-" letter, will append "-" before launch NorlaLia.exe
                        if (action.StartsWith("-"))
                        {
                            strActionArgument = action;
                        }
                        else if (String.Equals("ViewMessages", action))
                        {
                            strActionArgument = action;
                        }
                        else
                        {
                            strActionArgument = "-";
                            strActionArgument += action;
                        }
                    }

                    // With issueID "P7", "-hwhelp" becomes "-hwhelp;P7" and issueID is cleared, so
                    // the ID is sent only once.
                    if (strActionArgument.Equals("-hwhelp") ||
                        strActionArgument.Equals("-solutioncenter"))
                    {
                        if (!string.IsNullOrEmpty(issueID))
                        {
                            StringBuilder sendIssueId = new StringBuilder(";");
                            sendIssueId.Append(issueID);

                            strActionArgument += sendIssueId.ToString();
                            issueID = string.Empty;
                        }
                    }
                    // After an ID has been appended the argument no longer equals "-hwhelp", so
                    // this adds a bare ";" only when there was no ID. "-solutioncenter" without an
                    // ID gets nothing added.
                    if (strActionArgument.Equals("-hwhelp"))
                    {
                        if (string.IsNullOrEmpty(issueID))
                        {
                            StringBuilder sendHelpId = new StringBuilder(";");

                            strActionArgument += sendHelpId.ToString();
                        }
                    }
                    this._utility.LaunchTargetProcess("norlalia.exe", strActionArgument, false);
                }
                catch (Exception ex)
                {
                    ILogger logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                    // Two entries are written: an informational line naming the executable, then
                    // the exception message.
                    logger.Log("Could not launch NorlaLia.exe", Category.Information, Priority.Medium);
                    logger.Log(ex.Message, Category.Exception, Priority.High);
                }
            }
            else
            {
                // This branch has no try/catch, so exceptions from launching or from the proxy
                // reach the caller of this method.
                if (this._utility.LaunchVCSystemTrayProcess())
                {
                    if (ProxyIsBroken())
                    {
                        this._proxy.Abort();
                        this._proxy = new NotificationProxy(new InstanceContext(this), VCHostProcess.SystemTray);
                    }
                    if (NotificationProxy.WaitForEvent(new InstanceContext(this), ref this._proxy))
                    {
                        this._proxy.ExecuteNotificationAction(action);
                    }
                }
            }
        }

        /// <summary>
        /// Execute restart
        /// </summary>
        public void ExecuteNotificationRestart()
        {
            // Restarts directly, with no _isRightProcess branch and no exception handling, so
            // failures reach the caller.
            SystemInformationWrapper.RestartSystem();
        }

        /// <summary>
        ///     Asynchronously changes the system tray icon state.
        /// </summary>
        /// <param name="iconState"></param>
        public void SetSystemTrayIconAsync(SystemStateIcon iconState)
        {
            var t = new System.Threading.Thread(() =>
            {
                try
                {
                    if (this._isRightProcess)
                    {
                        // Icon changes skip the pop-up check, so they are applied even during
                        // quiet time.
                        if (this._notificationPL == null)
                        {
                            this._notificationPL = AppCore.ApplicationService.GetInstanceOf<INotificationPresentation>();
                        }
                        Action showNotify = () =>
                        {
                            if (this._notificationPL != null)
                            {
                                _notificationPL.SetSystemTrayIconAsync(iconState);
                            }
                        };
                        // Synchronous dispatch; the worker thread ends once the presentation call
                        // has returned on the UI thread.
                        AppCore.UIDispatcher.Invoke(showNotify, DispatcherPriority.DataBind);
                    }
                    else
                    {
                        // Same forwarding path as the other asynchronous methods: launch the tray
                        // process, rebuild a broken channel, then forward once WaitForEvent
                        // succeeds.
                        if (this._utility.LaunchVCSystemTrayProcess())
                        {
                            if (ProxyIsBroken())
                            {
                                this._proxy.Abort();
                                this._proxy = new NotificationProxy(new InstanceContext(this), VCHostProcess.SystemTray);
                            }
                            if (NotificationProxy.WaitForEvent(new InstanceContext(this), ref this._proxy))
                            {
                                this._proxy.SetSystemTrayIconAsync(iconState);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ILogger logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                    logger.Log("Notification: " + ex.Message, Category.Exception, Priority.High);
                }
            });
            t.SetApartmentState(ApartmentState.STA);
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        ///     Asynchronously changes the system tray icon state animation.
        /// </summary>
        /// <param name="iconState"></param>
        /// <param name="icons"></param>
        /// <param name="msStepTime"></param>
        /// <param name="behavior"></param>
        public void SetSytemTrayIconAnimationAsync(SystemStateIcon iconState, object[] icons, int msStepTime = 250, TrayIconAnimationBehavior behavior = TrayIconAnimationBehavior.None)
        {
            var t = new System.Threading.Thread(() =>
            {
                try
                {
                    // The icons array and the defaults (250 ms steps, behavior None) are passed
                    // unchanged to the presentation layer or the proxy; no values are checked
                    // here.
                    if (this._isRightProcess)
                    {
                        if (this._notificationPL == null)
                        {
                            this._notificationPL = AppCore.ApplicationService.GetInstanceOf<INotificationPresentation>();
                        }
                        Action showNotify = () =>
                        {
                            if (this._notificationPL != null)
                            {
                                _notificationPL.SetSytemTrayIconAnimationAsync(iconState, icons, msStepTime, behavior);
                            }
                        };
                        // Like the icon and tooltip setters, animation is not subject to quiet
                        // time.
                        AppCore.UIDispatcher.Invoke(showNotify, DispatcherPriority.DataBind);
                    }
                    else
                    {
                        if (this._utility.LaunchVCSystemTrayProcess())
                        {
                            if (ProxyIsBroken())
                            {
                                this._proxy.Abort();
                                this._proxy = new NotificationProxy(new InstanceContext(this), VCHostProcess.SystemTray);
                            }
                            if (NotificationProxy.WaitForEvent(new InstanceContext(this), ref this._proxy))
                            {
                                this._proxy.SetSytemTrayIconAnimationAsync(iconState, icons, msStepTime, behavior);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ILogger logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                    logger.Log("Notification: " + ex.Message, Category.Exception, Priority.High);
                }
            });
            t.SetApartmentState(ApartmentState.STA);
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        ///     Async set the text to be displayed in tooltip on mouse hover. 
        /// </summary>
        /// <param name="tooltip">Tooltip's Text</param>
        public void SetSystemTrayTooltipAsync(string tooltip)
        {
            var t = new System.Threading.Thread(() =>
            {
                try
                {
                    // The tooltip is applied whether or not pop-ups are allowed.
                    if (this._isRightProcess)
                    {
                        if (this._notificationPL == null)
                        {
                            this._notificationPL = AppCore.ApplicationService.GetInstanceOf<INotificationPresentation>();
                        }
                        Action showNotify = () =>
                        {
                            if (this._notificationPL != null)
                            {
                                _notificationPL.SetSystemTrayTooltipAsync(tooltip);
                            }
                        };
                        AppCore.UIDispatcher.Invoke(showNotify, DispatcherPriority.DataBind);
                    }
                    else
                    {
                        // If the tray process cannot be launched, the tooltip change is dropped
                        // silently.
                        if (this._utility.LaunchVCSystemTrayProcess())
                        {
                            if (ProxyIsBroken())
                            {
                                this._proxy.Abort();
                                this._proxy = new NotificationProxy(new InstanceContext(this), VCHostProcess.SystemTray);
                            }
                            if (NotificationProxy.WaitForEvent(new InstanceContext(this), ref this._proxy))
                            {
                                this._proxy.SetSystemTrayTooltipAsync(tooltip);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ILogger logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                    logger.Log("Notification: " + ex.Message, Category.Exception, Priority.High);
                }
            });
            t.SetApartmentState(ApartmentState.STA);
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        ///     Launch Control Panel Notification Area Icons in Windows OS
        /// </summary>
        public void LaunchControlPanelNotificationAreaIcons()
        {
            try
            {
                // Runs in whatever process calls it, with no _isRightProcess check. Disposing the
                // Process object after Start releases the handle but leaves rundll32 running.
                using (Process process = new Process())
                {
                    // UseShellExecute must be false when RedirectStandardOutput is true, or Start
                    // throws.
                    ProcessStartInfo startInfo = new ProcessStartInfo("rundll32.exe")
                    {
                        Arguments = "shell32.dll,Options_RunDLL 5",
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Normal
                    };
                    process.StartInfo = startInfo;
                    process.Start();
                }
            }
            catch (Exception ex)
            {
                ILogger logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                logger.Log("Failed to launch notification area icons control panel." + "\n" + ex.Message, Category.Exception, Priority.Medium);
            }
        }

        /// <summary>
        /// Button prompt; while pop-ups are off it is dropped, not saved. The user's choice comes
        /// back through NotifyActionResult(string, bool).
        /// </summary>
        public void NotifyUserActionAsync(string title, string notification, string button1Txt, string button2Txt, bool showCheckbox)
        {
            var t = new System.Threading.Thread(() =>
            {
                try
                {
                    if (this._isRightProcess)
                    {
                        // No NonStop exception applies here, because this overload has no
                        // notification type.
                        if (!this._utility.PopUpNotification())
                        {
                            return;
                        }
                        if (this._notificationPL == null)
                        {
                            this._notificationPL = AppCore.ApplicationService.GetInstanceOf<INotificationPresentation>();
                        }

                        Action showNotify = () =>
                        {
                            if (this._notificationPL != null)
                            {
                                this._notificationPL.NotifyUserActionAsync(title, notification, button1Txt, button2Txt, showCheckbox);
                            }
                        };
                        AppCore.UIDispatcher.Invoke(showNotify, DispatcherPriority.DataBind);
                    }
                    else
                    {
                        if (this._utility.LaunchVCSystemTrayProcess())
                        {
                            if (ProxyIsBroken())
                            {
                                this._proxy.Abort();
                                this._proxy = new NotificationProxy(new InstanceContext(this), VCHostProcess.SystemTray);
                            }
                            if (NotificationProxy.WaitForEvent(new InstanceContext(this), ref this._proxy))
                            {
                                this._proxy.NotifyUserActionAsync(title, notification, button1Txt, button2Txt, showCheckbox);
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    ILogger logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                    logger.Log("Notification: " + ex.Message, Category.Exception, Priority.High);
                }
            });

            t.SetApartmentState(ApartmentState.STA);
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// A single slot: a second prompt issued before the user answers replaces the first
        /// callback. It is cleared after it fires, so each stored callback runs at most once.
        /// </summary>
        private Action<NotificationActionResult> _actionCompeleted = null;
        public void NotifyUserActionAsync(string title, string notification, string button1Txt, string button2Txt, bool showCheckbox, Action<NotificationActionResult> ActionCompleted)
        {
            // The callback is stored before the prompt starts, so an answer that arrives quickly
            // finds it.
            _actionCompeleted = ActionCompleted;
            NotifyUserActionAsync(title, notification, button1Txt, button2Txt, showCheckbox);
        }

        /// <summary>
        /// Unlike _actionCompeleted, this is never cleared after it fires, so it runs for every
        /// result until a later call replaces it.
        /// </summary>
        private Action<List<NotificationItemState>> _diagnosticActionCompeleted = null;
        public void NotifyUserForProblemsAsync(string notification, string action, List<NotificationItemState> itemsState, NotificationType type = NotificationType.Ordinary, ToastDuration duration = ToastDuration.Long,
                                                    NotifyType notifyType =  NotifyType.Everyone)
        {
            var t = new Thread(() =>
            {
                try
                {
                    if (this._isRightProcess)
                    {
                        // The first item's ProblemId is kept for a later "-hwhelp" or
                        // "-solutioncenter" action, even when the toast is then saved for quiet
                        // time. A null list throws here; the exception is logged and nothing is
                        // shown.
                        if (itemsState.Count > 0)
                        {
                            issueID = itemsState[0].ProblemId;
                        }

                        // Saved with ItemsState so the replay can rebuild the problem toast;
                        // Description is saved empty because this overload has none.
                        if (!this._utility.PopUpNotification() && type != NotificationType.NonStop)
                        {
                            NotificationInformation notificationInfo = new NotificationInformation();
                            notificationInfo.NotificationAPI = "NotifyUserForProblemsAsync";
                            notificationInfo.PelvovanGateFlag = false;
                            notificationInfo.Notification = notification;
                            notificationInfo.Action = action;
                            notificationInfo.Type = type;
                            notificationInfo.Duration = duration;
                            notificationInfo.Description = string.Empty;
                            notificationInfo.ItemsState = itemsState;
                            notificationInfo.Displayed = false;
                            notificationInfo.NotifyTp = notifyType;

                            Utility notifyUtility = new Utility();
                            notifyUtility.SaveNotificationDuringQuietTime(notificationInfo);
                            return;
                        }
                        if (this._notificationPL == null)
                        {
                            this._notificationPL = AppCore.ApplicationService.GetInstanceOf<INotificationPresentation>();
                        }

                        // The handler is subscribed before each display and removes itself on the
                        // first result. Removal with a new delegate instance works because
                        // delegates compare equal by target and method.
                        _notificationPL.NotificationActionChanged += new NotificationPLActionChangedDelegate(_notificationPL_NotificationActionEvent);

                        Action showNotify = () =>
                        {
                            if (this._notificationPL != null)
                            {
                                _notificationPL.NotifyUserForProblemsAsync(notification, action, itemsState, type, duration, notifyType);
                            }
                        };
                        AppCore.UIDispatcher.Invoke(showNotify, DispatcherPriority.DataBind);
                        // Replays items saved during quiet time once this problem toast has been
                        // dispatched.
                        ResendNotification();
                    }
                    else
                    {
                        // Forwarded problem toasts set issueID and subscribe the handler in the
                        // tray process, not here.
                        if (this._utility.LaunchVCSystemTrayProcess())
                        {
                            if (ProxyIsBroken())
                            {
                                this._proxy.Abort();
                                this._proxy = new NotificationProxy(new InstanceContext(this), VCHostProcess.SystemTray);
                            }
                            if (NotificationProxy.WaitForEvent(new InstanceContext(this), ref this._proxy))
                            {
                                this._proxy.NotifyUserForProblemsAsync(notification, action, itemsState, type, duration, notifyType);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ILogger logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                    logger.Log("Notification: " + ex.Message, Category.Exception, Priority.High);
                }
            });

            t.SetApartmentState(ApartmentState.STA);
            t.IsBackground = true;
            t.Start();
        }

        public void NotifyUserActionAsync(string notification, string action, List<NotificationItemState> itemsState, Action<List<NotificationItemState>> ActionCompleted
                            , NotificationType type = NotificationType.Ordinary, ToastDuration duration = ToastDuration.Long, NotifyType notifyType =  NotifyType.Everyone)
        {
            // Stores the callback and then takes the same path as NotifyUserForProblemsAsync; the
            // replacement and no-clear rules of _diagnosticActionCompeleted apply.
            _diagnosticActionCompeleted = ActionCompleted;
            NotifyUserForProblemsAsync(notification, action, itemsState, type, duration, notifyType);
        }

        /// <summary>
        /// Reached when the tray process answers through the callback channel on the
        /// InstanceContext created with _proxy. It runs the stored callback once and clears it;
        /// with no callback stored it does nothing.
        /// </summary>
        public void OnUserActionSelectedCallback(string result, bool NotShowAgain)
        {
            if (_actionCompeleted != null)
            {
                NotificationActionResult actionResult = new NotificationActionResult();
                actionResult.Result = result;
                actionResult.NotShowAgain = NotShowAgain;

                _actionCompeleted(actionResult);
                _actionCompeleted = null;
            }
        }

        /// <summary>
        /// Callback-channel entry for problem-toast results; the stored callback is kept, so later
        /// results reach it too.
        /// </summary>
        public void OnUserActionCallback(List<NotificationItemState> itemsState)
        {
            if (_diagnosticActionCompeleted != null)
            {
                _diagnosticActionCompeleted(itemsState);
            }
        }

        /// <summary>
        /// Delivers a button prompt's result. In the tray process _proxy is null, so a null Context
        /// means the caller is local and the callback runs directly. A set Context sends the result
        /// to the client process, where it arrives in OnUserActionSelectedCallback. Any exception
        /// on this side is swallowed.
        /// </summary>
        public void NotifyActionResult(string result, bool NotShowAgain)
        {
            if (this._isRightProcess)
            {
                try
                {
                    if (_proxy == null)
                    {
                        if (Context == null)
                        {
                            if (_actionCompeleted != null)
                            {
                                NotificationActionResult actionResult = new NotificationActionResult();
                                actionResult.Result = result;
                                actionResult.NotShowAgain = NotShowAgain;

                                _actionCompeleted(actionResult);
                                _actionCompeleted = null;
                            }
                        }
                        else
                        {
                            _callBack = Context.GetCallbackChannel<INotificationCallback>();
                            _callBack.OnUserActionSelectedCallback(result, NotShowAgain);
                        }
                    }
                }
                catch { }
            }
            else
            {
                // Outside the tray process the stored callback runs directly and is then cleared.
                if (_actionCompeleted != null)
                {
                    NotificationActionResult actionResult = new NotificationActionResult();
                    actionResult.Result = result;
                    actionResult.NotShowAgain = NotShowAgain;

                    _actionCompeleted(actionResult);
                    _actionCompeleted = null;
                }
            }
        }

        /// <summary>
        /// Only Created, Opening and Opened count as usable. It is called only on the forwarding
        /// branches, where the constructor has created _proxy.
        /// </summary>
        private bool ProxyIsBroken()
        {
            return (this._proxy.State == CommunicationState.Closed ||
                    this._proxy.State == CommunicationState.Closing ||
                    this._proxy.State == CommunicationState.Faulted);
        }

        /// <summary>
        /// Registration runs on its own STA background thread while the caller polls IsAlive once
        /// per second. The caller therefore blocks until the work ends, plus up to about one
        /// second. ret is written by the closure and read only after the thread has finished; any
        /// exception leaves it false, so the toast is shown instead.
        /// </summary>
        private bool SendMessageToPelvovanGate(string notification, string action, string description)
        {
            bool ret = false;
            Thread t = new Thread(() =>
            {
                try
                {
                    string notificationItemId = string.Empty;
                    string argument = string.Empty;
                    int priority = int.MaxValue;
                    int pelvovanEventId = 0;
                    VGNotification notifyInterface = new VGNotification();
                    ConfigNotification config = default(ConfigNotification);

                    // Double line breaks are replaced first, so they become one space, not two.
                    // For example, "A\r\n\r\nB" becomes "A B", and "A\nB" becomes "A B".
                    argument = notification.Replace("\r\n\r\n", " ");
                    argument = argument.Replace("\r\n \r\n", " ");
                    argument = argument.Replace("\r\n", " ");
                    argument = argument.Replace("\n", " ");

                    // Only "-create_disc" and "ViewManageMyUpdate" get an item ID and priority 1.
                    // Any other action keeps an empty ID and priority int.MaxValue.
                    if (action.Equals("-create_disc"))
                    {
                        priority = 1;
                        pelvovanEventId = 0;
                        notificationItemId = "CreateDisc";
                    }
                    if (action.Equals("ViewManageMyUpdate"))
                    {
                        // This action is prefixed with "-" here, because it is not run through
                        // ExecuteNotificationAction's rewriting.
                        action = "-" + action;
                        priority = 1;
                        pelvovanEventId = 0;
                        notificationItemId = "AtoNose";
                    }
                    // InitialNotificationConfig fills config by reference from the flattened text
                    // and the chosen values; RegisterNotification's result decides whether the
                    // toast is skipped.
                    notifyInterface.InitialNotificationConfig(argument, action, priority, pelvovanEventId, description, string.Empty, ref config);
                    ret = notifyInterface.RegisterNotification(notificationItemId, config);
                }
                catch (Exception ex)
                {
                    ILogger logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                    logger.Log("Notification: " + ex.Message, Category.Exception, Priority.High);
                }
            });
            t.IsBackground = true;
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            while (t.IsAlive)
            {
                Thread.Sleep(1000);
            }
            return ret;
        }

        /// <summary>
        /// Raised by the presentation layer with the item states once the user responds to a
        /// problem toast. It unsubscribes first, so each subscription handles one result.
        /// </summary>
        private void _notificationPL_NotificationActionEvent(List<NotificationItemState> itemsState)
        {
            _notificationPL.NotificationActionChanged -= new NotificationPLActionChangedDelegate(_notificationPL_NotificationActionEvent);
            NotifyActionResult(itemsState);

            // Each item dismissed by the user is recorded as a "Dismiss" metric keyed by its
            // ProblemId; other trigger types are not logged here.
            foreach (WelbeLio.APIs.Notification.NotificationItemState stateItem in itemsState)
            {
                if (stateItem.TriggerType == ActionTriggerType.Dismissed)
                {
                    MetricsController.LogItem("Notification", stateItem.ProblemId, "Dismiss");
                }
            }
        }

        /// <summary>
        /// Same routing as the string overload, but it calls OnUserActionCallback in the client
        /// process and leaves the local callback stored.
        /// </summary>
        private void NotifyActionResult(List<NotificationItemState> itemsState)
        {
            if (this._isRightProcess)
            {
                try
                {
                    if (_proxy == null)
                    {
                        if (Context == null)
                        {
                            if (_diagnosticActionCompeleted != null)
                            {
                                _diagnosticActionCompeleted(itemsState);
                            }
                        }
                        else
                        {
                            _callBack = Context.GetCallbackChannel<INotificationCallback>();
                            _callBack.OnUserActionCallback(itemsState);
                        }
                    }
                }
                catch { }
            }
            else
            {
                if (_diagnosticActionCompeleted != null)
                {
                    _diagnosticActionCompeleted(itemsState);
                }
            }
        }

        /// <summary>
        /// Asks Utility for notifications saved during quiet time. The list is passed by reference
        /// and may come back replaced or null.
        /// </summary>
        private void ResendNotification()
        {
            try
            {
                Utility notifyUtility = new Utility();
                List<NotificationInformation> suppressNotifyList = new List<NotificationInformation>();
                notifyUtility.ResendNotificationAfterQuietTime(ref suppressNotifyList);
                if ((suppressNotifyList != null) && (suppressNotifyList.Count > 0))
                {
                    if (this._notificationPL == null)
                    {
                        this._notificationPL = AppCore.ApplicationService.GetInstanceOf<INotificationPresentation>();
                    }
                    foreach (NotificationInformation item in suppressNotifyList)
                    {
                        // The switch matches the NotificationAPI keys written when the items were
                        // saved; any other key is skipped. The replay calls the presentation layer
                        // directly, so issueID is not set and no result handler is subscribed for
                        // replayed problem toasts.
                        switch (item.NotificationAPI)
                        {
                            case "NotifyUserAsync":
                                Action showNotifyAsync = () =>
                                {
                                    if (this._notificationPL != null)
                                    {
                                        this._notificationPL.NotifyUserAsync(item.PelvovanGateFlag, item.Notification, item.Action, item.Type, item.Duration, item.Description, item.NotifyTp);
                                    }
                                };
                                // Invoke is synchronous, so each captured item is shown before the
                                // loop moves on, and items appear in list order.
                                AppCore.UIDispatcher.Invoke(showNotifyAsync, DispatcherPriority.DataBind);
                                break;
                            case "NotifyUserForProblemsAsync":
                                Action showNotifyForProblem = () =>
                                {
                                    if (this._notificationPL != null)
                                    {
                                        this._notificationPL.NotifyUserForProblemsAsync(item.Notification, item.Action, item.ItemsState, item.Type, item.Duration, item.NotifyTp);
                                    }
                                };
                                AppCore.UIDispatcher.Invoke(showNotifyForProblem, DispatcherPriority.DataBind);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            catch { }
        }
        #endregion

        /// <summary>
        /// Set by the constructor in the tray process when a WCF session creates the instance.
        /// Non-null means results go back through this context's callback channel; null means a
        /// local caller receives them directly.
        /// </summary>
        public OperationContext Context;
    }
}
