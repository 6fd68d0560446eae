/*
 * Hosts the tray icon for the shell. It also watches network reachability, power, shutdown and pen
 * input messages, and forwards the results to other processes through CrossModuleCommunication.
 * Reachability checks run on background threads: the constructor starts one at once, and each
 * NetworkChange event starts another unless one is still running; both run
 * ChangeInternetStateFunc, which resolves and fetches test hosts and publishes a connected,
 * limited or disconnected command. DNS results come back asynchronously through _dnsHostEntry, the
 * proxy flag and _internalDnsEvent, while _closeEvent lets AppClosing release a waiting check. MEF
 * builds the window and then injects the view model, which the tray click and power handling use.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Drawing;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using MiteVel.Common.Framework;
using WelbeLio.APIs;
using WelbeLio.App;
using WelbeLio.Localization;
using WelbeLio.Network;
using WelbeLio.PubSub.ProcessBridge;
using WelbeLio.Utilities;
using MiteVel.Utilities.VCUtilities;
using VCSystemTray.ViewModel;
using Forms = System.Windows.Forms;
using System.Net.NetworkInformation;
using VCSystemTray.StylusPen;
using System.Reflection;

namespace VCSystemTray.View
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    [Export]
    public partial class MainWindow : Window
    {
        private string[] CommandLineArguments = new string[1];

        /// <summary>
        /// MEF calls this constructor with the localization service; the view model arrives later
        /// through the ViewModel import setter, so _viewModel is still null throughout this body.
        /// </summary>
        [ImportingConstructor]
        public MainWindow(ILocalizationService localizationService)
        {
            InitializeComponent();

            // Load the normal or high contrast resources
            LoadResources.LoadNormalOrHighContrastResources(LoadResources.Mode.Create);

            // Assign the event handler for UserPreferenceChanged event
            Microsoft.Win32.SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;

            //Create thread for InternetStatus Init
            _internetStartThread = new Thread(ChangeInternetStateFunc);
            // A background thread does not keep the process alive at exit, and the first check can
            // take seconds because of DNS waits, a one-second retry sleep and a 10-second HTTP
            // timeout per host, so it must stay off the UI thread.
            _internetStartThread.IsBackground = true;
            _internetStartThread.Priority = ThreadPriority.BelowNormal;
            _internetStartThread.Name = "InternetStatus Initializer";
            _internetStartThread.ApartmentState = ApartmentState.STA;
            _internetStartThread.Start();

            // Subscribing after the initial thread starts means a network event arriving during
            // that first check is dropped by ChangeInternetState, which returns while
            // _internetStartThread is alive.
            AddNetworkChangeEvent();

            _localizationService = localizationService;

            // This allows the view models to manipulate the dispatcher
            AppCore.UIDispatcher = Dispatcher;

            // The icon is loaded from 256.ico relative to the current directory, and the tooltip
            // comes from the localized resource key 01.3.3_Heading_2.
            _notifyIcon = new Forms.NotifyIcon
            {
                Icon = new Icon("256.ico"),
                Visible = true,
                Text = _localizationService.GetLocalizedResource<string>(null, "01.3.3_Heading_2"),
                // The context menu needs to be empty to ensure that left-click launches the sidebar
                // This is needed so that the menu doesn't grab the left-click and show the right-click context menu
                ContextMenu = new Forms.ContextMenu()
            };
            _notifyIcon.Click += _notifyIcon_Click;
            // The timer fires once, 3 * 60 * 1000 = 180000 ms (three minutes) after construction,
            // because the handler disables it on entry; Elapsed is raised on a thread-pool thread,
            // not the UI thread.
            _startEventTriggerTimer.Interval = START_EVENT_TRIGGER_DIAGNOSTIC_INTEVAL;
            _startEventTriggerTimer.Enabled = true;
            _startEventTriggerTimer.Elapsed +=_startEventTriggerTimer_Elapsed;
        }

        /// <summary>
        /// Winsock error codes that DnsAnalyzeCallBack turns into the proxy flag, which makes
        /// IsConnectedToInternetTest treat the lookup as reachable.
        /// </summary>
        private const int WSANO_DATA = 11004;
        private const int WSAHOST_NOT_FOUND = 11001;
        private const int START_EVENT_TRIGGER_DIAGNOSTIC_INTEVAL = 3 * 60 * 1000;

        private readonly Forms.NotifyIcon _notifyIcon;
        private MainWindowViewModel _viewModel;
        private ILocalizationService _localizationService;
        //create new thread for local DNS analyzing
        private Thread _internetStartDetectThread;
        //Get current InternetConnection State
        private InternetConnectionState _internetConnectedState;
        //the error in Private network
        private bool _sonyProxy = false;
        //thread for internet status change
        private Thread _internetStartThread;
        /// <summary>
        /// Written by DnsAnalyzeCallBack on a thread-pool thread and read by
        /// IsConnectedToInternetTest after _internalDnsEvent is signalled.
        /// </summary>
        private IPHostEntry _dnsHostEntry;

        /// <summary>
        /// _internalDnsEvent is set by each DNS callback and resets itself when WaitAny releases
        /// the waiter; _closeEvent is set by AppClosing so that a pending wait ends with index 1
        /// and the host counts as not reachable.
        /// </summary>
        private AutoResetEvent _internalDnsEvent = new AutoResetEvent(false);
        private AutoResetEvent _closeEvent = new AutoResetEvent(false);

        /// <summary>
        /// Cleared by the first ChangeInternetStateFunc run, which records the state and defers
        /// publishing until plugins have loaded.
        /// </summary>
        private bool _isFirstRun = true;
        private System.Timers.Timer _startEventTriggerTimer = new System.Timers.Timer();

        #region DLLImport

        /// <summary>
        /// Returns the session id attached to the physical console; IsProcessExistsInActiveSession
        /// matches process session ids against it.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)] 
        public static extern uint WTSGetActiveConsoleSessionId();
        #endregion
        /// <summary>
        /// Static, so every MainWindow instance shares one lock around saving pen pressure and
        /// detecting pen battery status.
        /// </summary>
        private static object _penDetectionLocker = new object();

        /// <summary>
        /// Sends one LOGONEVENT trigger to the shell process if the EUAL has been accepted; if not,
        /// nothing is sent, and because the timer is already disabled it never tries again.
        /// </summary>
        void _startEventTriggerTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _startEventTriggerTimer.Enabled = false;

            //check EUAL acceptance status
            if (!VCCommonFunc.IsEUALAccepted())
            {
                return;
            }

            CrossProcessCommandXME crossXME = new CrossProcessCommandXME();
            crossXME.Data = string.Empty;
            crossXME.Command = "EventTrigger";
            crossXME.Parameter = string.Empty;
            crossXME.EventTarget = "LOGONEVENT";
            crossXME.TargetProcess = VCHostProcess.VCShell;
            CrossModuleCommunication<CrossProcessCommandXME>.Publish(crossXME);
        }

        /// <summary>
        /// Creates the COM object registered under the ProgID, then calls its check member with one
        /// argument that starts as 2 and is marked by-reference, and reads the boolean written back
        /// into args[0]. Any exception, including a missing registration, yields false, and the
        /// finally block releases the COM object whenever one was created.
        /// </summary>
        private bool IsSonyMachine()
        {
            bool retVal = false;
            object vcService = null;
            try
            {
                Type objType = Type.GetTypeFromProgID("VCService.VCServiceObject");
                if (objType != null)
                {
                    vcService = Activator.CreateInstance(objType);
                    if (vcService != null)
                    {
                        object[] args = new object[1] { 2 };
                        ParameterModifier mod = new System.Reflection.ParameterModifier(1);
                        mod[0] = true;
                        objType.InvokeMember("SonyCheck", System.Reflection.BindingFlags.InvokeMethod,
                                              null, vcService, args, new System.Reflection.ParameterModifier[] { mod }, null, null);
                        retVal = (bool)args[0];
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (vcService != null)
                    Marshal.FinalReleaseComObject(vcService);
            }
            return retVal;
        }

        /// <summary>
        /// Function to Add two NetworkChange events
        /// </summary>
        private void AddNetworkChangeEvent()
        {
            // Both events route to the same handler, so an address change and an availability
            // change each try to start a check.
            try
            {
                NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(ChangeInternetState);
                NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(ChangeInternetState);
            }
            catch
            {
                // do nothing
            }
        }

        /// <summary>
        /// Function to Remove two NetworkChange events
        /// </summary>
        private void CancelNetworkChangeEvent()
        {
            try
            {
                // Removing newly created delegates works because delegate equality compares target
                // and method, so these match the handlers added in AddNetworkChangeEvent.
                NetworkChange.NetworkAddressChanged -= new NetworkAddressChangedEventHandler(ChangeInternetState);
                NetworkChange.NetworkAvailabilityChanged -= new NetworkAvailabilityChangedEventHandler(ChangeInternetState);
            }
            catch
            {
                // do nothing
            }
        }

        /// <summary>
        /// Call back function for NetworkAvailabilityChanged and NetworkAddressChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChangeInternetState(object sender, EventArgs e)
        {
            try
            {
                // At most one check runs at a time: if the initial thread or a previous detection
                // thread is still alive, this event is dropped rather than queued.
                if (_internetStartDetectThread != null && _internetStartDetectThread.IsAlive)
                    return;
                if (_internetStartThread != null && _internetStartThread.IsAlive)
                    return;
            }
            catch
            {
            }
            // Each accepted event gets a fresh thread, and the field is overwritten, so it always
            // refers to the most recent detection thread.
            _internetStartDetectThread = new Thread(ChangeInternetStateFunc);
            _internetStartDetectThread.Name = "InternetStatusDetectingThread";
            _internetStartDetectThread.IsBackground = true;
            _internetStartDetectThread.SetApartmentState(ApartmentState.STA);
            _internetStartDetectThread.Start();
        }

        /// <summary>
        /// check if the process is present in active session.
        /// </summary>
        /// <param name="processName">process name.</param>
        /// <returns>1 if active session process, otherwise 0</returns>
        public static int IsProcessExistsInActiveSession(string processName)
        {
            System.Diagnostics.Process[] process;
            int ret = 0;

            // Example: with the console in session 1, a matching process in session 0 or 2 is
            // ignored, while one in session 1 makes the method return 1.
            uint consoleSessionId = WTSGetActiveConsoleSessionId();

            // GetProcessesByName takes the name without the .exe extension; the comparison below
            // appends .exe to both sides and uses ordinal, case-sensitive equality.
            process = System.Diagnostics.Process.GetProcessesByName(processName); 
            foreach (Process process1 in process)
            {
                try
                {
                    string checkingProcessName = process1.ProcessName;
                    checkingProcessName = checkingProcessName + ".exe";
                    if (checkingProcessName.Equals(processName + ".exe") && process1.SessionId == (int)consoleSessionId)
                    {
                        ret = 1;
                        break;
                    }
                }
                catch
                {
                    // An exception while reading one process, such as one that has already exited,
                    // sets 0 and moves on; a later matching process can still set 1.
                    ret = 0;
                }
            }

            return ret;
        }
        /// <summary>
        /// Funciton to change internet state
        /// </summary>
        private void ChangeInternetStateFunc()
        {
            // This call blocks for the whole reachability test, which is why it runs only on the
            // background threads started by the constructor and ChangeInternetState.
            InternetConnectionState newstate = GetInternetConnectionState();

            // State is published only while no NorlaLia runs in the console session. While
            // the shell is present, _internetConnectedState is left as it was, so a later change
            // is compared with the last published value.
            if (_isFirstRun)
            {
                _isFirstRun = false;
                _internetConnectedState = newstate;
                if (IsProcessExistsInActiveSession("NorlaLia") == 0)
                {
                    // The task blocks on the PluginsLoading handle taken from AppCore.PropertyBag,
                    // so the first state is published only after plugin loading has signalled that
                    // handle.
                    Task.Factory.StartNew(() =>
                    {
                        // Wait until plugins loaded
                        EventWaitHandle AutoEvent = (EventWaitHandle)AppCore.PropertyBag["PluginsLoading"];
                        AutoEvent.WaitOne();

                        this.SendInternetState(_internetConnectedState);
                    });
                }
            }
            else if (IsProcessExistsInActiveSession("NorlaLia") == 0 && _internetConnectedState != newstate)
            {
                // Example: the recorded state is Connected, the new one is Disconnected and
                // NorlaLia is absent, so Disconnected is stored and published; a later check that
                // again finds Disconnected publishes nothing.
                _internetConnectedState = newstate;
                // Publish the internet connected/disconnected message to the subscribers
                this.SendInternetState(_internetConnectedState);
            }
        }

        /// <summary>
        /// Function to get the status of the different type of network connections
        /// </summary>
        /// <returns></returns>
        private bool IsConnected()
        {
            bool retVal = false;

            // Two attempts one second apart, so a brief failure on the first try alone does not
            // report the machine as offline.
            retVal = IsConnectedToInternetTest();
            if (!retVal)
            {
                Thread.Sleep(1000);
                retVal = IsConnectedToInternetTest();
            }

            return retVal;
        }

        /// <summary>
        /// Function to get internet connection state
        /// </summary>
        /// <returns></returns>
        private InternetConnectionState GetInternetConnectionState()
        {
            // Starts as Connected; only a failed test asks NetworkConnect to tell
            // LimitedConnectivity apart from Disconnected.
            InternetConnectionState retstate = InternetConnectionState.Connected;

            bool isConnected = this.IsConnected();
            //Check if limited connection
            if (!isConnected)
            {
                NetworkConnect netconnect = new NetworkConnect();
                if (netconnect.IsLimitedConnection())
                {
                    retstate = InternetConnectionState.LimitedConnectivity;
                }
                else
                {
                    retstate = InternetConnectionState.Disconnected;
                }
            }

            return retstate;
        }

        /// <summary>
        /// this funciton can execute DNS resolved,and it can excute Http request,
        /// </summary>
        /// <returns></returns>
        private bool IsConnectedToInternetTest()
        {
            bool retVal = false;
            //Use multiple domain
            string[] Urls = { "www.corp-portal.example", "www.corp-global.example" };
            HttpWebRequest httpReq = null;
            HttpWebResponse httpResp = null;

            // Hosts are tried in order until one succeeds. A failed DNS wait ends the loop at once
            // with false, while an HTTP failure other than 407 moves on to the next host.
            foreach (string url in Urls)
            {
                bool reachable = false;
                try
                {
                    // BeginGetHostEntry completes on a thread-pool thread through
                    // DnsAnalyzeCallBack; WaitAny returns 0 when that callback signals and 1 when
                    // AppClosing sets _closeEvent.
                    Dns.BeginGetHostEntry(url, new AsyncCallback(DnsAnalyzeCallBack), null);

                    int retIndex = WaitHandle.WaitAny(new AutoResetEvent[] { _internalDnsEvent, _closeEvent });
                    // Resolution counts as reachable when the callback set the proxy flag for a
                    // not-found or no-data error, or when it signalled with a host entry present.
                    if (_sonyProxy || (retIndex == 0 && _dnsHostEntry != null))
                    {
                        reachable = true;
                    }
                    else
                    {
                        reachable = false;
                        break;
                    }
                    // The flag is cleared so that the next host's lookup starts without it.
                    _sonyProxy = false;
                }
                catch
                {
                }
                if (reachable)
                {
                    try
                    {
                        httpReq = (HttpWebRequest)WebRequest.Create("http://" + url);
                        httpReq.Credentials = CredentialCache.DefaultCredentials;
                        // 10000 ms limit for this single request before GetResponse throws.
                        httpReq.Timeout = 10000;
                        httpResp = (HttpWebResponse)httpReq.GetResponse();
                        retVal = true;
                        break;
                    }
                    catch (Exception ex)
                    {
                        // A message containing 407 means a proxy demanded authentication, so the
                        // network itself answered and the machine is treated as connected.
                        if (ex.Message.Contains("407"))
                        {
                            retVal = true;
                            break;
                        }
                    }
                    finally
                    {
                        // Closing the response releases its connection whether or not the loop
                        // breaks.
                        if (httpResp != null)
                        {
                            httpResp.Close();
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Call back function for DNS analysis
        /// </summary>
        /// <param name="ar"></param>
        private void DnsAnalyzeCallBack(IAsyncResult ar)
        {
            try
            {
                // On success the entry is stored; a socket error other than the two codes above
                // leaves both _dnsHostEntry and the flag unchanged.
                _dnsHostEntry = Dns.EndGetHostEntry(ar);
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                if (WSAHOST_NOT_FOUND == ex.ErrorCode || WSANO_DATA == ex.ErrorCode)
                {
                    _sonyProxy = true;
                }
            }
            // Signalled after a success or a caught socket error, which releases the WaitAny in
            // IsConnectedToInternetTest.
            if (_internalDnsEvent != null)
            {
                _internalDnsEvent.Set();
            }
        }
        private void SendInternetState(InternetConnectionState internetConnectionState)
        {
            // Maps the state to the parameter of a single InternetConnectionState command for the
            // shell: connected, limitedconnectivity, or disconnected for any other value.
            if (internetConnectionState == InternetConnectionState.Connected)
            {
                CrossProcessCommandXME crossXME = new CrossProcessCommandXME();
                crossXME.Data = null;
                crossXME.Command = "InternetConnectionState";
                crossXME.Parameter = "connected";
                crossXME.TargetProcess = VCHostProcess.VCShell;
                CrossModuleCommunication<CrossProcessCommandXME>.Publish(crossXME);
            }
            else if (internetConnectionState == InternetConnectionState.LimitedConnectivity)
            {
                CrossProcessCommandXME crossXME = new CrossProcessCommandXME();
                crossXME.Data = null;
                crossXME.Command = "InternetConnectionState";
                crossXME.Parameter = "limitedconnectivity";
                crossXME.TargetProcess = VCHostProcess.VCShell;
                CrossModuleCommunication<CrossProcessCommandXME>.Publish(crossXME);
            }
            else
            {
                CrossProcessCommandXME crossXME = new CrossProcessCommandXME();
                crossXME.Data = null;
                crossXME.Command = "InternetConnectionState";
                crossXME.Parameter = "disconnected";
                crossXME.TargetProcess = VCHostProcess.VCShell;
                CrossModuleCommunication<CrossProcessCommandXME>.Publish(crossXME);
            }
        }

        /// <summary>
        /// Reload the normal or high contrast resources when the user preferences change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SystemEvents_UserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
        {
            // Runs on every user preference change, not only contrast changes, using the same
            // Create mode as the constructor.
            LoadResources.LoadNormalOrHighContrastResources(LoadResources.Mode.Create);
        }

        /// <summary>
        /// Only left-button clicks reach the view model, which must already have been injected
        /// through the ViewModel import; other buttons do nothing.
        /// </summary>
        private void _notifyIcon_Click(object sender, EventArgs e)
        {
            // Launch the sidebar if left click
            if (e is Forms.MouseEventArgs && (e as Forms.MouseEventArgs).Button == Forms.MouseButtons.Left)
            {
                this._viewModel.LaunchMiteVelFromIconState();
            }
        }

        /// <summary>
        /// MEF calls this setter after construction; Configure receives the window and the tray
        /// icon so that the view model can drive both.
        /// </summary>
        [Import]
        private MainWindowViewModel ViewModel
        {
            set
            {
                _viewModel = value;
                _viewModel.Configure(this, _notifyIcon);
            }
        }

        /// <summary>
        /// Function to clean resources used.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void AppClosing(object sender, ExitEventArgs e)
        {
            // Remove the event handler deassociation for UserPreferenceChanged event
            Microsoft.Win32.SystemEvents.UserPreferenceChanged -= SystemEvents_UserPreferenceChanged;
            //Notify all event pending
            _closeEvent.Set();
            // _closeEvent is set first so that a detection thread blocked in WaitAny is released;
            // only the thread held in _internetStartDetectThread is aborted here.
            if (_internetStartDetectThread != null && _internetStartDetectThread.IsAlive)
            {
                _internetStartDetectThread.Abort();
                _internetStartDetectThread = null;
            }
            //Remove NetworkChange events
            CancelNetworkChangeEvent();
            // Hiding the icon before Dispose removes it from the notification area straight away.
            if (_notifyIcon != null)
            {
                _notifyIcon.Visible = false;
                _notifyIcon.Dispose();
            }
        }

        #region Override for Stylus
        /// <summary>
        /// The window handle exists only from this point on, so the message hook and pen message
        /// registration happen here rather than in the constructor.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            HwndSource hwndSource = HwndSource.FromHwnd(hwnd);
            hwndSource.AddHook(WindowProc);
            StylusPenRegister stylusPenRegViewModel = new StylusPenRegister();
            stylusPenRegViewModel.RegisterMsg(hwnd);
        }

        /// <summary>
        /// Returns IntPtr.Zero and never sets handled, so every message still goes on to normal WPF
        /// processing after these checks.
        /// </summary>
        protected virtual IntPtr WindowProc(
            IntPtr hwnd,
            int msg,
            IntPtr wParam,
            IntPtr lParam,
            ref bool handled)
        {
            // WM_QUERYENDSESSION
            if (msg == 0x0011)
            {
                try
                {
                    // Metrics are flushed only when the EUAL has been accepted, and any exception
                    // is swallowed so that end-session handling continues.
                    if (VCCommonFunc.IsEUALAccepted())
                    {
                        var metricsLog = AppCore.ApplicationService.GetInstanceOf<IMetricsLog>();
                        if(metricsLog != null) 
                        {
                            metricsLog.UpdateMetricsFile();
                        }
                    }
                }
                catch
                {
                    // do nothing
                }

            }

            // WM_POWERBROADCAST
            if (0x0218 == msg)
            {
                switch (wParam.ToInt32())
                {
                    // PBT_APMSUSPEND
                    case 4:
                        {
                            // Suspend disposes the view model's RSOC timer, and the resume case
                            // below creates a replacement.
                            _viewModel._rsocTimer.Dispose();
                            break;
                        }
                    // PBT_APMRESUMEAUTOMATIC
                    case 18:
                        {
                            // The interval comes from the RSOCCollectTimeInterval setting, with a
                            // default of 600000 ms (ten minutes), and serves as both the first due
                            // time and the period; this window is passed as the callback state.
                            int timevalue = _viewModel.GetIntervalTime("RSOCCollectTimeInterval", 600000);
                            _viewModel._rsocTimer = new Timer(_viewModel.CollectRSOCData, this, timevalue, timevalue);
                        }
                        break;
                }
            }

            // WM_INPUT: check EUAL acceptance
            if (0x00FF == msg && VCCommonFunc.IsEUALAccepted())
            {
                StylusPenRegister stylusPenRegViewModel = new StylusPenRegister();

                // Starts at 300, outside the 0 to 255 range checked below, so a value that
                // IsPenMsg does not set is never saved.
                UInt64 pen_pressure = 300;
                int penid = 0;

                if (stylusPenRegViewModel.IsPenMsg(lParam, ref penid, ref pen_pressure))
                {
                    lock (_penDetectionLocker)
                    {
                        // Wacom pen with a pressure within the connection range
                        if (penid == 1 && pen_pressure >= 0 && pen_pressure <= 255)
                        {
                            DetectBatteryStatus.SavePenPressValue(pen_pressure);

                        }

                        // The static detectPenBatteryFlg decides whether a battery check runs for
                        // this message; it is read even when no pressure was saved.
                        if (DetectBatteryStatus.detectPenBatteryFlg)
                        {
                            DetectBatteryStatus penBattery = new DetectBatteryStatus();
                            penBattery.DetectPenBattryMode();
                        }
                    }
                }
            }
            return IntPtr.Zero;
        }

        #endregion Override for Stylus

    }
}
