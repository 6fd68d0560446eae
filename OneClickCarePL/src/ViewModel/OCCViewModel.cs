/*
 * Shows one-click care check results for three categories (performance, security and system
 * settings) and turns user actions into calls on the injected IOneClickCare service. A background
 * thread fetches a report, passing the service the three raw OCCItem collections. RefreshOCCStates
 * then works out each tile's state and tooltip and rebuilds the command-wrapped collections on the
 * UI dispatcher, and sorted views expose those collections. Run, fix-all and fix-one requests
 * check UAC first and are gated by a shared in-progress flag. That flag is cleared when
 * UpdateCompletedOperation refreshes the affected categories. Fixing a single item can also lead
 * to license prompts, upsell pages, navigation to optimizer plugins, or a battery landing page
 * built from a local template.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Xml;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using OneClickCareAPI;
using OneClickCarePL.View;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.APIs;
using WelbeLio.App;
using WelbeLio.BaseClasses;
using WelbeLio.HighPrivilegeCommonFunc;
using WelbeLio.Localization;
using WelbeLio.Logger;
using WelbeLio.Metrics;
using WelbeLio.Plugins;
using WelbeLio.PubSub;
using WelbeLio.ShowHelp;
using WelbeLio.StateManager;
using WelbeLio.UserAccessControl;
using PELVOVANIntegrations.Tools;

namespace OneClickCarePL.ViewModel
{
    /// <summary>
    /// Exported under both IOneClickCarePresentation and its own type with a shared creation
    /// policy, so the container hands out one instance for either contract and every importer sees
    /// the same state below.
    /// </summary>
    [Export(typeof(IOneClickCarePresentation))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(OCCViewModel))]
    public class OCCViewModel : BaseViewModel, IOneClickCarePresentation
    {
        /// <summary>
        /// Cache behind LastCheckDateTime; it is rebuilt on every read of that property, so the
        /// stored value only lives between reads.
        /// </summary>
        string _lastCheckDateTime;
        /// <summary>
        /// Tile state strings stored in PerformanceState, SecurityState and SystemSettingsState:
        /// Busy while a check runs, Warning when unresolved issues remain, Normal otherwise.
        /// </summary>
        const string STATE_BUSY = "Busy";
        const string STATE_NORMAL = "Normal";
        const string STATE_WARNING = "Warning";
        /// <summary>
        /// Help topics that GetTileState leaves out of the issue count; they are compared with the
        /// lower-cased topic, so these constants must stay lower case.
        /// </summary>
        const string BatteryHealth = "batteryhealth";
        const string BatteryCareFunction = "batterycarefunction";
        const string ApplicationFailures = "applicationfailures";
        const string WindowsFailures = "windowsfailures";
        /// <summary>
        /// Set when a check or fix starts; ExecuteOCC, ExecuteFixAll and ExecuteFixThisIssue return
        /// early while it is set, and IsOneClickCareValid skips its prompt. It is cleared in
        /// UpdateCompletedOperation, and in IsOneClickCareValid when a check fails to start.
        /// </summary>
        bool _operationInProgress = false;
        readonly IOneClickCare _oneClickCare;
        /// <summary>
        /// Becomes true only after the first report has been processed; until then
        /// IsOneClickCareValid returns false without prompting.
        /// </summary>
        bool _occReportInitialized = false;
        /// <summary>
        /// License helper resolved in the constructor; it stays null when resolution throws, and
        /// DisplayUpsellPage then only logs metrics.
        /// </summary>
        private ITalneniaCommon _iic;
        /// <summary>
        /// Guards RefreshBattHealth so that a second report thread is not started while one runs;
        /// the worker thread clears it when it finishes.
        /// </summary>
        bool _refreshingOCCReportFlg;
        /// <summary>
        /// Raw check results per category, handed to the service when a report is fetched. Each has
        /// a WithCommand twin that holds one wrapper per item with its own fix command, and the
        /// sorted views are built over those twins.
        /// </summary>
        ObservableCollection<OCCItem> PerformanceChecks;
        ObservableCollection<OCCItemWithCommand> PerformanceChecksWithCommand;
        ObservableCollection<OCCItem> SystemSettingsChecks;
        ObservableCollection<OCCItemWithCommand> SystemSettingsChecksWithCommand;
        ObservableCollection<OCCItem> SecurityChecks;
        ObservableCollection<OCCItemWithCommand> SecurityChecksWithCommand;

        /// <summary>
        /// MEF fills these field imports after the importing constructor returns, so code reached
        /// from the report thread started there may run before they are set; several methods
        /// resolve a service through AppCore.ApplicationService when its field is still null.
        /// </summary>
        [Import]
        private ILocalizationService _localizationService;
        [Import]
        private ILocalizationSupport _localSupport;
        [Import]
        private ILogger _logger;
        [Import]
        private ITuneupConfigSettingManager _tuneupConfigSettingManager;
        /// <summary>
        /// Retry dialog while ShowCheckRetryTaskDialog is showing it; btnNext_Click closes it, and
        /// the field is null whenever no such dialog is open.
        /// </summary>
        private TaskDialog _tdCheckRetry;
        /// <summary>
        /// Imports marked AllowDefault are left null when no export matches; ExecuteFixThisIssue
        /// then looks the optimizer views up by name.
        /// </summary>
        [Import(AllowRecomposition = true, AllowDefault = true)]
        private ILaunchBrowser _launchBrowser;
        [Import]
        private ILaunchHelp _iLaunchHelp;
        [Import]
        private IHighPrivilegeCommonFunc _highCommonFunc;
        [Import]
        private Lazy<WelbeLio.UserAccessControl.UserAccessControl> _userAccessControl;
        [Import(AllowRecomposition = true, AllowDefault = true)]
        private Lazy<IPlugin, IPluginMetadata> _memoryOptimizerView;
        [Import(AllowRecomposition = true, AllowDefault = true)]
        private Lazy<IPlugin, IPluginMetadata> _netOptimizerView;
        [Import(AllowRecomposition = true, AllowDefault = true)]
        private Lazy<IPlugin, IPluginMetadata> _progOptimizerView;

        /// <summary>
        /// Handles the removal side of a change. For each old item whose TaskId matches a wrapper
        /// in list, a wrapper is built with CreateNewOCCItemWithCommand and passed to
        /// ObservableCollection.Remove, which looks it up by equality. The query enumerates
        /// oldItems and matches against a snapshot of list, so removing inside the loop does not
        /// disturb the enumeration. A null oldItems, as in an Add notification, does nothing.
        /// </summary>
        private void DeleteOldItemsInCollections(ObservableCollection<OCCItemWithCommand> list, System.Collections.IList oldItems = null)
        {
            if (oldItems == null)
            {
                return;
            }
            foreach (var oldItemWithCommand in from OCCItem olditem in oldItems let oldOccItem = list.ToList().Where(l => l.OccItem.TaskId == olditem.TaskId) where oldOccItem.Count() > 0 select CreateNewOCCItemWithCommand(olditem))
            {
                list.Remove(oldItemWithCommand);
            }
        }

        /// <summary>
        /// Mirrors adds and removes on each raw collection into its wrapper twin through
        /// CollectionChanged. Each call subscribes another set of handlers, so it is called once,
        /// from the constructor. A Reset notification, as raised by Clear, carries neither NewItems
        /// nor OldItems and so leaves the twin unchanged; RefreshOCCStates clears and refills the
        /// twins itself.
        /// </summary>
        private void UpdateUICollection()
        {
            PerformanceChecks.CollectionChanged += (sender, e) =>
                                                       {
                                                           AddNewItemsInCollections(PerformanceChecksWithCommand, e.NewItems);
                                                           DeleteOldItemsInCollections(PerformanceChecksWithCommand, e.OldItems);
                                                       };

            SecurityChecks.CollectionChanged += (sender, e) =>
            {
                AddNewItemsInCollections(SecurityChecksWithCommand, e.NewItems);
                DeleteOldItemsInCollections(SecurityChecksWithCommand, e.OldItems);
            };
            SystemSettingsChecks.CollectionChanged += (sender, e) =>
            {
                AddNewItemsInCollections(SystemSettingsChecksWithCommand, e.NewItems);
                DeleteOldItemsInCollections(SystemSettingsChecksWithCommand, e.OldItems);
            };
        }
        /// <summary>
        /// Wraps an item with a new FixThisCommand that runs ExecuteFixThisIssue under the
        /// DisableUI lock; the command parameter, not the wrapper, decides which item
        /// ExecuteFixThisIssue acts on.
        /// </summary>
        OCCItemWithCommand CreateNewOCCItemWithCommand(OCCItem item)
        {
            return new OCCItemWithCommand
            {
                OccItem = item,
                FixThisCommand =
                    new DelegateCommand<object>(ExecuteFixThisIssue, LockType.DisableUI)
            };
        }
        /// <summary>
        /// Callback run on the report thread after each fetch; the constructor sets it to
        /// OCCReportHasBeenReceived before the first fetch starts.
        /// </summary>
        delegate void OCCReportReceived();
        private readonly OCCReportReceived _occReportReceived;
        /// <summary>
        /// Adds a wrapper for each new item whose TaskId is not yet in list. The check uses a fresh
        /// snapshot for every item, and the loop adds before the next item is checked. So two new
        /// items sharing TaskId 7 yield one wrapper: the first finds no match and is added, and the
        /// second then finds it. A null newItems, as in a Remove notification, returns at once.
        /// </summary>
        private void AddNewItemsInCollections(ObservableCollection<OCCItemWithCommand> list, System.Collections.IList newItems)
        {
            if (newItems == null)
            {
                return;
            }
            foreach (var newItemWithCommand in from OCCItem newItem in newItems let updateOccItem = list.ToList().Where(l => l.OccItem.TaskId == newItem.TaskId) where updateOccItem.Count() == 0 select CreateNewOCCItemWithCommand(newItem))
            {
                list.Add(newItemWithCommand);
            }
        }

        /// <summary>
        /// Handler of the retry dialog's next link; closing with Ok is not a custom-button result,
        /// so the Closing handler lets it through.
        /// </summary>
        private void btnNext_Click(object sender, EventArgs e)
        {
            if (_tdCheckRetry != null)
            {
                _tdCheckRetry.Close(TaskDialogResult.Ok);
            }
        }

        /// <summary>
        /// Handler of the retry dialog's action link: launches the command and argument stored by
        /// _oneClickCare_FixAllCheckRetry. The dialog stays open because its Closing handler
        /// cancels closes caused by a command-link click.
        /// </summary>
        private void btnAction_Click(object sender, EventArgs e)
        {
            FixItemParameters fixItem = new FixItemParameters { Link = CheckLinkCommand, LinkParam = CheckLinkArgument };
            ExecuteLaunchApp(fixItem);
        }

        /// <summary>
        /// Builds the retry dialog over the main window. It has a default action link titled from e
        /// and a next link whose localized text depends on e.LastCheck. Show is modal and blocks
        /// until the dialog closes; the field is then cleared, so btnNext_Click has nothing left to
        /// close. It touches the main window and must run on the UI thread, which is why the retry
        /// handler invokes it through the dispatcher.
        /// </summary>
        private void ShowCheckRetryTaskDialog(string instructionText, string message, CheckRetryEventArgs e)
        {
            _tdCheckRetry = new TaskDialog();
            _tdCheckRetry.Cancelable = true;
            _tdCheckRetry.OwnerWindowHandle = new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;

            TaskDialogCommandLink actionLink = new TaskDialogCommandLink("btnAction", e.TaskName, e.LinkDescription);
            actionLink.Click += btnAction_Click;
            actionLink.Default = true;
            _tdCheckRetry.Controls.Add(actionLink);

            string nextText = _localizationService.GetLocalizedResource<string>("OneClickCarePL", e.LastCheck ? "5.21_Button_3a" : "5.21_Button_3");
            TaskDialogCommandLink nextLink = new TaskDialogCommandLink("btnNext", nextText, string.Empty);
            nextLink.Click += btnNext_Click;
            _tdCheckRetry.Controls.Add(nextLink);

            _tdCheckRetry.InstructionText = instructionText;
            _tdCheckRetry.Caption = _localizationService.GetLocalizedResource<string>("OneClickCarePL", "01.3.3_Heading_2");
            _tdCheckRetry.Icon = TaskDialogStandardIcon.None;
            _tdCheckRetry.Text = message;
            _tdCheckRetry.StartupLocation = TaskDialogStartupLocation.CenterOwner;
            _tdCheckRetry.Closing += _tdCheckRetry_Closing;
            _tdCheckRetry.Show();
            _tdCheckRetry = null;
        }

        /// <summary>
        /// Cancels closes caused by a command-link click. Only an explicit Close, such as the one
        /// in btnNext_Click, or the user cancelling the dialog (allowed because Cancelable is true)
        /// dismisses it.
        /// </summary>
        private void _tdCheckRetry_Closing(object sender, TaskDialogClosingEventArgs e)
        {
            if (e.TaskDialogResult == TaskDialogResult.CustomButtonClicked)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Shows a modal information dialog over the main window and returns the button pressed, Ok
        /// alone by default. It reads Application.Current.MainWindow directly and so needs the UI
        /// thread; ShowTaskDialog is the variant that marshals to the dispatcher itself.
        /// </summary>
        private TaskDialogResult ShowStandardTaskDialog(string message, TaskDialogStandardButtons buttons = TaskDialogStandardButtons.Ok)
        {
            TaskDialog td = new TaskDialog
            {
                OwnerWindowHandle = new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle,
                Cancelable = true,
                StandardButtons = buttons,
                InstructionText = string.Empty,
                Caption = "PELVOVAN Care",
                Icon = TaskDialogStandardIcon.Information,
                Text = message,
                StartupLocation = TaskDialogStartupLocation.CenterOwner
            };
            return td.Show();
        }

        /// <summary>
        /// Bound commands whose FixType parameter picks the categories; both run under the
        /// DisableUI lock and use the CanExecute checks below.
        /// </summary>
        public ICommand RunOCCCommand { get; set; }
        public ICommand FixAllCommand { get; set; }
        /// <summary>
        /// Category this instance shows. The Filter properties switch on it and fall back to an
        /// empty resource key, FixType.All or an empty style for any other value.
        /// </summary>
        public StatusType ModelViewType { get; set; }
        public ICollectionView PerformanceChecksView { get; private set; }
        public ICollectionView SecurityChecksView { get; private set; }
        public ICollectionView SystemSettingsChecksView { get; private set; }
        /// <summary>
        /// Looked up through localization on each read, keyed by ModelViewType.
        /// </summary>
        public string FilterPluginTitle
        {
            get
            {
                var titleResourceKey = string.Empty;
                switch (ModelViewType)
                {
                    case StatusType.Performance:
                        titleResourceKey = "05.00_PageTitle_C";
                        break;
                    case StatusType.Security:
                        titleResourceKey = "02.00_DynamicTile_3";
                        break;
                    case StatusType.SystemSettings:
                        titleResourceKey = "02.00_DynamicTile_4";
                        break;
                }
                return _localizationService.GetLocalizedResource<string>("OneClickCarePL", titleResourceKey);
            }
        }
        /// <summary>
        /// Always empty; no category has a description.
        /// </summary>
        public string FilterPluginDescription
        {
            get { return string.Empty; }
        }
        public string FilterRefreshTooltip
        {
            get
            {
                var tooltipResourceKey = string.Empty;
                switch (ModelViewType)
                {
                    case StatusType.Performance:
                        tooltipResourceKey = "05.00_Tooltip_9a";
                        break;
                    case StatusType.Security:
                        tooltipResourceKey = "05.01_Tooltip_9a";
                        break;
                    case StatusType.SystemSettings:
                        tooltipResourceKey = "05.02_Tooltip_9a";
                        break;
                }
                return _localizationService.GetLocalizedResource<string>("OneClickCarePL", tooltipResourceKey);
            }
        }
        bool _refreshEnabled;
        /// <summary>
        /// For the three known types the getter recomputes the stored value from the matching Valid
        /// property; for any other type it returns whatever was stored last. A later read
        /// overwrites what the setter stored for those types, so the setter mainly serves to raise
        /// PropertyChanged.
        /// </summary>
        public bool FilterRefreshEnabled
        {
            get
            {
                switch (ModelViewType)
                {
                    case StatusType.Performance:
                        _refreshEnabled = ValidPerformance;
                        break;
                    case StatusType.Security:
                        _refreshEnabled = ValidSecurity;
                        break;
                    case StatusType.SystemSettings:
                        _refreshEnabled = ValidSystemSettings;
                        break;
                }
                return _refreshEnabled;
            }
            set
            {
                _refreshEnabled = value;
                OnPropertyChanged("FilterRefreshEnabled");
            }
        }
        /// <summary>
        /// Maps ModelViewType to the categories a refresh covers; an unmatched type yields
        /// FixType.All, so every category is refreshed.
        /// </summary>
        public FixType FilterRefreshType
        {
            get
            {
                var fixType = FixType.All;
                switch (ModelViewType)
                {
                    case StatusType.Performance:
                        fixType = FixType.Performance;
                        break;
                    case StatusType.Security:
                        fixType = FixType.Security;
                        break;
                    case StatusType.SystemSettings:
                        fixType = FixType.SystemSettings;
                        break;
                }
                return fixType;
            }
        }
        public string FilterFixAllTooltip
        {
            get
            {
                var tooltipResourceKey = string.Empty;
                switch (ModelViewType)
                {
                    case StatusType.Performance:
                        tooltipResourceKey = "05.00_Button_3"; //Fix All Performance issues
                        break;
                    case StatusType.Security:
                        tooltipResourceKey = "05.01_Button_3";//Fix Security issues
                        break;
                    case StatusType.SystemSettings:
                        tooltipResourceKey = "05.02_Button_3";//Fix System issues
                        break;
                }
                return _localizationService.GetLocalizedResource<string>("OneClickCarePL", tooltipResourceKey);
            }
        }
        /// <summary>
        /// Returns a style key name by category; it is empty when ModelViewType matches none of the
        /// three.
        /// </summary>
        public string FilterRefreshButtonStyle
        {
            get
            {
                string style = string.Empty;
                switch (ModelViewType)
                {
                    case StatusType.Performance:
                        style = "RefreshPerformanceButtonStyle";
                        break;
                    case StatusType.Security:
                        style = "RefreshSecurityButtonStyle";
                        break;
                    case StatusType.SystemSettings:
                        style = "RefreshSystemSettingsButtonStyle";
                        break;
                }
                return style;
            }
        }
        /// <summary>
        /// Each state and tooltip is set by RefreshOCCStates, and the states also by ExecuteOCC;
        /// every set raises PropertyChanged, even when the value is unchanged.
        /// </summary>
        string _performanceState;
        public string PerformanceState
        {
            get { return _performanceState; }
            set { _performanceState = value; OnPropertyChanged("PerformanceState"); }
        }

        string _performanceStateTooltip;
        public string PerformanceStateTooltip
        {
            get { return _performanceStateTooltip; }
            set { _performanceStateTooltip = value; OnPropertyChanged("PerformanceStateTooltip"); }
        }

        string _securityState;
        public string SecurityState
        {
            get { return _securityState; }
            set { _securityState = value; OnPropertyChanged("SecurityState"); }
        }
        string _securityStateTooltip;
        public string SecurityStateTooltip
        {
            get { return _securityStateTooltip; }
            set { _securityStateTooltip = value; OnPropertyChanged("SecurityStateTooltip"); }
        }
        string _systemState;
        public string SystemSettingsState
        {
            get { return _systemState; }
            set { _systemState = value; OnPropertyChanged("SystemSettingsState"); }
        }
        string _systemStateTooltip;
        public string SystemSettingsStateTooltip
        {
            get { return _systemStateTooltip; }
            set { _systemStateTooltip = value; OnPropertyChanged("SystemSettingsStateTooltip"); }
        }
        /// <summary>
        /// Computes one tile's state and issue count. Items whose topic is one of the four excluded
        /// topics are skipped. ActionNeeded counts as unresolved, PreviouslyResolved as resolved,
        /// and every other result is ignored. Example: batteryhealth with ActionNeeded (skipped),
        /// two ActionNeeded and one PreviouslyResolved give unresolved 2 and resolved 1, so the
        /// state is Warning and issues is 3. A null list gives Normal and 0.
        /// </summary>
        void GetTileState(ObservableCollection<OCCItem> list, ref string state, ref int issues)
        {
            state = STATE_NORMAL;
            issues = 0;
            if (list == null)
            {
                return;
            }
            int resolved = 0;
            int unresolved = 0;
            foreach (OCCItem item in list)
            {
                var temp = item.HelpTopic.ToLowerInvariant();
                if (temp == BatteryHealth ||
                    temp == BatteryCareFunction ||
                    temp == ApplicationFailures ||
                    temp == WindowsFailures)
                {
                    continue;
                }
                switch (item.Result)
                {
                    case CheckResult.ActionNeeded:
                        unresolved++;
                        break;
                    case CheckResult.PreviouslyResolved:
                        resolved++;
                        break;
                    default:
                        break;
                }
            }
            // Warning depends only on unresolved items, but the count shown in the tooltip
            // includes resolved ones too.
            state = unresolved > 0 ? STATE_WARNING : STATE_NORMAL;
            issues = unresolved + resolved;
        }
        /// <summary>
        /// Starts a new fetch only when none started here is still running; the flag is cleared at
        /// the end of the worker thread.
        /// </summary>
        public void RefreshBattHealth()
        {
            if (!_refreshingOCCReportFlg)
            {
                _refreshingOCCReportFlg = true;
                GetOCCReport();
            }
        }
        /// <summary>
        /// Fetches on a background thread at below-normal priority, so the call returns at once and
        /// the thread does not keep the process alive; results arrive through the callback.
        /// </summary>
        private void GetOCCReport()
        {
            var occReportThread = new Thread(GetOCCReportInThread) { IsBackground = true, Name = "OCC Report Thread", Priority = ThreadPriority.BelowNormal };
            occReportThread.Start();
        }

        /// <summary>
        /// Runs on the worker thread. It stores the report, whose setter raises PropertyChanged
        /// from this thread, then runs the callback, which refreshes every category. The guard flag
        /// is cleared last, so RefreshBattHealth calls made during the refresh are ignored.
        /// </summary>
        private void GetOCCReportInThread()
        {
            OneClickCareReport = _oneClickCare.GetOCCReport(PerformanceChecks, SystemSettingsChecks, SecurityChecks);
            if (_occReportReceived != null) _occReportReceived();
            _refreshingOCCReportFlg = false;
        }
        OCCReport _oneClickCareReport;
        public OCCReport OneClickCareReport
        {
            get { return _oneClickCareReport; }
            set
            {
                _oneClickCareReport = value;
                OnPropertyChanged("OneClickCareReport");
            }
        }
        /// <summary>
        /// The initialized flag is set only after states and wrappers have been rebuilt, so
        /// IsOneClickCareValid stays false until the rebuild finishes.
        /// </summary>
        private void OCCReportHasBeenReceived()
        {
            RefreshOCCStates(FixType.All);
            _occReportInitialized = true;
        }
        /// <summary>
        /// Recomputed on every read from the current report. RefreshOCCStates raises its change
        /// notice only after a full refresh.
        /// </summary>
        public string LastCheckDateTime
        {
            get
            {
                SetLastChekTimeStamp();
                return _lastCheckDateTime;
            }
        }
        /// <summary>
        /// Formats the report timestamp with the "g" pattern of the current culture, short date
        /// plus short time, into the localized template. With no report the text is empty rather
        /// than the bare template.
        /// </summary>
        private void SetLastChekTimeStamp()
        {
            string timestamp = OneClickCareReport != null ? OneClickCareReport.TimeStamp.ToString("g") : string.Empty;
            _lastCheckDateTime = string.IsNullOrEmpty(timestamp) ? string.Empty : string.Format(_localizationService.GetLocalizedResource<string>("OneClickCarePL", "05.00_Text_1"), timestamp);
        }
        public string CheckLinkCommand { get; set; }
        public string CheckLinkArgument { get; set; }
        /// <summary>
        /// True once the category has at least one check. IsOneClickCareValid needs all three, and
        /// FilterRefreshEnabled reads the one for ModelViewType.
        /// </summary>
        public bool ValidPerformance
        {
            get
            {
                return PerformanceChecks != null && PerformanceChecks.Count > 0;
            }
        }
        public bool ValidSystemSettings
        {
            get
            {
                return SystemSettingsChecks != null && SystemSettingsChecks.Count > 0;
            }
        }
        public bool ValidSecurity
        {
            get
            {
                return SecurityChecks != null && SecurityChecks.Count > 0;
            }
        }
        /// <summary>
        /// Launches on a new foreground thread so the caller returns at once; being a foreground
        /// thread, it keeps the process alive until the service call returns.
        /// </summary>
        public void ExecuteLaunchApp(FixItemParameters fixItem)
        {
            var launchAppThread =
            new Thread(
                () =>
                {
                    _oneClickCare.CheckLaunchApplication(fixItem.Link, fixItem.LinkParam);
                }
             );
            launchAppThread.Start();
        }
        /// <summary>
        /// Forwards to the service; _oneClickCare_FixAllCheckRetry calls it once the retry dialog
        /// has closed.
        /// </summary>
        public void ExecuteCheckNext(string helpTopic, string taskId)
        {
            _oneClickCare.CheckNext(helpTopic, taskId);
        }
        /// <summary>
        /// Steps run in this order. UAC is checked first, and its notice shows even while an
        /// operation runs; then comes the busy flag. Metrics are logged only for a single category,
        /// since combined values such as All leave the subcategory empty. Finally each selected
        /// tile turns Busy, and the flag is set before the service call, so
        /// UpdateCompletedOperation can clear it.
        /// </summary>
        public void ExecuteOCC(FixType fixType)
        {
            if (_userAccessControl.Value.IsUACDisabled())
            {
                var message = _localizationService.GetLocalizedResource<string>(null, "NoticeForUACSetting");
                ShowStandardTaskDialog(message);
                return;
            }
            if (_operationInProgress)
                return;

            var metricsSubCategory = string.Empty;
            switch (fixType)
            {
                case FixType.Performance:
                    metricsSubCategory = "Performance";
                    break;
                case FixType.Security:
                    metricsSubCategory = "Security";
                    break;
                case FixType.SystemSettings:
                    metricsSubCategory = "SystemSettings";
                    break;
            }
            if (!string.IsNullOrWhiteSpace(metricsSubCategory))
                MetricsController.LogItem(metricsSubCategory, "CheckStatus", "Click");
            // Each flag is tested separately: Performance | Security marks both of those tiles
            // Busy and leaves system settings as it was.
            if ((fixType & FixType.Performance) != 0)
                PerformanceState = STATE_BUSY;
            if ((fixType & FixType.Security) != 0)
                SecurityState = STATE_BUSY;
            if ((fixType & FixType.SystemSettings) != 0)
                SystemSettingsState = STATE_BUSY;
            _operationInProgress = true;
            _oneClickCare.BeginOneClickCare(fixType, CheckType.User);
        }
        /// <summary>
        /// Enabled when the parameter shares any bit with FixType.All; a zero value, or bits
        /// outside All only, disables the command. CanExecuteFixAll applies the same rule.
        /// </summary>
        public bool CanExecuteOCC(FixType fixType)
        {
            return ((int)(fixType & FixType.All) != 0);
        }
        /// <summary>
        /// Same UAC and busy checks as ExecuteOCC. It does not set tiles Busy; the service's retry
        /// events show a dialog per failing check while the fix runs.
        /// </summary>
        public void ExecuteFixAll(FixType fixType)
        {
            if (_userAccessControl.Value.IsUACDisabled())
            {
                var message = _localizationService.GetLocalizedResource<string>(null, "NoticeForUACSetting");
                ShowStandardTaskDialog(message);
                return;
            }
            if (_operationInProgress)
                return;
            // Removing before adding leaves exactly one subscription however often this runs, so
            // each retry event opens one dialog.
            _oneClickCare.FixAllCheckRetry -= _oneClickCare_FixAllCheckRetry; //Avoid obtaining duplicated events
            _oneClickCare.FixAllCheckRetry += _oneClickCare_FixAllCheckRetry;
            _operationInProgress = true;
            // Unlike ExecuteOCC, metrics are logged for every value, using the enum's name as the
            // category.
            MetricsController.LogItem(fixType.ToString(), "FixAll", "Click");
            _oneClickCare.BeginFixAll(fixType);
        }
        public bool CanExecuteFixAll(FixType fixType)
        {
            return ((int)(fixType & FixType.All) != 0);
        }
        /// <summary>
        /// Battery care gets special handling. If no battery exists, a message is shown and nothing
        /// else happens; otherwise a background thread shows the battery module. Any other topic
        /// opens help. A parameter that is not a wrapper is only logged.
        /// </summary>
        public void ExecuteMoreInfo(object selectedItem)
        {
            OCCItemWithCommand occItem = selectedItem as OCCItemWithCommand;
            if (occItem != null)
            {
                if (occItem.OccItem.HelpTopic == "BatteryCareFunction")
                {
                    MetricsController.LogItem(StatusType.Performance.ToString(), "Battery care function", "More information", "Click");
                    
                    // The import may still be unset, so the service is resolved on first use.
                    if (_highCommonFunc == null)
                    {
                        _highCommonFunc = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                    }
                    if (!_highCommonFunc.IsBatteryExist())
                    {
                        string msgs = _localizationService.GetLocalizedResource<string>("OneClickCarePL", "05.00_Status_10c5");
                        MessageBox.Show(msgs, "PELVOVAN Care", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }

                    // Runs off the UI thread and only when the DisableUI lock is granted. It calls
                    // the module and then releases the lock if it is still held; when the lock is
                    // refused, nothing is shown.
                    ThreadStart asyncBatteryModuleShowH = () =>
                    {
                        IHighPrivilegeCommonFunc OCref;

                        if (AppCore.StateManager.RequestLock(this, LockType.DisableUI))
                        {
                            OCref = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();

                            OCref.BatteryModule("ShowH");
                            //Unlock State
                            if (AppCore.StateManager.IsLocked(LockType.DisableUI))
                            {
                                AppCore.StateManager.ReleaseLock(LockType.DisableUI);
                            }
                        }
                    };
                    Thread t = new Thread(asyncBatteryModuleShowH);
                    t.IsBackground = true;
                    t.Start();
                }
                else
                {
                    // Opens help at the index HelpTopic maps from the current category and the
                    // item's topic.
                    int helpIndex = HelpTopic.GetHelpIndex(ModelViewType, occItem.OccItem.HelpTopic);
                    _iLaunchHelp.ShowHelp(helpIndex);
                }
            }
            else
                _logger.Log("OCCViewModel.ExecuteMoreInfo: Error Selected item (OCCItem) is null", WelbeLio.Logger.Category.Error, Priority.Critical);
        }

        /// <summary>
        /// Shows a Yes/No dialog from any thread. Invoke on the UI dispatcher is synchronous, so
        /// tdr holds the pressed button when the method returns. Cancel is returned only if the
        /// action leaves it unset.
        /// </summary>
        TaskDialogResult ShowTaskDialog(string message)
        {
            TaskDialogResult tdr = TaskDialogResult.Cancel;

            Action showDialogAction = () =>
            {
                TaskDialog td = new TaskDialog();
                td.OwnerWindowHandle = new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
                td.Cancelable = true;
                td.StandardButtons = TaskDialogStandardButtons.Yes | TaskDialogStandardButtons.No;
                td.InstructionText = string.Empty;
                td.Caption = "PELVOVAN Care";
                td.Icon = TaskDialogStandardIcon.Information;
                td.Text = message;
                td.StartupLocation = TaskDialogStartupLocation.CenterScreen;
                tdr = td.Show();
            };
            AppCore.UIDispatcher.Invoke(showDialogAction, DispatcherPriority.DataBind);

            return tdr;
        }

        //Fix single item
        public void ExecuteFixThisIssue(object selectedItem)
        {
            // UAC and the busy flag are checked before the item is looked at. Only the
            // plain-OCCItem fix branch further down sets the busy flag.
            if (_userAccessControl.Value.IsUACDisabled())
            {
                var message = _localizationService.GetLocalizedResource<string>(null, "NoticeForUACSetting");
                ShowStandardTaskDialog(message);
                return;
            }
            if (_operationInProgress)
                return;


            // A wrapper from the check lists takes the license and optimizer path; any other
            // parameter is tried as a bare OCCItem further down.
            var oriOccItem = selectedItem as OCCItemWithCommand;
            if (oriOccItem != null)
            {
                // License status decides the flow. Trial only needs a browser connection. Open
                // payment first asks through the Yes/No dialog, then needs a connection, and soft
                // opt-out does the same. A No, or a refused connection, marks the item clicked and
                // stops. After Trial or open payment the status is read again with true, and that
                // new value picks the branch in the switch.
                TalneniaLicenseStatus status = oriOccItem.GetTalneniaLicenseStatus(false);

                //Checking for Trial and AutoSubscriptionSoftOptOut for scans
                var tdr = TaskDialogResult.No;
                var systemRequestMessage = _localizationService.GetLocalizedResource<string>("", "08.32_Message_1");

                if (status == TalneniaLicenseStatus.Trial ||
                    status == TalneniaLicenseStatus.AutoSubscriptionOpenPaymentOutstanding)
                {
                    if (status == TalneniaLicenseStatus.AutoSubscriptionOpenPaymentOutstanding)
                    {
                        tdr = ShowTaskDialog(systemRequestMessage);

                        if (tdr == TaskDialogResult.Yes)
                        {
                            if (!_launchBrowser.IsConnectionAllowed(true, true))
                            {
                                _oneClickCare.MarkItemAsClicked(oriOccItem.OccItem.SortIndex.ToString());
                                return;
                            }
                        }
                        else
                        {
                            _oneClickCare.MarkItemAsClicked(oriOccItem.OccItem.SortIndex.ToString());
                            return;
                        }
                    }
                    else
                    {
                        if (!_launchBrowser.IsConnectionAllowed(true, true))
                        {
                            _oneClickCare.MarkItemAsClicked(oriOccItem.OccItem.SortIndex.ToString());
                            return;
                        }
                    }
                    status = oriOccItem.GetTalneniaLicenseStatus(true);
                }

                else if (status == TalneniaLicenseStatus.AutoSubscriptionSoftOptOut)
                {
                    tdr = ShowTaskDialog(systemRequestMessage);

                    if (tdr == TaskDialogResult.Yes)
                    {
                        if (!_launchBrowser.IsConnectionAllowed(true, true))
                        {
                            _oneClickCare.MarkItemAsClicked(oriOccItem.OccItem.SortIndex.ToString());
                            return;
                        }
                    }
                    else
                    {
                        _oneClickCare.MarkItemAsClicked(oriOccItem.OccItem.SortIndex.ToString());
                        return;
                    }
                }
                // Falls back to "en" when no localization service is set; the culture is passed to
                // the upsell page.
                var culture = "en";
                if (_localizationService != null)
                    culture = _localizationService.UICulture;

                // When exactly one process with this name is running, its main window becomes the
                // parent for browser windows; with none or several, the current parent is kept.
                Process[] processList = Process.GetProcessesByName("NorlaLia");
                if (processList.Length == 1)
                {
                    Process currentProcess = processList[0];
                    _launchBrowser.ParentWindowHandel = currentProcess.MainWindowHandle;
                }

                #region switch (oriOccItem.OccItem.LinkParam)

                // The link parameter picks the optimizer plugin named in each case. Open payment
                // and soft opt-out show the upsell page instead of navigating. Other statuses go
                // through the grace-period check and then navigate, looking the plugin up by name
                // when its import is null and ignoring lookup errors. Any other value returns
                // without marking the item clicked.
                switch (oriOccItem.OccItem.LinkParam)
                {
                    case "16":
                        {

                            if (status == TalneniaLicenseStatus.AutoSubscriptionOpenPaymentOutstanding)
                            {
                                DisplayUpsellPage(status, TalneniaLicenseSource.OCCPerformance, culture);
                            }
                            else if (status == TalneniaLicenseStatus.AutoSubscriptionSoftOptOut)
                            {
                                DisplayUpsellPage(status, TalneniaLicenseSource.OCCPerformance, culture);
                            }
                            else
                            {
                                HandleGracePeriodUpsell(status, _iic, TalneniaLicenseSource.OCCPerformance);
                                if (_memoryOptimizerView == null)
                                {
                                    try
                                    {
                                        _memoryOptimizerView = AppCore.ApplicationService.GetInstanceOf<IPlugin, IPluginMetadata>("MemoryOptimizerView");
                                        if (_memoryOptimizerView != null) _memoryOptimizerView.Value.NavigateToView();
                                    }
                                    catch { }
                                }
                                else
                                {
                                    _memoryOptimizerView.Value.NavigateToView();
                                }

                            }
                            break;
                        }
                    case "64":
                        {
                            if (status == TalneniaLicenseStatus.AutoSubscriptionOpenPaymentOutstanding)
                            {
                                DisplayUpsellPage(status, TalneniaLicenseSource.OCCNetwork, culture);
                            }
                            else if (status == TalneniaLicenseStatus.AutoSubscriptionSoftOptOut)
                            {
                                DisplayUpsellPage(status, TalneniaLicenseSource.OCCNetwork, culture);
                            }
                            else
                            {
                                HandleGracePeriodUpsell(status, _iic, TalneniaLicenseSource.OCCNetwork);
                                if (_netOptimizerView == null)
                                {
                                    try
                                    {
                                        _netOptimizerView = AppCore.ApplicationService.GetInstanceOf<IPlugin, IPluginMetadata>("NetworkOptimizerView");
                                        if (_netOptimizerView != null) _netOptimizerView.Value.NavigateToView();
                                    }
                                    catch { }
                                }
                                else
                                {
                                    _netOptimizerView.Value.NavigateToView();
                                }
                            }
                            break;
                        }
                    case "32":
                        {
                            if (status == TalneniaLicenseStatus.AutoSubscriptionOpenPaymentOutstanding)
                            {
                                DisplayUpsellPage(status, TalneniaLicenseSource.OCCProgram, culture);
                            }
                            else if (status == TalneniaLicenseStatus.AutoSubscriptionSoftOptOut)
                            {
                                DisplayUpsellPage(status, TalneniaLicenseSource.OCCProgram, culture);
                            }
                            else
                            {
                                HandleGracePeriodUpsell(status, _iic, TalneniaLicenseSource.OCCProgram);
                                if (_progOptimizerView == null)
                                {
                                    try
                                    {
                                        _progOptimizerView = AppCore.ApplicationService.GetInstanceOf<IPlugin, IPluginMetadata>("ProgramOptimizerView");
                                        if (_progOptimizerView != null) _progOptimizerView.Value.NavigateToView();
                                    }
                                    catch { }
                                }
                                else
                                {
                                    _progOptimizerView.Value.NavigateToView();
                                }
                            }
                            break;
                        }
                    default:
                        return;
                }

                #endregion

                // Reached only after one of the three cases; the service receives the item's sort
                // index as text.
                _oneClickCare.MarkItemAsClicked(oriOccItem.OccItem.SortIndex.ToString());

            }//end if (oriOccItem != null)
            else
            {//Perform for backup flow
                // Used when the parameter is a bare OCCItem. Battery care launches a locally
                // installed app, battery health opens a generated page, and any other topic starts
                // a service fix on a new thread.
                OCCItem item = selectedItem as OCCItem;
                if (item != null)
                {
                    if (item.HelpTopic == "BatteryCareFunction")
                    {
                        MetricsController.LogItem("Performance", "Battery care function", "Change setting", "Click");
                        string selectedProductName = string.Empty;
                        string appFullPath = string.Empty;

                        // Fills the product name and path by ref; both must be non-empty for the
                        // launch below.
                        VCCommonFunc.Instance.GetVCCInfor(ref selectedProductName, ref appFullPath);

                        if (_highCommonFunc == null)
                        {
                            _highCommonFunc = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                        }
                        if (!_highCommonFunc.IsBatteryExist())
                        {
                            string msgs = _localizationService.GetLocalizedResource<string>("OneClickCarePL", "05.00_Status_10c5");
                            MessageBox.Show(msgs, "PELVOVAN Care", MessageBoxButton.OK, MessageBoxImage.Information);
                            return;
                        }

                        // With both values present the app is launched; otherwise a localized
                        // message is shown. Either way the method returns here.
                        if (!string.IsNullOrEmpty(selectedProductName) && !string.IsNullOrEmpty(appFullPath))
                        {
                            VCCommonFunc.Instance.LaunchProgram(selectedProductName, appFullPath, "", false);
                        }
                        else
                        {
                            string msgs = _localizationService.GetLocalizedResource<string>("OneClickCarePL", "05.00_Message_12");
                            MessageBox.Show(msgs, "PELVOVAN Care", MessageBoxButton.OK, MessageBoxImage.Information);
                            //Battery Care function is not installed. Please search for the application on the Start menu.
                        }
                        return;
                    }
                    else if (item.HelpTopic == "BatteryHealth")
                    {
                        // Only when a connection is allowed: builds the landing URL for the item's
                        // result, writes it into the local template, and opens the resulting temp
                        // page with the shell.
                        if (_launchBrowser.IsConnectionAllowed(true, true))
                        {
                            if (_logger == null)
                            {
                                _logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                            }
                            string batt = GetBattUrl(item.Result);
                            _logger.Log("Performance Batt:" + batt, WelbeLio.Logger.Category.Error, Priority.Minimum);
                            ReplaceURLInLocalPage(batt);
                            Process.Start(VCPathManager.LocalPageTemp);
                        }
                    }
                    else
                    {
                        FixItemParameters param = new FixItemParameters();
                        param.Link = item.Link;
                        param.LinkParam = item.LinkParam;
                        // Set before the thread starts, so a second fix request is rejected while
                        // this one runs; UpdateCompletedOperation clears it.
                        _operationInProgress = true;

                        //Start a new thread as the execution might take some time
                        var fixCheckThread = new Thread(
                            () =>
                            {
                                // Link values are copied into param before the thread starts; the
                                // topic and task id are read from the captured item when the
                                // thread runs.
                                _oneClickCare.BeginFixCheck(item.HelpTopic, item.TaskId, param.Link, param.LinkParam);
                            }
                        );
                        fixCheckThread.Start();
                    }
                }
            }

        }
        /// <summary>
        /// With no license helper, only metrics are logged. Trial, soft opt-out and open payment
        /// show the page directly; any other status needs the browser connection to be allowed.
        /// Metrics are logged in every case.
        /// </summary>
        private void DisplayUpsellPage(TalneniaLicenseStatus status, TalneniaLicenseSource source, string culture)
        {
            if (_iic != null)
            {
                if (status == TalneniaLicenseStatus.Trial ||
                    status == TalneniaLicenseStatus.AutoSubscriptionSoftOptOut ||
                    status == TalneniaLicenseStatus.AutoSubscriptionOpenPaymentOutstanding)
                {
                    _iic.DisplayUpsellOrLicenseMaintenancePage(status, source, culture);
                }
                else if (_launchBrowser.IsConnectionAllowed(true, true))
                {
                    _iic.DisplayUpsellOrLicenseMaintenancePage(status, source, culture);
                }
            }
            MetricsController.LogItem("Performance", "PremiumTools", "TALNENIAUpsell", "Click");
        }

        /// <summary>
        /// Fills the local page template from a URL and writes the result to the temp page. The
        /// part before '?' replaces $URLVlu$. Each known key=value pair fills its placeholder, and
        /// absent or empty keys become the literal text null. Example: "X?Redirect=a&amp;Region="
        /// sets the URL to X and redirect to a, while region and the other six stay null. Any
        /// exception, such as a URL without '?', is swallowed and the temp page is left as it was.
        /// </summary>
        private void ReplaceURLInLocalPage(string urlPath)
        {
            try
            {
                StringBuilder pageContent = new StringBuilder();
                using (StreamReader reader = new StreamReader(VCPathManager.LocalPage))
                {
                    pageContent.Append(reader.ReadToEnd());
                    reader.Close();
                }

                // Only the first '?' matters: urlParts[1] stops at any second '?'.
                string[] urlParts = urlPath.Split('?');
                pageContent.Replace("$URLVlu$", urlParts[0]);
                string[] parameters = urlParts[1].Split('&');

                string redirect = "null";
                string region = "null";
                string language = "null";
                string language1 = "null";
                string modelName = "null";
                string category = "null";
                string productCode = "null";
                string serial = "null";
                foreach (string parameter in parameters)
                {
                    string[] pair = parameter.Split('=');
                    switch (pair[0])
                    {
                        case "Redirect":
                            if (!string.IsNullOrEmpty(pair[1])) redirect = pair[1];
                            break;
                        case "Region":
                            if (!string.IsNullOrEmpty(pair[1])) region = pair[1];
                            break;
                        case "OSLanguage":
                            if (!string.IsNullOrEmpty(pair[1])) language = pair[1];
                            break;
                        case "OSLanguage1":
                            if (!string.IsNullOrEmpty(pair[1])) language1 = pair[1];
                            break;
                        case "ModelName":
                            if (!string.IsNullOrEmpty(pair[1])) modelName = pair[1];
                            break;
                        case "Category":
                            if (!string.IsNullOrEmpty(pair[1])) category = pair[1];
                            break;
                        case "ProductCode":
                            if (!string.IsNullOrEmpty(pair[1])) productCode = pair[1];
                            break;
                        case "Serial":
                            if (!string.IsNullOrEmpty(pair[1])) serial = pair[1];
                            break;
                    }
                }
                pageContent.Replace("$redirectVlu$", redirect);
                pageContent.Replace("$regionVlu$", region);
                pageContent.Replace("$languageVlu$", language);
                pageContent.Replace("$language1Vlu$", language1);
                pageContent.Replace("$modelNameVlu$", modelName);
                pageContent.Replace("$categoryVlu$", category);
                pageContent.Replace("$productCodeVlu$", productCode);
                pageContent.Replace("$serialVlu$", serial);

                string tempPagePath = VCPathManager.LocalPageTemp;
                // Deleting first means the temp page only ever holds the newest content.
                if (File.Exists(tempPagePath))
                {
                    File.Delete(tempPagePath);
                }
                using (StreamWriter writer = new StreamWriter(tempPagePath))
                {
                    writer.WriteLine(pageContent.ToString());
                    writer.Flush();
                    writer.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Tries the contact file for the language path, then for the current region with the
        /// default language, then for the default language path, and keeps the first one that
        /// validates against the contacts XSD. If all three fail, it returns an empty string.
        /// </summary>
        private string GetContactPath(string path)
        {
            string _sTmpFilePath = BuildContactPath(path);
            XsdValidation xsdValidation = new XsdValidation(_sTmpFilePath, VCPathManager.ContactsXSDFilePath);
            if (!xsdValidation.Result)
            {
                // Customer region & default language 
                _sTmpFilePath = BuildContactPath(VCCommonFunc.Instance.CurRegionDefLangPath);
                xsdValidation = new XsdValidation(_sTmpFilePath, VCPathManager.ContactsXSDFilePath);
                if (!xsdValidation.Result) // default region & default language
                {
                    _sTmpFilePath = BuildContactPath(VCCommonFunc.Instance.DefaultLangPath);
                    xsdValidation = new XsdValidation(_sTmpFilePath, VCPathManager.ContactsXSDFilePath);
                }
            }
            if (!xsdValidation.Result)
                _sTmpFilePath = string.Empty;

            return _sTmpFilePath;
        }
        /// <summary>
        /// Builds the contact file path from the tail of path, starting at its last "langregion"
        /// (case-insensitive under the current culture). Example: "...\langregion01" gives
        /// VCProgramDataPath + "Contact\langregion01\Contacts.xml". Without a match the tail is
        /// empty and the path becomes Contact\\Contacts.xml.
        /// </summary>
        private string BuildContactPath(string path)
        {
            string languageRegionString = string.Empty;
            int languageRegionIndex = path.LastIndexOf("langregion", StringComparison.CurrentCultureIgnoreCase);
            if (languageRegionIndex != -1)
            {
                languageRegionString = path.Substring(languageRegionIndex);
            }
            StringBuilder _sbCheckFilePath = new StringBuilder(VCPathManager.VCProgramDataPath);
            _sbCheckFilePath.Append("Contact\\");
            _sbCheckFilePath.Append(languageRegionString);
            _sbCheckFilePath.Append("\\Contacts.xml");
            return _sbCheckFilePath.ToString();
        }
        /// <summary>
        /// Returns the BatterySection child of the validated contacts document, or null when no
        /// file validates, loading fails, or the section is missing.
        /// </summary>
        XmlNode LoadLandingPageNode()
        {
            XmlNode node = null;

            try
            {
                VCCommonFunc vccommonfunc = VCCommonFunc.Instance;
                string _sTmpFilePath = GetContactPath(vccommonfunc.LanguagePath);
                if (!string.IsNullOrEmpty(_sTmpFilePath))
                {
                    XmlDocument contactDocument = new XmlDocument();
                    contactDocument.Load(_sTmpFilePath);
                    node = contactDocument.DocumentElement.SelectSingleNode("BatterySection");
                }
            }
            catch
            {

            }
            return node;
        }

        /// <summary>
        /// Builds the query string for the battery landing page from the node, the current region
        /// and culture, the model name and the serial number. Category is Batt1 for BatteryExpired,
        /// Batt2 for ActionNeeded and empty otherwise. ProductCode and Serial are appended only
        /// when the node flags them. With a null node the result is empty.
        /// </summary>
        string GetBattParameter(XmlNode node, CheckResult battStatus)
        {
            string urlParameter = string.Empty;
            string redirectValue = string.Empty;
            string region = string.Empty;
            string language2Letter = string.Empty;
            string language = string.Empty;
            string modelName = string.Empty;
            string productCode = string.Empty;
            string serial = string.Empty;
            string lifeCycle2Str1 = string.Empty;
            SystemInformationWrapper systemInfoWrapper = SystemInformationWrapper.Instance;
            systemInfoWrapper.GetModelName(ref modelName);

            LocalizationSupport supportService = new LocalizationSupport();
            region = supportService.GetCurrentRegion();

            // The two-letter language is the culture name up to its first hyphen: "en-US" gives
            // "en", and the full name goes in OSLanguage1.
            string moreInfoCulture = CultureInfo.CurrentUICulture.ToString();
            language2Letter = moreInfoCulture.Substring(0, moreInfoCulture.IndexOf("-"));

            SystemInformationWrapper.GetSerialNumber(ref serial);

            if (node != null)
            {
                AnalyzeLandingPageNode analyzer = new AnalyzeLandingPageNode();
                XmlElement element = (XmlElement)node;
                XmlNodeList nodeList = node.ChildNodes;
                if (element != null && nodeList != null)
                {
                    redirectValue = analyzer.GetChildContent(node, "Redirect");
                    if (battStatus == CheckResult.BatteryExpired)
                    {
                        lifeCycle2Str1 = "Batt1";
                    }
                    else if (battStatus == CheckResult.ActionNeeded)
                    {
                        lifeCycle2Str1 = "Batt2";
                    }

                    urlParameter = "Redirect=" + redirectValue + "&Region=" + region + "&OSLanguage=" + language2Letter + "&OSLanguage1=" + moreInfoCulture + "&ModelName=" + modelName + "&Category=" + lifeCycle2Str1;
                    if (analyzer.IsPostArgbyProperty(element, "ProductCode"))
                    {
                        if (!string.IsNullOrEmpty(serial))
                        {
                            // The product code is the first eight characters of the serial; with
                            // an empty serial it stays empty but is still appended.
                            productCode = serial.Substring(0, 8);
                        }
                        urlParameter += "&ProductCode=" + productCode;
                    }
                    if (analyzer.IsPostArgbyProperty(element, "Serial"))
                    {
                        urlParameter += "&Serial=" + serial;
                    }
                }

            }

            return urlParameter;
        }
        /// <summary>
        /// Decrypts the landing node in place, reads its URL, and appends "?" plus the parameters
        /// only when a URL was found. The click is logged whenever the node exists, and an empty
        /// string is returned when it does not.
        /// </summary>
        private string GetBattUrl(CheckResult battStatus)
        {
            string urlPath = string.Empty;
            XmlNode mNode = LoadLandingPageNode();
            if (mNode != null)
            {
                AnalyzeLandingPageNode analyzer = new AnalyzeLandingPageNode();
                if (analyzer.DecryptLandingPageNode(ref mNode))
                {
                    urlPath = analyzer.GetLandingPageURL(mNode, "UrlValue");
                }
                if (!string.IsNullOrEmpty(urlPath))
                {
                    urlPath += "?" + GetBattParameter(mNode, battStatus);
                }
                MessageRecord.WriteLog(MessageRecord.AppStatistics, "Command|DetailedInfoClick");
            }
            return urlPath;
        }

        /// <summary>
        /// Acts only on an expired grace period. It sets the browser parent window and culture the
        /// same way ExecuteFixThisIssue does, shows the license page through the given helper, and
        /// logs the upsell metric.
        /// </summary>
        private void HandleGracePeriodUpsell(TalneniaLicenseStatus status, ITalneniaCommon iic, TalneniaLicenseSource source)
        {
            if (status == TalneniaLicenseStatus.GracePeriodExpired)
            {
                Process[] processList = Process.GetProcessesByName("NorlaLia");
                if (processList.Length == 1)
                {
                    Process currentProcess = processList[0];
                    _launchBrowser.ParentWindowHandel = currentProcess.MainWindowHandle;
                }
                var culture = "en";
                if (_localizationService != null)
                    culture = _localizationService.UICulture;
                iic.DisplayUpsellOrLicenseMaintenancePage(status, source, culture);
                MetricsController.LogItem("Performance", "PremiumTools", "TALNENIAUpsell", "Click");
            }
        }

        /// <summary>
        /// Raised by the service during fix-all. It stores the link for btnAction_Click, then on
        /// the UI thread shows the modal retry dialog and, after it closes, moves to the next
        /// check. Invoke is synchronous, so the raising thread waits until the user leaves the
        /// dialog.
        /// </summary>
        void _oneClickCare_FixAllCheckRetry(object sender, CheckRetryEventArgs e)
        {
            CheckLinkCommand = e.LinkCommand;
            CheckLinkArgument = e.LinkArg;

            AppCore.UIDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    ShowCheckRetryTaskDialog(string.Empty, string.Empty, e);
                    ExecuteCheckNext(e.HelpTopic, e.TaskId);
                }));
        }

        #region Public Methods

        /// <summary>
        /// These public methods pass the fields of each message object straight to the service.
        /// </summary>
        public void UndoCleaning(UndoCleaningXME undoCleaning)
        {
            _oneClickCare.UndoCleaning(undoCleaning.UndoNumber);
        }

        public void ExportHtmlReport(ExportReportXME exportReport)
        {
            _oneClickCare.ExportReportToHTML(exportReport.reportNumber, exportReport.htmlFilePath);
        }

        public void DeleteReport(DeleteReportXME deleteReport)
        {
            _oneClickCare.DeleteOCCReport(deleteReport.reportNumber);
        }

        /// <summary>
        /// The service writes the report HTML to the given path first, then the shell opens that
        /// file with its default handler.
        /// </summary>
        public void ViewReport(ViewReportXME viewReport)
        {
            _oneClickCare.ViewOCCReport(viewReport.reportNumber, viewReport.htmlFilePathForVC);

            Process.Start(viewReport.htmlFilePathForVC);
        }

        /// <summary>
        /// System status check is performed, when Trial Start event is called.
        /// </summary>
        public void StatusCheck()
        {
            // Set first, as in ExecuteOCC: a check that fails to start reports its completion
            // before BeginOneClickCare returns, and that clears the flag.
            _operationInProgress = true;
            _oneClickCare.BeginOneClickCare(FixType.All, CheckType.User);
        }

        /// <summary>
        /// With explicit options the tuneup starts at once. With no options, at least one tuneup
        /// setting must be enabled; otherwise a localized message is shown instead.
        /// </summary>
        public void BeginSystemTuneup(SystemTuneupXME o)
        {
            if (o.Options != SystemTuneupOptions.None || VerifyTuneupConfigSettings())
                _oneClickCare.BeginSystemTuneup(o.Options, o.EventPublisher);
            else
            {
                string msg = _localizationService.GetLocalizedResource<string>("OneClickCarePL", "07.21_Message_1");
                ShowStandardTaskDialog(msg);
            }
        }

        /// <summary>
        /// True when any cleaner or the registry defragmenter is on, or when the disk defragmenter
        /// is explicitly true; a null disk defragmenter setting counts as off.
        /// </summary>
        private bool VerifyTuneupConfigSettings()
        {
            bool check = false;
            TuneupConfigSettings setting = _tuneupConfigSettingManager.GetConfigSetting();
            if (setting.HardDiskCleaner || setting.RegistryCleaner || setting.RegistryDefragmenter)
            {
                check = true;
            }
            else if (setting.HardDiskDefragmenter.HasValue)
            {
                if (setting.HardDiskDefragmenter.Value)
                {
                    check = true;
                }
            }

            return check;
        }

        #endregion
        /// <summary>
        /// Returns false before the first report and whenever any category has no checks. In the
        /// latter case, with no operation running, it offers to run a full check, subject to the
        /// UAC notice. It returns true only when all three categories hold results.
        /// </summary>
        public bool IsOneClickCareValid()
        {

            var result = true;
            if (!_occReportInitialized)
                result = false;
            else if (!ValidPerformance || !ValidSystemSettings || !ValidSecurity)
            {
                result = false;
                //Not ran for the first time and result not available             
                if (!_operationInProgress)
                {
                    string message = _localizationService.GetLocalizedResource<string>("OneClickCarePL", "02.02_Message_1");
                    var tResult = ShowStandardTaskDialog(message,
                                                     TaskDialogStandardButtons.No | TaskDialogStandardButtons.Yes);
                    if (tResult == TaskDialogResult.Yes)
                    {
                        if (_userAccessControl.Value.IsUACDisabled())
                        {
                            var messageNoUAC = _localizationService.GetLocalizedResource<string>(null, "NoticeForUACSetting");
                            ShowStandardTaskDialog(messageNoUAC);
                            return result;
                        }
                        _operationInProgress = true;
                        // The busy flag is held until UpdateCompletedOperation, as in ExecuteOCC;
                        // a check that did not start clears it here.
                        if (!_oneClickCare.BeginOneClickCare(FixType.All, CheckType.User))
                            _operationInProgress = false;
                    }
                }

            }
            // Raises PropertyChanged for FilterRefreshEnabled; for the known categories the getter
            // recomputes the real value from the Valid properties.
            FilterRefreshEnabled = true;
            return result;
        }

        /// <summary>
        /// For each category bit in fix, recomputes the tile state and issue tooltip from the raw
        /// checks and refreshes the wrapper list. May run on the report thread, so the wrapper
        /// changes for performance and security go through the UI dispatcher. Example:
        /// FixType.Security updates only the security tile and its wrappers.
        /// </summary>
        public void RefreshOCCStates(FixType fix = FixType.All)
        {
            string state = string.Empty;
            int issues = 0;

            //Performance
            if ((fix & FixType.Performance) != 0)
            {
                GetTileState(PerformanceChecks, ref state, ref issues);
                PerformanceState = state;
                // This can run from the report thread started in the constructor before MEF sets
                // the field, so the service is resolved directly; the later branches reuse the
                // field set here.
                if (_localizationService == null)
                    _localizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
                PerformanceStateTooltip = string.Format(_localizationService.GetLocalizedResource<string>("OneClickCarePL", "02.00_Tooltip_2a"), issues);
                Trace.WriteLine("RefreshOCCStates: " + fix.ToString());
                if (PerformanceChecks != null)
                {
                    // The clear and each add run synchronously on the UI dispatcher, since
                    // collections behind WPF views must change on the UI thread. Items with an
                    // empty TaskName get no wrapper.
                    Action performanceClearCollecction = () =>
                    {
                        if (PerformanceChecksWithCommand != null
                            && PerformanceChecksWithCommand.Count > 0)
                        {
                            PerformanceChecksWithCommand.Clear();
                        }
                    };
                    AppCore.UIDispatcher.Invoke(performanceClearCollecction, DispatcherPriority.Normal);

                    foreach (OCCItem occitem in PerformanceChecks)
                    {
                        // Local copy so that each queued action captures its own item.
                        OCCItem currentItem = occitem;
                        if (!string.IsNullOrEmpty(currentItem.TaskName))
                        {
                            Action performanceCollectionAdd = () =>
                            {
                                PerformanceChecksWithCommand.Add(CreateNewOCCItemWithCommand(currentItem));
                            };
                            AppCore.UIDispatcher.Invoke(performanceCollectionAdd, DispatcherPriority.Normal);
                        }
                    }
                }
            }
            //Security
            if ((fix & FixType.Security) != 0)
            {
                GetTileState(SecurityChecks, ref state, ref issues);
                SecurityState = state;
                SecurityStateTooltip = string.Format(_localizationService.GetLocalizedResource<string>("OneClickCarePL", "02.00_Tooltip_3a"), issues);
                if (SecurityChecks != null)
                {
                    Action securityCollectionClear = () =>
                    {
                        if (SecurityChecksWithCommand != null
                            && SecurityChecksWithCommand.Count > 0)
                        {
                            SecurityChecksWithCommand.Clear();
                        }
                    };
                    AppCore.UIDispatcher.Invoke(securityCollectionClear, DispatcherPriority.Normal);
                    foreach (OCCItem item in SecurityChecks)
                    {
                        OCCItem currentItem = item;
                        if (!string.IsNullOrEmpty(currentItem.TaskName))
                        {
                            Action securityCollectionAdd = () =>
                            {
                                SecurityChecksWithCommand.Add(CreateNewOCCItemWithCommand(currentItem));
                            };
                            AppCore.UIDispatcher.Invoke(securityCollectionAdd, DispatcherPriority.Normal);
                        }
                    }
                }
            }
            //System
            if ((fix & FixType.SystemSettings) != 0)
            {
                // Unlike the other two, system settings wrappers are not rebuilt. Each existing
                // wrapper with a matching TaskId gets the new item (only the first match), and
                // items without a wrapper are not added here. This runs on the calling thread.
                GetTileState(SystemSettingsChecks, ref state, ref issues);
                SystemSettingsState = state;
                SystemSettingsStateTooltip = string.Format(_localizationService.GetLocalizedResource<string>("OneClickCarePL", "02.00_Tooltip_4a"), issues);
                if (SystemSettingsChecks != null)
                {
                    foreach (OCCItem item in SystemSettingsChecks)
                    {
                        OCCItem currentItem = item;
                        var findExistingOccItem = (from h in SystemSettingsChecksWithCommand where h.OccItem.TaskId == currentItem.TaskId select h).ToList();
                        if (findExistingOccItem != null && findExistingOccItem.Count > 0)
                        {
                            findExistingOccItem[0].OccItem = currentItem;
                        }
                    }
                }
            }
            // Only a refresh covering every bit of All raises the last-check change;
            // FixType.Security alone leaves the text as it was.
            if ((fix & FixType.All) == FixType.All)
            {
                OnPropertyChanged("LastCheckDateTime");
            }

        }

        /// <summary>
        /// Creates the three raw collections, their wrapper twins and sorted views, then starts the
        /// first report fetch and mirrors raw changes into the twins. It also builds the run and
        /// fix-all commands, resolves the license helper (null on failure, with a warning logged),
        /// and subscribes to license changes.
        /// </summary>
        [ImportingConstructor]
        public OCCViewModel(IOneClickCare occ)
        {
            _oneClickCare = occ;
            _logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();

            PerformanceChecks = new ObservableCollection<OCCItem>();
            PerformanceChecksWithCommand = new ObservableCollection<OCCItemWithCommand>();
            // One SortDescription shared by all three views orders wrappers by their item's
            // SortIndex, ascending.
            SortDescription sortBySortIndex = new SortDescription("OccItem.SortIndex", ListSortDirection.Ascending);
            PerformanceChecksView = CollectionViewSource.GetDefaultView(PerformanceChecksWithCommand);
            PerformanceChecksView.SortDescriptions.Add(sortBySortIndex);

            SystemSettingsChecks = new ObservableCollection<OCCItem>();
            SystemSettingsChecksWithCommand = new ObservableCollection<OCCItemWithCommand>();
            SystemSettingsChecksView = CollectionViewSource.GetDefaultView(SystemSettingsChecksWithCommand);
            SystemSettingsChecksView.SortDescriptions.Add(sortBySortIndex);

            SecurityChecks = new ObservableCollection<OCCItem>();
            SecurityChecksWithCommand = new ObservableCollection<OCCItemWithCommand>();
            SecurityChecksView = CollectionViewSource.GetDefaultView(SecurityChecksWithCommand);
            SecurityChecksView.SortDescriptions.Add(sortBySortIndex);

            // The callback is set before the first fetch starts so that fetch reports back, and
            // the collections exist first because the worker passes them to the service.
            _occReportReceived = OCCReportHasBeenReceived;
            GetOCCReport();
            UpdateUICollection();

            RunOCCCommand = new DelegateCommand<FixType>(ExecuteOCC, CanExecuteOCC, LockType.DisableUI);
            FixAllCommand = new DelegateCommand<FixType>(ExecuteFixAll, CanExecuteFixAll, LockType.DisableUI);

            try
            {
                _iic = AppCore.ApplicationService.GetInstanceOf<ITalneniaCommon>();
            }
            catch (Exception ex)
            {
                _iic = null;
                _logger.Log("Unable to create ITalneniaCommon. " + ex.Message, WelbeLio.Logger.Category.Warning, Priority.High);
            }

            // License status changes are delivered on the UI thread and trigger a full refresh.
            CrossModuleCommunication<TalneniaLicenseStatusChange>.Subscribe(TalneniaActivated, DispatchThread.UI);
        }

        private void TalneniaActivated(TalneniaLicenseStatusChange change)
        {
            RefreshOCCStates(FixType.All);
        }

        /// <summary>
        /// Completion entry point: refreshes the categories in fix before clearing the busy flag,
        /// so a new operation can start only after the refresh.
        /// </summary>
        public void UpdateCompletedOperation(int result, OCCOperation operation, FixType fix = FixType.All)
        {
            RefreshOCCStates(fix);
            _operationInProgress = false;
        }
    }
}
