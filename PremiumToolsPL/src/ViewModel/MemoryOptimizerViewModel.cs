namespace PremiumToolsPL.ViewModel
{
    using System;
    using System.Collections.Specialized;
    using System.ComponentModel.Composition;
    using System.Globalization;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using System.Xml.Linq;

    using WelbeLio.APIs;
    using WelbeLio.App;
    using WelbeLio.BaseClasses;
    using WelbeLio.Localization;
    using WelbeLio.Logger;
    using WelbeLio.ProgressBar;
    using WelbeLio.StateManager;

    using PELVOVANIntegrations.Tools;

    /// <summary>
    /// Represents a view model for <see cref="MemoryOptimizerView"/>.
    /// </summary>
    [Export]
    internal class MemoryOptimizerViewModel : BaseViewModel, IMemoryOptimizerCallback
    {
        #region Constants and Fields

        /// <summary>
        /// Float so that dividing a byte count by it keeps the fraction, e.g. 2147483648 bytes /
        /// GigaByte = 2.0 and 1610612736 bytes = 1.5.
        /// </summary>
        private const float GigaByte = 1024 * 1024 * 1024;

        /// <summary>
        /// An instance of <see cref="IProgressData"/> used to report progress.
        /// </summary>
        private readonly IProgressData _progress = AppCore.ApplicationService.GetInstanceOf<IProgressData>();

        /// <summary>
        /// A refernce to the logger.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// The localization service instance to localize text.
        /// </summary>
        private readonly ILocalizationService _localizationService;

        /// <summary>
        /// The <see cref="IMemoryOptimizer"/> service.
        /// </summary>
        private readonly IMemoryOptimizer _memoryOptimizer;

        /// <summary>
        /// A reference to the localized progress text during compaction.
        /// </summary>
        private readonly string _progressBrandingLocalized;

        /// <summary>
        /// A reference to the localized analyzing progress text during analysis.
        /// </summary>
        private readonly string _progressTextAnalysing;

        /// <summary>
        /// A reference to the localized cancelling progress text during compaction.
        /// </summary>
        private readonly string _progressTextCancelling;

        /// <summary>
        /// A reference to the localized progress text during compaction.
        /// </summary>
        private readonly string _progressTextOptimizing;

        /// <summary>
        /// A reference to the localized title string.
        /// </summary>
        private readonly string _titleLocalized;

        /// <summary>
        /// The available memory in the system.
        /// </summary>
        private float _available;

        /// <summary>
        /// The available percentage in the system.
        /// </summary>
        private float _availablePercent;

        /// <summary>
        /// Specifies whether the compaction was cancelled.
        /// </summary>
        private bool _cancelled;

        /// <summary>
        /// The localized description for the MemoryOptimizer plugin.
        /// </summary>
        private string _filterPluginDescription;

        /// <summary>
        /// The in use memory in the system.
        /// </summary>
        private float _inUse;

        /// <summary>
        /// Holds optimize status.
        /// </summary>
        private string _optStatus;

        /// <summary>
        /// The recovation memory from the system.
        /// </summary>
        private float _recovered;

        /// <summary>
        /// The recovation percentage from the system.
        /// </summary>
        private float _recoveredPercent;

        /// <summary>
        /// Specifies whether a memory optimize or analysis is ongoing.
        /// </summary>
        private bool _running;

        /// <summary>
        /// The stage of the wizard.
        /// </summary>
        private int _stage;

        /// <summary>
        /// The total memory in the system.
        /// </summary>
        private float _total;

        /// <summary>
        /// Signals complete of the fast compaction with deep memory cleanup.
        /// </summary>
        private readonly AutoResetEvent _completionEvent = new AutoResetEvent(false);

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryOptimizerViewModel"/> class.
        /// </summary>
        /// <param name="localizationService">
        /// The localization service instance to localize text.</param>
        /// <param name="logger">
        /// The <see cref="ILogger"/> instance</param>
        [ImportingConstructor]
        public MemoryOptimizerViewModel(ILocalizationService localizationService, ILogger logger)
        {
            this._logger = logger;
            this._localizationService = localizationService;

            // The wizard starts on stage 1; NextCmd, BackCmd, OnCompactionComplete and CancelStage
            // move it from here.
            this.Stage = 1;
            this.FilterPluginDescription = this.GetString("08.56_InstructionalText_C1");
            this.FilterPluginTitle = this.GetString("08.56_NavBar_A");

            // load localized strings.
            this._titleLocalized = localizationService.GetLocalizedResource<string>("PremiumTools", "08.60_Heading_1");
            // These strings are loaded once here so that the progress bar can be filled later from
            // worker threads without calling the localization service again.
            this._progressBrandingLocalized = localizationService.GetLocalizedResource<string>(
                "PremiumTools", "08.60_LinkText_5");
            this._progressTextOptimizing = localizationService.GetLocalizedResource<string>(
                "PremiumTools", "08.60_ProcressName_2a");
            this._progressTextCancelling = localizationService.GetLocalizedResource<string>(
                "PremiumTools", "08.60_ProcressName_2b");
            this._progressTextAnalysing = localizationService.GetLocalizedResource<string>(
                "PremiumTools", "08.60_ProcressName_2c");

            // setup the commands
            this.NextCmd = new DelegateCommand(this.Optimize, o => !this._running);
            // Back has no lower bound of its own; stopping it below stage 1 is left to the view.
            this.BackCmd = new DelegateCommand(() => this.Stage -= 1, o => !this._running);
            this.RefreshCmd = new DelegateCommand(this.Analyze, o => !this._running);

            // setup and start memory analysis
            this._memoryOptimizer = AppCore.ApplicationService.GetInstanceOf<IMemoryOptimizer>();
            this._memoryOptimizer.LocalCallback = this;
            // The first analysis runs while the view model is still being built, so _running is
            // true and all three commands start disabled until the result comes back.
            this.Analyze();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the recovered memory from the system.
        /// </summary>
        public float Recovered
        {
            get
            {
                return this._recovered;
            }

            set
            {
                this.Set("Recovered", ref this._recovered, value);
            }
        }

        /// <summary>
        /// Gets or sets the recovered percentage from the system.
        /// </summary>
        public float RecoveredPercent
        {
            get
            {
                return this._recoveredPercent;
            }

            set
            {
                this.Set("RecoveredPercent", ref this._recoveredPercent, value);
            }
        }

        /// <summary>
        /// Gets or sets the available memory in the system.
        /// </summary>
        public float Available
        {
            get
            {
                return this._available;
            }

            // Setting Available, InUse or Total each recomputes AvailablePercent, so the
            // percentage follows whichever of the three changed last.
            set
            {
                this.Set("Available", ref this._available, value);
                this.SetAvailablePercentage();
            }
        }

        /// <summary>
        /// Gets or sets the available memory in the system.
        /// </summary>
        public float AvailablePercent
        {
            get
            {
                return this._availablePercent;
            }

            set
            {
                this.Set("AvailablePercent", ref this._availablePercent, value);
            }
        }

        /// <summary>
        /// Gets or sets the in use memory in the system.
        /// </summary>
        public float InUse
        {
            get
            {
                return this._inUse;
            }

            set
            {
                this.Set("InUse", ref this._inUse, value);
                this.SetAvailablePercentage();
            }
        }

        /// <summary>
        /// Gets or sets the total memory in the system.
        /// </summary>
        public float Total
        {
            get
            {
                return this._total;
            }

            set
            {
                this.Set("Total", ref this._total, value);
                this.SetAvailablePercentage();
            }
        }

        /// <summary>
        /// Gets or sets the localized title of the filter plugin.
        /// </summary>
        public string FilterPluginTitle { get; set; }

        /// <summary>
        /// Gets or sets optimize result.
        /// </summary>
        public string OptStatus
        {
            get
            {
                return this._optStatus;
            }

            set
            {
                this.Set("OptStatus", ref this._optStatus, value);
            }
        }

        /// <summary>
        /// Gets or sets the localized description of the filter plugin.
        /// </summary>
        public string FilterPluginDescription
        {
            get
            {
                return this._filterPluginDescription;
            }

            set
            {
                this.Set("FilterPluginDescription", ref this._filterPluginDescription, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the deep optimization option was selected.
        /// </summary>
        public bool DeepOption { get; set; }

        /// <summary>
        /// Gets or sets the stage of the wizard.
        /// </summary>
        public int Stage
        {
            get
            {
                return this._stage;
            }

            set
            {
                this.Set("Stage", ref this._stage, value);
            }
        }

        /// <summary>
        /// Gets or sets the next command.
        /// </summary>
        public DelegateCommand NextCmd { get; set; }

        /// <summary>
        /// Gets or sets the back command.
        /// </summary>
        public DelegateCommand BackCmd { get; set; }

        /// <summary>
        /// Gets or sets the analyze command.
        /// </summary>
        public DelegateCommand RefreshCmd { get; set; }
        #endregion

        #region Interface Implementations

        /// <summary>
        /// It is called when the IMemoryOptimizer needs to report progress.
        /// </summary>
        /// <param name="operation">
        /// The current tool operation.
        /// </param>
        /// <param name="percent">
        /// An integer value representing a percentage.
        /// </param>
        /// <param name="overallPercent">
        /// An integer value representing an overall percentage.
        /// </param>
        /// <param name="message">
        /// The optional messages.
        /// </param>
        /// <param name="isIndeterminate">
        /// A value to indictate whether the progress bar is indeterminate.
        /// </param>
        public void OnProgress(ToolOperations operation, int percent, int overallPercent, string message, bool isIndeterminate)
        {
            // Only the per-step percent reaches the progress bar; overallPercent, message and
            // isIndeterminate are not used.
            this._progress.Progress = percent;
        }

        /// <summary>
        /// It is invoked when memory analysis has been completed.
        /// </summary>
        /// <param name="result">The analysis result.</param>
        public void OnAnalyzeComplete(string result)
        {
            // _running is cleared before parsing, so the commands are enabled again even when the
            // result cannot be parsed and the early return below is taken.
            this._running = false;
            XElement element;
            try
            {
                // A result that is not XML causes a quiet return and the previous figures stay on
                // screen; a missing summary element skips straight to the Total update.
                element = XElement.Parse(result).Element("summary");
            }
            catch (Exception)
            {
                return;
            }

            if (element != null)
            {
                var memory = element.Attribute("free_memory");
                if (memory != null)
                {
                    // Attributes are read as whole byte counts and turned into gigabytes, e.g.
                    // "4294967296" becomes 4.0. A non-numeric or fractional value makes long.Parse
                    // throw out of this callback.
                    this.Available = (long.Parse(memory.Value) / GigaByte);
                }

                memory = element.Attribute("used_memory");
                if (memory != null)
                {
                    this.InUse = (long.Parse(memory.Value) / GigaByte);
                }
            }

            // Total is always worked out as used plus free and is never read from the result, so
            // missing attributes leave Total built from the old values.
            this.Total = this.InUse + this.Available;
            // The command CanExecute checks read _running, which WPF does not watch, so the
            // requery is forced here to re-enable the buttons.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// When onToolStart is called, this indicates a tool or operation has started.
        /// </summary>
        /// <param name="tool">
        /// The tool for which the operation has just started. The tool parameter may be <see cref="ToolTypes.None"/>
        /// in rare cases where there is no tool associated with the operation.
        /// </param>
        /// <param name="operation">
        /// The operationfor which the start has occurred.
        /// </param>
        public void OnToolStart(ToolTypes tool, ToolOperations operation)
        {
        }

        /// <summary>
        /// When OnToolEnd is called, this indicates the end of a tool or operation occurred.
        /// </summary>
        /// <param name="tool">
        /// The tool for which the operation has just started. The tool parameter may be <see cref="ToolTypes.None"/>
        /// in rare cases where there is no tool associated with the operation.
        /// </param>
        /// <param name="operation">
        /// The operation for which the end has occurred.
        /// </param>
        public void OnToolEnd(ToolTypes tool, ToolOperations operation)
        {
            // Hides the shared progress bar when any tool or operation ends, including an analysis
            // or a cancelled compaction.
            this._progress.IsVisible = false;
            this._progress.InOCC = true;
        }

        /// <summary>
        /// It is invoked when compaction has been completed.
        /// </summary>
        /// <param name="result">
        /// The compaction result.
        /// </param>
        public void OnCompactionComplete(string result)
        {
            // The event is set before parsing, so the waiting Optimize task is released even when
            // the result is malformed and the method returns early.
            this._completionEvent.Set();

            this._running = false;
            XElement element;
            try
            {
                element = XElement.Parse(result).Element("summary");
            }
            catch (Exception)
            {
                return;
            }

            if (element != null)
            {
                // Unlike the analysis path, every attribute must be present here; a missing one
                // throws NullReferenceException out of this callback after the waiter has already
                // been released.
                this.Available = float.Parse(element.Attribute("free_memory").Value, CultureInfo.InvariantCulture) / (1024 * 1024 * 1024);
                this.InUse = float.Parse(element.Attribute("used_memory").Value, CultureInfo.InvariantCulture) / (1024 * 1024 * 1024);
                this.Recovered = float.Parse(element.Attribute("recovered_memory").Value, CultureInfo.InvariantCulture) / (1024 * 1024 * 1024);
                // recovered_pct arrives on a 0–100 scale and is kept as a fraction, e.g. "25"
                // gives 0.25.
                this.RecoveredPercent = float.Parse(element.Attribute("recovered_pct").Value, CultureInfo.InvariantCulture) / 100;
            }

            this._running = false;
            // Moves the wizard to the results stage. This happens only when parsing succeeds, so a
            // malformed result leaves the stage as it was.
            this.Stage += 1;
            CommandManager.InvalidateRequerySuggested();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Set available percentage
        /// </summary>
        private void SetAvailablePercentage()
        {
            // Skipped when either value is zero, to avoid dividing by zero and to keep the last
            // shown percentage while an analysis refills the values one at a time.
            if ((this._available != 0) && (this._total != 0))
            {
                // The two 1024³ factors cancel, so this is available / total as a fraction, e.g. 2
                // / 8 = 0.25. The field is set directly and the change event is raised once below.
                this._availablePercent = (this._available * (1024 * 1024 * 1024)) / (this._total * 1024 * 1024 * 1024);
                this.OnPropertyChanged("AvailablePercent");
            }
        }

        /// <summary>
        /// Retrieves a localized string from the localizationService.
        /// </summary>
        /// <param name="id">
        /// id of the string.
        /// </param>
        /// <returns>
        /// the localized string.
        /// </returns>
        private string GetString(string id)
        {
            return this._localizationService.GetLocalizedResource("PremiumTools", id).ToString();
        }

        /// <summary>
        /// Requests the MemoryOptimizer for the analysis.
        /// </summary>
        public void Analyze()
        {
            // _running is set before the request, so a callback that comes back quickly cannot be
            // overwritten by this assignment.
            this._running = true;
            this.StartProgressBar(true, true);
            this._memoryOptimizer.StartAnalyze(null);
        }

        /// <summary>
        /// Calls the compact method and waits for the complete event.
        /// </summary>
        private void Optimize()
        {
            // Reset before each run, because CancelStage only ever sets it to true and the status
            // text below reads it.
            _cancelled = false;
            // The work runs on a pool thread because WaitOne below blocks until the optimizer
            // reports completion.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // request lock for the premiumtools module
                    if (AppCore.StateManager.RequestLock(this, LockType.ExclusiveLock))
                    {
                        try
                        {
                            // wait for complete of the compaction process
                            this.Compact();
                            // This waits with no timeout. If OnCompactionComplete is never called,
                            // this thread and the exclusive lock stay held.
                            this._completionEvent.WaitOne();
                            // After a cancel the cancelled-result text is chosen; otherwise the
                            // normal completion text is used.
                            this.OptStatus = this.GetString(_cancelled ? "08.57_Section_1b" : "08.57_Section_1");
                        }
                        catch (Exception)
                        {
                            this._logger.Log("Catch an exception while performing memory optimize.", WelbeLio.Logger.Category.Exception, WelbeLio.Logger.Priority.High);
                        }
                        finally
                        {
                            // The lock is released only if it is still held, in case it was
                            // released elsewhere while waiting.
                            if (AppCore.StateManager.IsLocked(LockType.ExclusiveLock))
                            {
                                AppCore.StateManager.ReleaseLock(LockType.ExclusiveLock);
                            }
                        }
                    }
                    else
                    {
                        this._logger.Log("Unable to acquire exclusive lock for memory optimization", WelbeLio.Logger.Category.Warning, WelbeLio.Logger.Priority.High);
                    }
                }
                catch (Exception)
                {
                    this._logger.Log("Catch an exception while requesting exclusive lock.", WelbeLio.Logger.Category.Exception, WelbeLio.Logger.Priority.High);
                }
            });
        }

        /// <summary>
        /// Requests the MemoryOptimizer for the compaction.
        /// </summary>
        public void Compact()
        {
            this._running = true;
            this.StartProgressBar(false, false);
            // The deep flag is passed as the text "True" or "False", taken from bool.ToString.
            StringDictionary options = new StringDictionary { { "deep", this.DeepOption.ToString() } };
            this._memoryOptimizer.StartCompaction(options);
        }

        /// <summary>
        /// Update progress data.
        /// </summary>
        /// <param name="isAnalyze">Analyzing.</param>
        /// <param name="cancelEnabled">Cancel option is enable while optimizing.</param>
        private void StartProgressBar(bool isAnalyze, bool cancelEnabled = true)
        {
            // The indeterminate flag is turned off and then on again, so a change notification
            // fires even when it was already true.
            this._progress.IsIndeterminateProgress = false;
            this._progress.Title = this._titleLocalized;
            this._progress.IsIndeterminateProgress = true;
            // InOCC is false while a tool runs; OnToolEnd and CancelStage set it back to true.
            this._progress.InOCC = false;
            this._progress.ToolBranding = this._progressBrandingLocalized;
            this._progress.IsVisible = true;
            if (isAnalyze)
            {
                this._progress.Description = this._progressTextAnalysing;
                this._progress.EnableCancelButton = false;
            }
            else
            {
                this._progress.Description = this._progressTextOptimizing;
                this._progress.EnableCancelButton = cancelEnabled;
                // Removing the handler before adding it keeps exactly one subscription, so
                // repeated optimizations never call CancelStage more than once per click.
                this._progress.CancelRequested -= this.CancelStage;
                this._progress.CancelRequested += this.CancelStage;
            }
            // IsVisible is set a second time after the description and cancel settings, so the bar
            // is shown with the final text.
            this._progress.IsVisible = true;
        }

        /// <summary>
        /// Called when close button on progress bar is pressed.
        /// </summary>
        /// <param name="sender">.</param>
        /// <param name="args">.</param>
        private void CancelStage(object sender, EventArgs args)
        {
            this._progress.Description = this._progressTextCancelling;
            // Set before Cancel is called, so a completion that arrives during the cancel already
            // sees the flag and reports the cancelled text.
            this._cancelled = true;
            this._progress.InOCC = true;
            this._memoryOptimizer.Cancel();
            this._progress.IsVisible = false;
            // The field is changed directly, so no Stage change notification is raised here.
            // OnCompactionComplete may still add one to the stage later.
            this._stage--;
            // The handler unsubscribes itself, so a second click cannot cancel again;
            // StartProgressBar subscribes it again on the next run.
            this._progress.CancelRequested -= this.CancelStage;
        }
        #endregion
    }
}
