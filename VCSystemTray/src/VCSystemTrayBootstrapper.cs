/*
 * Starts the tray host process. It keeps one instance per session and a global halt-all signal
 * through named events, lets startup continue only once the EULA is accepted, and loads
 * signature-checked plugins into the MEF catalog. It can also migrate registry options into XML
 * config files, or push config values to a COM update object, and then exit. Base-bootstrapper
 * overrides drive the flow: ValidateRunningHostProcesses may end the process early, CreateShell
 * decides whether to go on from the EULA state, and PluginInitialization publishes the
 * PluginLoadXME messages that the handlers subscribed in the constructor and ConfigureHost react
 * to. The _EULAPopFlag and _commandLine fields carry state from CreateShell to
 * PluginInitialization, so a first-time acceptance publishes the AcceptEULA command and replays
 * the saved command line.
 */
namespace VCSystemTray
{
    using System;
    using System.ComponentModel.Composition.Hosting;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Threading;
    using System.Windows;
    using System.Xml;
    using Microsoft.Win32;
    using MiteVel.Utilities;
    using MiteVel.Utilities.VCUtilities;
    using WelbeLio;
    using WelbeLio.App;
    using WelbeLio.APIs;
    using WelbeLio.CrossProcessCommunication;
    using WelbeLio.Eula;
    using WelbeLio.KnownPath;
    using WelbeLio.Localization;
    using WelbeLio.Logger;
    using WelbeLio.Metrics;
    using WelbeLio.PubSub;
    using WelbeLio.Utilities;
    using VCSystemTray.HelpPos;
    using VCSystemTray.View;
    using VCSystemTray.Wcf;
    using VUAgentLib;
    using ILogger = WelbeLio.Logger.ILogger;

    /// <summary>
    /// Bootstrap the .NET 4 MiteVel Toolkit.
    /// </summary>
    public class VCSystemTrayBootstrapper : BaseBootstrapper
    {
        /// <summary>
        /// The RestartManager flags
        /// </summary>
        public enum RestartFlags : int
        {
            /// <summary>
            /// The values are distinct powers of two, so they can be OR-ed together; ZERO sets none
            /// of them, which asks Windows to restart the process in every case
            /// RegisterApplicationRestart covers.
            /// </summary>
            ZERO = 0,
            RESTART_NO_CRASH = 1,
            RESTART_NO_HANG = 2,
            RESTART_NO_PATCH = 4,
            RESTART_NO_REBOOT = 8,
        }

        /// <summary>
        /// MiteVel Options key
        /// </summary>
        private const string MITEVEL_OPTION_KEY = @"SOFTWARE\Sony Corporation\PELVOVAN Care\Options";

        /// <summary>
        /// Registry sub key of MiteVel
        /// </summary>
        private const string REGISTRY_SUB_KEY_MITEVEL = @"SOFTWARE\Sony Corporation\PELVOVAN Care";

        /// <summary>
        /// MiteVel Data path
        /// </summary>
        private const string VC_DATA_PATH = @"%Programdata%\Sony Corporation\PELVOVAN Care\";

        /// <summary>
        /// String True
        /// </summary>
        private const string STR_TRUE = "true";

        /// <summary>
        /// String False
        /// </summary>
        private const string STR_FALSE = "false";

        /// <summary>
        /// NotifyNewInfoAtRegularIntervals
        /// </summary>
        private const string NOTIFY_NEWINFO_ATREGULARINTERVALS = "NotifyNewInfoAtRegularIntervals";

        /// <summary>
        /// NotifyOnlyHighPriorityInformation
        /// </summary>
        private const string NOTIFY_ONLYHIGHPRIORITYINFORMATION = "NotifyOnlyHighPriorityInformation";

        /// <summary>
        /// AutoInstallUpdates
        /// </summary>
        private const string AUTO_INSTALL_UPDATES = "AutoInstallUpdates";

        /// <summary>
        /// AutoInstallOnlyCriticalUpdates
        /// </summary>
        private const string AUTO_INSTALL_ONLY_CRITICAL_UPDATES = "AutoInstallOnlyCriticalUpdates";

        /// <summary>
        /// EnableSelfUpdate
        /// </summary>
        private const string ENABLE_SELF_UPDATE = "EnableSelfUpdate";

        /// <summary>
        /// "value"
        /// </summary>
        private const string VAULE = "value";

        /// <summary>
        /// "VCSystemTray"
        /// </summary>
        private const string RESTART_STR = "VCSystemTray";

        /// <summary>
        /// The metrics upload controller.
        /// </summary>
        private IMetricsUploadController _metricsUploadController;

        /// <summary>
        /// EventWaitHandle Named for Signal main windown ready
        /// </summary>
        private static EventWaitHandle eventHandleNet;

        /// <summary>
        /// Indicate whether a eula popup appear
        /// </summary>
        private bool _EULAPopFlag;

        /// <summary>
        /// The command line parameters was received from args
        /// </summary>
        private string[] _commandLine;

        /// <summary>
        /// <para>The function is used to set a foreground window for target process.</para>
        /// <para>Refer to https://msdn.microsoft.com/en-us/library/windows/desktop/ms633533(v=vs.85).aspx </para>
        /// </summary>
        /// <param name="processID">Identifier of the process allowed to set the foreground window</param>
        /// <returns>True if success, otherwise false</returns>
        [DllImport("user32.dll")]
        private static extern bool AllowSetForegroundWindow(int processID);

        /// <summary>
        /// Gets the session identifier of the console session.
        /// </summary>
        /// <returns>The console session identifier</returns>
        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern uint WTSGetActiveConsoleSessionId();

        /// <summary>
        /// Registers the application for restart.
        /// </summary>
        /// <param name="strCommandLine">The restart command line</param>
        /// <param name="restartFlag">The restart flags</param>
        /// <returns>The result code</returns>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern uint RegisterApplicationRestart(string strCommandLine, RestartFlags restartFlag);

        /// <summary>
        /// Initializes a new instance of the VCSystemTrayBootstrapper class.
        /// </summary>
        /// <param name="commandLineArguments">The command line arguments.</param>
        public VCSystemTrayBootstrapper(string[] commandLineArguments)
            : base(commandLineArguments)
        {
            // ShowHelpFromVC receives every CommandLineParametersXME, including the one
            // PluginInitialization republishes after a first EULA acceptance.
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(ShowHelpFromVC, DispatchThread.UICurrentEvents);
            // LogVCSystemTrayLaunch receives every PluginLoadXME but acts only on a message with
            // both of its flags set.
            CrossModuleCommunication<PluginLoadXME>.Subscribe(this.LogVCSystemTrayLaunch, DispatchThread.BGNoSync);
        }

        /// <summary>
        /// To launch VCAgnet
        /// </summary>
        /// <param name="obj">The connection PubSub payload type</param>
        private void LogVCSystemTrayLaunch(PluginLoadXME obj)
        {
            // Of the two PluginLoadXME messages published at the end of PluginInitialization, only
            // the second sets InitializedEvent and LoadEvent together, so the agent launch runs
            // once per plugin load pass; the first, targeted at ModuleInitializer, is ignored
            // here.
            if (obj.InitializedEvent && obj.LoadEvent)
            {
                // Called with no argument, so firstAcceptEula is false and the agent service is
                // opened with an empty second argument.
                this.OpenVCAgentServer();
            }
        }

        #region Override Methods

