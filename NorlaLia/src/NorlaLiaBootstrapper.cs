/*
 * Starts the main host process of the shell by overriding hooks of BaseBootstrapper.
 * ValidateRunningHostProcesses uses a session-local and a machine-wide named event so that only
 * one instance runs. It forwards a second launch's command line to the first instance and starts a
 * thread that closes the window when another launch asks all instances to halt. ConfigureHost sets
 * culture and resources, ConfigureDefaultServices opens the progress and cross-process hosts on a
 * background thread, and CreateShell refuses a shell while the loader runs, disk space is low or
 * the EULA is declined. PluginInitialization then adds signed plugin assemblies to the MEF catalog
 * one at a time under a shared container lock and publishes the load events that other parts wait
 * for.
 */
#region Using Directives

using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using MiteVel.Utilities;
using MiteVel.Utilities.VCUtilities;
using WelbeLio;
using WelbeLio.App;
using WelbeLio.CrossProcessCommunication;
using WelbeLio.Eula;
using WelbeLio.ExternalStatus;
using WelbeLio.Localization;
using WelbeLio.Logger;
using WelbeLio.PubSub;
using WelbeLio.UserAccountCheck;
using WelbeLio.Utilities;
using NorlaLia.Core;
using NorlaLia.View;
using NorlaLia.Wcf;
using FormsAppMessage = System.Windows.MessageBox;
using FormsMessageBoxButton = System.Windows.MessageBoxButton;
using FormsMessageBoxImage = System.Windows.MessageBoxImage;

#endregion

namespace NorlaLia {
    public class NorlaLiaBootstrapper : BaseBootstrapper {
        #region Constructors

