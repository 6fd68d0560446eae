/*
 * Registers handlers that react to cross-module messages: command-line flags open the recovery
 * page and run its CRM or read commands, a refresh flag redraws the recovery view, a navigation
 * request opens the diagnostics page, and a hardware test request starts a short or long disk
 * test. Initialize must run for any of this to happen, since it makes the four subscriptions.
 * Pages and view models are resolved through AppCore.ApplicationService on each message rather
 * than held in fields.
 */
using System.ComponentModel.Composition;
using WelbeLio.Plugins;
using WelbeLio.App;
using AdvancedToolsPL.View;
using AdvancedToolsPL.ViewModel;
using WelbeLio.PubSub;
using WelbeLio.HighPrivilegeCommonFunc;

namespace AdvancedToolsPL
{
    /// <summary>
    /// Shared creation means every importer of IModuleInit from this container gets the same
    /// instance and therefore the same handlers.
    /// </summary>
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    [Export(typeof(IModuleInit))]
    class AdvancedToolsPlugin : IModuleInit
    {
        #region private const

        /// <summary>
        /// commadline parameter const
        /// </summary>
        private const string CRM_COMMAND_PARAM = "-create_disc";
        private const string VCM_LAUNCH_CRM_PARAM = "launchvcd://-create_disc/";
        private const string HARDWARE_DIAGNOSTICS_EVENT_TARGET = "hardwarediagnostics";
        private const string HARDWARE_DIAGNOSTICS_REFRESH_EVENT_TARGET = "diagnostics";
        /// <summary>
        /// READ
        /// </summary>
        private const string READ_COMMAND_PARAM = "-install_app_drv";
        private const string LAUNCH_CRM_SOLUTION = "-launch_crm_solution";
        private const string COMMAND_PARAM_INSTALL_APP_DRV = "-install_app_driver";

        /// <summary>
        /// The optional parameter to change existing scan to Legacy read
        /// </summary>
        private const string OPT_USE_LEGACY_READ = "UseLegacyRead";
        #endregion

        #region Private members
        private bool _crmLaunched = false;
        private bool _readLaunched = false;
        private bool _isInitialized;
        #endregion

        #region Public methods
        public void Initialize()
        {
            // The flag is set before subscribing, so it reads true even if a Subscribe call
            // throws.
            IsInitialized = true;
            // Two handlers take the same command-line message: ParseCommandLine blanks the flags
            // it consumes in the shared array, and RefreshDisplay scans that array for the
            // VCRchange entry.
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(ParseCommandLine, DispatchThread.Calling_Thread);
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(RefreshDisplay, DispatchThread.Calling_Thread);
            CrossModuleCommunication<DalvetiaTestXME>.Subscribe(StartDalvetiaTest, DispatchThread.Calling_Thread);
            CrossModuleCommunication<NavigateToDiagnosticXME>.Subscribe(NavigateToDiagnostic, DispatchThread.Calling_Thread);
        }

        /// <summary>
        /// in order to configure Localization resource
        /// </summary>
        public void ConfigureLocalization()
        {
        }