        /// <summary>
        /// Add the additional assemblies to search for PELVOVAN Care Toolkit plugins.
        /// </summary>
        /// <param name="aggregateCatalog">The aggregate catalog.</param>
        /// <exception cref="System.ArgumentNullException">If the aggregateCatalog or
        /// assemblyCatalog parameters are null then an ArgumentNullException is thrown.</exception>
        /// <exception cref="System.ComponentModel.Composition.CompositionException">If the
        /// MiteVel Toolkit plugin assemblies fail to load, a CompositionException is thrown. If
        /// the AggregateCatalog already contains a nested catalog that is guaranteed to throw the
        /// same exception.</exception>
        protected override void ConfigureHostCatalogs(AggregateCatalog aggregateCatalog)
        {
            // You can add additional assemblies to extend the MiteVel Toolkit.
            aggregateCatalog.Catalogs.Add(new AssemblyCatalog(typeof(MainWindow).Assembly));
        }

        /// <summary>
        /// Configures the host.
        /// </summary>
        protected override void ConfigureHost()
        {
            // The string "VCSystemTray" becomes the argument line of the relaunched process; the
            // returned result code is ignored, so a failed registration does not stop the rest of
            // the configuration.
            RegisterApplicationRestart(RESTART_STR, RestartFlags.ZERO);
            // PluginInitialization takes the per-plugin MEF container lock only when HostProcess
            // is VCAgent or VCSystemTray, so this value decides whether plugin loading is
            // serialized.
            AppCore.HostProcess = VCHostProcess.VCSystemTray;
            ILocalizationService obj = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
            ILocalizationSupport locSupporter = AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>();
            // The UI culture comes from the culture name the localization support reports; a name
            // CultureInfo does not recognise makes the constructor throw out of ConfigureHost.
            obj.SetUICulture(new CultureInfo(locSupporter.GetCurrentCultureName()));
            obj.AssignResourcesForPlugin(null, Properties.Resources.ResourceManager);
            obj.LocalizationScope = LocalizationScope.Host;

            // SignalHostReady runs for every PluginLoadXME, so with the two publishes in
            // PluginInitialization the named event is opened and set twice.
            CrossModuleCommunication<PluginLoadXME>.Subscribe(SignalHostReady, DispatchThread.BGNoSync);
        }

        /// <summary>
        /// Set this named event state
        /// </summary>
        /// <param name="obj">The connection PubSub payload type</param>
        private static void SignalHostReady(PluginLoadXME obj)
        {
            // The name has no Global\ prefix, so the event lives in the current session's
            // namespace. Constructing it when it already exists opens the existing event, and
            // because it is manual-reset it stays signalled for any process that waits on it
            // later. The static field keeps only the handle from the latest call.
            eventHandleNet = new EventWaitHandle(false, EventResetMode.ManualReset, "vcsystemtraystateevent");
            eventHandleNet.Set();
        }

        /// <summary>
        /// Configures the default services.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">
        /// If a service has already been registered with the MiteVel Toolkit Service Manager, an
        /// InvalidOperationException is thrown.</exception>
        protected override void ConfigureDefaultServices()
        {
            base.ConfigureDefaultServices();
            this.Logger.SetLogName("VCSystemTray.log");
            // StartHosts runs on a below-normal background thread, so ConfigureDefaultServices
            // returns at once and the thread does not keep the process alive at exit.
            Thread hostInitializationThread = new Thread(this.StartHosts);
            hostInitializationThread.Priority = ThreadPriority.BelowNormal;
            hostInitializationThread.Name = "PELVOVAN SystemTray Initialization Thread";
            hostInitializationThread.IsBackground = true;
            hostInitializationThread.Start();
        }

        /// <summary>
        /// Start hosts
        /// </summary>
        private void StartHosts()
        {
            // The metrics upload controller is kept in a field, while the communication host below
            // lives only in a local variable after Open returns.
            this._metricsUploadController = new MetricsUploadController();
            CrossProcessCommunicationHost vCcomHost = new CrossProcessCommunicationHost();
            // Opened on the initialization thread rather than the UI thread; nothing in this class
            // holds a reference to the host afterwards.
            vCcomHost.Open();
        }

        /// <summary>
        /// Launch VCAgent in background
        /// </summary>
        /// <param name="firstAcceptEula">Whether the EULA has just been accepted</param>
        private void OpenVCAgentServer(bool firstAcceptEula = false)
        {
            // All work runs on a separate normal-priority background thread so the PluginLoadXME
            // handler returns at once; every exception inside is swallowed, including one from the
            // metrics call.
            Thread openVCAgentsThread = new Thread(() =>
            {
                try
                {
                    // The agent service is opened only after the EULA has been accepted; the
                    // launch metric below is logged either way.
                    if (VCCommonFunc.IsEUALAccepted())
                    {
                        LaunchProcess process = new LaunchProcess();
                        // firstAcceptEula selects "AcceptEULA" as the second argument to
                        // OpenVCAgentServic, otherwise an empty string is passed; the first
                        // argument is true in both cases.
                        if (firstAcceptEula)
                        {
                            process.OpenVCAgentServic(true, "AcceptEULA");
                        }
                        else
                        {
                            process.OpenVCAgentServic(true, string.Empty);
                        }
                    }

                    // Logged after the agent launch attempt whether or not the EULA check passed;
                    // an exception from the launch skips this entry because both share one try
                    // block.
                    MetricsController.LogItem("MiteVelLaunch", "VCSystemTrayLaunch", "Start", null, new string[0]);
                }
                catch
                {
                }
            });
            openVCAgentsThread.Priority = ThreadPriority.Normal;
            openVCAgentsThread.Name = "PELVOVAN SystemTray Open VCAgent Thread";
            openVCAgentsThread.IsBackground = true;
            openVCAgentsThread.Start();
        }

