/*
 * A hub tile for premium tools whose behaviour depends on a licence status held in the shared
 * _talneniaCommon object. A click refreshes the licence and may show a warning toast, then
 * navigates directly if the licence allows running. Otherwise it offers an upsell dialog and, if
 * internet is available, opens the upsell or maintenance page, refreshes the licence again and
 * navigates once it is Licensed. The tile text is switched between two resource ids by Initialize
 * and by licence-change messages received through MonitorDescription.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using MiteVel.Utilities.VCUtilities;
using WelbeLio;
using WelbeLio.APIs;
using WelbeLio.App;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;
using WelbeLio.Plugins;
using PELVOVANIntegrations.Tools;
using WelbeLio.PubSub;
using WelbeLio.Metrics;
using WinForms = System.Windows.Forms;
using CommonDialogs = Microsoft.WindowsAPICodePack.Dialogs;
using UpdateCheckAPI;
using System.Diagnostics;
using System.Windows.Interop;
using System.Windows.Threading;

namespace AdvancedToolsPL.View.Hub
{
    [HubItemExport(
       SecurityKey = "ADVANCED_TOOLS",
       HubItemTitleId = "8.H_HubAreaTitle_5a",
       HubItemTextId = "8.H_HubAreaText_5b",
       GroupName = "AdvancedTools",
        Order = 10),
    PartCreationPolicy(CreationPolicy.Shared)]

    public partial class HubItemPremiumTools : UserControl, IHubItem
    {
        #region Member Variables

        /// <summary>
        /// This is shared licence state. ShowLicenseWarnings writes TalneniaStatus here, and the
        /// upsell call in NavigateToContent reads it back.
        /// </summary>
        private readonly ITalneniaCommon _talneniaCommon;

        [Import]
        private ILocalizationService _localization;

        /// <summary>
        /// Holds an ILaunchBrowser. It receives a parent window handle and must approve the
        /// connection before the upsell page is opened.
        /// </summary>
        [Import]
        private ILaunchBrowser _internetConnectionStatus;

        /// <summary>
        /// If this is null when a toast is needed, it is resolved from AppCore.ApplicationService
        /// first.
        /// </summary>
        [Import]
        private INotification _notification;

        [Import("PremiumToolsView", AllowRecomposition = true)]
        private Lazy<IPlugin, IPluginMetadata> _premiumToolsView;

        #endregion

        #region Constructor

        [ImportingConstructor]
        public HubItemPremiumTools(ITalneniaCommon talneniaCommon)
        {
            InitializeComponent();
            _talneniaCommon = talneniaCommon;

            // Delivery on the UI thread lets MonitorDescription raise TextChange and update the
            // tile without extra dispatching.
            CrossModuleCommunication<TalneniaLicenseStatusChange>.Subscribe(MonitorDescription, DispatchThread.UIThread);
        }

        #endregion

        #region IHubItem Implementation

        // This class can provide a colorful version of itself for the hub
        // if no colorful version is available then normal will be used.
        public UIElement GetHubItemVisual()
        {
            // On Windows 10 or later no visual is offered. On older systems the control itself is
            // returned.
            if (VCCommonFunc.Instance.IsWin10orLaterSystem())
            {
                return null;
            }

            return this;
        }


        // Hubitem navigates to content
        public void NavigateToContent()
        {
            // The order matters: warnings run first and store the refreshed status in
            // TalneniaStatus, which the upsell call below passes on.
            MetricsController.LogItem("Tools", "PremiumTools", "Click", null);

            if (_talneniaCommon != null)
            {
                ShowLicenseWarnings();
            }

            if (_talneniaCommon.UACAccepted)
            {
                // A runnable licence leads straight to the view. Any other state falls through to
                // the upsell prompt.
                if (_talneniaCommon != null && (_talneniaCommon.CanTalneniaRun))
                {
                    _premiumToolsView.Value.NavigateToView();
                }
                else
                {
                    string strUpsell = _localization.GetLocalizedResource<string>("", "08.32_Message_1");
                    // This blocks until the user answers. Closing or cancelling the dialog does
                    // not count as Yes, so nothing further happens.
                    CommonDialogs.TaskDialogResult strResult =  this.ShowTaskDialog(strUpsell);

                    if (strResult == CommonDialogs.TaskDialogResult.Yes)
                    {
                        if (CUpdateEnvironmentCheck.IsInternetAvailable())
                        {
                            if (_talneniaCommon != null)
                            {
                                // "en" is only the fallback used when no localization service was
                                // imported.
                                string strUILanguage = "en";
                                if (_localization != null)
                                {
                                    strUILanguage = _localization.UICulture;
                                }

                                // The main window handle becomes the parent only when exactly one
                                // process with this name is found. With none or several, the
                                // handle is left as it was.
                                var ids = Process.GetProcessesByName("NorlaLia");
                                if (ids.Length == 1)
                                {
                                    Process p = ids[0];
                                    _internetConnectionStatus.ParentWindowHandel = p.MainWindowHandle;
                                }

                                if (_internetConnectionStatus.IsConnectionAllowed(true, true))
                                {
                                    // The upsell page opens only if the connection is allowed. The
                                    // metric below is logged whether or not it opened.
                                    _talneniaCommon.DisplayUpsellOrLicenseMaintenancePage(_talneniaCommon.TalneniaStatus, TalneniaLicenseSource.Undetermined, strUILanguage);
                                }

                                MetricsController.LogItem("AdvancedTools", "PremiumTools", "TALNENIAUpsell", "Click");

                                string strCommerceURL;
                                int numDaysRemaining;
                                string strExpiryDate;

                                TalneniaLicenseStatus talneniaLicenseStatus;
                                // The licence is refreshed again, with the last argument true,
                                // after the page. If the user licensed there, navigation follows;
                                // otherwise the user stays on the hub.
                                TalneniaLicenseErrorCodes status = _talneniaCommon.RefreshLicenseStatus(out talneniaLicenseStatus, out numDaysRemaining, out strCommerceURL, out strExpiryDate, true);
                                if (talneniaLicenseStatus == TalneniaLicenseStatus.Licensed)
                                {
                                    _premiumToolsView.Value.NavigateToView();
                                }
                            }
                        }
                        else
                        {
                            // Without internet the user gets the same toast text that
                            // ShowLicenseWarnings uses for an Unlicensed status.
                            if (_notification == null)
                            {
                                _notification = AppCore.ApplicationService.GetInstanceOf<INotification>();
                            }
                            string message = _localization.GetLocalizedResource<string>("", "01.5.10_LicenseStatus_9e");

                            _notification.NotifyUserAsync(false, message, "", NotificationType.Info, ToastDuration.Long, "", WelbeLio.APIs.Notification.NotifyType.None);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the licence, stores the status in TalneniaStatus and shows at most one toast.
        /// The first match wins: NoEULALicensed, then Unlicensed, then 1 to 9 days left, then
        /// Expired.
        /// </summary>
        public void ShowLicenseWarnings()
        {
            string strCommerceURL;
            int numDaysRemaining;
            string strExpiryDate;

            TalneniaLicenseStatus talneniaLicenseStatus;
            // The first refresh passes false. Only an Unlicensed result triggers a second call
            // with true.
            TalneniaLicenseErrorCodes status = _talneniaCommon.RefreshLicenseStatus(out talneniaLicenseStatus, out numDaysRemaining, out strCommerceURL, out strExpiryDate, false);

            //Check if the VPIA is missing
            if (TalneniaLicenseErrorCodes.VPIANOTFOUND == status)
            {
                // Returns before TalneniaStatus is written, so the earlier stored status stays in
                // place.
                return;
            }

            if (TalneniaLicenseStatus.Unlicensed == talneniaLicenseStatus)
                 _talneniaCommon.RefreshLicenseStatus(out talneniaLicenseStatus, out numDaysRemaining, out strCommerceURL, out strExpiryDate, true);

            _talneniaCommon.TalneniaStatus = talneniaLicenseStatus;
            if (_notification == null)
                _notification = AppCore.ApplicationService.GetInstanceOf<INotification>();

            if (_notification != null)
            {
                string message = null;
                // Worked examples: a licence that is not NoEULALicensed or Unlicensed and has
                // numDaysRemaining 5 gets message 9a with 5 filled in. Expired with 0 days gets
                // 9b. Expired with 3 days matches the days branch first. Any status with 30 days
                // that matches nothing else shows no toast.
                if (_talneniaCommon.TalneniaStatus == TalneniaLicenseStatus.NoEULALicensed)
                {
                    message = _localization.GetLocalizedResource<string>("", "01.5.10_LicenseStatus_9f");
                }
                else if (_talneniaCommon.TalneniaStatus == TalneniaLicenseStatus.Unlicensed)
                {
                    message = _localization.GetLocalizedResource<string>("", "01.5.10_LicenseStatus_9e");
                }
                else if ((numDaysRemaining < 10) && (numDaysRemaining > 0))
                {
                    message = _localization.GetLocalizedResource<string>("", "01.5.10_LicenseStatus_9a");
                    // Puts the remaining day count into the localized format string.
                    message = string.Format(message, numDaysRemaining);
                }
                else if (_talneniaCommon.TalneniaStatus == TalneniaLicenseStatus.Expired)
                {
                    message = _localization.GetLocalizedResource<string>("", "01.5.10_LicenseStatus_9b");
                }

                if (message != null)
                    _notification.NotifyUserAsync(false, message, "", NotificationType.Info, ToastDuration.Long, "", WelbeLio.APIs.Notification.NotifyType.None);
            }
        }

        /// <summary>
        /// Display error message
        /// </summary>
        /// <param name="message">Message to be displayed</param>
        private CommonDialogs.TaskDialogResult ShowTaskDialog(string message)
        {
            // Cancel is the value returned if the dialog never assigns a result.
            CommonDialogs.TaskDialogResult result = CommonDialogs.TaskDialogResult.Cancel;
            Action infoMessage = () =>
            {
                var td = new CommonDialogs.TaskDialog();
                // The application's main window is the dialog's owner, so the dialog stays modal
                // to it.
                td.OwnerWindowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle;
                td.Cancelable = true;
                td.StandardButtons = CommonDialogs.TaskDialogStandardButtons.Yes | CommonDialogs.TaskDialogStandardButtons.No;
                td.InstructionText = string.Empty;
                td.Caption = "VAIO Care";
                td.Icon = CommonDialogs.TaskDialogStandardIcon.Information;
                td.Text = message;
                td.StartupLocation = CommonDialogs.TaskDialogStartupLocation.CenterScreen;
                result = td.Show();
            };

            // Dispatcher.Invoke runs synchronously on the UI thread, so the result captured by the
            // lambda is set before it is returned, even when the caller is on another thread.
            WelbeLio.App.AppCore.UIDispatcher.Invoke(infoMessage, DispatcherPriority.DataBind);
            return result;
        }


        public Lazy<IPlugin, IPluginMetadata> Plugin
        {
            get { return _premiumToolsView; }
        }

        public void Initialize()
        {
            // Only admin users with a runnable licence and no pending upsell get the alternate
            // tile text. Everyone else keeps the text id from the export attribute.
            if (VCCommonFunc.Instance.IsUserInAdminGroup())
            {
                if (_talneniaCommon != null && (_talneniaCommon.CanTalneniaRun) && (!_talneniaCommon.ShowUpsell))
                {
                    TextChange(this, new HubItemTextEventArgs("8.H_HubAreaTitle_5a", "8.H_HubAreaText_5c"));
                }
            }
        }

        public event EventHandler<HubItemTextEventArgs> TextChange;

        #endregion

        private void MonitorDescription(TalneniaLicenseStatusChange obj)
        {
            // This matches Initialize but has no admin check. Here a licence change can also
            // switch the text back to the original 5b id.
            if (_talneniaCommon != null && _talneniaCommon.CanTalneniaRun && !_talneniaCommon.ShowUpsell)
            {
                TextChange(this, new HubItemTextEventArgs("8.H_HubAreaTitle_5a", "8.H_HubAreaText_5c"));
            }
            else
            {
                TextChange(this, new HubItemTextEventArgs("8.H_HubAreaTitle_5a", "8.H_HubAreaText_5b"));
            }


        }
    }
}
