/*
 * Wires this plugin into the host's cross-module messaging. Initialize subscribes one handler per
 * message type, and each report, tune-up, undo and status handler acts only in the main host
 * process, filters on the lowered EventTarget, and forwards the message to the OCCViewModel
 * resolved from the application service. Command-line messages reach two subscribers: ShowPage
 * navigates to the performance, system settings or security view, and RunSystemTuneup starts a
 * tune-up directly, blanking its switch so that a repeated delivery does nothing.
 */
namespace OneClickCarePL
{
    using System;
    using System.ComponentModel.Composition;
    using WelbeLio.App;
    using WelbeLio.Plugins;
    using WelbeLio.PubSub;
    using OneClickCarePL.ViewModel;

    /// <summary>
    /// MEF exports the class as an IModuleInit, and the Shared policy gives all importers in a
    /// container the same instance.
    /// </summary>
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class OneClickCareModuleInit : IModuleInit
    {
        /// <summary>
        /// Every target and switch below is compared with lowered incoming text, so each must stay
        /// lower case; e.g. an EventTarget of "OneClickCare" matches.
        /// </summary>
        private const string OCC_EVENT_TARGET = "oneclickcare";
        /// <summary>
        /// Used as the EventPublisher on the tune-up message built for the -systemtuneup switch.
        /// </summary>
        private const string OCC_EVENT_PUBLISH = "SystemTuneup";
        private const string COMMAND_PARAM_PERFORMANCE = "-performance";
        private const string COMMAND_PARAM_SYSTEM_SETTINGS = "-systemsettings";
        private const string COMMAND_PARAM_SECURITY = "-security";
        private const string OCC_REFRESH_REPORT_TARGET = "refreshreport";
        /// <summary>
        /// Matched against StatusCheckXME.EventTarget, not against command-line switches, despite
        /// its leading dash.
        /// </summary>
        private const string PARAM_OCC_MANUALCHECK = "-manualcheck";
		private const string PARAM_SYSTEMTUNEUP_CHECK = "-systemtuneup";
		
		public void Initialize()
        {
            IsInitialized = true;
            CrossModuleCommunication<ViewReportXME>.Subscribe(ViewReport, DispatchThread.initializing);
            CrossModuleCommunication<ExportReportXME>.Subscribe(ExportHtmlReport, DispatchThread.initializing);
            CrossModuleCommunication<DeleteReportXME>.Subscribe(DeleteReport, DispatchThread.initializing);
            CrossModuleCommunication<RefreshReportXME>.Subscribe(RefreshReport, DispatchThread.initializing);
            CrossModuleCommunication<SystemTuneupXME>.Subscribe(BeginSystemTuneup, DispatchThread.initializing);
            CrossModuleCommunication<UndoCleaningXME>.Subscribe(UndoCleaning, DispatchThread.initializing);
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(ShowPage, DispatchThread.initializing);
			// A second subscriber to the same message type, so every command-line message is seen
			// by both ShowPage and RunSystemTuneup.
			CrossModuleCommunication<CommandLineParametersXME>.Subscribe(RunSystemTuneup, DispatchThread.initializing);
            CrossModuleCommunication<StatusCheckXME>.Subscribe(StatusCheck, DispatchThread.initializing);
        }

        /// <summary>
        /// Does nothing; localized text is fetched on demand through the localization service, as
        /// in the fix-issue converter.
        /// </summary>
        public void ConfigureLocalization()
        {
        }

        public bool IsInitialized { get; set; }

        public void UndoCleaning(object o)
        {
            // These handlers act only when the host process is VCHostProcess.MainThread; in any
            // other host process the message is ignored.
            if (AppCore.HostProcess == VCHostProcess.MainThread)
            {
                UndoCleaningXME undoCleaningXME = o as UndoCleaningXME;
                // Only undo requests addressed to this plugin are handled; the rest are left to
                // their own subscribers.
                if (undoCleaningXME.EventTarget.ToLowerInvariant() == OCC_EVENT_TARGET)
                {
                    OCCViewModel occvm = AppCore.ApplicationService.GetInstanceOf<OCCViewModel>();
                    occvm.UndoCleaning(o as UndoCleaningXME);
                }
            }
        }

        public void StatusCheck(object o)
        {
            if (AppCore.HostProcess == VCHostProcess.MainThread)
            {
                StatusCheckXME statusCheckXME = o as StatusCheckXME;
                // A status check starts only when the target is "-manualcheck"; the view model's
                // StatusCheck takes no message argument.
                if (statusCheckXME.EventTarget.ToLowerInvariant() == PARAM_OCC_MANUALCHECK)
                {
                    OCCViewModel occvm = AppCore.ApplicationService.GetInstanceOf<OCCViewModel>();
                    occvm.StatusCheck();
                }
            }
        }

        public void ExportHtmlReport(object o)
        {
            if (AppCore.HostProcess == VCHostProcess.MainThread)
            {
                ExportReportXME exportReportXME = o as ExportReportXME;
                if (exportReportXME.EventTarget.ToLowerInvariant() == OCC_EVENT_TARGET)
                {
                    OCCViewModel occvm = AppCore.ApplicationService.GetInstanceOf<OCCViewModel>();
                    occvm.ExportHtmlReport(o as ExportReportXME);
                }
            }
        }

        public void DeleteReport(object o)
        {
            if (AppCore.HostProcess == VCHostProcess.MainThread)
            {
                DeleteReportXME deleteReportXME = o as DeleteReportXME;
                if (deleteReportXME.EventTarget.ToLowerInvariant() == OCC_EVENT_TARGET)
                {
                    OCCViewModel occvm = AppCore.ApplicationService.GetInstanceOf<OCCViewModel>();
                    occvm.DeleteReport(o as DeleteReportXME);
                }
            }
        }
        public void ViewReport(object o)
        {
            if (AppCore.HostProcess == VCHostProcess.MainThread)
            {
                ViewReportXME viewReportXME = o as ViewReportXME;
                if (viewReportXME.EventTarget.ToLowerInvariant() == OCC_EVENT_TARGET)
                {
                    OCCViewModel occvm = AppCore.ApplicationService.GetInstanceOf<OCCViewModel>();
                    occvm.ViewReport(o as ViewReportXME);
                }
            }
        }
        public void RefreshReport(object o)
        {
            if (AppCore.HostProcess == VCHostProcess.MainThread)
            {
                RefreshReportXME refreshReportXME = o as RefreshReportXME;
                // Uses its own target, "refreshreport", and refreshes battery health instead of
                // passing the message on.
                if (refreshReportXME.EventTarget.ToLowerInvariant() == OCC_REFRESH_REPORT_TARGET)
                {
                    OCCViewModel occvm = AppCore.ApplicationService.GetInstanceOf<OCCViewModel>();
                    occvm.RefreshBattHealth();
                }
            }
        }

        public void BeginSystemTuneup(object o)
        {
            if (AppCore.HostProcess == VCHostProcess.MainThread)
            {
                SystemTuneupXME systemTuneupXME = o as SystemTuneupXME;
                if (systemTuneupXME.EventTarget.ToLowerInvariant() == OCC_EVENT_TARGET)
                {
                    OCCViewModel occvm = AppCore.ApplicationService.GetInstanceOf<OCCViewModel>();
                    occvm.BeginSystemTuneup(o as SystemTuneupXME);
                }
            }
        }

        /// <summary>
        /// Each recognised switch, matched case-insensitively, navigates to its view in argument
        /// order; unrecognised switches are skipped, and a blanked -systemtuneup entry never
        /// matches.
        /// </summary>
        private static void ShowPage(CommandLineParametersXME commandLineParametersXME)
        {
            foreach (string commandLineParameter in commandLineParametersXME.CommandLineParameters)
            {
                switch(commandLineParameter.ToLowerInvariant())
                {
                    case COMMAND_PARAM_PERFORMANCE:
                        ShowPage<OneClickCarePL.View.PerformanceView>();
                        break;
                    case COMMAND_PARAM_SYSTEM_SETTINGS:
                        ShowPage<OneClickCarePL.View.SystemView>();
                        break;
                    case COMMAND_PARAM_SECURITY:
                        ShowPage<OneClickCarePL.View.SecurityView>();
                        break;
                }
            }
        }

		/// <summary>
		/// Walks by index so it can overwrite the matching entry in the message's own array.
		/// </summary>
		private void RunSystemTuneup(CommandLineParametersXME commandLineParametersXME)
		{
            for (int idx = 0; idx < commandLineParametersXME.CommandLineParameters.Length; ++idx)
			{
				var param = commandLineParametersXME.CommandLineParameters[idx];
				switch(param.ToLowerInvariant())
				{
					case PARAM_SYSTEMTUNEUP_CHECK:
						// The main-process check sits inside the case, so in other processes the
						// switch is left in place.
						if (AppCore.HostProcess == VCHostProcess.MainThread)
						{
							var vm = AppCore.ApplicationService.GetInstanceOf<OCCViewModel>();
							// If the view model cannot be resolved the switch is not blanked, so a
							// later delivery of the same message can try again.
							if (vm != null)
							{
								// Cache the result. If we are seeing these args. remove them. This should only be done once.
								commandLineParametersXME.CommandLineParameters[idx] = string.Empty;
								// Re-run.
								var systemTuneupXME = new SystemTuneupXME();
								// The message gets the target and publisher that the tune-up
								// handler filters on, but it is handed straight to the view model
								// rather than published, so BeginSystemTuneup's filter does not
								// run.
								systemTuneupXME.EventTarget = OCC_EVENT_TARGET;
								systemTuneupXME.EventPublisher = OCC_EVENT_PUBLISH;
								vm.BeginSystemTuneup(systemTuneupXME);
							}
						}
						break;
				}
			}
		}
						
		/// <summary>
		/// Resolves the view type from the application service and asks it to navigate to itself; T
		/// must be registered there as an IPlugin.
		/// </summary>
		public static void ShowPage<T>() where T : IPlugin
        {
            IPlugin plugin = AppCore.ApplicationService.GetInstanceOf<T>();
            plugin.NavigateToView();
        }
    }
}