        /// <summary>
        /// Creates the shell.
        /// </summary>
        /// <returns>
        /// The main window of the MiteVel Toolkit.
        /// </returns>
        /// <exception cref="System.InvalidOperationException">
        /// If we fail to find a UI in either the shell definition or via the command line
        /// parameter, an InvalidOperationException is thrown.</exception>
        protected override Window CreateShell()
        {
            string[] commandLineArguments;
            this.Logger.Log("Application Command Line Parameters:", Category.Debug, Priority.None);
            commandLineArguments = this.CommandLineArguments;

            // Aggregate throws on an empty sequence, so the join is guarded by the null and length
            // check; arguments {"-userlogon", "/a"} are logged as "-userlogon /a".
            if (commandLineArguments != null && commandLineArguments.Length > 0)
            {
                this.Logger.Log(commandLineArguments.Aggregate((sentence, next) => sentence + " " + next), Category.Debug, Priority.Medium);
            }

            // Delete %ProgramData%\Sony Corporation\PELVOVAN Care\inteldata
            this.DeleteIntelData();

            // Becomes true only when an argument equals -USERLOGON, ignoring case, and is
            // consulted only on the path where the EULA is not yet accepted.
            bool containUserlogon = false;
            // Everything in this branch runs only while the EULA is unaccepted; each exit path
            // calls Application.Current.Shutdown and then Environment.Exit(0), which ends the
            // process at once, so nothing after it runs.
            if (!VCCommonFunc.IsEUALAccepted())
            {
                // Read by PluginInitialization: if this run started without an accepted EULA and
                // acceptance is recorded by then, the AcceptEULA command and the saved command
                // line are published.
                this._EULAPopFlag = true;

                // fix CQ VF00090442
                if (Process.GetCurrentProcess().SessionId != WTSGetActiveConsoleSessionId())
                {
                    // A process whose session differs from the active console session ends here
                    // instead of prompting for the EULA, so the prompt only ever appears on the
                    // physical console session.
                    Application.Current.Shutdown();
                    Environment.Exit(0);
                }

                // store and remove command line parameter
                if (this.CommandLineArguments != null
                  && this.CommandLineArguments.Length > 0)
                {
                    // The arguments are copied into _commandLine and each slot of the array the
                    // property returns is set to an empty string; the copy survives for
                    // PluginInitialization to republish once the EULA is accepted.
                    this._commandLine = new string[this.CommandLineArguments.Length];

                    for (int i = 0; i < this.CommandLineArguments.Length; i++)
                    {
                        if (this.CommandLineArguments[i].ToUpperInvariant().Equals("-USERLOGON"))
                        {
                            containUserlogon = true;
                        }

                        this._commandLine[i] = this.CommandLineArguments[i];
                        this.CommandLineArguments[i] = string.Empty;
                    }
                }

                // Without -USERLOGON, which includes having no arguments at all, an instance with
                // an unaccepted EULA ends here rather than showing the prompt.
                if (!containUserlogon)
                {
                    Application.Current.Shutdown();
                    Environment.Exit(0);
                }

                // The viewer is launched only when IsDisplayEULA allows it and the stored state is
                // not EULA_NOTACCEPT; every other combination ends the process in the else branch.
                if (this.IsDisplayEULA() && !this.IsEULANotAccept())
                {
                    EulaBL eulaBL = new EulaBL();
                    eulaBL.CreateGloableEvent();
                    bool eulaShellLaunched = this.LaunchShellToDisplayEULA();
                    if (EulaBL._eulaAppceptedGlobalEvent != null && eulaShellLaunched)
                    {
                        // Blocks this thread with no timeout until the event is signalled; when
                        // the event is null or the viewer did not start there is no wait.
                        // Afterwards the state is read again, and the process ends unless the
                        // EULA is now accepted.
                        EulaBL._eulaAppceptedGlobalEvent.WaitOne();
                    }

                    if (!VCCommonFunc.IsEUALAccepted())
                    {
                        Application.Current.Shutdown();
                        Environment.Exit(0);
                    }
                }
                else
                {
                    Application.Current.Shutdown();
                    Environment.Exit(0);
                }
            }
            else
            {
                // Reached only when acceptance was already recorded before this launch; the
                // unaccepted path above never clears these two state flags.
                VCCommonFunc.DeleteSEULAFlag(EULAStateFlag.EULA_SHELL_BIT);
                VCCommonFunc.DeleteSEULAFlag(EULAStateFlag.EULA_SHELLNEW_BIT);
            }

            // GetExportedValue throws if the container does not hold exactly one MainWindow
            // export; AppClosing is hooked to Application.Exit so it runs when the application
            // shuts down.
            MainWindow mainWindow = this.Container.GetExportedValue<MainWindow>();
            Application.Current.Exit += mainWindow.AppClosing;

            return mainWindow;
        }

