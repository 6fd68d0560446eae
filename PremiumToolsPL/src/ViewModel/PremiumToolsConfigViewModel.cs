/*
 * Lets a user view the premium tools license status and activate a license with an email and key.
 * After composition, OnImportsSatisfied loads the localized strings and then, on a background
 * task, reads the current license status into Key, Email, StatusErrorText and the status icon. The
 * Activate command runs ActivateProduct, which disables activation and hands the work to a
 * thread-pool task. That task checks connectivity, activates, refreshes the status and pushes the
 * results to bound properties through the UI dispatcher. Both background paths share the one
 * progress bar data object, showing it at their start and hiding it at their end.
 */
namespace PremiumToolsPL.ViewModel
{
    using System;
    using System.ComponentModel.Composition;
    using System.Threading.Tasks;
    using System.Windows.Input;

    using WelbeLio.APIs;
    using WelbeLio.App;
    using WelbeLio.BaseClasses;
    using WelbeLio.Localization;
    using WelbeLio.Metrics;
    using WelbeLio.ProgressBar;
    using WelbeLio.PubSub;
    using WelbeLio.StateManager;

    using PELVOVANIntegrations.Tools;

    /// <summary>
    /// Represents a view model of <see cref="PremiumToolsConfigView"/>
    /// </summary>
    [Export]
    internal class PremiumToolsConfigViewModel : BaseViewModel, IPartImportsSatisfiedNotification
    {
        #region Import
        /// <summary>
        /// The common functionality provider for licensing.
        /// </summary>
        [Import]
        private ITalneniaCommon _talneniaCommon;

        /// <summary>
        /// The view model uses a progress bar instance.
        /// </summary>
        private readonly IProgressData _progress = AppCore.ApplicationService.GetInstanceOf<IProgressData>();

        /// <summary>
        /// Gets or sets the localization service object.
        /// </summary>
        [Import]
        private ILocalizationService _localization = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();

        /// <summary>
        /// Specifies whether the activate button is enabled or disabled.
        /// </summary>
        private bool _isActivateEnabled = true;

        /// <summary>
        /// Gets or sets the internet connection status object.
        /// </summary>
        [Import]
        private ILaunchBrowser _internetConnectionStatus;
        #endregion

        #region Strings

        /// <summary>
        /// Resource group passed with each key in LoadLocalizedStrings; the startup progress
        /// description is the one text read from the "PremiumTools" group instead.
        /// </summary>
        private const string PluginName = "PremiumToolsPL";

        /// <summary>
        /// The success message is stored under a license-error resource key; SetLicenseErrorText
        /// uses it for TalneniaLicenseErrorCodes.Success.
        /// </summary>
        private const string SuccessResourceKey = "01.5.10_LicenseError_8a";
        /// <summary>
        /// Shared text for two activation codes, InvalidKeyOrRequest and MachineCountOverflow, in
        /// SetLicenseErrorText.
        /// </summary>
        private const string InvalidKeyOrRequestResourceKey = "01.5.10_LicenseError_8c";

        /// <summary>
        /// Status texts chosen by SetStatusErrorText; the WillExpireSoon text is used as a format
        /// string whose placeholder receives the days remaining, and the Expired text also stands
        /// in for WillExpireSoon when no days remain.
        /// </summary>
        private const string ExpiredResourceKey = "01.5.10_LicenseStatus_9b";
        private const string WillExpireSoonResourceKey = "01.5.10_LicenseStatus_9a";
        private const string PerpetualResourceKey = "01.5.10_LicenseStatus_9c";
        private const string InGracePeriodResourceKey = "01.5.10_LicenseStatus_9d";
        private const string ConnectToInternetResourceKey = "01.5.10_LicenseStatus_9e";
        private const string DisabledResourceKey = "01.5.10_LicenseStatus_9f";

        /// <summary>
        /// Watermark texts of the email and key inputs; IsActivateEnabled treats a value equal to
        /// one of these as not entered.
        /// </summary>
        private const string EmailAddressResourceKey = "01.5.10_EmailAddress_6a";
        private const string RegistrationKeyWaterMark = "01.5.10_LicenseKey_6b";

