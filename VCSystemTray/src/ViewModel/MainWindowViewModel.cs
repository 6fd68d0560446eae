/*
 * Hosts the tray icon, its context menu and the toast pop-ups, and runs periodic background jobs.
 * Configure must be called first: it supplies the NotifyIcon and first toast window, builds the
 * menu and starts watching for the update shortcut. Toasts are shown on a worker thread that waits
 * on a named cross-process event, then run on the UI dispatcher. Each toast fades in, waits on a
 * hide timer and fades out. Three thread-pool timers, with periods read from Configuration.xml,
 * publish command-line messages or run a battery collection once the EULA check passes.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media.Animation;
using System.Xml;
using WelbeLio;
using WelbeLio.APIs;
using WelbeLio.APIs.Notification;
using WelbeLio.App;
using WelbeLio.BaseClasses;
using WelbeLio.ContextMenuLaunchApp;
using WelbeLio.Eula;
using WelbeLio.HighPrivilegeCommonFunc;
using WelbeLio.KnownPath;
using WelbeLio.Localization;
using WelbeLio.Logger;
using WelbeLio.Plugins;
using WelbeLio.PubSub;
using WelbeLio.ShowHelp;
using WelbeLio.Utilities;
using MiteVel.Utilities.VCUtilities;

namespace VCSystemTray.ViewModel
{
    /// <summary>
    /// Exported both under its own type and as INotificationHost, so other parts can drive the icon
    /// and toasts through that interface.
    /// </summary>
    [Export]
    [Export(typeof(INotificationHost))]
    public class MainWindowViewModel : BaseViewModel, INotificationHost, IToastController
    {
        #region Fields

        /// <summary>
        /// Default message-check period in milliseconds: 3,600,000 ms is one hour.
        /// </summary>
        private const int INTERVAL = 3600000;
        public const string AUTOCHECKMESSAGE = "-autocheckmessage";
        private const string RSOCCOLLECTPARAM = "-rsoc";
        private const string MiteVelApp = "NorlaLia.exe";
        private const string CommandParamHistory = "-viewhistory";
        private const string CommandParamSoftware = "-software";
        private const string CommandParamPerformance = "-performance";
        private const string CommandParamSecurity = "-security";
        private const string CommandParamSystemSettings = "-systemsettings";
        private const string CommandParamUpdates = "-updates";
        private const string CommandParamManageMySoftware = "ViewManageMySoftware";
        private string _pelvovanUpdatePath = string.Empty;
        private const string NOTIFICATION_SHOW = "NotificationShow";

        // Public events

        public event NotificationActionChangedDelegate NotificationActionChanged;

        // Private fields

        private readonly System.Windows.Forms.Timer _animationTimer;
        private readonly System.Windows.Forms.Timer _toastTimer;
        private System.Threading.Timer _messageTimer;
        /// <summary>
        /// Thread-pool timers, so their callbacks run off the UI thread and may overlap with UI
        /// work.
        /// </summary>
        public System.Threading.Timer _rsocTimer;
        public System.Threading.Timer _battInfoTimer;
        private TrayIconAnimationBehavior _animationBehavior;
        private bool _animationForward;
        private int _animationIndex;
        private Icon[] _iconArray;

        // Private imported fields

        [Import]
        private ILocalizationService _localizationService;

        [Import]
        private ILaunchApp _launchApp;

        [Import]
        private ILogger _logger;

        // Visual state

        private SystemStateIcon _iconState;
        private UIElement _toastContent;
        private readonly LayoutHelper _helper;
        private ToastDuration _duration;
        /// <summary>
        /// Set by ToastClosed and cleared by EndToastAnimation, so that the UserClosed notification
        /// is not raised for a toast already closed through ToastClosed.
        /// </summary>
        private bool balloonClosed;
        private bool isCollectforAssistBtn = false;
        private FileSystemWatcher _updateWather;
        private FileSystemWatcher _update5Wather;
        /// <summary>
        /// Guards InitFileWatcher so repeated Configure calls do not attach a second pair of
        /// watchers; it stays false if setup throws.
        /// </summary>
        private bool _initWacther = false;
        static private Object _syncLaunchVCWebServer = new Object();

        // Mutex for synch of message pop up from balloon tip
        private EventWaitHandle _eventHandleNet;
        #endregion

        #region Constructor

        /// <summary>
        /// Wires the menu-change and timer handlers, then starts the periodic timers, each with due
        /// time equal to its period, so the first callback comes one full interval after
        /// construction. The named event starts signalled and auto-resets, so one waiter passes per
        /// Set across every process that opens the same name.
        /// </summary>
        public MainWindowViewModel()
        {
            TrayIconManager.MenuChanged += OnMenuChanged;

            _toastTimer = new System.Windows.Forms.Timer();
            _toastTimer.Tick += EndToastAnimation;

            _animationTimer = new System.Windows.Forms.Timer();
            _animationTimer.Tick += SetIconAnimationFrame;

            // Reads the interval from Configuration.xml, falling back to one hour; for example an
            // entry value of 60000 gives a check every minute.
            int messageInterval = this.GetIntervalTime("MessageTimeInterval", INTERVAL);
            _messageTimer = new System.Threading.Timer(new TimerCallback(CheckForMessages), this, messageInterval, messageInterval);

            // RSOC and battery-info collection default to 600,000 ms, which is ten minutes.
            int RSOCDatainterval = this.GetIntervalTime("RSOCCollectTimeInterval", 600000);
            _rsocTimer = new System.Threading.Timer(new TimerCallback(CollectRSOCData), this, RSOCDatainterval, RSOCDatainterval);

            int BattInfoInterval = this.GetIntervalTime("BattInfoCollectTimeInterval", 600000);
            _battInfoTimer = new System.Threading.Timer(new TimerCallback(CollectBattInfoData), this, BattInfoInterval, BattInfoInterval);

            _helper = new LayoutHelper();

            // Cross process synch. event
            _eventHandleNet = new EventWaitHandle(true, EventResetMode.AutoReset, NOTIFICATION_SHOW);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Raises PropertyChanged so the toast window bound to this view model picks up new
        /// content.
        /// </summary>
        public UIElement ToastContent
        {
            get { return _toastContent; }
            set
            {
                _toastContent = value;
                this.OnPropertyChanged("ToastContent");
            }
        }

        private NotifyIcon TrayIcon { get; set; }

        private Window ToastHost { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Displays a toast notification instantly.
        /// </summary>
        /// <param name="toast">
        /// The toast notification content.
        /// </param>
        public void DisplayToast(UIElement toast, ToastDuration duration)
        {
            // launch the VC toast in a dedicated thread
            var _vcToastThread = new Thread(new ThreadStart(() => 
            {
                // Synch invoking of message pop up with other processes
                _eventHandleNet.WaitOne();
                
                 // Runs synchronously on the UI dispatcher after the worker thread gets the
                 // cross-process event. Each toast gets a fresh window, which then becomes
                 // ToastHost, replacing the one passed to Configure. If another process holds the
                 // event, this thread blocks until that toast is closed and the event is Set
                 // again.
                 Action action = () =>
                {
                    VCSystemTray.View.NotifyMainWindow w = new VCSystemTray.View.NotifyMainWindow();
                    w.SetDataContext(this);
                    w.Show();
                    ToastContent = toast;
                    _helper.SetNotifcationWindow(w);
                    ToastHost = w;
                    BeginToastAnimation(duration);
                };

                //using UI dispatcher for launiching notify msgs.
                AppCore.UIDispatcher.Invoke(action, System.Windows.Threading.DispatcherPriority.DataBind);
            }
            ));

            // Start the VCToast thread.
            _vcToastThread.Start();
        }

        /// <summary>
        /// Sets the NotifyIcon's tooltip text.
        /// </summary>
        /// <param name="tooltip">
        /// The tooltip display text.
        /// </param>
        public void SetTooltip(string tooltip)
        {
            // The NotifyIcon belongs to the UI thread, so the text change is marshalled through
            // the dispatcher.
            Action action = new Action(() => this.TrayIcon.Text = tooltip);
            AppCore.UIDispatcher.Invoke(action, System.Windows.Threading.DispatcherPriority.DataBind);
        }

        public void ResetToIdle()
        {
            // Stops any running frame animation before restoring the default icon resource, so the
            // timer cannot overwrite it on the next tick.
            _animationTimer.Stop();
            TrayIcon.Icon = Properties.Resources._256;
        }

        public void SetIcon(SystemStateIcon iconState, object icon)
        {
            // The cast is checked inside the dispatched action: anything not a System.Drawing.Icon
            // raises ArgumentException before the icon or the stored state change. Stopping the
            // animation first keeps a pending frame tick from replacing the new icon.
            Action action = new Action(() =>
            {
                _animationTimer.Stop();
                Icon tempIcon = icon as Icon;
                if (tempIcon == null)
                {
                    throw new ArgumentException("Icon must of the type System.Drawing.Icon!", "icon");
                }
                TrayIcon.Icon = tempIcon;
                _iconState = iconState;
            });
            AppCore.UIDispatcher.Invoke(action, System.Windows.Threading.DispatcherPriority.DataBind);
        }
        
        public void SetIconAnimation(SystemStateIcon iconState, object[] icons, int msStepTime, TrayIconAnimationBehavior behavior)
        {
            Action action = new Action(() =>
            {
                // Each call restarts from frame 0 and direction forward. msStepTime becomes the
                // Windows Forms timer interval, so it must be positive. The array must really be
                // Icon[], not just hold Icons.
                _animationTimer.Stop();
                _iconArray = icons as Icon[];
                if (_iconArray == null)
                {
                    throw new ArgumentException("Icon array must of the type System.Drawing.Icon!", "icons");
                }
                _animationBehavior = behavior;
                _animationForward = true;
                _animationIndex = 0;
                _animationTimer.Interval = msStepTime;
                _animationTimer.Start();
                _iconState = iconState;
            });
            AppCore.UIDispatcher.Invoke(action, System.Windows.Threading.DispatcherPriority.DataBind);
        }

        public void ToastClosed()
        {
            // Called when the toast is closed directly: it cancels the pending hide timer, fades
            // out and closes the host. It then signals the named event so a waiting toast in this
            // or another process may appear.
            this.balloonClosed = true;

            _toastTimer.Stop();
            AnimateToast(1, 0, new TimeSpan(0, 0, 0, 0, 500));

            this.ToastHost.Close();
            // Notify the other processes to able to display the incoming balloon
            this._eventHandleNet.Set();
        }

        #endregion

        #region Private Methods

        private void SetIconAnimationFrame(object sender, EventArgs e)
        {
            // Runs on each animation timer tick and picks the next frame index according to
            // _animationBehavior. The frame is then assigned to the tray icon.
            switch (_animationBehavior)
            {
                case TrayIconAnimationBehavior.Forward:
                    _animationIndex++;
                    if (_animationIndex >= _iconArray.Length)
                    {
                        _animationIndex = 0;
                    }
                    break;
                case TrayIconAnimationBehavior.Reverse:
                    _animationIndex--;
                    if (_animationIndex <= 0)
                    {
                        _animationIndex = _iconArray.Length - 1;
                    }
                    break;
                // Plays the frames once. On passing the end the index wraps to 0, so the animation
                // stops on the first frame.
                case TrayIconAnimationBehavior.OneShot:
                    _animationIndex++;
                    if (_animationIndex >= _iconArray.Length)
                    {
                        _animationIndex = 0;
                        _animationTimer.Stop();
                    }
                    break;
                // Also steps forward, but when it runs past the end it stays on the last frame and
                // stops.
                case TrayIconAnimationBehavior.OneShotReverse:
                    _animationIndex++;
                    if (_animationIndex >= _iconArray.Length)
                    {
                        _animationIndex = _iconArray.Length - 1;
                        _animationTimer.Stop();
                    }
                    break;
                // Bounces between the ends, showing each end frame twice. For four frames the
                // ticks show 1, 2, 3, 3, 2, 1, 1, 2, and so on.
                case TrayIconAnimationBehavior.Oscillate:
                    if (_animationForward)
                    {
                        _animationIndex++;
                        if (_animationIndex >= _iconArray.Length)
                        {
                            _animationForward = false;
                            _animationIndex--;
                        }
                    }
                    else
                    {
                        _animationIndex--;
                        if (_animationIndex <= 0)
                        {
                            _animationForward = true;
                            _animationIndex++;
                        }
                    }
                    break;
            }
            // For the behaviours above, each branch leaves the index within 0 to Length-1 before
            // it is used here.
            TrayIcon.Icon = _iconArray[_animationIndex];
        }

        public void Configure(Window toastHost, NotifyIcon notifyIcon)
        {
            this.ToastHost = toastHost;
            this.TrayIcon = notifyIcon;
            // The numeric first argument of each TrayMenuItem is its menu position key. 30 and 70
            // are separators, and the localized texts come from resource keys.
            TrayIconManager.AddMenuItem(null, new TrayMenuItem(10, this._localizationService.GetLocalizedResource<string>(null, "14.00_MenuOption_1i"), DisplayAboutDialog));
            TrayIconManager.AddMenuItem(null, new TrayMenuItem(20, this._localizationService.GetLocalizedResource<string>(null, "14.00_MenuOption_1h"), DisplayEula));
            TrayIconManager.AddMenuItem(null, new TrayMenuItem(30, TrayMenuItem.Separator, null));
            TrayIconManager.AddMenuItem(null, new TrayMenuItem(40, this._localizationService.GetLocalizedResource<string>(null, "14.00_MenuOption_1e"), DisplayHelp));
            _pelvovanUpdatePath = VCCommonFunc.GetPELVOVANUpdateStartPath();
            WelbeLio.UserAccountCheck.IUserAccountCheck userAccountCheck = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<WelbeLio.UserAccountCheck.IUserAccountCheck>();
            // The software-launch entry and its separator are added only when the path from
            // GetPELVOVANUpdateStartPath exists as a file and the user is not a guest. The file
            // watcher then keeps these items in step as the shortcut appears or vanishes.
            if (!string.IsNullOrEmpty(_pelvovanUpdatePath) && System.IO.File.Exists(_pelvovanUpdatePath) && !userAccountCheck.IsGuestAccount())
            {
                TrayIconManager.AddMenuItem(null, new TrayMenuItem(70, TrayMenuItem.Separator, null));
                TrayIconManager.AddMenuItem(null, new TrayMenuItem(100, this._localizationService.GetLocalizedResource<string>(null, "14.00_MenuOption_1b"), LaunchNorlaLiaSoftware));
            }
            InitFileWatcher();
        }

        private void InitFileWatcher()
        { 
            try
            {
                // Two watchers on the same common-desktop subfolder, each filtered to one exact
                // name, both feed _wather_Changed. Any failure, such as the folder not existing,
                // is swallowed and leaves _initWacther false, so a later Configure tries again.
                if (_initWacther)
                {
                    return;
                }
                KnownPathManager manager = new KnownPathManager();
                _updateWather = new FileSystemWatcher(System.IO.Path.Combine(manager.GetKnownPath(KnownPathManager.PathEnum.CommonDesktop), "Sony"),"PELVOVAN Update");
                _updateWather.EnableRaisingEvents = true;
                _updateWather.Created += _wather_Changed;
                _updateWather.Deleted += _wather_Changed;

                _update5Wather = new FileSystemWatcher(System.IO.Path.Combine(manager.GetKnownPath(KnownPathManager.PathEnum.CommonDesktop), "Sony"), "PELVOVAN Update 5");
                _update5Wather.EnableRaisingEvents = true;
                _update5Wather.Created += _wather_Changed;
                _update5Wather.Deleted += _wather_Changed;
                _initWacther = true;

            }
            catch (Exception)
            {
            }
        }

        private void _wather_Changed(object sender, FileSystemEventArgs e)
        {
            // FileSystemWatcher raises this on a thread-pool thread. If the path no longer exists
            // as a directory, for example after a delete, the launch item and its separator are
            // removed. Otherwise they are added back, but only when the path is a directory and
            // the user is not a guest.
            if (!string.IsNullOrEmpty(e.FullPath) && !Directory.Exists(e.FullPath))
            {
                TrayIconManager.RemoveMenuItem(null, new TrayMenuItem(70, TrayMenuItem.Separator, null));
                TrayIconManager.RemoveMenuItem(null, new TrayMenuItem(100, this._localizationService.GetLocalizedResource<string>(null, "14.00_MenuOption_1b"), LaunchNorlaLiaSoftware));
            }
            else
            {
                WelbeLio.UserAccountCheck.IUserAccountCheck userAccountCheck = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<WelbeLio.UserAccountCheck.IUserAccountCheck>();
                if (!string.IsNullOrEmpty(e.FullPath) && System.IO.Directory.Exists(e.FullPath) && !userAccountCheck.IsGuestAccount())
                {
                    TrayIconManager.AddMenuItem(null, new TrayMenuItem(70, TrayMenuItem.Separator, null));
                    TrayIconManager.AddMenuItem(null, new TrayMenuItem(100, this._localizationService.GetLocalizedResource<string>(null, "14.00_MenuOption_1b"), LaunchNorlaLiaSoftware));
                }
            }
        }

        private string GetResource(string key)
        {
            if (this._localizationService != null)
            {
                object val = this._localizationService.GetLocalizedResource("", "14.01_TaskbarActive_11");
                return val.ToString();
            }
            return string.Empty;
        }

        public void LaunchMiteVelFromIconState()
        {
            // When the tooltip equals the localized taskbar text, the stored state is overridden
            // to Warning, which launches with "-updates". Otherwise the last state from SetIcon or
            // SetIconAnimation picks the argument: Battery gives "-performance", Status
            // "-security", System "-systemsettings".
            if (string.Equals(this.TrayIcon.Text, GetResource("14.01_TaskbarActive_11")))
            {
                _iconState = SystemStateIcon.Warning;
            }
            string shellCmdArg;
            switch (_iconState)
            {
                case SystemStateIcon.Battery:
                    shellCmdArg = CommandParamPerformance;
                    break;
                case SystemStateIcon.Status:
                    shellCmdArg = CommandParamSecurity;
                    break;
                case SystemStateIcon.System:
                    shellCmdArg = CommandParamSystemSettings;
                    break;
                case SystemStateIcon.Tips:
                    shellCmdArg = string.Empty;
                    break;
                case SystemStateIcon.Warning:
                    shellCmdArg = CommandParamUpdates;
                    break;
                // Tips and unknown states pass an empty argument, which LaunchMiteVel turns
                // into "-solutioncenter".
                default:
                    shellCmdArg = string.Empty;
                    break;
            }
            LaunchMiteVel(shellCmdArg);
        }

        /// <summary>
        /// common routine to launch PELVOVAN Care
        /// </summary>
        /// <param name="cmdArg">
        /// command line args
        /// </param>
        private void LaunchMiteVel(string cmdArg)
        {
            // Any null or empty argument falls back to "-solutioncenter", so callers may pass
            // string.Empty for the default view.
            if (string.IsNullOrEmpty(cmdArg))
            {
                cmdArg = "-solutioncenter";
            }
            _launchApp.LaunchApplication(MiteVelApp, cmdArg);
        }

        private void LaunchNorlaLiaSoftware()
        { 
            LaunchMiteVel(CommandParamSoftware);
        }

        private static void DisplayHelp()
        {
            LaunchHelp _helpInstance = new LaunchHelp();
            _helpInstance.ShowHelp(0);
        }

        private static void DisplayAboutDialog()
        {
            // Publishes a cross-plugin command instead of opening a dialog here; whichever
            // subscriber handles "ABOUT_VC" shows it.
            CrossModuleCommunication<CrossPluginCommandXME>.Publish(new CrossPluginCommandXME() { Command = "ABOUT_VC" });
        }

        private static void DisplayEula()
        { 
            // VerifyEula is passed false here; the meaning of both flags is defined in
            // EulaViewModel.
            EulaViewModel eulaInstance = new EulaViewModel(EulaType.Norlmal,true);
            eulaInstance.VerifyEula(false);
        }

        /// <summary>
        /// Handler for menu modification event.
        /// </summary>
        /// <param name="sender">
        /// The event source.
        /// </param>
        /// <param name="e">
        /// The event data.
        /// </param>
        private void OnMenuChanged(object sender, TrayMenuItemCollection e)
        {
            // Rebuilds the whole context menu from the published collection each time, so items
            // removed from the collection vanish too.
            ContextMenu contextMenu = TrayIcon.ContextMenu;
            contextMenu.MenuItems.Clear();
            foreach (TrayMenuItem item in e.MenuItems)
            {
                // Copying the loop variable gives each click lambda its own item, so every menu
                // entry invokes its own ClickAction.
                TrayMenuItem menuItem = item;
                MenuItem contextMenuItem = contextMenu.MenuItems.Add(item.Text, (source, eArgs) => menuItem.ClickAction());
                contextMenuItem.Enabled = item.Enabled;
            }
        }

        private void BeginToastAnimation(ToastDuration duration)
        {
            // Stores the duration for StartHideTimer, which reads it only after the 500 ms fade-in
            // completes.
            _duration = duration;
            AnimateToast(0, 1, new TimeSpan(0, 0, 0, 0, 500));
        }

        private void EndToastAnimation(object sender, EventArgs e)
        {
            // Runs when the hide timer ticks: stops the timer so it does not repeat, fades out,
            // closes the host and releases the cross-process event.
            _toastTimer.Stop();
            AnimateToast(1, 0, new TimeSpan(0, 0, 0, 0, 500));
            this.ToastHost.Close();
            this._eventHandleNet.Set();
            // balloonClosed is true only after ToastClosed, so a toast closed that way does not
            // also report UserClosed; the flag is then cleared for the next toast.
            if (NotificationActionChanged != null && !this.balloonClosed)
            {
                // Always trigger user closed as we currently cannot guarantee that the balloon has timed out.
                NotificationActionChanged(ActionTriggerType.UserClosed);
            }

            this.balloonClosed = false;
        }

        private void AnimateToast(double from, double to, TimeSpan duration)
        {
            // Animates the host window's Opacity between the two values over the given time.
            var animation = new DoubleAnimation(from, to, new Duration(duration));
            // Only the fade-in (from < to) chains the hide timer, so the countdown starts once the
            // toast is fully visible; fade-outs attach nothing.
            if (from < to)
            {
                animation.Completed += StartHideTimer;
            }
            this.ToastHost.BeginAnimation(UIElement.OpacityProperty, animation);
        }

        private void StartHideTimer(object sender, EventArgs eventArgs)
        {
            // Fixed toasts stay until closed. Other durations use the enum's integer value as
            // seconds, so a value of 5 gives a 5000 ms interval.
            if (_duration != ToastDuration.Fixed)
            {
                _toastTimer.Interval = 1000 * (int)_duration;
                _toastTimer.Start();
            }
        }

        public void StopToastAnimation()
        {
            // Pauses the auto-hide without closing the toast; RestartToastAnimation resumes it.
            _toastTimer.Stop();
        }

        public void RestartToastAnimation()
        {
            // set timer 7 seconds
            _toastTimer.Interval = 7000;
            // Always restarts with a 7 s countdown, whatever the original duration was.
            _toastTimer.Start();
        }

        void CheckForMessages(object o)
        {
            // Check whether eual is accepted, if accepted then pop up messages
            if (VCCommonFunc.IsEUALAccepted())
            {
                // Runs on a thread-pool thread every message interval; it does nothing until the
                // EULA check VCCommonFunc.IsEUALAccepted passes. It then publishes
                // "-autocheckmessage" as a command-line parameter for subscribers to handle.
                string[] autoCheckParam = {AUTOCHECKMESSAGE};
                WelbeLio.PubSub.CommandLineParametersXME commandLineParamter = new CommandLineParametersXME { CommandLineParameters = autoCheckParam };
                CrossModuleCommunication<WelbeLio.PubSub.CommandLineParametersXME>.Publish(commandLineParamter);
            }
        }

        public int GetIntervalTime(string nodeName,int defaultValue)
        { 
            int iMsgIntervalTime = defaultValue;
            try
            {
                // The configuration file sits next to the executable; a missing file, empty node
                // name or any exception yields defaultValue.
                string filePath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "Configuration.xml";
                if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath) && !string.IsNullOrEmpty(nodeName))
                {
                    iMsgIntervalTime = this.ParseXML(filePath, nodeName, defaultValue);
                }
            }
            catch
            {
                iMsgIntervalTime = defaultValue;
            }
            return iMsgIntervalTime;
        }

        private int ParseXML(string fileName, string nodeName,int defaultValue)
        {
            int iTimeInterval = 0;
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, loading the file fetches no external DTDs or entities.
                doc.XmlResolver = null;
                if (!string.IsNullOrEmpty(fileName) && System.IO.File.Exists(fileName))
                {
                    try
                    {
                        System.Xml.XmlNode ChildNode = null;
                        System.Xml.XmlNode rootNode = null;
                        doc.Load(fileName);
                        rootNode = doc.DocumentElement;
                        ChildNode = rootNode.FirstChild;
                        bool bFound = false;
                        // Walks the root's direct children in order until one's element name
                        // matches nodeName exactly, case-sensitive. For example,
                        // <Config><RSOCCollectTimeInterval value="300000"/></Config> finds the
                        // node on the first step.
                        for (int i = 0; i < rootNode.ChildNodes.Count; i++)
                        {
                            if (ChildNode != null)
                            {
                                if (ChildNode.Name.Equals(nodeName))
                                {
                                    bFound = true;
                                    break;
                                }
                                else
                                {
                                    if (ChildNode.NextSibling != null)
                                        ChildNode = ChildNode.NextSibling;
                                }
                            }
                        }
                        // A missing node gives defaultValue, but a matching node without a "value"
                        // attribute leaves the result at 0.
                        if (bFound && ChildNode != null && ChildNode.Attributes != null)
                        {
                            XmlAttribute attribute = ChildNode.Attributes["value"];
                            if (attribute != null)
                            {
                                string value = attribute.Value;
                                // Non-numeric text makes Convert.ToInt32 throw, which the catch
                                // turns into defaultValue; "300000" gives 300000 ms.
                                iTimeInterval = Convert.ToInt32(value);
                            }
                        }
                        else
                        {
                            iTimeInterval = defaultValue;
                        }
                    }
                    catch (Exception)
                    {
                        iTimeInterval = defaultValue;
                    }
                }
            }
            catch
            {
                iTimeInterval = defaultValue;
            }
            return iTimeInterval;
        }

        public void CollectRSOCData(object o)
        {
            try
            {
                // Ensure to do Battery module collection only if user has already accepted EULA
                if (!VCCommonFunc.IsEUALAccepted())
                    return ;

                // Resolves the high-privilege service on each tick and asks its battery module to
                // "Collect". Errors are logged only if the imported logger is present, and never
                // escape the timer callback.
                IHighPrivilegeCommonFunc highBatteryCalib = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                highBatteryCalib.BatteryModule("Collect");

            }
            catch (Exception ex)
            {
                if (_logger != null)
                    _logger.Log("CollectRSOCData error:" + ex.Message.ToString(), Category.Error, Priority.Medium);
            }
        }

        public void CollectBattInfoData(object o)
        {
            //Check EUAL
            if (!VCCommonFunc.IsEUALAccepted())
                return;

            // Same publish pattern as CheckForMessages, but with "-battinfocollect", so a
            // subscriber runs the battery-info collection.
            string []param = { "-battinfocollect" };
            CommandLineParametersXME launchParam = new CommandLineParametersXME { CommandLineParameters = param };
            WelbeLio.App.CrossModuleCommunication<WelbeLio.PubSub.CommandLineParametersXME>.Publish(launchParam);
        }

        private bool IsProcessRunning(string processName)
        {
            bool isFound = false;

            if (!string.IsNullOrEmpty(processName))
            {
                // GetProcessesByName matches the process name without the ".exe" extension; null
                // or empty input returns false without querying.
                Process[] _processInstance = Process.GetProcessesByName(processName);
                if (_processInstance.Length > 0)
                    isFound = true;
            }
                        
            return isFound;
        }
               
       #endregion
    }
}
