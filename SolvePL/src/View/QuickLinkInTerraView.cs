/*
 * MEF-exported control, with a new instance per import, that shows quick links on a
 * troubleshooting page. Each click handler either publishes a cross-module event through
 * CrossModuleCommunication or calls the ISolve service, then logs a click metric. The launch link
 * saves the shell state and restores it when ISolve reports that it has finished.
 */
using System.Windows.Controls;
using System.ComponentModel.Composition;
using SolvePL.ViewModel;
using SolveAPI;
using MiteVel.Utilities;
using System.Windows;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;
using WelbeLio.PubSub;
using WelbeLio.Metrics;
using WelbeLio.UserAccessControl;

namespace SolvePL.View
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(QuickLinkInTerraView))]
    [Export(typeof(IQuickLinkControl))]
    public partial class QuickLinkInTerraView : UserControl, IQuickLinkControl
    {
        /// <summary>
        /// Used both as the publisher of the tune-up event and as the metric item name, so the two
        /// stay identical.
        /// </summary>
        private const string PUBLISHER_SYSTEMTUNEUP = "SystemTuneup";

        SolveViewModel _solveViewModel;
        /// <summary>
        /// The setter also makes the imported view model the DataContext, so XAML bindings target
        /// it as soon as MEF sets it.
        /// </summary>
        [Import]
        SolveViewModel _viewModel
        {
            get { return _solveViewModel; }
            set
            {
                _solveViewModel = value;
                DataContext = value;
            }
        }

        [Import]
        private ILocalizationService _localizationService;

        [Import(typeof(ISolve))]
        ISolve _ISolveBL;

        [Import]
        private WelbeLio.BaseClasses.INavigationManager _navigationManager;

        [Import]
        private UserAccessControl _userAccessControl;

        /// <summary>
        /// MEF fills field imports only after the constructor returns, so here each dependency
        /// comes from the AppCore service locator; a later import may overwrite it. _viewModel has
        /// no such fallback.
        /// </summary>
        public QuickLinkInTerraView()
        {
            InitializeComponent();
            if (_localizationService == null)
                _localizationService = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<WelbeLio.Localization.ILocalizationService>();
            if (_ISolveBL == null)
                _ISolveBL = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<ISolve>();
            if (_navigationManager == null)
                _navigationManager = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<WelbeLio.BaseClasses.INavigationManager>();
            if (_userAccessControl == null)
                _userAccessControl = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<UserAccessControl>();
        }

        public void InitWindow()
        {
        }

        /// <summary>
        /// Needs _viewModel to have been imported first; otherwise this throws
        /// NullReferenceException.
        /// </summary>
        public void SetTroubleShooterLink()
        {
            _viewModel.IsTerraPage = true;
        }

        private void Quicklink1_Click(object sender, RoutedEventArgs e)
        {
            WelbeLio.App
                .CrossModuleCommunication<StatusCheckXME>.Publish(new StatusCheckXME
                {
                    EventTarget = "-manualcheck"
                });

            MetricsController.LogItem("Troubleshooter", "QuickLinks", "StatusCheck", "Click");
        }

        private void Quicklink2_Click(object sender, RoutedEventArgs e)
        {

            WelbeLio.App
                .CrossModuleCommunication<NavigateToDiagnosticXME>.Publish(new NavigateToDiagnosticXME
                {
                    EventTarget = "-navigatediagnostic"
                });

            MetricsController.LogItem("Troubleshooter", "QuickLinks", "Diagnostic", "Click");
        }

        private void Quicklink3_Click(object sender, RoutedEventArgs e)
        {
            // When UAC is reported as disabled, the user sees a localized notice and no tune-up
            // event or metric is sent.
            if (_userAccessControl.IsUACDisabled())
            {
                string contentMsg = _localizationService.GetLocalizedResource<string>(null, "NoticeForUACSetting");
                string captionMsg = _localizationService.GetLocalizedResource<string>(null, "02.00_Logo_A");
                MessageBox.Show(contentMsg, captionMsg);
            }
            else
            {
                WelbeLio.App
                    .CrossModuleCommunication<SystemTuneupXME>.Publish(new SystemTuneupXME
                    {
                        EventTarget = "oneclickcare",
                        EventPublisher = PUBLISHER_SYSTEMTUNEUP
                    });
                MetricsController.LogItem("Troubleshooter", "QuickLinks", PUBLISHER_SYSTEMTUNEUP, "Click");
            }


        }

        /// <summary>
        /// Subscribes before launching so the finish notification cannot be missed, then saves the
        /// plugin state before resizing the shell to Height9, so the finish handler can restore it.
        /// </summary>
        private void Quicklink5_Click(object sender, RoutedEventArgs e)
        {
            _ISolveBL.VCCFinishEvent += _ISolveBL_VCCFinishEvent;
            _ISolveBL.LaunchVCC();
            _navigationManager.SaveCurrentPluginState();
            _navigationManager.SetContentPanelSize(ShellState.Height9);
            MetricsController.LogItem("Troubleshooter", "QuickLinks", "PELVOVANControlCenter", "Click");
        }

        /// <summary>
        /// Restores the saved plugin state through the UI dispatcher at DataBind priority, so it
        /// runs on the UI thread whatever thread raises the event. It then unsubscribes itself, so
        /// each click leaves no handler behind once the finish event has fired.
        /// </summary>
        private void _ISolveBL_VCCFinishEvent()
        {
            System.Action uiUpdateMethod = delegate
            {
                _navigationManager.RestorePluginState();
            };

            WelbeLio.App.AppCore.UIDispatcher.Invoke(uiUpdateMethod, System.Windows.Threading.DispatcherPriority.DataBind);
            _ISolveBL.VCCFinishEvent -= _ISolveBL_VCCFinishEvent;
        }

        private void Quicklink6_Click(object sender, RoutedEventArgs e)
        {
            _ISolveBL.LaunchSupport();

            MetricsController.LogItem("Troubleshooter", "QuickLinks", "On-LineSupport", "Click");
        }

        private void Quicklink7_Click(object sender, RoutedEventArgs e)
        {
            // Publishes a one-element argument array as a command-line parameters event instead of
            // starting a process.
            string[] commandLineParams = new string[] { "-VAIOMANUAL" };
            var eventPayLoad = new CommandLineParametersXME { CommandLineParameters = commandLineParams };
            WelbeLio.App
                .CrossModuleCommunication<CommandLineParametersXME>.Publish(eventPayLoad);
            MetricsController.LogItem("Troubleshooter", "QuickLinks", "PELVOVANManual", "Click");
        }

        private void Quicklink8_Click(object sender, RoutedEventArgs e)
        {
            // Same mechanism as Quicklink7 with a different switch.
            string[] commandLineParams = new string[] { "-troubleshooter" };
            var eventPayLoad = new CommandLineParametersXME { CommandLineParameters = commandLineParams };
            WelbeLio.App
                .CrossModuleCommunication<CommandLineParametersXME>.Publish(eventPayLoad);
            MetricsController.LogItem("Troubleshooter", "QuickLinks", "TroubleShooter", "Click");
        }
    }
}