        /// <summary>
        /// Progress bar texts shown while ActivateProductAsync runs.
        /// </summary>
        private const string ProgressResourceKey = "01.7.06_ProcessName_2a";
        private const string TitleResourceKey = "01.7.06_Heading_1";
        private const string BrandingResourceKey = "01.7.06_LinkText_5";
        /// <summary>
        /// Shown both when the connection check in ActivateProductAsync fails and when activation
        /// returns MustBeConnectedToTheInternet.
        /// </summary>
        private const string MustConnectResourceKey = "01.5.10_LicenseError_8b";

        /// <summary>
        /// Localized copies of the keys above, filled by LoadLocalizedStrings; they stay null until
        /// OnImportsSatisfied runs.
        /// </summary>
        private string _registrationKeyWatermarkLocalized;
        private string _emailWatermarkLocalized;
        private string _progressTextLocalized;
        private string _progressBrandingLocalized;
        private string _titleLocalized;

        private string _couldNotConnectToInternetLocalized;
        private string _disabledLocalized;
        private string _expiredLocalized;
        private string _inGracePeriodLocalized;
        private string _perpetualLocalized;
        private string _willExpireSoonLocalized;

        private string _invalidKeyOrRequestLocalized;
        private string _successLocalized;
        private string _mustConnectLocalized;
        #endregion
        #region Ctor
        /// <summary>
        /// Initializes a new instance of the <see cref="PremiumToolsConfigViewModel"/> class.
        /// </summary>
        public PremiumToolsConfigViewModel()
        {
            // The can-execute predicate reads IsActivateEnabled, so the command is off while an
            // activation runs or while either input is empty or still equals its watermark.
            this.Activate = new DelegateCommand(this.ActivateProduct, o => this.IsActivateEnabled);
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the activate command.
        /// </summary>
        public ICommand Activate { get; set; }

        /// <summary>
        /// Gets a value indicating whether the status area be visible.
        /// </summary>
        public bool IsStatusAreaVisible
        {
            get
            {
                // Derived only from the two icon flags; it has no setter, so both icon setters
                // raise a change for this property as well.
                return this.IsLicenseErrorIconVisible || this.IsStatusErrorIconVisible;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the activate button is enabled.
        /// </summary>
        public bool IsActivateEnabled
        {
            get
            {
                return this._isActivateEnabled && this.Email != this._emailWatermarkLocalized
                    && this.Key != this._registrationKeyWatermarkLocalized
                    && !string.IsNullOrEmpty(this.Email) && !string.IsNullOrEmpty(this.Key);
            }

            set
            {
                // Sets only the flag part; the getter still applies the input checks, so setting
                // true does not by itself enable activation.
                this._isActivateEnabled = value;
                this.OnPropertyChanged("IsActivateEnabled");
            }
        }

        private bool _isLicenseErrorIconVisible;

        /// <summary>
        /// Gets or sets a value whether the license error icon be visible.
        /// </summary>
        public bool IsLicenseErrorIconVisible
        {
            get
            {
                return this._isLicenseErrorIconVisible;
            }

            set
            {
                this._isLicenseErrorIconVisible = value;
                this.OnPropertyChanged("IsLicenseErrorIconVisible");
                // Raised as well so the status area's visibility follows this icon.
                this.OnPropertyChanged("IsStatusAreaVisible");
            }
        }

        private bool _isStatusErrorIconVisible;

        /// <summary>
        /// Gets or sets a value whether the status error icon be visible.
        /// </summary>
        public bool IsStatusErrorIconVisible
        {
            get
            {
                return this._isStatusErrorIconVisible;
            }

            set
            {
                this._isStatusErrorIconVisible = value;
                this.OnPropertyChanged("IsStatusErrorIconVisible");
                // Same pairing as the license icon: the derived area flag depends on this icon
                // too.
                this.OnPropertyChanged("IsStatusAreaVisible");
            }
        }

        private string _statusErrorText;

        /// <summary>
        /// Gets or sets the status error text.
        /// </summary>
        public string StatusErrorText
        {
            get
            {
                return this._statusErrorText;
            }

            set
            {
                this._statusErrorText = value;
                this.OnPropertyChanged("StatusErrorText");
            }
        }

        private string _licenseErrorText;

        /// <summary>
        /// Gets or sets the license error text.
        /// </summary>
        public string LicenseErrorText
        {
            get
            {
                return this._licenseErrorText;
            }

            set
            {
                this._licenseErrorText = value;
                this.OnPropertyChanged("LicenseErrorText");
            }
        }

        private string _email;

        /// <summary>
        /// Gets or sets the Email address of the customer
        /// </summary>
        public string Email
        {
            get
            {
                return this._email;
            }

            set
            {
                this._email = value;
                this.OnPropertyChanged("Email");
            }
        }

        private string _key;

        /// <summary>
        /// Gets or sets the key of the customer.
        /// </summary>
        public string Key
        {
            get
            {
                return this._key;
            }

            set
            {
                this._key = value;
                this.OnPropertyChanged("Key");
            }
        }
        #endregion

        #region Import Satisfied
        /// <summary>
        /// Will be called when [imports satisfied].
        /// </summary>
        public void OnImportsSatisfied()
        {
            // Strings are loaded on the calling thread before the task starts, so the task's
            // status texts and the watermark checks in IsActivateEnabled have values to use.
            this.LoadLocalizedStrings();

            // The status lookup runs off the calling thread; the task is created unstarted and
            // launched at the end of this method.
            Task t = new Task(
                () =>
                {
                    // Startup shows an indeterminate bar with no cancel button and an empty title,
                    // while activation sets a localized title.
                    this._progress.EnableCancelButton = false;
                    this._progress.IsIndeterminateProgress = true;
                    this._progress.IsVisible = true;
                    this._progress.ToolBranding = this._progressBrandingLocalized;
                    this._progress.Title = string.Empty;
                    this._progress.Description = this._localization.GetLocalizedResource<string>(
                        "PremiumTools", "5.20_Text_3");
                    // RefreshStatus sets the bound properties directly from this background thread
                    // before the bar is hidden.
                    this.RefreshStatus();
                    this._progress.IsVisible = false;
                    // Requeried on the UI thread after the status load, so commands such as
                    // Activate re-evaluate their enabled state with the loaded Key and Email.
                    AppCore.UIDispatcher.Invoke(
                        System.Windows.Threading.DispatcherPriority.DataBind,
                        new Action(CommandManager.InvalidateRequerySuggested));
                });

            t.Start();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Loads localized strings used in the progress bar.
        /// </summary>
        private void LoadLocalizedStrings()
        {
            // Each lookup pairs PluginName with one key constant; none depends on another, so
            // their order has no effect.
            this._emailWatermarkLocalized = this._localization.GetLocalizedResource<string>(
                PluginName, EmailAddressResourceKey);
            this._registrationKeyWatermarkLocalized = this._localization.GetLocalizedResource<string>(
                PluginName, RegistrationKeyWaterMark);
            this._progressBrandingLocalized = this._localization.GetLocalizedResource<string>(
                PluginName, BrandingResourceKey);
            this._titleLocalized = this._localization.GetLocalizedResource<string>(PluginName, TitleResourceKey);
            this._progressTextLocalized = this._localization.GetLocalizedResource<string>(
                PluginName, ProgressResourceKey);

            this._perpetualLocalized = this._localization.GetLocalizedResource<string>(
                PluginName, PerpetualResourceKey);
            this._inGracePeriodLocalized = this._localization.GetLocalizedResource<string>(
                PluginName, InGracePeriodResourceKey);
            this._couldNotConnectToInternetLocalized = this._localization.GetLocalizedResource<string>(
                PluginName, ConnectToInternetResourceKey);
            this._disabledLocalized = this._localization.GetLocalizedResource<string>(
                PluginName, DisabledResourceKey);
            this._willExpireSoonLocalized = this._localization.GetLocalizedResource<string>(
                PluginName, WillExpireSoonResourceKey);

            this._successLocalized = this._localization.GetLocalizedResource<string>(
                PluginName, SuccessResourceKey);
            this._expiredLocalized = this._localization.GetLocalizedResource<string>(
                PluginName, ExpiredResourceKey);
            this._invalidKeyOrRequestLocalized = this._localization.GetLocalizedResource<string>(
                PluginName, InvalidKeyOrRequestResourceKey);
            this._mustConnectLocalized = this._localization.GetLocalizedResource<string>(
                PluginName, MustConnectResourceKey);
        }

        /// <summary>
        /// Refreshs license status.
        /// </summary>
        private void RefreshStatus()
        {
            string key;
            string email;
            int daysRemaning;
            TalneniaLicenseStatus status;
            // One call fills the status, the days remaining and the stored email and key.
            this._talneniaCommon.RefreshLicenseStatus(out status, out daysRemaning, out email, out key, true);
            // Stored credentials replace the inputs only when both are present, so a partial
            // result leaves what the user typed untouched.
            if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(email))
            {
                this.Key = key;
                this.Email = email;
            }

            // Here the callback writes straight to the bound properties, while
            // ActivateAndRefreshStatus routes the same results through locals to the UI thread.
            this.SetStatusErrorText(
                status,
                daysRemaning,
                (statusText, iconVisible) =>
                    {
                        this.StatusErrorText = statusText;
                        this.IsStatusErrorIconVisible = iconVisible;
                    });
        }

        /// <summary>
        /// Activates this instance.
        /// </summary>
        private void ActivateProduct()
        {
            // Disabled first, on the calling thread, so the command cannot start a second
            // activation before the background task finishes; each branch of ActivateProductAsync
            // sets it back to true.
            this.IsActivateEnabled = false;
            Task.Factory.StartNew(this.ActivateProductAsync);
        }

        /// <summary>
        /// Activates this instance asynchronously.
        /// </summary>
        private void ActivateProductAsync()
        {
            this._progress.EnableCancelButton = false;
            this._progress.Title = this._titleLocalized;
            this._progress.IsIndeterminateProgress = true;
            this._progress.ToolBranding = this._progressBrandingLocalized;
            this._progress.IsVisible = true;
            this._progress.Description = this._progressTextLocalized;

            // When the connection is not allowed, no activation is attempted; the user sees the
            // must-connect text and a failed-activation metric of "0" is logged.
            if (this._internetConnectionStatus.IsConnectionAllowed(true, true))
            {
                this.ActivateAndRefreshStatus();
            }
            else
            {
                Action act = () =>
                    {
                        this.LicenseErrorText = this._mustConnectLocalized;
                        this.IsLicenseErrorIconVisible = true;
                        this.IsActivateEnabled = true;
                    };

                // Bound properties change on the UI thread at DataBind priority; Invoke returns
                // only after the action has run.
                AppCore.UIDispatcher.Invoke(act, System.Windows.Threading.DispatcherPriority.DataBind);
                MetricsController.LogItem("Setting", "Premium tools", "Activate result", "0");
            }

            // Reached after both branches. Hiding the bar and then requerying lets Activate show
            // as enabled again, because IsActivateEnabled has been reset by then.
            this._progress.IsVisible = false;
            AppCore.UIDispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.DataBind,
                new Action(CommandManager.InvalidateRequerySuggested));
        }

        /// <summary>
        /// Invokes activate, refreshes status and updates UI.
        /// </summary>
        private void ActivateAndRefreshStatus()
        {
            string key;
            string email;
            // Defaults for the values the two mapping callbacks fill in; both mappers call back
            // unless they throw.
            string licenseText = string.Empty;
            string statusText = string.Empty;
            bool licenseIconVisible = false;
            bool statusIconVisible = false;

            // Activation uses the backing fields, which hold the same values as Key and Email. The
            // key and email locals are then filled by the refresh with the values stored after
            // activation.
            TalneniaLicenseErrorCodes licenseCode = this._talneniaCommon.ActivateLicense(this._key, this._email);
            int daysRemaning;
            TalneniaLicenseStatus status;
            // The status is refreshed after activation, whether or not it succeeded, so the status
            // text reflects the license as it now stands.
            this._talneniaCommon.RefreshLicenseStatus(out status, out daysRemaning, out email, out key, true);

            // Both mapping callbacks only capture into locals, so the bound properties change
            // together, once, inside updateUi.
            this.SetLicenseErrorText(
                licenseCode,
                (licenseStatusText, isLicenseIconVisible) =>
                {
                    licenseText = licenseStatusText;
                    licenseIconVisible = isLicenseIconVisible;
                });

            this.SetStatusErrorText(
                status,
                daysRemaning,
                (statusErrorText, isStatusIconVisible) =>
                {
                    statusText = statusErrorText;
                    statusIconVisible = isStatusIconVisible;
                });

            // Log active Metrics and collect serial key if success
            if (licenseCode == TalneniaLicenseErrorCodes.Success)
            {
                // Success logs "1" and records the refreshed key, email, status and days through
                // CollectKeyStatus. Every other code logs "0", the same value as the no-connection
                // path.
                MetricsController.LogItem("Setting", "Premium tools", "Activate result", "1");
                CollectKeyStatus collectKeyStatus = new CollectKeyStatus();
                collectKeyStatus.SaveKeyStatusInfo(key, email, status, daysRemaning, "SettingActives", "SettingActive");
            }
            else
            {
                MetricsController.LogItem("Setting", "Premium tools", "Activate result", "0");
            }

            Action updateUi = () =>
                {
                    // Inputs are replaced with the stored credentials only after a successful
                    // activation; on failure the user's entries stay for correction.
                    if (licenseCode == TalneniaLicenseErrorCodes.Success)
                    {
                        this.Key = key;
                        this.Email = email;
                    }

                    // Re-enabled here for the connected path of ActivateProductAsync; the
                    // no-connection path re-enables in its own action.
                    this.IsActivateEnabled = true;
                    this.StatusErrorText = statusText;
                    this.IsStatusErrorIconVisible = statusIconVisible;
                    this.LicenseErrorText = licenseText;
                    this.IsLicenseErrorIconVisible = licenseIconVisible;
                };

            AppCore.UIDispatcher.Invoke(updateUi, System.Windows.Threading.DispatcherPriority.DataBind);
            // Published after the synchronous UI update, so other modules learn of the change only
            // once this view already shows it.
            CrossModuleCommunication<TalneniaLicenseStatusChange>.Publish(new TalneniaLicenseStatusChange());
        }

        /// <summary>
        /// Sets status error text.
        /// </summary>
        /// <param name="status">The status.</param>
        /// <param name="daysRemaning">The days after which the license status changes.</param>
        /// <param name="processStatusText">A function to do UI changes.</param>
        private void SetStatusErrorText(TalneniaLicenseStatus status, int daysRemaning, Action<string, bool> processStatusText)
        {
            // The icon is shown for every listed status except Valid, which also leaves the text
            // empty.
            bool isStatusErrorIconVisible = true;
            string statusText = string.Empty;

            switch (status)
            {
                case TalneniaLicenseStatus.Valid:
                    isStatusErrorIconVisible = false;
                    break;

                case TalneniaLicenseStatus.WillExpireSoon:
                    // Zero or fewer days counts as expired. With 5 days, the WillExpireSoon format
                    // string gets 5 in its placeholder.
                    statusText = daysRemaning <= 0
                        ? this._expiredLocalized
                        : string.Format(this._willExpireSoonLocalized, daysRemaning);
                    break;

                case TalneniaLicenseStatus.Expired:
                    statusText = this._expiredLocalized;
                    break;

                case TalneniaLicenseStatus.Perpetual:
                    statusText = this._perpetualLocalized;
                    break;

                case TalneniaLicenseStatus.InGracePeriod:
                    statusText = this._inGracePeriodLocalized;
                    break;

                case TalneniaLicenseStatus.CouldNotCheckStatusBecauseOfInternet:
                    statusText = this._couldNotConnectToInternetLocalized;
                    break;

                case TalneniaLicenseStatus.Disabled:
                    statusText = this._disabledLocalized;
                    break;

                default:
                    // Any status not listed above throws instead of calling the callback, so no UI
                    // change is made.
                    throw new Exception("Talnenia returned an invalid status on refresh");
            }

            processStatusText(statusText, isStatusErrorIconVisible);
        }

        /// <summary>
        /// Sets license error text.
        /// </summary>
        /// <param name="statusCode">The status code.</param>
        /// <param name="processLicenseText">A function to do UI changes.</param>
        private void SetLicenseErrorText(TalneniaLicenseErrorCodes statusCode, Action<string, bool> processLicenseText)
        {
            string licenselicenseText;

            switch (statusCode)
            {
                case TalneniaLicenseErrorCodes.Success:
                    licenselicenseText = this._successLocalized;
                    break;

                case TalneniaLicenseErrorCodes.MustBeConnectedToTheInternet:
                    licenselicenseText = this._mustConnectLocalized;
                    break;

                case TalneniaLicenseErrorCodes.MachineCountOverflow:
                    licenselicenseText = this._invalidKeyOrRequestLocalized;
                    break;

                case TalneniaLicenseErrorCodes.InvalidKeyOrRequest:
                    licenselicenseText = this._invalidKeyOrRequestLocalized;
                    break;

                default:
                    // Any other code throws before the callback, so the caller never reaches its
                    // metrics logging or UI update.
                    throw new Exception("Talnenia returned an invalid response on activate");
            }

            // Every listed code, Success included, shows the license icon; only the text differs.
            processLicenseText(licenselicenseText, true);
        }
        #endregion
    }
}
