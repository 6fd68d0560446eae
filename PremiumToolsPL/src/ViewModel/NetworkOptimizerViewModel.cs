/*
 * Drives a network optimization from a staged page. The constructor loads localized texts, wires
 * the Next, Back and Restart commands and registers this instance as the optimizer's callback.
 * Next starts OptimizeAsync on a worker task, which shows the progress bar, takes the
 * application's Normal lock, starts the optimizer and blocks on an AutoResetEvent.
 * OnOptimizeComplete or the progress bar's cancel handler sets that event; the worker then
 * advances Stage unless cancelled and releases the lock. _running and the progress-bar state are
 * shared flags that the completion, cancel and failure paths clear.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using WelbeLio.BaseClasses;
using WelbeLio.ProgressBar;
using WelbeLio.Logger;
using WelbeLio.Localization;
using PELVOVANIntegrations.Tools;
using IIoloCommon = PELVOVANIntegrations.Tools.ITalneniaCommon;

namespace PremiumToolsPL.ViewModel
{
    /// <summary>
    /// Export without a contract type registers the class under its own type.
    /// </summary>
    [Export]
    class NetworkOptimizerViewModel : BaseViewModel, INetworkOptimizerCallBack
    {
        private readonly INetworkOptimizer _netOptimizer;

        private readonly IProgressData _progress = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<IProgressData>();
        private readonly ILogger _logger;
        private readonly string _progressBrandingLocalized;
        private readonly string _progressTextLocalized;
        private readonly string _progressTitleLocalized;
        private bool _cancelled;

        private readonly AutoResetEvent _completionEvent = new AutoResetEvent(false);
        private string _filterPluginDescription;
        private bool _lan = true;
        private bool _running;
        private int _stage;
        /// <summary>
        /// Field imports are filled after the importing constructor runs, so this is not available
        /// inside the constructor; only CleanUpAndRestart uses it.
        /// </summary>
        [Import]
        private IIoloCommon _ioloCommon;

        [ImportingConstructor]
        public NetworkOptimizerViewModel(ILocalizationService localizationService, ILogger logger)
        {

            _logger = logger;

            Stage = 1;

            FilterPluginDescription = localizationService.GetLocalizedResource<string>("PremiumTools", "08.51_InstructionalText_C1");
            FilterPluginTitle = localizationService.GetLocalizedResource<string>("PremiumTools", "08.51_PageTitle_C");

            _progressTitleLocalized = localizationService.GetLocalizedResource<string>("PremiumTools", "08.58_Heading_1");
            _progressBrandingLocalized = localizationService.GetLocalizedResource<string>("PremiumTools", "08.58_LinkText_5");
            _progressTextLocalized = localizationService.GetLocalizedResource<string>("PremiumTools", "05.58_ProcessName_2a");

            // The predicate allows Next only while no run is in progress and at least one
            // connection type is chosen; Lan starts true, so it allows Next at first.
            NextCmd = new DelegateCommand(Optimize, o => !_running && (Lan || DialUp));
            // Back steps Stage down by one with no lower bound.
            BackCmd = new DelegateCommand(() => Stage -= 1);
            RestartCmd = new DelegateCommand(CleanUpAndRestart);

            _netOptimizer = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<INetworkOptimizer>();
            // Registering here routes OnProgress, OnToolEnd and OnOptimizeComplete from the
            // optimizer to this instance.
            _netOptimizer.LocalCallback = this;

            CheckForDialUpAndBroadbandDevice();
        }


        /// <summary>
        /// Releases the license service objects before asking the system to restart.
        /// </summary>
        void CleanUpAndRestart()
        {
            _ioloCommon.ReleaseIoloObjects();
            MiteVel.Utilities.SysUtils.ShutdownOrRestart(true);
        }


        void CheckForDialUpAndBroadbandDevice()
        {
        }

        #region INetworkOptimizerCallBack Members

        /// <summary>
        /// Only the per-tool percent is shown; the overall percent, message and indeterminate flag
        /// are not used.
        /// </summary>
        public void OnProgress(ToolOperations operation, int percent, int overallPercent, string message, bool isIndeterminate)
        {
            _progress.Progress = percent;
        }

        public string FilterPluginTitle { get; set; }

        public void OnToolStart(ToolTypes tool, ToolOperations operation)
        {
        }

        public void OnToolEnd(ToolTypes tool, ToolOperations operation)
        {
            _progress.IsVisible = false;
            _progress.InOCC = true;
        }

        /// <summary>
        /// Setting the event releases the worker blocked in OptimizeAsync.
        /// </summary>
        public void OnOptimizeComplete()
        {
            _progress.IsVisible = false;
            _progress.InOCC = true;
            _completionEvent.Set();
            _running = false;
        }

        public void OnAnalyzeComplete(bool result)
        {
        }

        #endregion

        public bool Lan
        {
            get { return _lan; }

            set
            {
                _lan = value;
            }
        }

        public bool DialUp { get; set; }

        public string FilterPluginDescription
        {
            get { return _filterPluginDescription; }
            set { Set("FilterPluginDescription", ref _filterPluginDescription, value); }
        }

        public int Stage
        {
            get { return _stage; }

            set
            {
                switch (value)
                {
                    case 1:
                        break;
                    case 2:
                        break;
                }

                // The worker raises Stage from 1 to 2 after a run that was not cancelled.
                Set("Stage", ref _stage, value);
            }
        }


        public DelegateCommand NextCmd { get; set; }
        public DelegateCommand BackCmd { get; set; }
        public DelegateCommand RestartCmd { get; set; }


        /// <summary>
        /// _cancelled is reset before the task starts, so a cancel from an earlier run cannot
        /// suppress this run's stage advance.
        /// </summary>
        void Optimize()
        {
            _cancelled = false;
            // The work runs on a thread-pool task because it blocks on the completion event.
            Task.Factory.StartNew(OptimizeAsync);
        }

        void OptimizeAsync()
        {
            // Set before the lock is requested, and cleared by completion, cancel, a failed lock
            // or an error while optimizing.
            _running = true;

            StartProgressBar();

            try
            {

                if (WelbeLio.App.AppCore.StateManager.RequestLock(this, WelbeLio.StateManager.LockType.Normal))
                {
                    try
                    {
                        StringDictionary devInfo = new StringDictionary();

                        // Lan takes precedence: with both Lan and DialUp set, Ethernet is used.
                        // The device dictionary is passed empty.
                        NetworkConnectionTypes conType = Lan ? NetworkConnectionTypes.Ethernet : NetworkConnectionTypes.DialUp;
                        _netOptimizer.StartOptimize(conType, devInfo);

                        // Blocks until OnOptimizeComplete or the cancel handler sets the event;
                        // the AutoResetEvent resets itself after releasing this one wait.
                        _completionEvent.WaitOne();

                        // Read after the wait, so a cancel that set _cancelled before signalling
                        // leaves Stage unchanged.
                        if (!_cancelled)
                            Stage = Stage + 1;
                    }
                    catch (Exception ex)
                    {
                        _logger.Log("Catch an exception while performing network optimize: " + ex, Category.Exception, Priority.Medium);
                        ResetRunState();
                    }
                    finally
                    {
                        // Runs after success and after exceptions alike, so the lock taken by
                        // RequestLock is released on both paths.
                        if (WelbeLio.App.AppCore.StateManager.IsLocked(WelbeLio.StateManager.LockType.Normal))
                            WelbeLio.App.AppCore.StateManager.ReleaseLock(WelbeLio.StateManager.LockType.Normal);
                    }
                }
                else
                {
                    _logger.Log("Unable to acquire exclusive lock for network optimization", Category.Warning, Priority.Medium);
                    ResetRunState();
                }   
            }
            catch
            {
                // Reached when RequestLock itself throws, or when the inner catch or else branch
                // throws while logging or resetting.
                _logger.Log("Catch an exception while requesting exclusive lock.", Category.Exception, Priority.Medium);
                ResetRunState();
            }
        }

        /// <summary>
        /// Restores the idle state on exits where no completion is pending, matching
        /// OnOptimizeComplete without setting the event.
        /// </summary>
        private void ResetRunState()
        {
            _running = false;
            _progress.InOCC = true;
            _progress.IsVisible = false;
        }

        void StartProgressBar()
        {
            _progress.IsIndeterminateProgress = false;
            // doubling the assignment is to trigger the right binding change-- IsIndeterminate is biding-mode-OneWayToSource, so the UI cannot just tweak it
            _progress.Title = _progressTitleLocalized;
            _progress.IsIndeterminateProgress = true;
            _progress.InOCC = false;
            _progress.ToolBranding = _progressBrandingLocalized;
            _progress.IsVisible = true;
            _progress.Description = _progressTextLocalized;

            _progress.EnableCancelButton = false;

            _progress.CancelRequested += delegate
                                             {
                                                 // _cancelled is set before the event so the worker,
                                                 // once released, sees it and skips the stage
                                                 // advance; the optimizer is asked to cancel before
                                                 // the worker is released.
                                                 _cancelled = true;
                                                 _netOptimizer.Cancel();
                                                 _completionEvent.Set();
                                                 _running = false;
                                                 _progress.InOCC = true;
                                                 _progress.IsVisible = false;
                                             };

            _progress.IsVisible = true;
        }
    }
}