        /// <summary>
        /// Delete Intel data path
        /// </summary>
        private void DeleteIntelData()
        {
            // Any failure, such as a locked file, stops the cleanup at that point and is
            // swallowed, leaving the remaining items in place.
            try
            {
                KnownPathManager knownPathSvc = new KnownPathManager();
                // The folder sits at a fixed relative path under the common application data
                // folder; if it does not exist nothing is touched.
                string knownPathStr = knownPathSvc.GetKnownPath(KnownPathManager.PathEnum.commonAppData);
                string vcIntelDataPath = knownPathStr + "\\Sony Corporation\\PELVOVAN Care\\inteldata";
                if (Directory.Exists(vcIntelDataPath))
                {
                    DirectoryInfo file = new DirectoryInfo(vcIntelDataPath);
                    DirectoryInfo[] subDirectory = file.GetDirectories();
                    FileInfo[] files = file.GetFiles();

                    // Top-level files go first, then each subfolder's own files before that
                    // subfolder is deleted recursively, and finally the root folder is deleted
                    // recursively.
                    foreach (FileInfo fileInfo in files)
                    {
                        File.Delete(fileInfo.FullName);
                    }

                    foreach (DirectoryInfo directoryInfo in subDirectory)
                    {
                        FileInfo[] subfiles = directoryInfo.GetFiles();
                        foreach (FileInfo subfileInfo in subfiles)
                        {
                            File.Delete(subfileInfo.FullName);
                        }

                        Directory.Delete(directoryInfo.FullName, true);
                    }

                    Directory.Delete(vcIntelDataPath, true);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Determinate whether need to show eulaCoversheetDlg popup
        /// </summary>
        /// <returns>whether need to show eulaCoversheetDlg popup</returns>
        private bool IsDisplayEULA()
        {
            // Returns true only when the process runs in the active console session and no process
            // with the name checked below is running; an exception from either check also yields
            // false.
            bool result = false;

            try
            {
                if (Process.GetCurrentProcess().SessionId != WTSGetActiveConsoleSessionId())
                {
                    return result;
                }

                // GetProcessesByName takes the name without the .exe extension and looks at
                // processes across the local computer, not just this session, so any running copy
                // suppresses the prompt.
                if (Process.GetProcessesByName("NorlaLia").Length > 0)
                {
                    return result;
                }

                result = true;
            }
            catch
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Determinate whether eula has been accepted
        /// </summary>
        /// <returns>whether eula has been accepted</returns>
        private bool IsEULANotAccept()
        {
            // Only the exact EULA_NOTACCEPT state counts; every other EULAResult value, including
            // an accepted one, returns false.
            bool result = false;
            EulaBL eulaSVC = new EulaBL();
            EULAResult eResult = eulaSVC.GetSEULAState();

            if (eResult == EULAResult.EULA_NOTACCEPT)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Lanuch norlalia.exe with DISPLAYEULA parameter
        /// </summary>
        /// <returns>True if the process was started.</returns>
        private bool LaunchShellToDisplayEULA()
        {
            bool launched = false;
            try
            {
                // Process.Start can return null when no new process is started, and launched
                // records that. AllowSetForegroundWindow then lets the started process take the
                // foreground from this one. Any exception is logged rather than rethrown, and
                // launched is false whenever no process object came back.
                Process process = Process.Start("norlalia.exe", "DISPLAYEULA");
                launched = process != null;
                AllowSetForegroundWindow(process.Id);
            }
            catch (Exception e)
            {
                ILogger logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                logger.Log("Failed to start VCSystemTray with Self Update check: " + e.Message, Category.Exception, Priority.Medium);
            }
            return launched;
        }

        /// <summary>
        /// This method validate other host processes.
        /// </summary>
        /// <returns>True if a process exist, otherwise false.</returns>
        protected override bool ValidateRunningHostProcesses()
        {
            // goAhead turns false only on the path that forwards the arguments and exits the
            // process, so any value this method actually returns is true.
            bool goAhead = true;
            bool isCreated = false;
            bool isGlobalCreated = false;
            string[] launchParameters = Environment.GetCommandLineArgs();

            // Create Global Event for Halt-All usage
            App._interProcessGlobalEvent = GetEventHandle("Global\\VCSystemTray_Snyc_Event", out isGlobalCreated);

            // Only the first real argument is checked for /haltall, ignoring case; index zero of
            // GetCommandLineArgs is the executable path.
            if (launchParameters.Length > 1 && launchParameters[1].ToLowerInvariant().Equals("/haltall"))
            {
                // When this process did not create the global event, some other process already
                // holds it, and setting it wakes a running instance's halt-all thread, which shuts
                // that instance down. When this process has just created it, nobody can be
                // waiting, so it exits without signalling; a null handle is skipped.
                if (!isGlobalCreated)
                {
                    if (App._interProcessGlobalEvent != null)
                    {
                        App._interProcessGlobalEvent.Set();
                    }
                }

                // A /haltall launch always exits here, signalled or not, and never reaches the
                // single-instance check.
                Environment.Exit(0);
            }

            // This event has no Global\ prefix, so uniqueness is per session: a second launch in
            // the same session finds it and forwards its arguments. If GetEventHandle returns
            // without creating the event, including when creation failed, isCreated is false and
            // this process also takes the forwarding path.
            App._interProcessEvent = GetEventHandle("VCSystemTray_Snyc_Event", out isCreated);

            if (!isCreated)
            {
                goAhead = false;

                // Send message to existing process.
                // Send Show main-form command to the named pipe service host.
                CrossProcessCommunicationProxy vcAgentComProxy = new CrossProcessCommunicationProxy();
                // The whole launch argument array, including the executable path at index zero, is
                // sent to the running instance before this one exits.
                vcAgentComProxy.SendCommand(VCHostProcess.VCSystemTray, launchParameters);
                Environment.Exit(0);
            }

            // create a new thread for halt-all usage
            this.HaltAllThreadStart();

            // Transform configuration settings from previous PELVOVAN Care+ to current version.
            this.TransformSettings(launchParameters);

            return goAhead;
        }

        /// <summary>
        /// Create a thread for halt all command
        /// </summary>
        private void HaltAllThreadStart()
        {
            // The thread blocks on the manual-reset global event for the life of the process; once
            // it is signalled, Shutdown is marshalled to the UI dispatcher with Invoke. With a
            // null handle or no dispatcher the thread ends without shutting anything down.
            new Thread(() =>
            {
                if (App._interProcessGlobalEvent != null)
                {
                    App._interProcessGlobalEvent.WaitOne();

                    if (AppCore.UIDispatcher != null)
                    {
                        Action op = () =>
                        {
                            Application.Current.Shutdown();
                        };
                        AppCore.UIDispatcher.Invoke(op);
                    }
                }
            })
            { Priority = ThreadPriority.Normal, IsBackground = true }.Start();
        }

        /// <summary>
        /// Try to get event handle with given name and set the permission that we want
        /// </summary>
        /// <param name="ewhName">the event name that will be handled with</param>
        /// <param name="isCreated">whether a new event created</param>
        /// <returns>event handle we created or applied</returns>
        private static EventWaitHandle GetEventHandle(string ewhName, out bool isCreated)
        {
            // Returns an existing event when it opens with full rights, creates one with a custom
            // security descriptor when none exists, and tries to rewrite the ACL when opening was
            // refused. isCreated is true only when the constructor reports that it created a new
            // event.
            EventWaitHandle result = null;

            // event does not exist, try to create new one
            bool needCreateRW = false;

            // set specific permission
            bool isSecurity = false;
            // Set when the event exists but the default OpenExisting, which asks for Synchronize
            // and Modify rights, is refused; the ACL repair branch below runs only then.
            bool notAuthorized = false;

            // Stays false on every path except a successful creation, so an event that is only
            // opened by name always reports isCreated as false.
            bool isOCreated = false;

            try
            {
                // first try to open to determine whether event handle exists already
                // can not open this event if insufficient permission
                result = EventWaitHandle.OpenExisting(ewhName);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                // WaitHandleCannotBeOpenedException means no event with this name exists, so the
                // creation path below runs.
                needCreateRW = true;
            }
            catch (UnauthorizedAccessException)
            {
                notAuthorized = true;
            }

            // The account name for the world SID, the Everyone group, is translated at run time,
            // so the access rules use the local name of that group.
            var user = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            var ntAccount = user.Translate(typeof(NTAccount)) as NTAccount;
            string user1 = ntAccount.ToString();

            // Creation path: the new event gets a Deny rule for Modify and Synchronize and an
            // Allow rule for ReadPermissions and ChangePermissions, both for the world group. Deny
            // entries are evaluated before Allow entries, so another process's plain OpenExisting
            // is refused and lands in the notAuthorized branch. Any exception here leaves result
            // null and isCreated false.
            if (needCreateRW)
            {
                try
                {
                    // Create a new EventWaitHandleSecurity object.
                    EventWaitHandleSecurity security = new EventWaitHandleSecurity();

                    // Deny everyone - No Modify-state
                    EventWaitHandleAccessRule rule = new EventWaitHandleAccessRule(user1, EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize, AccessControlType.Deny);
                    security.AddAccessRule(rule);

                    // Allow everyone to read and change permissions
                    rule = new EventWaitHandleAccessRule(user1, EventWaitHandleRights.ReadPermissions | EventWaitHandleRights.ChangePermissions, AccessControlType.Allow);
                    security.AddAccessRule(rule);
                    result = new EventWaitHandle(false, EventResetMode.ManualReset, ewhName, out isOCreated, security);
                }
                catch
                {
                    result = null;
                }
            }
            else if (notAuthorized)
            {
                // try to modify permission of the existing event
                try
                {
                    // Open the named event handle WITHOUT Modify and Synchronize premission and having the new permission states to set.
                    // If not satisfy condition, then UnauthorizedAccessException occured.
                    result = EventWaitHandle.OpenExisting(ewhName, EventWaitHandleRights.ReadPermissions | EventWaitHandleRights.ChangePermissions);

                    // The reduced open succeeds because of the Allow rule set at creation. The
                    // Deny rule is removed, an Allow rule for Modify and Synchronize is added, and
                    // the ACL is written back, so the full-rights OpenExisting that follows can
                    // succeed and return a usable handle.
                    EventWaitHandleSecurity security = result.GetAccessControl();

                    // Set new permission
                    EventWaitHandleAccessRule rule = new EventWaitHandleAccessRule(user1, EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize, AccessControlType.Deny);
                    security.RemoveAccessRule(rule);
                    rule = new EventWaitHandleAccessRule(user1, EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize, AccessControlType.Allow);
                    security.AddAccessRule(rule);
                    result.SetAccessControl(security);
                    result = EventWaitHandle.OpenExisting(ewhName);
                }
                catch (UnauthorizedAccessException)
                {
                    // A refusal of either the reduced or the full open leaves result null; any
                    // other exception keeps whatever handle result held at that moment.
                    result = null;
                }
                catch
                {
                }
            }

            isCreated = isOCreated;
            return result;
        }

        /// <summary>
        /// Configures the plugins.
        /// </summary>
        /// <param name="aggregateCatalog">The aggregate catalog.</param>
        /// <exception cref="System.InvalidOperationException">If we fail to load the plugins
        /// specified in this features file, an InvalidOperationException is thrown.</exception>
        protected override void PluginInitialization(AggregateCatalog aggregateCatalog)
        {
            // fix CQ VF00090442
            if (!VCCommonFunc.IsEUALAccepted())
            {
                // The acceptance check is repeated here, so a process whose EULA is still
                // unaccepted ends before any plugin is loaded.
                Application.Current.Shutdown();
                Environment.Exit(0);
            }

            DateTime lastPopulateTime = DateTime.Now;

            // Plugin definitions are processed in the order featuresLoader.Plugins returns them
            // after PopulatePlugins.
            FeaturesLoader featuresLoader = new FeaturesLoader(this.Logger);
            featuresLoader.PopulatePlugins();

            bool isLocked;
            foreach (PluginDefinition pluginDefinition in featuresLoader.Plugins)
            {
                isLocked = false;
                // For the agent and tray hosts each plugin is loaded under the shared MEF
                // container lock: the loop waits on MEFContainerLock and repeats both the wait and
                // the LockMEFContainer(this) call until that call returns true.
                if (AppCore.HostProcess == VCHostProcess.VCAgent || AppCore.HostProcess == VCHostProcess.VCSystemTray)
                {
                    lastPopulateTime = DateTime.Now;
                    isLocked = true;
                    do
                    {
                        AppCore.StateManager.MEFContainerLock.WaitOne();
                    }
                    while (!AppCore.StateManager.LockMEFContainer(this));
                }

                if (isLocked)
                {
                    // The wait is measured from lastPopulateTime, reset just before locking; a
                    // lock gained 40 ms after the reset logs "Waited 40 ms in Loader", and since
                    // TotalMilliseconds is used, fractions can appear too.
                    this.Logger.Log(string.Format("Waited {0} ms in Loader", (DateTime.Now - lastPopulateTime).TotalMilliseconds), Category.Debug, Priority.High);
                }

                // The FullNameBL and FullNamePL assemblies are each added to the catalog only if
                // IsAvailableAssembly passes them, so a plugin may load one, both or neither.
                if (this.IsAvailableAssembly(pluginDefinition.FullNameBL))
                {
                    this.LoadPluginAspect(pluginDefinition.FullNameBL, pluginDefinition.PluginName, aggregateCatalog); // to add plugin display on UI
                }

                if (this.IsAvailableAssembly(pluginDefinition.FullNamePL))
                {
                    this.LoadPluginAspect(pluginDefinition.FullNamePL, pluginDefinition.PluginName, aggregateCatalog);
                }

                // The lock is released by passing null after every plugin, including when it was
                // never taken because the host is neither agent nor tray.
                AppCore.StateManager.LockMEFContainer(null);
            }

            // The first message targets ModuleInitializer; the second carries both flags and is
            // the one LogVCSystemTrayLaunch acts on, while SignalHostReady handles both.
            CrossModuleCommunication<PluginLoadXME>.Publish(new PluginLoadXME { EventTarget = "ModuleInitializer", LoadEvent = true });
            CrossModuleCommunication<PluginLoadXME>.Publish(new PluginLoadXME { LoadEvent = true, InitializedEvent = true });

            // True only when CreateShell found the EULA unaccepted at startup and acceptance has
            // been recorded since.
            if (this._EULAPopFlag && VCCommonFunc.IsEUALAccepted())
            {
                CrossPluginCommandXME cpcXME = new CrossPluginCommandXME();
                cpcXME.Data = null;
                cpcXME.Command = "AcceptEULA";
                cpcXME.Parameter = "-enableTask";
                // The AcceptEULA command with the -enableTask parameter reaches plugins as a
                // CrossPluginCommandXME whose Data is null.
                CrossModuleCommunication<CrossPluginCommandXME>.Publish(cpcXME);

                // The arguments saved and blanked in CreateShell are republished here, which
                // reaches ShowHelpFromVC through the subscription made in the constructor.
                if (this._commandLine != null
                    && this._commandLine.Length > 0)
                {
                    CommandLineParametersXME commandLineParametersXME = new CommandLineParametersXME();
                    commandLineParametersXME.CommandLineParameters = this._commandLine;
                    CrossModuleCommunication<CommandLineParametersXME>.Publish(commandLineParametersXME);
                }
            }
        }

        /// <summary>
        /// Make sure the current instance has not a digital signed vulnerbility
        /// </summary>
        /// <param name="pluginPath">the absolute path of the current instance</param>
        /// <returns>whether pass the digital signed validation</returns>
        protected bool IsAvailableAssembly(string pluginPath)
        {
            // Returns true only when the file exists, its digital signature verifies and
            // ExtractHelper does not treat it as a special DLL; every other case returns false.
            if (!File.Exists(pluginPath))
                return false;

            bool isValid = false;

            // if not passed digital assured then invalid
            if (ExtractHelper.VerifyDigitalSignature(pluginPath))
            {
                // if passed the signed verification and is not a special assembly then valid
                if (!ExtractHelper.IsSpecialDLLs(pluginPath))
                {
                    isValid = true;
                }
            }
            else
            {
                return false;
            }

            return isValid;
        }

        /// <summary>
        /// Transform configuration settings from previous PELVOVAN Care+ to current version.
        /// </summary>
        /// <param name="args">input par</param>
        private void TransformSettings(string[] args)
        {
            // Every argument is checked, not just the first, ignoring case; both recognised
            // switches end the process, so at most one of them is ever acted on.
            foreach (string arg in args)
            {
                if (arg.ToLowerInvariant().Equals("/transformsettings"))
                {
                    this.CopyFeaturesXml();

                    // Read from "HKLM\SOFTWARE\Sony Corporation\PELVOVAN Care\Options" to config files
                    try
                    {
                        // Opened read-only; when the Options key is absent nothing is migrated,
                        // but the process still exits below. The Config folder is created first so
                        // that each Save method can seed its config file there.
                        RegistryKey rkey = Registry.LocalMachine.OpenSubKey(MITEVEL_OPTION_KEY, false);
                        if (rkey != null)
                        {
                            // Build customer data path
                            string vcDataPath = Environment.ExpandEnvironmentVariables(VC_DATA_PATH);
                            string vcConfigPath = vcDataPath + "Config";
                            if (!Directory.Exists(vcConfigPath))
                            {
                                Directory.CreateDirectory(vcConfigPath);
                            }

                            // Save update setting to UpdateSetting.config
                            this.SaveUpdateSetting(rkey, "Config\\UpdateSetting.config");

                            // Save one click care setting to OneClickCareSetting.config
                            this.SaveOCCSetting(rkey, "Config\\OneClickCareSetting.config");

                            // Save system tune-up setting to SystemTuneupSetting.config
                            this.SaveSystemTuneSetting(rkey, "Config\\SystemTuneupSetting.config");

                            // Save Metrics setting to MetricsSetting.config
                            this.SaveMetricsSetting(rkey, "Config\\MetricsSetting.config");

                            // Save Advance setting to HDDSetting.config
                            this.SaveAdvanceSetting(rkey, "Config\\HDDSetting.config");
                            rkey.Close();

                            // delete registry HKLM\SOFTWARE\Sony Corporation\PELVOVAN Care\options
                            RegistryKey vcrkey = Registry.LocalMachine.OpenSubKey(REGISTRY_SUB_KEY_MITEVEL, true);
                            // The Options subkey is deleted only after all five Save calls, each
                            // of which swallows its own errors, so the old values are removed even
                            // when a single setting failed to migrate.
                            if (vcrkey != null)
                            {
                                // DeleteSubKey throws if Options has child keys, and opening the
                                // parent writable can also fail; the outer catch then leaves the
                                // key in place and the process still exits.
                                vcrkey.DeleteSubKey("Options");
                                vcrkey.Close();
                            }
                        }
                    }
                    catch
                    {
                    }

                    // Exit(0) runs whether or not the migration succeeded, so a /transformsettings
                    // launch never shows the UI.
                    Environment.Exit(0);
                }
                else if (arg.ToLowerInvariant().Equals("/launchbyvcloader"))
                {
                    // SaveUpdateSettingToVU swallows its own errors, so this switch also always
                    // ends in Exit(0).
                    this.SaveUpdateSettingToVU();
                    Environment.Exit(0);
                }
            }
        }

        /// <summary>
        /// Copy Features.xml that at exe path to programdata path
        /// </summary>
        private void CopyFeaturesXml()
        {
            try
            {
                // The existing features.xml in the data folder is deleted first; if the language
                // folder has no copy, the data folder is left without one, and any exception stops
                // the step silently.
                string vcDataPath = Environment.ExpandEnvironmentVariables(VC_DATA_PATH);
                string featurePath = vcDataPath + "features.xml";
                if (File.Exists(featurePath))
                {
                    File.Delete(featurePath);
                }

                ILocalizationSupport lang = new LocalizationSupport();
                string backupPath = lang.GetLangPath() + @"\features.xml";
                if (File.Exists(backupPath))
                {
                    File.Copy(backupPath, featurePath);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Save Update setting
        /// </summary>
        /// <param name="rk">Registry key</param>
        /// <param name="strConfig">String config</param>
        private void SaveUpdateSetting(RegistryKey rk, string strConfig)
        {
            try
            {
                // Absent values become the marker "-1", so a registry value whose text is "-1" is
                // treated the same as a missing one.
                if (rk != null)
                {
                    // Get registry value of UpdateSetting
                    object objCritical = rk.GetValue("DLCritical");
                    string dlCritical = objCritical == null ? "-1" : objCritical.ToString();

                    objCritical = rk.GetValue("DLRecommend");
                    string dlRecommend = objCritical == null ? "-1" : objCritical.ToString();

                    objCritical = rk.GetValue("OptionCheckForUpdates");
                    string optioncheckforupdate = objCritical == null ? "-1" : objCritical.ToString();

                    // Check registry DLCritical & DLRecommend
                    bool isUpdateSetting = false;
                    // The auto-install pair is migrated only when both DLCritical and DLRecommend
                    // exist; OptionCheckForUpdates is handled on its own.
                    if (dlCritical != "-1" && dlRecommend != "-1")
                    {
                        isUpdateSetting = true;
                    }

                    // Check registry OptionCheckForUpdate
                    bool isOptionCheckforupdate = false;
                    if (optioncheckforupdate != "-1")
                    {
                        isOptionCheckforupdate = true;
                    }

                    // Find from registry to see whether mew config value exist
                    if (isUpdateSetting || isOptionCheckforupdate)
                    {
                        string vcDataPath = Environment.ExpandEnvironmentVariables(VC_DATA_PATH);
                        string vcConfigPath = vcDataPath + strConfig;

                        // Check whether config file is exist
                        if (!File.Exists(vcConfigPath))
                        {
                            // A missing config file is seeded from the copy under the language
                            // path; if that copy is missing too, each SetConfigSetting below fails
                            // to load the file and changes nothing.
                            ILocalizationSupport lang = new LocalizationSupport();
                            string backupConfigPath = lang.GetLangPath() + "\\";

                            if (File.Exists(backupConfigPath + strConfig))
                            {
                                File.Copy(backupConfigPath + strConfig, vcConfigPath);
                            }
                        }

                        // Update Config settings from register
                        if (isUpdateSetting)
                        {
                            // AutoInstallUpdates
                            if (dlCritical == "0" && dlRecommend == "0")
                            {
                                // Traced mapping: DLCritical 0 with DLRecommend 0 gives
                                // AutoInstallUpdates false and AutoInstallOnlyCriticalUpdates
                                // false; 1 with 0 gives true and true; 1 with 1 gives true and
                                // false. Any pair other than 0 and 0 turns auto install on.
                                this.SetConfigSetting(vcConfigPath, VCSystemTrayBootstrapper.AUTO_INSTALL_UPDATES, VCSystemTrayBootstrapper.STR_FALSE);
                            }
                            else
                            {
                                this.SetConfigSetting(vcConfigPath, VCSystemTrayBootstrapper.AUTO_INSTALL_UPDATES, VCSystemTrayBootstrapper.STR_TRUE);
                            }

                            // AutoInstallOnlyCriticalUpdates
                            if (dlCritical == "1" && dlRecommend == "0")
                            {
                                this.SetConfigSetting(vcConfigPath, VCSystemTrayBootstrapper.AUTO_INSTALL_ONLY_CRITICAL_UPDATES, VCSystemTrayBootstrapper.STR_TRUE);
                            }
                            else
                            {
                                this.SetConfigSetting(vcConfigPath, VCSystemTrayBootstrapper.AUTO_INSTALL_ONLY_CRITICAL_UPDATES, VCSystemTrayBootstrapper.STR_FALSE);
                            }
                        }

                        if (isOptionCheckforupdate)
                        {
                            // Only the exact text "1" enables MiteVelUpdates; any other present
                            // value, such as "0" or "2", disables it.
                            if (optioncheckforupdate == "1")
                            {
                                this.SetConfigSetting(vcConfigPath, "MiteVelUpdates", VCSystemTrayBootstrapper.STR_TRUE);
                            }
                            else
                            {
                                this.SetConfigSetting(vcConfigPath, "MiteVelUpdates", VCSystemTrayBootstrapper.STR_FALSE);
                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Save OCC setting
        /// </summary>
        /// <param name="rk">Registry key</param>
        /// <param name="strConfig">String config</param>
        private void SaveOCCSetting(RegistryKey rk, string strConfig)
        {
            try
            {
                if (rk != null)
                {
                    // Get registry value of occSetting
                    object objCritical = rk.GetValue("OptionOneClick");
                    string optionOneClick = objCritical == null ? "-1" : objCritical.ToString();

                    objCritical = rk.GetValue("OptionOneRun");
                    string optionOneRun = objCritical == null ? "-1" : objCritical.ToString();

                    objCritical = rk.GetValue("OptionOneRunDay");
                    string optionOneRunDay = objCritical == null ? "-1" : objCritical.ToString();

                    objCritical = rk.GetValue("OptionOneRunTime");
                    // The value is read again and cast to int, so OptionOneRunTime must be a
                    // DWORD; any other registry type throws InvalidCastException and the catch
                    // ends the method before anything is written.
                    int optionOneRunTime = objCritical == null ? -1 : (int)rk.GetValue("OptionOneRunTime");

                    objCritical = rk.GetValue("OptionPerfCare");
                    string optionPerfCare = objCritical == null ? "-1" : objCritical.ToString();

                    // Check registry OneClickCareSetting
                    bool isOCCSetting = false;
                    // The schedule fields are migrated only when all four one-click values exist;
                    // OptionPerfCare is handled on its own.
                    if ("-1" != optionOneClick && "-1" != optionOneRun && "-1" != optionOneRunDay && -1 != optionOneRunTime)
                    {
                        isOCCSetting = true;
                    }

                    // Check registry OptionPerfCare
                    bool isOptionPerfCare = false;
                    if ("-1" != optionPerfCare)
                    {
                        isOptionPerfCare = true;
                    }

                    // Find from registry to see whether mew config value exist
                    if (isOCCSetting || isOptionPerfCare)
                    {
                        string vcDataPath = Environment.ExpandEnvironmentVariables(VC_DATA_PATH);
                        string vcConfigPath = vcDataPath + strConfig;

                        // Check whether config file is exist
                        if (!File.Exists(vcConfigPath))
                        {
                            ILocalizationSupport lang = new LocalizationSupport();
                            string backupConfigPath = lang.GetLangPath() + "\\";

                            if (File.Exists(backupConfigPath + strConfig))
                            {
                                File.Copy(backupConfigPath + strConfig, vcConfigPath);
                            }
                        }

                        // Update Config settings from register
                        if (isOCCSetting)
                        {
                            // RunStatusCheck
                            if ("1" == optionOneClick)
                            {
                                this.SetConfigSetting(vcConfigPath, "RunStatusCheck", VCSystemTrayBootstrapper.STR_TRUE);
                            }
                            else
                            {
                                this.SetConfigSetting(vcConfigPath, "RunStatusCheck", VCSystemTrayBootstrapper.STR_FALSE);
                            }

                            // Perfomance schedule
                            string logValue = string.Empty;
                            // "0", "1" and "2" map to Weekly, BiWeekly and Monthly; any other
                            // value leaves logValue empty, and that empty string is still written
                            // as OptionInterval.
                            switch (optionOneRun)
                            {
                                case "0":
                                    logValue = "Weekly";
                                    break;
                                case "1":
                                    logValue = "BiWeekly";
                                    break;
                                case "2":
                                    logValue = "Monthly";
                                    break;
                            }

                            // After the interval, the day is copied as stored, while the hour is
                            // moved one ahead and wrapped at 24: a stored 5 is written as "6" and
                            // 23 as "0".
                            this.SetConfigSetting(vcConfigPath, "OptionInterval", logValue);

                            // schedule day
                            this.SetConfigSetting(vcConfigPath, "OptionOneRunDay", optionOneRunDay);

                            // schedule time
                            this.SetConfigSetting(vcConfigPath, "OptionOneRunTime", ((optionOneRunTime + 1) % 24).ToString());
                        }

                        // RunPerfMonitor
                        if (isOptionPerfCare)
                        {
                            // Only "1" turns RunPerfMonitor on; any other stored value turns it
                            // off.
                            if ("1" == optionPerfCare)
                            {
                                this.SetConfigSetting(vcConfigPath, "RunPerfMonitor", VCSystemTrayBootstrapper.STR_TRUE);
                            }
                            else
                            {
                                this.SetConfigSetting(vcConfigPath, "RunPerfMonitor", VCSystemTrayBootstrapper.STR_FALSE);
                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Save SystemTune Setting
        /// </summary>
        /// <param name="rk">Registry Key</param>
        /// <param name="strConfig">String Config</param>
        private void SaveSystemTuneSetting(RegistryKey rk, string strConfig)
        {
            try
            {
                if (rk != null)
                {
                    // Get registry value of SystemTune
                    object objCritical = rk.GetValue("OptionSystemCare");
                    if (objCritical != null)
                    {
                        // The cast requires a DWORD; any other registry type throws and leaves the
                        // config untouched.
                        int systemTuneupOptions = (int)objCritical;

                        // Build customer data path
                        string vcDataPath = Environment.ExpandEnvironmentVariables(VC_DATA_PATH);
                        string vcConfigPath = vcDataPath + strConfig;
                        if (!File.Exists(vcConfigPath))
                        {
                            ILocalizationSupport lang = new LocalizationSupport();
                            string backupConfigPath = lang.GetLangPath() + "\\";

                            if (File.Exists(backupConfigPath + strConfig))
                            {
                                File.Copy(backupConfigPath + strConfig, vcConfigPath);
                            }
                        }

                        // Only the low three bits survive the mask: a stored 13 (binary 1101) is
                        // written as "5", and 8 is written as "0".
                        this.SetConfigSetting(vcConfigPath, "SystemTuneupOptions", (systemTuneupOptions & 0x7).ToString());
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Save Metrics setting
        /// </summary>
        /// <param name="rk">Registry Key</param>
        /// <param name="strConfig">String Config</param>
        private void SaveMetricsSetting(RegistryKey rk, string strConfig)
        {
            try
            {
                if (rk != null)
                {
                    // Get registry value of Metrics
                    object objCritical = rk.GetValue("OptionMetric");
                    if (objCritical != null)
                    {
                        // ToString covers both string and DWORD values, so a DWORD 1 and the
                        // string "1" both enable metrics collection; anything else writes false.
                        string enableMetricsCollect = objCritical.ToString();

                        // Build customer data path
                        string vcDataPath = Environment.ExpandEnvironmentVariables(VC_DATA_PATH);
                        string vcConfigPath = vcDataPath + strConfig;
                        if (!File.Exists(vcConfigPath))
                        {
                            ILocalizationSupport lang = new LocalizationSupport();
                            string backupConfigPath = lang.GetLangPath() + "\\";

                            if (File.Exists(backupConfigPath + strConfig))
                            {
                                File.Copy(backupConfigPath + strConfig, vcConfigPath);
                            }
                        }

                        if ("1" == enableMetricsCollect)
                        {
                            this.SetConfigSetting(vcConfigPath, "EnableMetricsCollect", VCSystemTrayBootstrapper.STR_TRUE);
                        }
                        else
                        {
                            this.SetConfigSetting(vcConfigPath, "EnableMetricsCollect", VCSystemTrayBootstrapper.STR_FALSE);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Save Advance Setting
        /// </summary>
        /// <param name="rk">Registry Key</param>
        /// <param name="strConfig">String Config</param>
        private void SaveAdvanceSetting(RegistryKey rk, string strConfig)
        {
            try
            {
                if (rk != null)
                {
                    // Get registry value of Advance setting
                    object objCritical = rk.GetValue("ShowAdvance");
                    if (objCritical != null)
                    {
                        // Same rule as the metrics setting: the text "1", from either a string or
                        // a DWORD value, writes EnableAdvance true, and anything else writes
                        // false.
                        string showAdvance = objCritical.ToString();

                        // Build customer data path
                        string vcDataPath = Environment.ExpandEnvironmentVariables(VC_DATA_PATH);
                        string vcConfigPath = vcDataPath + strConfig;
                        if (!File.Exists(vcConfigPath))
                        {
                            ILocalizationSupport lang = new LocalizationSupport();
                            string backupConfigPath = lang.GetLangPath() + "\\";

                            if (File.Exists(backupConfigPath + strConfig))
                            {
                                File.Copy(backupConfigPath + strConfig, vcConfigPath);
                            }
                        }

                        if ("1" == showAdvance)
                        {
                            this.SetConfigSetting(vcConfigPath, "EnableAdvance", VCSystemTrayBootstrapper.STR_TRUE);
                        }
                        else
                        {
                            this.SetConfigSetting(vcConfigPath, "EnableAdvance", VCSystemTrayBootstrapper.STR_FALSE);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Set Config Setting
        /// </summary>
        /// <param name="strConfigFile">String Config File</param>
        /// <param name="strSettingNode">String Config Node</param>
        /// <param name="strValue">String Config Value</param>
        private void SetConfigSetting(string strConfigFile, string strSettingNode, string strValue)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // A null XmlResolver stops Load from fetching external resources, such as a DTD the
            // file refers to.
            xmlDoc.XmlResolver = null;
            XmlNode xNodeSetting = null;
            try
            {
                // Load config
                xmlDoc.Load(strConfigFile);

                // Get config key
                xNodeSetting = xmlDoc.DocumentElement.FirstChild.FirstChild;
                // Only the children of the document element's first child are searched, stopping
                // at the first whose name matches exactly and case-sensitively. If none matches,
                // the node ends up null, the attribute lookup throws and the catch returns without
                // saving; a parent with no children throws on the first Name read.
                do
                {
                    if (xNodeSetting.Name == strSettingNode)
                    {
                        break;
                    }

                    xNodeSetting = xNodeSetting.NextSibling;
                }
                while (xNodeSetting != null);

                // Get config value
                XmlAttribute xAttr = xNodeSetting.Attributes[VCSystemTrayBootstrapper.VAULE];

                // Update config value
                xAttr.Value = strValue;
                // The matched node must already carry an attribute named value, otherwise the
                // assignment throws and the file is not saved. Each call loads and rewrites the
                // whole file, so several settings for one file mean several full rewrites.
                xmlDoc.Save(strConfigFile);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Show Help from VC
        /// </summary>
        /// <param name="xme">Command Line Parameters XME</param>
        private void ShowHelpFromVC(CommandLineParametersXME xme)
        {
            string[] args = xme.CommandLineParameters;

            foreach (string arg in args)
            {
                // Matching uses Contains, so any argument holding /ShowHelp counts,
                // case-sensitively. Splitting on '+' gives the parts: "/ShowHelp+file" has two and
                // opens that help file, while "/ShowHelp+file+42" has three and opens topic 42 in
                // it. Any other part count is ignored.
                if (arg.Contains("/ShowHelp"))
                {
                    string[] splitArr = arg.Split('+');
                    if (splitArr.Length == 2)
                    {
                        // The help viewer is opened with no parent control, and SetHelpPos then
                        // moves its window to the top-left corner of the primary screen's working
                        // area.
                        System.Windows.Forms.Help.ShowHelp(null, splitArr[1]);
                        System.Drawing.Rectangle rect = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
                        SetHelpPos.MoveHelpWindow(new Point(rect.Left, System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Top));
                    }
                    else if (splitArr.Length == 3)
                    {
                        // The third part is passed as the topic id with HelpNavigator.TopicId, and
                        // the window is placed the same way as in the two-part case.
                        System.Windows.Forms.Help.ShowHelp(null, splitArr[1], System.Windows.Forms.HelpNavigator.TopicId, splitArr[2]);
                        System.Drawing.Rectangle rect = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
                        SetHelpPos.MoveHelpWindow(new Point(rect.Left, System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Top));
                    }
                }
            }
        }

        /// <summary>
        /// Save update setting to VU
        /// </summary>
        private void SaveUpdateSettingToVU()
        {
            // Every failure in this method, such as bool.Parse on non-boolean text or a failed COM
            // creation, is swallowed, so the /launchbyvcloader caller exits normally either way.
            try
            {
                // Check Update Checker plug-in
                ILocalizationSupport lang = AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>();
                // The Features.xml path is built from the application base directory and the
                // language path; Path.Combine returns the second part unchanged when the language
                // path is rooted.
                string filepath = AppDomain.CurrentDomain.BaseDirectory;
                filepath = Path.Combine(filepath, lang.GetLangPath());
                filepath = Path.Combine(filepath, "Features.xml");
                bool updateFlag = false;

                if (File.Exists(filepath))
                {
                    // Read data from feature.xml
                    StreamReader stream = new StreamReader(filepath);
                    XmlReader pluginReading = XmlReader.Create(stream);
                    while (pluginReading.Read())
                    {
                        // Settings are pushed only when some Plugin element has Name
                        // "ManageMyUpdate" and Enabled exactly "true" in lower case; a missing
                        // Enabled becomes "False", which never matches. An exception while reading
                        // one element, such as a missing Name, clears the flag and the scan goes
                        // on.
                        if (pluginReading.Name == "Plugin")
                        {
                            try
                            {
                                string attrName = pluginReading.GetAttribute("Name");
                                string attrVal = pluginReading.GetAttribute("Enabled") ?? false.ToString();
                                if (attrName.Equals("ManageMyUpdate") && attrVal.Equals(STR_TRUE))
                                {
                                    updateFlag = true;
                                    break;
                                }
                            }
                            catch
                            {
                                updateFlag = false;
                            }
                        }
                    }

                    pluginReading.Close();
                    stream.Close();
                }

                if (!updateFlag)
                {
                    return;
                }

                // To check whether config is exist or not
                string notificationConfigPath = Environment.ExpandEnvironmentVariables(VC_DATA_PATH) + "Config\\NotificationSetting.config";
                string updateConfigPath = Environment.ExpandEnvironmentVariables(VC_DATA_PATH) + "Config\\UpdateSetting.config";

                // These defaults apply when a file lacks an element: regular-interval
                // notifications on, high-priority-only off, auto install on, critical-only off,
                // self update on. Values are only sent for a file that exists.
                bool notifyNewInfoAtRegularIntervals = true;
                bool notifyOnlyHighPriorityInformation = false;

                bool autoInstallUpdates = true;
                bool autoInstallOnlyCriticalUpdates = false;
                bool enableSelfUpdate = true;

                bool isConfigExist = false;
                bool isUpdateConfigExist = false;
                               
                if (File.Exists(notificationConfigPath))
                {
                    isConfigExist = true;
                    StreamReader stream = new StreamReader(notificationConfigPath);
                    XmlReader xmlReading = XmlReader.Create(stream);
                    while (xmlReading.Read())
                    {
                        // A missing value attribute becomes "False" and parses to false;
                        // bool.Parse ignores case, but any text other than true or false throws
                        // and ends the method before the COM object is called.
                        if (xmlReading.Name == VCSystemTrayBootstrapper.NOTIFY_NEWINFO_ATREGULARINTERVALS)
                        {
                            string valueStr = xmlReading.GetAttribute(VCSystemTrayBootstrapper.VAULE) ?? false.ToString();
                            notifyNewInfoAtRegularIntervals = bool.Parse(valueStr);
                        }

                        if (xmlReading.Name == VCSystemTrayBootstrapper.NOTIFY_ONLYHIGHPRIORITYINFORMATION)
                        {
                            string valueStr = xmlReading.GetAttribute(VCSystemTrayBootstrapper.VAULE) ?? false.ToString();
                            notifyOnlyHighPriorityInformation = bool.Parse(valueStr);
                        }
                    }

                    stream.Close();
                    xmlReading.Close();
                }

                if (File.Exists(updateConfigPath))
                {
                    isUpdateConfigExist = true;
                    StreamReader stream = new StreamReader(updateConfigPath);
                    XmlReader xmlReading = XmlReader.Create(stream);
                    while (xmlReading.Read())
                    {
                        if (xmlReading.Name == VCSystemTrayBootstrapper.AUTO_INSTALL_UPDATES)
                        {
                            string valueStr = xmlReading.GetAttribute(VCSystemTrayBootstrapper.VAULE) ?? false.ToString();
                            autoInstallUpdates = bool.Parse(valueStr);
                        }

                        if (xmlReading.Name == VCSystemTrayBootstrapper.AUTO_INSTALL_ONLY_CRITICAL_UPDATES)
                        {
                            string valueStr = xmlReading.GetAttribute(VCSystemTrayBootstrapper.VAULE) ?? false.ToString();
                            autoInstallOnlyCriticalUpdates = bool.Parse(valueStr);
                        }

                        if (xmlReading.Name == VCSystemTrayBootstrapper.ENABLE_SELF_UPDATE)
                        {
                            string valueStr = xmlReading.GetAttribute(VCSystemTrayBootstrapper.VAULE) ?? false.ToString();
                            enableSelfUpdate = bool.Parse(valueStr);
                        }
                    }

                    stream.Close();
                    xmlReading.Close();
                }
                
                MiteVelObject miteVelObject = null;

                // The COM object is created from its CLSID only when at least one of the two
                // config files exists, and the blocks below test the same flags, so miteVelObject
                // is never used while null.
                if (isUpdateConfigExist || isConfigExist)
                {
                    // Launch VU API
                    Type t = Type.GetTypeFromCLSID(new Guid("FF400668-95B6-41CA-922E-125E5482B0B7"));
                    miteVelObject = (MiteVelObject)Activator.CreateInstance(t);
                }

                // Only values from files that exist are sent; if just one file is present, the
                // indices belonging to the other file are left untouched on the COM object.
                if (isConfigExist)
                {
                    miteVelObject.SetUpdateSetting(4, notifyNewInfoAtRegularIntervals);
                    miteVelObject.SetUpdateSetting(5, notifyOnlyHighPriorityInformation);
                }

                if (isUpdateConfigExist)
                {
                    miteVelObject.SetUpdateSetting(0, autoInstallUpdates);
                    miteVelObject.SetUpdateSetting(1, autoInstallOnlyCriticalUpdates);
                    miteVelObject.SetUpdateSetting(2, enableSelfUpdate);
                }
            } 
            catch
            {
            }            
        }
        #endregion //Override Methods
    }
}