        public bool IsInitialized
        {
            get { return _isInitialized; }
            set { _isInitialized = value; }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Matches each argument against the known flags ignoring case. For example, "-Create_Disc"
        /// lowers to "-create_disc", which opens the recovery page and then launches CRM. Unknown
        /// arguments are left untouched, and several flags in one array each trigger their action,
        /// in array order.
        /// </summary>
        private void ParseCommandLine(CommandLineParametersXME xme)
        {
            for (int i = 0; i < xme.CommandLineParameters.Length; i++)
            {
                string current = xme.CommandLineParameters[i];
                string lowerString = current.ToLowerInvariant();

                switch (lowerString)
                {
                    case CRM_COMMAND_PARAM:
                        // Blanking the entry marks it as consumed, so anything that reads this
                        // message's array afterwards no longer sees the flag.
                        xme.CommandLineParameters[i] = string.Empty;
                        ShowRecoveryPageWithCRMLaunch();
                        break;
                    // Both the URI form and -launch_crm_solution launch CRM without navigating to
                    // the recovery page.
                    case VCM_LAUNCH_CRM_PARAM:
                    case LAUNCH_CRM_SOLUTION:
                        xme.CommandLineParameters[i] = string.Empty;
                        NotShowRecoveryPageWithCRMLaunch();
                        break;
                    case READ_COMMAND_PARAM:
                        xme.CommandLineParameters[i] = string.Empty;
                        ShowRecoveryPageWithREADLaunch();
                        break;
                    // -install_app_driver runs the read-once command without navigation, while
                    // -install_app_drv above opens the page and runs the full read command.
                    case COMMAND_PARAM_INSTALL_APP_DRV:
                        xme.CommandLineParameters[i] = string.Empty;
                        NotShowRecoveryPageWithREADLaunch();
                        break;
                    default:
                        break;
                }
            }
        }

        private void ShowRecoveryPageWithCRMLaunch()
        {
            ShowPage<RecoveryView>();
            AppCore.ApplicationService.GetInstanceOf<RecoveryViewModel>().LaunchCrmCommand.Execute(null);
        }
        private void NotShowRecoveryPageWithCRMLaunch()
        {
            AppCore.ApplicationService.GetInstanceOf<RecoveryViewModel>().LaunchCrmCommand.Execute(null);
        }

        private void ShowRecoveryPageWithREADLaunch()
        {
            ShowPage<RecoveryView>();
            AppCore.ApplicationService.GetInstanceOf<RecoveryViewModel>().LaunchReadCommand.Execute(null);
        }
        
        private void NotShowRecoveryPageWithREADLaunch()
        {
            AppCore.ApplicationService.GetInstanceOf<RecoveryViewModel>().LaunchReadOnceCommand.Execute(null);
        }

        private void RefreshDisplay(CommandLineParametersXME xme)
        {
            foreach (var item in xme.CommandLineParameters)
            {
                // Matching here is exact and case-sensitive, unlike ParseCommandLine, so
                // "vcrchange" is ignored.
                switch (item)
                {
                    case "VCRchange":
                        {
                            var view = AppCore.ApplicationService.GetInstanceOf<RecoveryView>();
                            if (null != view)
                            {
                                view.Refresh();
                            }
                            break;
                        }
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Resolves the page plugin of type T from the application service and asks it to navigate
        /// to itself; T must implement IPlugin.
        /// </summary>
        public static void ShowPage<T>() where T : IPlugin
        {
            AppCore.ApplicationService.GetInstanceOf<T>().NavigateToView();
        }

        private void NavigateToDiagnostic(NavigateToDiagnosticXME xme)
        {
            // The target is lowered first, so "-NavigateDiagnostic" also opens the diagnostics
            // page; any other target does nothing.
            switch (xme.EventTarget.ToLowerInvariant())
            {
                //navigate to diagnostic page
                case "-navigatediagnostic":
                    ShowPage<DiagnosticsView>();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Acts only when the host process is MiteVel and the event target is hardwarediagnostics,
        /// ignoring case.
        /// </summary>
        private void StartDalvetiaTest(object o)
        {
            if (AppCore.HostProcess == VCHostProcess.MiteVel)
            {
                DalvetiaTestXME xme = o as DalvetiaTestXME;
                //struct Short or Long Test
                if (xme.EventTarget.ToLowerInvariant() == HARDWARE_DIAGNOSTICS_EVENT_TARGET)
                {
                    // ShortTest chooses between the short and long disk test; nothing runs if the
                    // service returns no DiagnosticsViewModel instance.
                    var context = AppCore.ApplicationService.GetInstanceOf<DiagnosticsViewModel>();
                    if (null != context)
                        context.RunHddTest(xme.ShortTest);
                }
            }
        }
        #endregion
    }
}
