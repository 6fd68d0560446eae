using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using SolvePL.ViewModel;
using WelbeLio;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;
using SolveAPI;
using WelbeLio.PubSub;
using WelbeLio.Metrics;

namespace SolvePL.View
{
    /// <summary>
    /// Interaction logic for QuickLinkView.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(QuickLinkView))]
    public partial class QuickLinkView : UserControl
    {
        /// <summary>
        /// Holds the imported view model; the property below keeps this field and DataContext in
        /// step.
        /// </summary>
        private SolveViewModel _solveViewModel;
        private const string PUBLISHER_SYSTEMTUNEUP = "SystemTuneup";

        [Import]
        private WelbeLio.Localization.ILocalizationService _localizationService;

        [Import(typeof(ISolve))]
        private ISolve _ISolveBL;

        [Import]
        private INavigationManager _navigationManager;

        [Import]
        private WelbeLio.UserAccessControl.UserAccessControl _userAccessControl;

        /// <summary>
        /// Setting this through MEF also makes the view model the binding source of the whole
        /// control.
        /// </summary>
        [Import]
        SolveViewModel _viewModel
        {
            get
            {
                return _solveViewModel;
            }
            set
            {
                _solveViewModel = value;
                DataContext = value;   
            }
        }

        /// <summary>
        /// Fields marked Import are filled only after the constructor returns, so here they are
        /// still null and each service is taken from the application service instead; a later
        /// import overwrites these values.
        /// </summary>
        public QuickLinkView()
        {
            // Required to initialize variables
            InitializeComponent();

            if (_localizationService == null)
            {
                _localizationService = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<WelbeLio.Localization.ILocalizationService>();
            }

            if (_ISolveBL == null)
            {
                _ISolveBL = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<ISolve>();
            }

            if (_navigationManager == null)
            {
                _navigationManager = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<INavigationManager>();
            }

            if (_userAccessControl == null)
            {
                _userAccessControl = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<WelbeLio.UserAccessControl.UserAccessControl>();
            }
        }

        /// <summary>
        /// This method is obsolete and not used anymore.
        /// </summary>
        public void InitWindow()
        {
        }

        /// <summary>
        /// This method is obsolete and not used anymore.
        /// </summary>
        public void SetTroubleShooterLink()
        {
        }

        /// <summary>
        /// Publishes a status check request with the manual-check target, then logs the click.
        /// </summary>
        private void Quicklink1_Click(object sender, RoutedEventArgs e)
        {
            // Publish a request to launch the StatusCheck tool
            WelbeLio.App.CrossModuleCommunication<StatusCheckXME>.Publish(
                new StatusCheckXME { EventTarget = "-manualcheck" });

            // XDLCK Event Log
            MetricsController.LogItem("Troubleshooter", "QuickLinks", "StatusCheck", "Click");
        }

        private void Quicklink2_Click(object sender, RoutedEventArgs e)
        {
            // Publish a request to navigate to the diagnostic page
            WelbeLio.App.CrossModuleCommunication<NavigateToDiagnosticXME>.Publish(
                new NavigateToDiagnosticXME { EventTarget = "-navigatediagnostic" });

            // XDLCK Event Log
            MetricsController.LogItem("Troubleshooter", "QuickLinks", "Diagnostic", "Click");
        }

        /// <summary>
        /// A disabled UAC setting stops the tune-up before anything is published, so no click
        /// metric is logged in that case.
        /// </summary>
        private void Quicklink3_Click(object sender, RoutedEventArgs e)
        {
            // Check to see if UAC is disabled.  If it is, inform the user and quit
            if (_userAccessControl.IsUACDisabled())
            {
                // The null section asks for a resource key that is not tied to this plugin's
                // section.
                string txt = _localizationService.GetLocalizedResource<string>(null,"NoticeForUACSetting");
                string cap = _localizationService.GetLocalizedResource<string>(null,"02.00_Logo_A");
                System.Windows.MessageBox.Show(txt, cap);
                return;
            }

            // Publish a request to launch the system tune-up
            WelbeLio.App.CrossModuleCommunication<SystemTuneupXME>.Publish(
                new SystemTuneupXME { EventTarget = "oneclickcare", EventPublisher = PUBLISHER_SYSTEMTUNEUP });

            // XDLCK Event Log
            MetricsController.LogItem("Troubleshooter", "QuickLinks", PUBLISHER_SYSTEMTUNEUP, "Click");
        }

        /// <summary>
        /// The VCC finish handler is attached before the launch so a finish raised during the
        /// launch is not missed. The current plugin state is saved before the shell is minimized,
        /// so the handler can restore it later.
        /// </summary>
        private void Quicklink5_Click(object sender, RoutedEventArgs e)
        {
            // BL is not thread safe.  The app should be hidden before the call
            // NOTE: The app should also be hidden for VEC before the thread
            _ISolveBL.VCCFinishEvent += _ISolveBL_VCCFinishEvent;
            // Each click adds the handler again; it is removed only once per finish event.
            _ISolveBL.LaunchVCC();
            _navigationManager.SaveCurrentPluginState();
            _navigationManager.SetContentPanelSize(WelbeLio.BaseClasses.ShellState.Minimized);

            // XDLCK Event Log
            MetricsController.LogItem("Troubleshooter", "QuickLinks", "VAIOControlCenter", "Click");
        }

        /// <summary>
        /// Raised by the business layer when VCC finishes, which may be off the UI thread.
        /// </summary>
        private void _ISolveBL_VCCFinishEvent()
        {
            // Needs to be called on the UI thread using the dispatcher
            Action a = () => this._navigationManager.RestorePluginState();
            // Invoke blocks until the restore has run on the UI thread, so the handler is detached
            // only after the restore.
            WelbeLio.App.AppCore.UIDispatcher.Invoke(a, System.Windows.Threading.DispatcherPriority.DataBind);  

            // Unregister, its not needed anymore
            _ISolveBL.VCCFinishEvent -= _ISolveBL_VCCFinishEvent;
        }

        /// <summary>
        /// Launches support directly through the business layer; nothing is published and no state
        /// is saved.
        /// </summary>
        private void Quicklink6_Click(object sender, RoutedEventArgs e)
        {
            _ISolveBL.LaunchSupport();

            // XDLCK Event Log
            MetricsController.LogItem("Troubleshooter", "QuickLinks", "On-LineSupport", "Click");
        }

        /// <summary>
        /// Sent as command line parameters so any subscriber that parses them can react, not only
        /// this plugin.
        /// </summary>
        private void Quicklink7_Click(object sender, RoutedEventArgs e)
        {
            // Publish a request to launch the VAIO Manual
            CommandLineParametersXME xme = new CommandLineParametersXME 
            { CommandLineParameters = new string[] { "-VAIOMANUAL" } };
            WelbeLio.App.CrossModuleCommunication<CommandLineParametersXME>.Publish(xme);

            // XDLCK Event Log
            MetricsController.LogItem("Troubleshooter", "QuickLinks", "VAIOManual", "Click");
        }

        /// <summary>
        /// The plugin loader's ParseCommandLine matches this argument and shows SolveView.
        /// </summary>
        private void Quicklink8_Click(object sender, RoutedEventArgs e)
        {
            // Publish a request to launch the Troubleshooter if not already launched
            CommandLineParametersXME xme = new CommandLineParametersXME 
            { CommandLineParameters = new string[] { "-troubleshooter" } };
            WelbeLio.App.CrossModuleCommunication<CommandLineParametersXME>.Publish(xme);

            // XDLCK Event Log
            MetricsController.LogItem("Troubleshooter", "QuickLinks", "TroubleShooter", "Click");
        }
    }
}