        /// <summary>
        /// Looks for VCM_LANUCH_VCD_ARG as a substring of each lowercased argument. The first hit
        /// sets isFromVCM, which later keeps CreateShell from showing the intro window, and the
        /// loop stops there.
        /// </summary>
        public NorlaLiaBootstrapper(string[] commandLineArguments) : base(commandLineArguments) {
            if (CommandLineArguments != null && CommandLineArguments.Length > 0) {
                foreach (string arg in commandLineArguments) {
                    if (arg.ToLowerInvariant().Contains(VCM_LANUCH_VCD_ARG)) {
                        isFromVCM = true;
                        return;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Win32 call that lets the given process bring a window to the foreground; SetToForground
        /// passes this process's own id before activating the EULA prompt.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool AllowSetForegroundWindow(int processID);

        #region Methods

        /// <summary>
        /// The MEF catalog is built from this executable's assembly plus the optional system
        /// information panel library.
        /// </summary>
        protected override void ConfigureHostCatalogs(System.ComponentModel.Composition.Hosting.AggregateCatalog aggregateCatalog) {
            aggregateCatalog.Catalogs.Add(new System.ComponentModel.Composition.Hosting.AssemblyCatalog(typeof(NorlaLiaBootstrapper).Assembly));
            AddSystemInfoCatalogs(aggregateCatalog);
        }

        /// <summary>
        /// Looks for Libraries\SystemInfoPanel.dll under the application base directory. A missing
        /// file is skipped without a log entry. Any load or catalog failure is logged at high
        /// priority and swallowed, so startup goes on without the panel.
        /// </summary>
        private void AddSystemInfoCatalogs(System.ComponentModel.Composition.Hosting.AggregateCatalog aggregateCatalog) {
            try {
                string filePath = AppDomain.CurrentDomain.BaseDirectory;
                filePath = Path.Combine(filePath, "Libraries");
                filePath = Path.Combine(filePath, "SystemInfoPanel.dll");
                if (File.Exists(filePath)) {
                    Assembly pluginAssembly = Assembly.LoadFrom(filePath);
                    if (pluginAssembly != null) {
                        System.ComponentModel.Composition.Hosting.AssemblyCatalog pluginCatalog = new System.ComponentModel.Composition.Hosting.AssemblyCatalog(pluginAssembly);
                        aggregateCatalog.Catalogs.Add(pluginCatalog);
                    }
                }
            } catch (Exception e) {
                Logger.Log("Add systemInfo catalogs failed: " + e.Message, Category.Error, Priority.High);
            }
        }

        protected override void ConfigureHost() {
            // PluginInitialization checks this value to decide whether each plugin waits on the
            // shared MEF container lock.
            AppCore.HostProcess = VCHostProcess.MainHost;

            ILocalizationService localizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
            var localizationSupport = AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>();
            // The UI culture is built from the name the localization support service reports, so a
            // name CultureInfo does not know makes its constructor throw here.
            localizationService.SetUICulture(new CultureInfo(localizationSupport.GetCurrentCultureName()));

            // Register main resource
            localizationService.AssignResourcesForPlugin(null, NorlaLia.Properties.Resources.ResourceManager);
            localizationService.LocalizationScope = LocalizationScope.Plugin;

            // Signal other plugin host do their initialization
            CrossModuleCommunication<PluginLoadXME>.Subscribe(SignalHostReady, DispatchThread.PublisherThread);
        }

        /// <summary>
        /// Runs on the publishing thread for every PluginLoadXME, so it fires for both events
        /// PluginInitialization publishes. It creates or opens the manual-reset event
        /// "norlaliastateevent" and sets it; being manual-reset, it stays signaled for anyone who
        /// waits on it later. The handle is kept in a static field so the named event is not closed
        /// when the handle is collected.
        /// </summary>
        private static void SignalHostReady(PluginLoadXME obj) {
            eventHandleNet = new EventWaitHandle(false, EventResetMode.ManualReset, "norlaliastateevent");
            eventHandleNet.Set();
        }

        /// <summary>
        /// Base services are configured first. The hosts then start on a below-normal background
        /// thread, so this call returns without waiting for them and the thread does not hold the
        /// process open at exit.
        /// </summary>
        protected override void ConfigureDefaultServices() {
            base.ConfigureDefaultServices();

            Thread hostInitThread = new Thread(StartHosts) {
                Priority       = ThreadPriority.BelowNormal,
                Name           = "PELVOVAN Shell Host Initialization Thread",
                IsBackground   = true
            };
            hostInitThread.Start();
        }

        /// <summary>
        /// The progress data host is opened before the cross-process communication host; neither
        /// object is kept after Open returns.
        /// </summary>
        private void StartHosts() {
            // Start progress data collection host
            ProgressDataHost progressDataHost = new ProgressDataHost();
            progressDataHost.Open();

            // Start cross process communication host
            CrossProcessCommunicationHost crossProcessCommunication = new CrossProcessCommunicationHost();
            crossProcessCommunication.Open();
        }

        /// <summary>
        /// Returns null instead of a window in three cases: a VCLoader process is running, the
        /// drive holding the executable is low on free space, or the user declines or closes the
        /// EULA. Otherwise it may show the intro window and then returns the MainWindow export.
        /// </summary>
        protected override Window CreateShell() {
            // VC4 4.4.0 - requirement to blocked if VCLoader.exe is still running
            if (IsVCLoaderRunning()) {
                var ls = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
                FormsAppMessage.Show(ls.GetLocalizedResource <string>(null, "11.10_Message_1"),
                                     ls.GetLocalizedResource <string>(null, "02.00_Logo_A"),
                                     FormsMessageBoxButton.OK);
                return null;
            }

            // VC4 4.3.1 - requirement to check hard disk available storage
            string path = Path.GetPathRoot(Assembly.GetExecutingAssembly().Location);
            if (path != null) {
                var systemDrive = new DriveInfo(path); 
                if (systemDrive.AvailableFreeSpace < MINIMUM_FREE_HARDDRIVE_SPACE_MB) {
                    var ls = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
                    // The message gives the shortfall in whole MB by integer division: with
                    // 10,000,000 bytes free, (52,428,800 − 10,000,000) / 1,048,576 = 40.46, shown
                    // as "40 MB".
                    FormsAppMessage.Show(string.Format(ls.GetLocalizedResource<string>(null,
                                                                                       "HDDSpaceNotEnoughRunVC"),
                                                                                       (MINIMUM_FREE_HARDDRIVE_SPACE_MB - systemDrive.AvailableFreeSpace) / 1048576 + " MB"));
                    return null;
                }
            }

            // While the EULA dialog is open, ChangeParameter is subscribed so that a later
            // launch's command line can replace CommandLineArguments; _isDisplayEULA limits that
            // handler to the dialog's lifetime.
            if (!VCCommonFunc.IsEUALAccepted()) {
                CrossModuleCommunication<CommandLineParametersXME>.Subscribe(ChangeParameter, DispatchThread.PublisherThread);

                _isDisplayEULA = true;
                _eulaPrompt    = new SEULAPrompt();
                // Modal: this thread waits here until the prompt closes, and any ChangeParameter
                // call happens during this wait.
                _eulaPrompt.ShowDialog();
                if ((_eulaPrompt.Result == EULAResult.NotAccepted) || (_eulaPrompt.Result == EULAResult.CloseButtonClick)) {
                    return null;
                }

                // The first time accepting the eula, take effect at this point
                if (_eulaPrompt.Result == EULAResult.Accepted) {
                    // PluginInitialization reads this flag to publish the AcceptEULA command once
                    // plugins are loaded.
                    _fisrstAcceptEula = true;
                }

                _isDisplayEULA = false;

                // Check capability to load Vital Kit
                if ((CommandLineArguments != null) && (CommandLineArguments.Length > 0) && !_isChangeParameter) {
                    for (int i = 0; i < CommandLineArguments.Length; i++) {
                        if (CommandLineArguments[i].ToUpperInvariant().Equals("DISPLAYEULA")) {
                            _enableVK = false;
                            // This case is using sendmessage to passing - DisplayEULA. There are 2 way to load Vital kit - using DisplayEULA - reading configreg.xml
                            CommandLineArguments[i] = "-solutioncenter";
                            break;
                        }
                    }
                }
            }

            // VC 4.0.8 - highest priority -- Show intro when start app from PELVOVAN PC
            // Not from VCM            
            if (!isFromVCM && IntroWindow.CanShowIntroWinodw()) {
                // Shown modally, so the main window export below is requested only after the intro
                // is closed.
                IntroWindow introWindow = new IntroWindow();
                introWindow.ShowDialog();
            }
            
            // The main window is taken from the MEF container as an export, so its imports are
            // satisfied there.
            return Container.GetExportedValue<MainWindow>();
        }

        /// <summary>
        /// Uses two named manual-reset events. The unprefixed local name lives in the session
        /// namespace and the Global\ one is machine-wide. Each out flag says whether this call
        /// created that event, and a handle that could not be obtained also reports false and
        /// follows the same paths. Every failing path calls Environment.Exit, so the method only
        /// ever returns true.
        /// </summary>
        protected override bool ValidateRunningHostProcesses() {
            bool result = true;
            bool localEvtCreated = false;
            bool globalEvtCreated = false;
            bool isHaltAll = false;
            var args = Environment.GetCommandLineArgs();

            App._interProcessLocalEvent = GetEventHandle("Local_NorlaLia_Sync_Eevent", out localEvtCreated);
            App._interProcessGlobalEvent = GetEventHandle(@"Global\Inter_NorlaLia_Sync_Eevent", out globalEvtCreated);

            // With /haltall as the first argument, the global event is set if another process made
            // it, which wakes HaltAllThreadStart in each running instance; being manual-reset, it
            // stays signaled. This process then exits either way.
            if (args.Length > 1 && args[1].ToLowerInvariant().Equals("/haltall")) {
                if (!globalEvtCreated && App._interProcessGlobalEvent != null) { App._interProcessGlobalEvent.Set(); }

                Environment.Exit(0);
            }

            // Check if any other instance existed
            if (!localEvtCreated) {
                result       = false;
                args         = Environment.GetCommandLineArgs();
                var crossPro = new CrossProcessCommunicationProxy();
                crossPro.SendCommand(VCHostProcess.MainHost, args);
            } else {
                // A new local event but an existing global one means an instance runs in another
                // session; the user sees Error_Already_Running and this process exits.
                if (!globalEvtCreated) {
                    isHaltAll = true;
                    result    = false;
                }
            }

            // Display global message method
            if (isHaltAll) {
                ILocalizationService loc = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
                string  resx    = loc.GetLocalizedResource<string>(null, "Error_Already_Running");
                FormsAppMessage.Show(resx);
            }

            if (!result) {
                Environment.Exit(0);
            }

            // Reached only by the instance that created both events; it alone waits for a halt
            // signal.
            HaltAllThreadStart();

            return result;
        }

        /// <summary>
        /// GetProcessesByName matches the image name without its .exe extension; one or more
        /// matches block the shell.
        /// </summary>
        private bool IsVCLoaderRunning() {
            bool isRunning = false;
            int  count     = 0;
            count = Process.GetProcessesByName("VCLoader").Length;
            if (count > 0) {
                isRunning = true;
            }

            return isRunning;
        }

        private void HaltAllThreadStart() {
            // Waits without a timeout on the global event, and once it is set, runs
            // CloseMainWindow on the UI dispatcher. The wait happens once and the thread then
            // ends. Without a global event handle, the thread ends at once and halt requests go
            // unseen.
            Thread inter = new Thread(() => {
                if (App._interProcessGlobalEvent != null) {
                    App._interProcessGlobalEvent.WaitOne();

                    if (AppCore.UIDispatcher != null)
                    { AppCore.UIDispatcher.Invoke(new Action(() => CloseMainWindow()), DispatcherPriority.DataBind); }
                }
            });

            inter.Priority     = ThreadPriority.Normal;
            // Background, so a thread still waiting does not keep the process alive after the
            // window closes.
            inter.IsBackground = true;
            inter.Start();
        }

        private void CloseMainWindow() {
            // If SoftwareHub launches EXE as external process, notify user PELVOVAN Shell cannot be terminated until it's downloaded/installed the update.
            if (ExternalStatus.IsExternalEXELaunched()) {
                ILocalizationService ls       = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
                string               language = "02.03_Message_1";
                string               title    = "02.00_Logo_A";
                string               sParam   = (string)ls.GetLocalizedResource(string.Empty, language);
                string               sTitle   = (string)ls.GetLocalizedResource(string.Empty, title);

                FormsAppMessage.Show(sParam, sTitle, FormsMessageBoxButton.OK, FormsMessageBoxImage.Information);
            } else {
                System.Windows.Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Opens the named event, or creates it when it does not exist, and returns null when
        /// neither works; isCreated is true only when the constructor here made a new event. New
        /// events deny the Everyone group Synchronize and Modify and allow it ChangePermissions and
        /// ReadPermissions. When opening fails for lack of access, it reopens with permission
        /// rights, swaps the deny rule for an allow, and opens again with default rights.
        /// </summary>
        private EventWaitHandle GetEventHandle(string ewhName, out bool isCreated) {
            EventWaitHandle result         = null;
            bool            ewhDoesNotExist   = false;
            bool            hasUnauthorizedAc = false;
            bool            created           = false;
            try {
                result = EventWaitHandle.OpenExisting(ewhName);
            } catch (WaitHandleCannotBeOpenedException) {
                ewhDoesNotExist = true;
            } catch (UnauthorizedAccessException) {
                hasUnauthorizedAc = true;
            }

            // The well-known world SID is translated to its localized account name, which every
            // access rule below uses as its identity.
            SecurityIdentifier systemId                 = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            var                systemEveryOne           = systemId.Translate(typeof(NTAccount)) as NTAccount;
            string             currentWindowsAccount       = systemEveryOne.ToString();
            if (ewhDoesNotExist) {
                try {
                    var ewhSecurity = new EventWaitHandleSecurity();
                    var ewhRule     = new EventWaitHandleAccessRule(currentWindowsAccount, EventWaitHandleRights.Synchronize | EventWaitHandleRights.Modify, AccessControlType.Deny);
                    ewhSecurity.AddAccessRule(ewhRule);
                    ewhRule = new EventWaitHandleAccessRule(currentWindowsAccount, EventWaitHandleRights.ChangePermissions | EventWaitHandleRights.ReadPermissions, AccessControlType.Allow);
                    ewhSecurity.AddAccessRule(ewhRule);
                    // created comes back false if another process made the event between
                    // OpenExisting and this call; the handle then refers to that process's event.
                    result = new EventWaitHandle(false, EventResetMode.ManualReset, ewhName, out created, ewhSecurity);
                } catch (PlatformNotSupportedException) {
                    result = null;
                } catch (Exception) {
                    result = null;
                }
            } else if (hasUnauthorizedAc) {
                try {
                    // Only permission rights are requested, so this open can succeed even though
                    // the descriptor denies Synchronize and Modify.
                    result = EventWaitHandle.OpenExisting(ewhName, EventWaitHandleRights.ChangePermissions | EventWaitHandleRights.ReadPermissions);
                    EventWaitHandleSecurity ewhSecurity = result.GetAccessControl();
                    var ewhRule = new EventWaitHandleAccessRule(currentWindowsAccount, EventWaitHandleRights.Synchronize | EventWaitHandleRights.Modify, AccessControlType.Deny);
                    ewhSecurity.RemoveAccessRule(ewhRule);
                    ewhRule = new EventWaitHandleAccessRule(currentWindowsAccount, EventWaitHandleRights.Synchronize | EventWaitHandleRights.Modify, AccessControlType.Allow);
                    ewhSecurity.AddAccessRule(ewhRule);
                    result.SetAccessControl(ewhSecurity);
                    // Reopened with default rights now that the allow rule is in place. An
                    // exception other than unauthorized access leaves result as whatever handle
                    // was obtained before it.
                    result = EventWaitHandle.OpenExisting(ewhName);
                } catch (UnauthorizedAccessException) {
                    result = null;
                } catch (Exception) {
                }
            }

            isCreated = created;
            return result;
        }

        /// <summary>
        /// Adds each plugin's BL and PL assemblies to the MEF catalog in the order FeaturesLoader
        /// lists them, then publishes the load events. In the main and ad hoc hosts, each plugin
        /// first waits on the container lock's handle and retries until LockMEFContainer(this)
        /// succeeds, and the wait time is logged. LockMEFContainer(null) is called after each
        /// plugin on both branches before the next one waits again.
        /// </summary>
        protected override void PluginInitialization(System.ComponentModel.Composition.Hosting.AggregateCatalog aggregateCatalog) {
            DateTime syncStartTime = DateTime.Now;
            var      loader        = new FeaturesLoader(Logger);
            loader.PopulatePlugins();
            foreach (PluginDefinition plugin in loader.Plugins) {
                bool isWaited = false;

                if ((AppCore.HostProcess == VCHostProcess.MainHost) || (AppCore.HostProcess == VCHostProcess.AdhocHost))
                {
                    // While fast launch Vital Kit, wait for SoftwareHubStart PL has initialized before adding new module to new process MEF container.
                    syncStartTime = DateTime.Now;
                    isWaited      = true;
                    do {
                        AppCore.StateManager.MEFContainerLock.WaitOne();
                    } while (!AppCore.StateManager.LockMEFContainer(this));
                }

                if (isWaited) {
                    Logger.Log(string.Format("Waited {0} ms in Loader", (DateTime.Now - syncStartTime).TotalMilliseconds), Category.Info, Priority.Medium);
                }

                // The BL assembly is added only when it exists, its signature verifies and
                // IsSpecialDLLs does not flag it.
                if (IsAvailableAssembly(plugin.FullNameBL)) {
                    LoadPluginAspect(plugin.FullNameBL, plugin.PluginName, aggregateCatalog);
                }

                // Check VCO is installed or not
                if (!String.IsNullOrEmpty(plugin.FullNamePL) && plugin.FullNamePL.Contains("SoftwareHubPL.dll")) {
                    // check for available VCO - if VCO is not installed on computer, no need to load SoftwareHub
                    var          startFilePath = VCCommonFunc.GetPELVOVANUpdateStartPath();
                    // SoftwareHubPL.dll is loaded only when the update start path is set and
                    // exists, the user is not a guest, and the assembly passes
                    // IsAvailableAssembly. Failing any of these skips only this PL assembly, and
                    // the lock call below still runs.
                    IUserAccountCheck _userAccountInfo = AppCore.ApplicationService.GetInstanceOf<IUserAccountCheck >();
                    if (!string.IsNullOrEmpty(startFilePath)
                        && File.Exists(startFilePath)
                        && !_userAccountInfo.IsGuestAccount()
                        && IsAvailableAssembly(plugin.FullNamePL)) // check valid file in each plugin
                    {
                        LoadPluginAspect(plugin.FullNamePL, plugin.PluginName, aggregateCatalog);
                    }

                    // While fast launch Vital Kit, force another process complete this signal instead of SoftwareHub, which take need longer time.
                    AppCore.StateManager.LockMEFContainer(null);
                } else {
                    if (IsAvailableAssembly(plugin.FullNamePL)) {
                        LoadPluginAspect(plugin.FullNamePL, plugin.PluginName, aggregateCatalog);
                    }

                    AppCore.StateManager.LockMEFContainer(null);
                }
            }

            // Two PluginLoadXME events follow in this order: one aimed at ModuleInitializer, then
            // one with InitializedEvent set, which LiveTilesViewModel uses to re-read its tiles
            // after loading. SignalHostReady runs for both.
            CrossModuleCommunication<PluginLoadXME>.Publish(new PluginLoadXME {
                EventTarget = "ModuleInitializer",
                LoadEvent = true
            });

            CrossModuleCommunication<PluginLoadXME>.Publish(new PluginLoadXME {
                LoadEvent        = true,
                InitializedEvent = true
            });

            // AcceptEULA with -enableTask goes out only when the EULA was accepted during this
            // run's CreateShell and no DISPLAYEULA argument turned _enableVK off.
            if (_fisrstAcceptEula && _enableVK) {
                var xme = new CrossPluginCommandXME {
                    Data      = null,
                    Command   = "AcceptEULA",
                    Parameter = "-enableTask"
                };
                CrossModuleCommunication<CrossPluginCommandXME>.Publish(xme);
            }
        }

        // Method is used to load the dll if it has PELVOVAN digital signature
        protected bool IsAvailableAssembly(string pluginPath) {
            // Returns true only for an existing file whose digital signature verifies and which
            // IsSpecialDLLs does not flag. A missing file or a failed signature returns false
            // before the attribute check.
            if (!File.Exists(pluginPath)) {
                return false;
            }

            bool isValid = false;

            // Verify digital signature
            if (ExtractHelper.VerifyDigitalSignature(pluginPath)) {
                // Kiem tra thuoc tinh cua DLL
                if (!ExtractHelper.IsSpecialDLLs(pluginPath)) {
                    isValid = true;
                }
            } else {
                return false;
            }

            return isValid;
        }

        /// <summary>
        /// Acts only while CreateShell shows the EULA dialog. It marks the arguments as changed, so
        /// CreateShell skips its DISPLAYEULA scan, adopts the new launch's parameters and brings
        /// the EULA prompt forward.
        /// </summary>
        private void ChangeParameter(CommandLineParametersXME xme) {
            if (_isDisplayEULA) {
                _isChangeParameter = true;

                // Check capability to load Vital Kit
                if ((CommandLineArguments != null) && (CommandLineArguments.Length > 0) && !_isChangeParameter) {
                    for (int i = 0; i < CommandLineArguments.Length; i++) {
                        if (CommandLineArguments[i].ToUpperInvariant().Equals("DISPLAYEULA")) {
                            _enableVK = false;
                            break;
                        }
                    }
                }

                // The whole array is replaced, not merged, so the first launch's arguments are
                // dropped.
                CommandLineArguments = xme.CommandLineParameters;

                if (_eulaPrompt != null) {
                    SetToForground();
                    // Activate is marshaled to the prompt's dispatcher because this handler runs
                    // on the publisher's thread, which need not be the prompt's.
                    _eulaPrompt.Dispatcher.Invoke(new Action(() => _eulaPrompt.Activate()), DispatcherPriority.DataBind);
                }
            }
        }

        /// <summary>
        /// Activate CYOD windows from background process
        /// </summary>
        private void SetToForground() {
            // Grants this process itself the right to set the foreground window; the Win32 result
            // is ignored.
            int currentProcessId = Process.GetCurrentProcess().Id;
            AllowSetForegroundWindow(currentProcessId);
        }

        #endregion

        #region Properties
        /// <summary>
        /// Compared directly with DriveInfo.AvailableFreeSpace, so the unit is bytes.
        /// </summary>
        private const int MINIMUM_FREE_HARDDRIVE_SPACE_MB = 52428800; // 50 MB - 52428800 bytes

        /// <summary>
        /// Holds the handle from SignalHostReady; each call replaces it.
        /// </summary>
        private static EventWaitHandle eventHandleNet;
        /// <summary>
        /// Matched in the constructor as a substring of each lowercased argument.
        /// </summary>
        private const string VCM_LANUCH_VCD_ARG = "launchvcd://";                   //1.0.0.3410 - check if VCD lauched from VCM
        /// <summary>
        /// Cleared when a DISPLAYEULA argument is found; gates the AcceptEULA command after plugin
        /// loading.
        /// </summary>
        private bool _enableVK = true;
        /// <summary>
        /// Set by the constructor; when true, CreateShell never shows the intro window.
        /// </summary>
        private bool isFromVCM;
        /// <summary>
        /// Set only when the EULA prompt returns Accepted during this run.
        /// </summary>
        private bool _fisrstAcceptEula;
        /// <summary>
        /// Kept so that ChangeParameter can activate the prompt while it is open.
        /// </summary>
        private SEULAPrompt _eulaPrompt;
        /// <summary>
        /// True only while the EULA dialog is shown; ChangeParameter does nothing at other times.
        /// </summary>
        private bool _isDisplayEULA;
        /// <summary>
        /// Set by ChangeParameter; stops CreateShell from rewriting the replaced arguments.
        /// </summary>
        private bool _isChangeParameter;

        #endregion
    }
}
