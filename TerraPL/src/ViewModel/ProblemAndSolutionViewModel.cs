/*
 * Shows a list of detected problems and their candidate solutions. It lets the user select a
 * problem, run one of its solutions and answer a follow-up feedback question. Each inference
 * snapshot from the inference provider passes through OnInferenceChanged: GetPendingFeedbackList
 * rebuilds the feedback state, and RefreshInference rebuilds TmpProblems sorted by severity.
 * Background tasks then copy TmpProblems into Problems, and TmpSolutions into
 * SelectedProblemSolutions, one item at a time on the UI dispatcher. A solution either opens a URL
 * and publishes a serialized payload to the admin process after a delay, or publishes it at once;
 * completion returns through OnCrossPluginCommand and may start the feedback flow, whose answer
 * arrives in SaveUserFeedback. Refreshes and highlight changes that arrive while a mask window is
 * visible or a solution is selected are stored as deferred actions and replayed after feedback is
 * saved or a fix completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel.Composition;

using WelbeLio;
using WelbeLio.BaseClasses;
using WelbeLio.App;
using WelbeLio.Localization;
using WelbeLio.StateManager;
using WelbeLio.Metrics;
using WelbeLio.PubSub;
using WelbeLio.PubSub.ProcessBridge;

using Solution.Types.CommandXME;
using Solution.Types.InferenceEngine;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.Time;

using TerraAPI.Factory;
using TerraAPI.Providers;
using Solution.ServiceCore.Helpers;
using Solution.InferenceEngineCore.InferenceEngine;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Threading.Tasks;
using System.Threading;
using System.Diagnostics;
using WelbeLio.Logger;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Runtime.InteropServices;


using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using TerraPL.Model;
using TerraPL.View;

namespace TerraPL.ViewModel
{
    /// <summary>
    /// Exported to MEF under its own type. The constructor resolves each service from the
    /// application service locator when its field is still null at construction time, so it works
    /// whether or not the imports are already set.
    /// </summary>
    [Export(typeof(ProblemAndSolutionViewModel))]
    public class ProblemAndSolutionViewModel : BaseViewModel
    {
        /// <summary>
        /// Static, so it is shared by every instance: PublishUiDisplayedCommand is sent once, for
        /// the first non-null inference seen by any instance.
        /// </summary>
        private static bool _hasPublished = false;

        /// <summary>
        /// Static locks held by TransferTmpSolutionList and TransferTmpProblemList for their whole
        /// loop. A newly started transfer therefore waits until a cancelled one has left its loop
        /// before it recreates the target collection.
        /// </summary>
        private static readonly object _solutionLock = new object();
        private static readonly object _issueLock = new object();

        #region Event
        private const string UNKNOWN_PROBLEM_ID = "sc:UnknowProblem";
        private const string UNKNOWN_SOLUTION_ID = "sc:UnknownSolution";

        /// <summary>
        /// Raised by TransferTmpSolutionList on its worker thread with null arguments, only after
        /// every staged solution has been added; a cancelled transfer does not raise it.
        /// </summary>
        public event SolutionsAddCompletedHandler OnSolutionsAddCompleted;

        /// <summary>
        /// Raised by TransferTmpProblemList on its worker thread with null arguments, after the
        /// list is filled and the selection restored; a cancelled transfer does not raise it.
        /// </summary>
        public event ProblemsAddCompletedHandler OnProblemsAddCompleted;
        #endregion Event

        #region Properties
        /// <summary>
        /// Runs ExecuteSolution; CanExecuteFixActions decides whether the command is enabled for a
        /// given solution.
        /// </summary>
        public DelegateCommand<SolutionKnowledgeDecorator> ExecuteFixActionCommand { get; private set; }
        /// <summary>
        /// One-shot flag read by TransferTmpProblemList: when no problem is selected or
        /// highlighted, it selects the first problem and then resets this to false.
        /// </summary>
        public bool IsPortraitInit { get; set; }

        private string _problemsHeaderText = string.Empty;
        public string ProblemsHeaderText
        {
            get
            {
                return _problemsHeaderText;
            }
            set
            {
                _problemsHeaderText = value;
                OnPropertyChanged("ProblemsHeaderText");
            }
        }

        /// <summary>
        /// The problem whose solutions are in SelectedProblemSolutions. Only SelectProblem replaces
        /// it, and the fix-execution paths read its Knowledge when building payloads and metrics.
        /// </summary>
        public ProblemKnowledgeDecorator SelectedProblem { get; private set; }
        public SolutionKnowledgeDecorator SelectedSolution { get; private set; }
        public InferenceGram Inference { get; private set; }

        /// <summary>
        /// Cancellation sources for the problem and solution transfer tasks. A cancelled source
        /// cannot be reset, so the Start methods replace it after each cancel.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();
        private CancellationTokenSource _ctsSolution = new CancellationTokenSource();

        private object _objectLock = new Object();

        /// <summary>
        /// Backing store for Problems. TransferTmpProblemList fills it with the same decorator
        /// instances held in TmpProblems, so flags set on one list are visible through the other.
        /// </summary>
        private ObservableCollection<ProblemKnowledgeDecorator> _problems;
        /// <summary>
        /// Staging list built by SetHightLightIssue, sorted by severity. The problem transfer task
        /// copies it into Problems.
        /// </summary>
        public List<ProblemKnowledgeDecorator> TmpProblems { get; set; }
        /// <summary>
        /// Staging list built by SelectProblem, sorted by fix probability. The solution transfer
        /// task copies it into SelectedProblemSolutions.
        /// </summary>
        public List<SolutionKnowledgeDecorator> TmpSolutions { get; set; }

        public ObservableCollection<ProblemKnowledgeDecorator> Problems
        {
            get
            {
                return _problems;
            }
            set
            {
                // A null assignment is ignored and the previous collection is kept, so once a
                // collection has been assigned, Problems is not null.
                if (value != null)
                {
                    _problems = value;
                    OnPropertyChanged("Problems");
                }
            }
        }

        /// <summary>
        /// Set by RefreshInference to TmpProblems.Count - 1; GetIssueTitle uses it to choose the
        /// plural form of the title.
        /// </summary>
        private int _problemNum;
        private double _imageWidth;
        private string _issuesTitle;
        public string IssuesTitle
        {
            get
            {
                return _issuesTitle;
            }
            set
            {
                _issuesTitle = value;
                OnPropertyChanged("IssuesTitle");
            }
        }

        public double ImageWidth
        {
            get
            {
                return _imageWidth;
            }
            set
            {
                _imageWidth = value;
                OnPropertyChanged("ImageWidth");
            }
        }


        public int ProblemNum
        {
            get
            {
                return _problemNum;
            }
            set
            {
                _problemNum = value;
                OnPropertyChanged("ProblemNum");
            }
        }

        /// <summary>
        /// Replaced by an empty collection at the start of each solution transfer and then grown
        /// one item at a time, so readers may see a partly filled list.
        /// </summary>
        private ObservableCollection<SolutionKnowledgeDecorator> _selectedProblemSolutions;
        public ObservableCollection<SolutionKnowledgeDecorator> SelectedProblemSolutions
        {
            get
            {
                return _selectedProblemSolutions;
            }
            set
            {
                _selectedProblemSolutions = value;
                OnPropertyChanged("SelectedProblemSolutions");
            }
        }

        /// <summary>
        /// Maps a solution id to the value its DisplayFeedback should take when SelectProblem
        /// builds the solution list. ResetSolutionExecuteState() rebuilds it from the two
        /// dictionaries below. Entries are removed when the solution leaves the inference or the
        /// user answers No.
        /// </summary>
        private Dictionary<string, bool> solutionsExecuteState = new Dictionary<string, bool>();
        /// <summary>
        /// Holds the ids of solutions named by the agent's MissingFeedbacks. Each entry is added
        /// with the value false, which hides the feedback button.
        /// </summary>
        private Dictionary<string, bool> missingFeedbacksolutionsState = new Dictionary<string, bool>();
        /// <summary>
        /// Holds the ids of solutions named by the agent's InferredFeedbacks. The value is false
        /// while AskForFeedbackOn is in the future and true once it has passed.
        /// </summary>
        private Dictionary<string, bool> inferredFeedbacksolutionsState = new Dictionary<string, bool>();
        /// <summary>
        /// One-shot problem id set by SetHightLightIssue(string). SetHightLightIssue() applies it
        /// only when no problem is already highlighted or selected, and clears it once it matches a
        /// problem.
        /// </summary>
        private string _highLightId = string.Empty;

        /// <summary>
        /// While either mask is visible, OnInferenceChanged and SelectHightLightProblem defer their
        /// work. CloseMaskWindow closes both.
        /// </summary>
        public MaskWindow mask = new MaskWindow();
        public MaskWindow maskPortrait = new MaskWindow();
        #endregion Properties

        #region Fields
        /// <summary>
        /// Static import, so the provider and its InferenceChanged subscription source are shared
        /// across instances.
        /// </summary>
        [Import(typeof(IInferenceProvider))]
        private static IInferenceProvider _inferenceProvider;
        [Import]
        private IFixFactory _fixFactory;
        [Import]
        private ILocalizationService _localizationService;
        [Import]
        private ILocalizationSupport _localizationSupport;
        /// <summary>
        /// CanExecuteFixActions returns this value when the solution is not blocked by its
        /// DisplayFeedback; nothing in this class sets it to anything other than true.
        /// </summary>
        private bool _executingFixAction = true;
        /// <summary>
        /// Deferred work stored while a mask is visible or a solution is selected. Each new
        /// deferral replaces the previous one, so only the latest is kept. It runs on the UI
        /// dispatcher and is cleared once no solution in the current list is selected.
        /// </summary>
        private Action _refreshInferenceAction;
        private Action _setHightLightAction;

        System.Threading.Tasks.Task task;
        System.Threading.Tasks.Task taskSolution;
        int _transformIndex;
        /// <summary>
        /// The fix and problem that the next feedback answer belongs to. The feedback provider
        /// event and PresentMissingFeedback set them; SaveUserFeedback reads them.
        /// </summary>
        FixActionKnowledge feedbackknowledge;
        ProblemKnowledge feedbackproblem;
        [Import]
        private IFeedbackProvider _feedbackProvider;
        /// <summary>
        /// Used for both the 500 ms troubleshooter delay and the 5 s URL-launch delay. Each use
        /// creates a new timer, and each tick handler stops it first so it fires only once.
        /// </summary>
        private DispatcherTimer _transportTimer;
        /// <summary>
        /// Maps a fix id to a decorator that carries its pending missing-feedback record. Only
        /// fixes with user feedback enabled and a nonzero delay are kept, one entry per fix id. The
        /// map is rebuilt on every pending-feedback pass.
        /// </summary>
        private Dictionary<string, SolutionKnowledgeDecorator> _solutionsDictionary = new Dictionary<string, SolutionKnowledgeDecorator>();
        [Import]
        private ILogger _logger;
        /// <summary>
        /// Holds the fix between launching its URL and the delayed publish in
        /// PublishCommandTimer_Tick, which then clears it.
        /// </summary>
        private FixActionKnowledge _solutionKnowledge;
        public SolutionKnowledgeDecorator maskSolutionItem;
        /// <summary>
        /// Pending feedback items rebuilt by GetPendingFeedbackList; only items whose problem was
        /// found in the inference are added.
        /// </summary>
        private ObservableCollection<PendingFeedbackItem> _pendingFeedbackList;
        #endregion Fields

        /// <summary>
        /// Win32 call that lets the process with the given id bring its window to the foreground.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool AllowSetForegroundWindow(int processId);

        /// <summary>
        /// The constructor resolves services, subscribes to feedback events and cross-module
        /// messages, and then processes any inference that already exists. The initial
        /// OnInferenceChanged call has to come last because it uses the logger,
        /// _pendingFeedbackList and the localization services set up above it.
        /// </summary>
        [ImportingConstructor]
        public ProblemAndSolutionViewModel()
            : base()
        {
            if (_inferenceProvider == null)
            {
                _inferenceProvider = AppCore.ApplicationService.GetInstanceOf<IInferenceProvider>();
            }

            if (_localizationService == null)
            {
                _localizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
            }
            // The header format has one placeholder for the problem count and starts at "0" until
            // the first refresh runs GetIssueTitle.
            if (string.IsNullOrEmpty(_problemsHeaderText))
            {
                String temp = (string)_localizationService.GetLocalizedResource("Terra", "17.00_SubTitle_1a");
                _problemsHeaderText = String.Format(temp, "0");
            }

            if (_feedbackProvider == null)
            {
                _feedbackProvider = AppCore.ApplicationService.GetInstanceOf<IFeedbackProvider>();
            }
            // The feedback provider reports which fix and problem it is asking about through this
            // event.
            _feedbackProvider.GetUserFeedbackEvent += feedbackProvider_GetUserFeedbackEvent;

            // SaveUserFeedback receives every command-line message on the main thread and ignores
            // those whose first parameter is not a Feedback name.
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(SaveUserFeedback, DispatchThread.ApplicationMain);
            ExecuteFixActionCommand = new DelegateCommand<SolutionKnowledgeDecorator>(ExecuteSolution, CanExecuteFixActions);
            // Script-completion notifications arrive here on the cross-plugin dispatch thread.
            CrossModuleCommunication<CrossPluginCommandXME>.Subscribe(OnCrossPluginCommand, DispatchThread.CrossPlugin);

            if (_logger == null)
            {
                _logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
            }
            // Created before the first OnInferenceChanged call, because GetPendingFeedbackList
            // reads its Count and clears it.
            _pendingFeedbackList = new ObservableCollection<PendingFeedbackItem>();

            if (_localizationSupport == null)
            {
                _localizationSupport = AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>();
            }
            // Later snapshots arrive through the event; the provider's current snapshot, if any,
            // is processed right away so the view does not wait for the next change.
            _inferenceProvider.InferenceChanged += OnInferenceChanged;
            if (_inferenceProvider.Inferences != null)
            {
                OnInferenceChanged(_inferenceProvider.Inferences);
            }
        }

        #region Public Functions
        /// <summary>
        /// Restarts the transfer of TmpProblems into Problems. A task still running is cancelled
        /// and given up to 50 ms to stop. Because the new task blocks on _issueLock, it begins only
        /// after the old one has released the lock.
        /// </summary>
        public void StartAddIssuesItemTask()
        {
            try
            {
                // Only a task that has not yet ended is cancelled; a finished, faulted or
                // cancelled task is simply replaced.
                if (task != null && task.Status != TaskStatus.Canceled && task.Status != TaskStatus.RanToCompletion && task.Status != TaskStatus.Faulted)
                {
                    _cts.Cancel();
                    if (task.Status != TaskStatus.Canceled)
                    {
                        task.Wait(50);
                    }
                    _cts = new CancellationTokenSource();
                }
                // The lambda reads _cts.Token when it runs, and the token is also passed to the
                // Task so that a cancellation before start prevents it from running.
                this.task = new System.Threading.Tasks.Task(() => TransferTmpProblemList(_cts.Token), _cts.Token);
                task.Start();
            }
            catch
            {
                // Any exception here ends with a fresh source in place and no new task started on
                // this call.
                _cts = new CancellationTokenSource();
            }
        }

        /// <summary>
        /// Finds the decorator in Problems with the same id and selects it; if no id matches,
        /// nothing changes.
        /// </summary>
        public void SelectProblem(ProblemKnowledge problem)
        {
            foreach (ProblemKnowledgeDecorator d in _problems)
            {
                if (d.Knowledge.Id == problem.Id)
                {
                    SelectProblem(d, true);
                    break;
                }
            }
        }

        /// <summary>
        /// Finds the decorator with the same id in the current solution list and selects it; if
        /// none matches, nothing changes.
        /// </summary>
        public void SelectSolution(SolutionKnowledge solution)
        {
            foreach (SolutionKnowledgeDecorator d in _selectedProblemSolutions)
            {
                if (d.Knowledge.Id == solution.Id)
                {
                    SelectSolution(d);
                    break;
                }
            }
        }

        /// <summary>
        /// Marks a solution as clicked. DeselectClickSolutions clears the clicked and selected
        /// flags on every listed solution, including the one just assigned to SelectedSolution, and
        /// then only that one is flagged clicked again.
        /// </summary>
        public void ClickSolution(SolutionKnowledge solution)
        {
            foreach (SolutionKnowledgeDecorator d in _selectedProblemSolutions)
            {
                if (d.Knowledge.Id == solution.Id)
                {
                    SelectedSolution = d;
                    DeselectClickSolutions();
                    SelectedSolution.ClickedSolution = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Makes a problem current. With isSelected true it is marked Selected; with false it is
        /// only highlighted. If the problem is already current, only these two flags are swapped
        /// and the solution list is not rebuilt. Otherwise the flags are cleared on every problem,
        /// TmpSolutions is rebuilt, and a new solution transfer starts.
        /// </summary>
        public void SelectProblem(ProblemKnowledgeDecorator problem, bool isSelected = true)
        {
            // Same problem as the current one, compared by id.
            if (SelectedProblem != null && problem != null && SelectedProblem.Knowledge.Id != null
                && problem.Knowledge.Id != null && SelectedProblem.Knowledge.Id.Equals(problem.Knowledge.Id))
            {
                // Switching the current problem to highlighted clears Selected and sets
                // IsHightLight; the else branch does the reverse and also clears IsDelayQuestion.
                if (isSelected == false)
                {
                    if (SelectedProblem.Selected)
                    {
                        SelectedProblem.Selected = false;
                    }

                    if (!SelectedProblem.IsHightLight)
                    {
                        SelectedProblem.IsHightLight = true;
                    }
                }
                else
                {
                    if (!SelectedProblem.Selected)
                    {
                        SelectedProblem.Selected = true;
                    }
                    if (SelectedProblem.IsHightLight)
                    {
                        SelectedProblem.IsHightLight = false;
                    }

                    if (SelectedProblem.Selected == true)
                    {
                        SelectedProblem.IsDelayQuestion = false;
                    }
                }
                return;
            }
            else
            {
                if (SelectedProblem != null && problem != null
                    && SelectedProblem.Knowledge.Id != null)
                {
                    // Leaving a problem while one of its solutions is selected and carries a
                    // missing-feedback record sets IsDelayQuestion on the problem being left.
                    if (SelectedProblemSolutions.Where(i => i.MissingFeedbackknowledge != null && i.SelectedSolution).Any())
                    {
                        SelectedProblem.IsDelayQuestion = true;
                    }
                }
            }

            DeselectProblems();
            SelectedProblem = problem;
            if (isSelected == true)
            {
                SelectedProblem.Selected = true;
                if (SelectedProblem.Selected == true)
                {
                    SelectedProblem.IsDelayQuestion = false;
                }
            }
            else
            {
                SelectedProblem.IsHightLight = true;
            }

            // FixActionConverter leaves Knowledge null for ids it cannot resolve, and those
            // decorators are skipped.
            TmpSolutions = new List<SolutionKnowledgeDecorator>();
            foreach (SolutionKnowledgeDecorator skd in
                problem.Knowledge.SolutionIds.ConvertAll(FixActionConverter))
            {
                if (skd.Knowledge != null)
                {
                    // DisplayFeedback rule. An id with a stored state takes that state, unless the
                    // fix asks for user feedback with zero delay, in which case it is shown. An id
                    // with no stored state is shown. Example: a stored false on a fix with
                    // UserFeedbackEnabled and UserFeedbackDelay 30 stays hidden; the same fix with
                    // delay 0 is shown.
                    if (!string.IsNullOrEmpty(skd.Knowledge.Id)
                        && solutionsExecuteState.ContainsKey(skd.Knowledge.Id))
                    {
                        if (!skd.Knowledge.UserFeedbackEnabled)
                        {
                            skd.DisplayFeedback = solutionsExecuteState[skd.Knowledge.Id]; //set value in stateKeeping
                        }
                        else if (skd.Knowledge.UserFeedbackEnabled && skd.Knowledge.UserFeedbackDelay != 0)
                        {
                            skd.DisplayFeedback = solutionsExecuteState[skd.Knowledge.Id]; //set value in stateKeeping
                        }
                        else
                        {
                            skd.DisplayFeedback = true;
                        }
                    }
                    else if (!string.IsNullOrEmpty(skd.Knowledge.Id))
                    {
                        skd.DisplayFeedback = true;
                    }

                    TmpSolutions.Add(skd);
                }
            }

            // There's no Solution
            if (problem.Knowledge.SolutionIds.Count == 0)
            {
                SolutionKnowledgeDecorator skd = new SolutionKnowledgeDecorator();
                // UnknownSolutionKnowledge is what ExecuteSolution checks for when choosing the
                // troubleshooter path instead of running a fix.
                skd.Knowledge = new UnknownSolutionKnowledge();
                skd.Knowledge.Title = (string)_localizationService.GetLocalizedResource("Terra", "17.00_SubTitle_5");
                skd.Knowledge.Description = (string)_localizationService.GetLocalizedResource("Terra", "17.00_SubDesc_5");
                TmpSolutions.Add(skd);
            }

            // Highest FixProbability comes first. OrderByDescending is stable, so solutions with
            // equal probability keep their SolutionIds order.
            TmpSolutions = TmpSolutions.OrderByDescending(s => s.Knowledge.FixProbability).ToList();
            // Emptied right away so the view clears before the transfer task refills it one item
            // at a time.
            SelectedProblemSolutions = new ObservableCollection<SolutionKnowledgeDecorator>();

            StartAddSolutionsItemTask();
        }

        /// <summary>
        /// Selects a problem from a highlight request. While a mask is visible or a solution is
        /// selected, the selection is stored in _setHightLightAction and replaces any earlier one.
        /// It is replayed after feedback is saved or a fix completes, once no solution is selected.
        /// </summary>
        public void SelectHightLightProblem(ProblemKnowledgeDecorator problem, bool isSelected)
        {
            //Clear the selected problem and solutions, and then select the hight light problem, When a window is visible.
            if ((mask != null && mask.IsVisible)
                || (maskPortrait != null && maskPortrait.IsVisible)
                || (SelectedProblemSolutions != null && SelectedProblemSolutions.ToList().Where(p => p.SelectedSolution).ToList().Any()))
            {
                _setHightLightAction = () =>
                {
                    DeselectProblems();
                    SelectProblem(problem, isSelected);
                };

                return;
            }

            DeselectProblems();
            SelectProblem(problem, isSelected);
        }

        /// <summary>
        /// Makes one solution selected and sets its prompt. The fix's own FeedbackPromptText is
        /// used when it is not blank; otherwise a localized default is used.
        /// </summary>
        public void SelectSolution(SolutionKnowledgeDecorator solution)
        {
            DeselectSolutions();
            SelectedSolution = solution;
            SelectedSolution.FeedbackText = string.IsNullOrWhiteSpace(solution.Knowledge.FeedbackPromptText) ? (string)_localizationService.GetLocalizedResource("", "17.00_Text_1") : solution.Knowledge.FeedbackPromptText;
            SelectedSolution.SelectedSolution = true;
        }

        /// <summary>
        /// Clears Selected and IsHightLight on the staged list. After a transfer these are the same
        /// instances shown in Problems.
        /// </summary>
        public void DeselectProblems()
        {
            if (TmpProblems == null)
            {
                return;
            }

            foreach (ProblemKnowledgeDecorator problem in TmpProblems)
            {
                problem.Selected = false;
                problem.IsHightLight = false;
            }
        }

        /// <summary>
        /// Clears the selection on every listed solution except one that is both selected and
        /// carrying a missing-feedback record, so an open delayed question survives a refresh.
        /// </summary>
        public void DeselectSolutions()
        {
            if (SelectedProblemSolutions == null)
            {
                return;
            }

            foreach (SolutionKnowledgeDecorator solution in SelectedProblemSolutions)
            {
                if (solution.SelectedSolution == false || solution.MissingFeedbackknowledge == null)
                {
                    solution.SelectedSolution = false;
                    solution.ClickedSolution = false;
                }
            }
        }

        /// <summary>
        /// Replaces both bound collections with empty ones; the staging lists and state
        /// dictionaries are left as they are.
        /// </summary>
        public void ClearAll()
        {
            Problems = new ObservableCollection<ProblemKnowledgeDecorator>();
            SelectedProblemSolutions = new ObservableCollection<SolutionKnowledgeDecorator>();
        }

        /// <summary>
        /// Hides the feedback button for the given fix in the current solution list. It also sets
        /// the fix's stored state to false, but only if a state already exists; no entry is added.
        /// </summary>
        public void SetSolutionDisplayFeedbackValue(FixActionKnowledge knowledge)
        {
            //Set solutions collection that should not display feedback
            if (knowledge != null && TmpSolutions != null)
            {
                foreach (SolutionKnowledgeDecorator skd in TmpSolutions)
                {
                    // Only the first decorator with a matching id is updated.
                    if (skd.Knowledge.Id.Equals(knowledge.Id))
                    {
                        if (!string.IsNullOrEmpty(skd.Knowledge.Id) && solutionsExecuteState.ContainsKey(skd.Knowledge.Id))
                        {
                            solutionsExecuteState[skd.Knowledge.Id] = false; //change the state to pass the Feedback judge
                        }
                        skd.DisplayFeedback = false;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Stores an id for the next SetHightLightIssue() pass to highlight when no problem is
        /// already highlighted or selected.
        /// </summary>
        public void SetHightLightIssue(string issueId)
        {
            _highLightId = issueId;
        }
        #endregion Public Functions

        #region Private Functions

        #region Save Feedback
        /// <summary>
        /// Save user response for feedback worker
        /// </summary>
        /// <param name="cmd"></param>
        private void SaveUserFeedback(CommandLineParametersXME xme)
        {
            // Only the names of these four Feedback values are treated as answers; any other first
            // parameter, such as "-troubleshooter", leaves the method at once.
            string[] splitResult = new string[] { Feedback.NoProgress.ToString(), Feedback.No.ToString(), Feedback.Yes.ToString(), Feedback.Dismiss.ToString() };
            if (!splitResult.Contains(xme.CommandLineParameters[0]))
                return;

            try
            {
                Feedback resultFeedback = Feedback.Dismiss;
                string answer = string.Empty;
                // Each branch blanks the first parameter of the received message after reading it.
                if (xme.CommandLineParameters[0] == Feedback.Yes.ToString())
                {
                    xme.CommandLineParameters[0] = string.Empty;
                    resultFeedback = Feedback.Yes;
                    answer = "Yes";

                    // A Yes answer hides the feedback button for the fix the question was about.
                    SetSolutionDisplayFeedbackValue(feedbackknowledge);
                }
                else if (xme.CommandLineParameters[0] == Feedback.No.ToString())
                {
                    xme.CommandLineParameters[0] = string.Empty;
                    resultFeedback = Feedback.No;
                    answer = "No";
                }
                else if (xme.CommandLineParameters[0] == Feedback.NoProgress.ToString())
                {
                    xme.CommandLineParameters[0] = string.Empty;
                    resultFeedback = Feedback.NoProgress;
                    answer = "I don't know";
                }
                else
                {
                    xme.CommandLineParameters[0] = string.Empty;
                    resultFeedback = Feedback.Dismiss;
                    answer = "Feedback Dismiss";
                }

                // The metric is written only when both the problem and the fix of the question are
                // known.
                if (feedbackproblem != null && feedbackknowledge != null && !string.IsNullOrEmpty(answer))
                {
                    MetricsController.LogItem("SolutionCenter", feedbackproblem.Id, feedbackknowledge.Id, "Manual Feedback", new string[] { answer });
                }

                // Records the answer on the _solutionsDictionary entry, which
                // PresentMissingFeedback(problem, solution) checks before presenting a delayed
                // question again.
                SaveDleayQuestionResult(SelectedSolution, resultFeedback);
                // Closing the masks also clears ClickedSolution, so ExecuteSolution accepts the
                // next run.
                CloseMaskWindow();

                // Delayed question path. Yes and No are saved as given; any other answer is saved
                // as Dismiss together with the fix. Only Yes and No retract the matching
                // missing-feedback record from the inference engine. The record is then cleared
                // from the decorator.
                if (SelectedSolution.MissingFeedbackknowledge != null)
                {
                    if (resultFeedback == Feedback.Yes)
                    {
                        SelectedSolution.DisplayFeedback = false;
                        new FeedbackHelper().SaveFeedback(SelectedSolution.MissingFeedbackknowledge, Feedback.Yes, SelectedProblem.Knowledge, null);
                    }
                    else if (resultFeedback == Feedback.No)
                    {
                        new FeedbackHelper().SaveFeedback(SelectedSolution.MissingFeedbackknowledge, Feedback.No, SelectedProblem.Knowledge, null);
                    }
                    else
                    {
                        SelectedSolution.DisplayFeedback = false;
                        //for Dismiss and no progress
                        new FeedbackHelper().SaveFeedback(SelectedSolution.MissingFeedbackknowledge, Feedback.Dismiss, SelectedProblem.Knowledge, SelectedSolution.Knowledge as FixActionKnowledge);
                    }

                    // Looks up the record in the agent data of the current inference, which
                    // GetPendingFeedbackList keeps up to date even when a refresh is deferred.
                    var temp = Inference.Agent.MissingFeedbacks.Where(id => id.Id == SelectedSolution.MissingFeedbackknowledge.Id).ToList();
                    if (temp != null && temp.Count > 0 && (resultFeedback == Feedback.Yes || resultFeedback == Feedback.No)) //Retract MissingFeedbackID
                    {
                        RetractFeedback(temp[0]);
                    }

                    SelectedSolution.ClearMissingFeedback();
                }
                else
                {
                    // Immediate question path: the answer is saved for the problem and fix
                    // remembered from the feedback provider event.
                    new FeedbackHelper().SaveFeedback(feedbackproblem, feedbackknowledge, resultFeedback);
                }

                // After a No, the solution's states are dropped. The next SelectProblem finds no
                // stored state and shows the feedback button, so the fix can be run again.
                if (resultFeedback == Feedback.No) //execute again
                {
                    if (!string.IsNullOrEmpty(SelectedSolution.Knowledge.Id)
                        && solutionsExecuteState.ContainsKey(SelectedSolution.Knowledge.Id))
                    {
                        solutionsExecuteState.Remove(SelectedSolution.Knowledge.Id);
                    }

                    if (!string.IsNullOrEmpty(SelectedSolution.Knowledge.Id)
                        && missingFeedbacksolutionsState.ContainsKey(SelectedSolution.Knowledge.Id))
                    {
                        missingFeedbacksolutionsState.Remove(SelectedSolution.Knowledge.Id);
                    }
                }

                // Deferred work runs only once no solution in the list remains selected. The
                // refresh runs before the highlight change, both synchronously on the UI
                // dispatcher, and each is cleared so it runs once.
                if (!SelectedProblemSolutions.ToList().Where(p => p.SelectedSolution).Any())
                {
                    if (_refreshInferenceAction != null)
                    {
                        AppCore.UIDispatcher.Invoke(_refreshInferenceAction);
                        _refreshInferenceAction = null;
                    }

                    if (_setHightLightAction != null)
                    {
                        AppCore.UIDispatcher.Invoke(_setHightLightAction);
                        _setHightLightAction = null;
                    }
                }
            }
            catch (Exception e)
            {
                if (_logger != null)
                {
                    _logger.Log("TerraPL ProblemAndSolutionViewModel SaveUserFeedback has exception: " + e.Message, Category.Exception, Priority.Medium);
                }
            }
        }
        #endregion Save Feedback

        #region Execute Fix Action & Cross Module
        /// <summary>
        /// Callback handler at getting feedback
        /// </summary>
        /// <param name="knowledge"></param>
        void feedbackProvider_GetUserFeedbackEvent(FixActionKnowledge knowledge, ProblemKnowledge problem)
        {
            // Selects the matching solution if it is in the current list, and remembers the pair
            // that SaveUserFeedback will record the answer for.
            SelectSolution(knowledge);
            feedbackknowledge = knowledge;
            feedbackproblem = problem;
        }

        /// <summary>
        /// Worker handling the execution also send the result to sluice.
        /// This handler can run only once at the same time.
        /// </summary>
        /// <param name="solution"></param>
        private void ExecuteSolution(SolutionKnowledgeDecorator solution)
        {
            // Runs a solution on user request. Fix actions go to ExecuteFix; the unknown-solution
            // placeholder starts a 500 ms timer that publishes the troubleshooter command.
            bool isFixAction = true;
            ILogger logger;
            logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
            logger.Log("TerraPL Execute solution", Category.Info, Priority.Medium);

            if (SelectedSolution != null)
            {
                // && binds tighter than ||, so this returns when the current solution is selected
                // with no pending missing feedback, or when it is marked clicked. Example: while a
                // fix is running its solution stays ClickedSolution, so a second click returns
                // here until CloseMaskWindow clears it.
                if (SelectedSolution.SelectedSolution && SelectedSolution.MissingFeedbackknowledge == null || SelectedSolution.ClickedSolution)
                {
                    return;
                }
            }

            // A click on the solution that is already showing a delayed question for the current
            // problem is ignored.
            if (SelectedSolution != null && SelectedSolution.SelectedSolution && SelectedSolution.MissingFeedbackknowledge != null
                && SelectedSolution.Knowledge.Id.Equals(solution.Knowledge.Id) && SelectedProblem.Knowledge.SolutionIds.Contains(solution.Knowledge.Id))
            {
                return;
            }

            if (solution != null)
            {
                // Marking the solution clicked first lets the guard above reject repeated requests
                // while this one is in progress.
                ClickSolution(solution.Knowledge);
                FixActionKnowledge fix = null;

                // Select FixAction
                if (solution.Knowledge.GetType() == typeof(FixActionKnowledge))
                {
                    fix = solution.Knowledge as FixActionKnowledge;
                }
                // Unknown Solution
                else if (solution.Knowledge.GetType() == typeof(UnknownSolutionKnowledge))
                {
                    // Set package value
                    isFixAction = false;
                    // After 500 ms, TransportTimer_Tick publishes the troubleshooter command and
                    // closes the mask.
                    _transportTimer = new DispatcherTimer();
                    _transportTimer.Interval = new System.TimeSpan(0, 0, 0, 0, 500);
                    _transportTimer.Tick += TransportTimer_Tick;
                    _transportTimer.Start();
                }

                if (isFixAction)
                {
                    ExecuteFix(solution, fix);
                }
            }
        }


        /// <summary>
        /// Fires once, because the timer is stopped first. It logs the click for the current
        /// problem, publishes the troubleshooter command and closes the masks on the UI dispatcher.
        /// </summary>
        private void TransportTimer_Tick(object sender, EventArgs e)
        {
            _transportTimer.Stop();
            // Execute send package command
            MetricsController.LogItem("SolutionCenter", SelectedProblem.Knowledge.Id, "OtherSolutions", "Click");
            string[] commands = new string[1] { "-troubleshooter" };
            CommandLineParametersXME cmd = new CommandLineParametersXME() { CommandLineParameters = commands };
            // SaveUserFeedback also receives this message type but ignores it, because
            // "-troubleshooter" is not an answer name.
            CrossModuleCommunication<CommandLineParametersXME>.Publish(cmd);

            Action action = new Action(() =>
                   {
                       CloseMaskWindow();
                   });
            AppCore.UIDispatcher.Invoke(action);
        }

        /// <summary>
        /// Execute the selected fix option
        /// </summary>
        /// <param name="solution"></param>
        private void ExecuteFix(SolutionKnowledgeDecorator solution, FixActionKnowledge solutionKnowledge)
        {
            // The fix's progress text, if any, is shown on the solution before any path is taken;
            // the failure paths below blank it again.
            if (solutionKnowledge != null && !string.IsNullOrEmpty(solutionKnowledge.ProgressText))
            {
                solution.ProcessText = solutionKnowledge.ProgressText;
            }

            // Without a fix there is nothing to run, so only the masks are closed.
            if (solutionKnowledge == null)
            {
                CloseMaskWindow();
                return;
            }

            if (SelectedProblem != null && SelectedProblem.Knowledge != null && solutionKnowledge != null)
            {
                MetricsController.LogItem("SolutionCenter", SelectedProblem.Knowledge.Id, solutionKnowledge.Id, "Click");
            }

            // URL path: the launch only goes ahead if the browser service allows the connection;
            // otherwise the masks are closed and the progress text is blanked.
            if (!string.IsNullOrEmpty(solutionKnowledge.Url))
            {
                var conn = AppCore.ApplicationService.GetInstanceOf<WelbeLio.APIs.ILaunchBrowser>();
                if (!conn.IsConnectionAllowed(true, true))
                {
                    CloseMaskWindow();
                    if (solution != null)
                    {
                        if (!string.IsNullOrEmpty(solution.ProcessText))
                            solution.ProcessText = string.Empty;
                    }
                    return;
                }

                // Execute fix in admin
                try
                {
                    // The URL is handed to Process.Start, which opens it through the shell, and
                    // after 5 s PublishCommandTimer_Tick publishes the same payload as the direct
                    // path below.
                    ProcessStartInfo info = new ProcessStartInfo(solutionKnowledge.Url);
                    Process.Start(info);
                    _solutionKnowledge = solutionKnowledge;
                    _transportTimer = new DispatcherTimer();
                    _transportTimer.Interval = new System.TimeSpan(0, 0, 0, 5, 0);
                    _transportTimer.Tick += PublishCommandTimer_Tick;
                    _transportTimer.Start();
                }
                catch (Exception e)
                {
                    if (_logger != null)
                    {
                        _logger.Log("TerraPL ProblemAndSolutionViewModel ExecuteFix has exception: " + e.Message, Category.Exception, Priority.Medium);
                    }
                    CloseMaskWindow();
                    if (solution != null)
                    {
                        if (!string.IsNullOrEmpty(solution.ProcessText))
                            solution.ProcessText = string.Empty;
                    }
                }
                return;
            }

            // Direct path: the admin process is first allowed to bring its window forward. Then
            // the fix and the current problem are serialized with BinaryFormatter and published as
            // ExecuteFixActionCommand to the VCAdmin host. Completion comes back through
            // OnCrossPluginCommand.
            AllowSetForegroundWindow();
            ScriptExecutionPayload payload = new ScriptExecutionPayload { FixAction = solutionKnowledge, Problem = SelectedProblem.Knowledge };
            // SelectedProblem must be set here, since its Knowledge goes into the payload.
            MemoryStream m = new MemoryStream();
            BinaryFormatter f = new BinaryFormatter();
            f.Serialize(m, payload);
            CrossProcessCommandXME ppcmd = new CrossProcessCommandXME
            {
                Command = "ExecuteFixActionCommand",
                TargetProcess = VCHostProcess.VCAdmin,
                Data = m.ToArray()
            };
            CrossModuleCommunication<CrossProcessCommandXME>.Publish(ppcmd);
        }

        /// <summary>
        /// Grants foreground permission to the first VCAdmin process in this session and returns
        /// the Win32 result. It returns false when no such process exists or when reading a
        /// process's session fails.
        /// </summary>
        private bool AllowSetForegroundWindow()
        {
            bool result = false;
            int ourSessionId = Process.GetCurrentProcess().SessionId;
            Process[] processesByName = Process.GetProcessesByName("VCAdmin");
            foreach (Process process in processesByName)
            {
                try
                {
                    if (process.SessionId.Equals(ourSessionId))
                    {
                        result = AllowSetForegroundWindow(process.Id);
                        break;
                    }
                }
                catch
                {
                    // A process that cannot be queried is skipped and the search continues with
                    // the next one.
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Publishes the fix stored by ExecuteFix's URL path once, then clears it.
        /// </summary>
        private void PublishCommandTimer_Tick(object sender, EventArgs e)
        {
            _transportTimer.Stop();

            // The problem is read from SelectedProblem when the timer fires, not when the solution
            // was clicked.
            ScriptExecutionPayload payload = new ScriptExecutionPayload { FixAction = _solutionKnowledge, Problem = SelectedProblem.Knowledge };
            MemoryStream m = new MemoryStream();
            BinaryFormatter f = new BinaryFormatter();
            f.Serialize(m, payload);
            CrossProcessCommandXME ppcmd = new CrossProcessCommandXME
            {
                Command = "ExecuteFixActionCommand",
                TargetProcess = VCHostProcess.VCAdmin,
                Data = m.ToArray()
            };
            CrossModuleCommunication<CrossProcessCommandXME>.Publish(ppcmd);
            _solutionKnowledge = null;
        }

        /// <summary>
        /// Recive commands from other plugins
        /// </summary>
        /// <param name="cmd"></param>
        private void OnCrossPluginCommand(CrossPluginCommandXME cmd)
        {
            // Any incoming cross-plugin command clears the progress text of the selected solution
            // before the command is examined.
            if (SelectedSolution != null && !string.IsNullOrEmpty(SelectedSolution.ProcessText))
            {
                SelectedSolution.ProcessText = string.Empty;
            }

            // Only script completion is handled; other commands have no further effect.
            switch (cmd.Command)
            {
                case "FixActionScriptExecutionCompleted":
                    byte[] buf = cmd.Data as byte[];
                    // A missing data packet still closes the masks, on the UI dispatcher because
                    // this handler runs on the cross-plugin thread.
                    if (buf == null)
                    {
                        if (_logger != null)
                        {
                            _logger.Log("Data packet for command was empty!", Category.Info, Priority.Medium);
                        }

                        Action action2 = new Action(() =>
                            {
                                CloseMaskWindow();
                            });
                        AppCore.UIDispatcher.Invoke(action2);
                        return;
                    }
                    MemoryStream m = new MemoryStream(buf);
                    BinaryFormatter f = new BinaryFormatter();
                    // Deserialization resolves types through PayloadBinder.
                    f.Binder = new PayloadBinder();
                    Object obj = f.Deserialize(m);
                    var payload = obj as ScriptExecutionPayload;
                    // Anything other than a ScriptExecutionPayload closes the masks and is logged.
                    if (payload != null)
                    {
                        OnFixActionCompleted(payload.FixAction, payload.Problem);
                    }
                    else
                    {
                        Action action1 = new Action(() =>
                        {
                            CloseMaskWindow();
                        });
                        AppCore.UIDispatcher.Invoke(action1);
                        if (_logger != null)
                        {
                            _logger.Log("Return object from ProcessBridge was not the expected ActionSynchronizationObject type", Category.Info, Priority.Medium);
                        }
                        return;
                    }
                    break;
            }
        }


        private void OnFixActionCompleted(FixActionKnowledge fixAction, ProblemKnowledge problem)
        {
            Action action1;
            Action action2;
            // Three outcomes. With user feedback and zero delay, the question is asked at once and
            // the mask stays open until SaveUserFeedback closes it. With user feedback and a
            // delay, the question is scheduled and the button hidden. With no user feedback,
            // inferred feedback is scheduled the same way if enabled. The last two close the masks
            // and replay deferred work.
            if (fixAction.UserFeedbackEnabled)
            {
                if (fixAction.UserFeedbackDelay == 0)
                {
                    PresentFeedback(fixAction, problem);
                    return;
                }
                // Delayed path: the provider is handed the fix, and its feedback button is hidden
                // until the question comes due.
                _feedbackProvider.Execute(fixAction, problem);
                SetSolutionDisplayFeedbackValue(fixAction);

                action1 = new Action(() =>
                {
                    CloseMaskWindow();
                });
                AppCore.UIDispatcher.Invoke(action1);
                if (!SelectedProblemSolutions.ToList().Where(p => p.SelectedSolution).Any())
                {
                    if (_refreshInferenceAction != null)
                    {
                        AppCore.UIDispatcher.Invoke(_refreshInferenceAction);
                        _refreshInferenceAction = null;
                    }

                    if (_setHightLightAction != null)
                    {
                        AppCore.UIDispatcher.Invoke(_setHightLightAction);
                        _setHightLightAction = null;
                    }
                }
            }
            else
            {
                // Only inferred feedback triggers the provider call here; a fix with neither
                // feedback kind just closes the masks.
                if (fixAction.InferredFeedbackEnabled)
                {
                    _feedbackProvider.Execute(fixAction, problem);
                    SetSolutionDisplayFeedbackValue(fixAction);
                }

                action2 = new Action(() =>
                {
                    CloseMaskWindow();
                });

                AppCore.UIDispatcher.Invoke(action2);

                if (!SelectedProblemSolutions.ToList().Where(p => p.SelectedSolution).Any())
                {
                    if (_refreshInferenceAction != null)
                    {
                        AppCore.UIDispatcher.Invoke(_refreshInferenceAction);
                        _refreshInferenceAction = null;
                    }

                    if (_setHightLightAction != null)
                    {
                        AppCore.UIDispatcher.Invoke(_setHightLightAction);
                        _setHightLightAction = null;
                    }
                }
            }
        }

        /// <summary>
        /// Hands the fix and problem to the feedback provider, the same call the delayed paths
        /// make.
        /// </summary>
        private void PresentFeedback(FixActionKnowledge fixActionKnowledge, ProblemKnowledge problemKnowledge)
        {
            _feedbackProvider.Execute(fixActionKnowledge, problemKnowledge);
        }

        /// <summary>
        /// Ends the running state of a solution. It clears ClickedSolution, so ExecuteSolution
        /// accepts new requests, and closes each mask window that is visible.
        /// </summary>
        private void CloseMaskWindow()
        {
            if (SelectedSolution != null)
            {
                SelectedSolution.ClickedSolution = false;
            }
            if (mask != null && mask.IsVisible)
            {
                mask.Close();
            }
            if (maskPortrait != null && maskPortrait.IsVisible)
            {
                maskPortrait.Close();
            }
        }
        #endregion Execute Fix Action & Cross Module

        /// <summary>
        /// FixAction execute judge limit
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private bool CanExecuteFixActions(SolutionKnowledgeDecorator arg)
        {
            // A solution whose feedback button is hidden cannot be run. A null argument, or any
            // other solution, gets _executingFixAction.
            if (arg != null && arg.DisplayFeedback == false)
            {
                return false;
            }

            return _executingFixAction;
        }

        /// <summary>
        /// Moves one element of srcList into destList per call, using _transformIndex as a cursor
        /// kept across calls, and appends through the UI dispatcher. Example: with three elements,
        /// four calls return true, true, true and then false, and the false call resets the cursor
        /// to 0.
        /// </summary>
        private bool TransitionProblem<T>(ObservableCollection<T> destList, List<T> srcList)
        {
            if (destList == null)
            {
                destList = new ObservableCollection<T>();
            }
            if (_transformIndex < srcList.Count)
            {
                AppCore.UIDispatcher.Invoke((Action)delegate
                {
                    destList.Add(srcList[_transformIndex]);
                    _transformIndex++;
                });
                return true;
            }
            srcList = null;
            _transformIndex = 0;
            return false;
        }

        /// <summary>
        /// Sends the "Solve" navigation command to the plugin bridge; OnInferenceChanged sends it
        /// only once, guarded by _hasPublished.
        /// </summary>
        private void PublishUiDisplayedCommand()
        {
            CrossProcessCommandXME cmd = new CrossProcessCommandXME
            {
                Data = null,
                Command = "MiteVelNavigation",
                Parameter = "Solve",
                TargetProcess = VCHostProcess.PluginBridge
            };
            CrossModuleCommunication<CrossProcessCommandXME>.Publish(cmd);
        }

        /// <summary>
        /// Handles each inference snapshot. Null snapshots are ignored. Pending feedback is
        /// processed for every snapshot. When the problem and solution lists compare equal to the
        /// current ones, only the execute states and symptoms are updated. Otherwise a full refresh
        /// runs, or is deferred while a mask is visible or a solution is selected, and only the
        /// latest deferred snapshot is kept.
        /// </summary>
        private void OnInferenceChanged(InferenceGram newInference)
        {
            if (newInference == null)
            {
                return;
            }
            if (!_hasPublished)
            {
                _hasPublished = true;
                PublishUiDisplayedCommand();
            }

            GetPendingFeedbackList(newInference);

            // CompareList returning 0 for both lists counts as unchanged, so selections and the
            // visible lists are left alone.
            if (Inference != null && InferenceGram.CompareList(Inference.Problems, newInference.Problems) == 0 && InferenceGram.CompareList(Inference.Solutions, newInference.Solutions) == 0)
            {
                ResetSolutionExecuteState(newInference);
                Inference.Symptoms = newInference.Symptoms;
                return;
            }
            if ((mask != null && mask.IsVisible)
                || (maskPortrait != null && maskPortrait.IsVisible)
                || (SelectedProblemSolutions != null && SelectedProblemSolutions.ToList().Where(p => p.SelectedSolution).ToList().Any()))
            {
                _refreshInferenceAction = () =>
                {
                    RefreshInference(newInference);
                };

                return;
            }
            RefreshInference(newInference);
        }

        /// <summary>
        /// Returns 1 only when both strings are non-empty and Older converts to an earlier local
        /// time than Newer; otherwise 0. Example: an earlier symptom timestamp compared with a
        /// later one gives 1, and the same timestamp twice gives 0.
        /// </summary>
        private int CompareUtcTimeStamp(string Older, string Newer)
        {
            int result = 0;
            if (string.IsNullOrEmpty(Older) || string.IsNullOrEmpty(Newer))
                return result;

            DateTime oldtime = ToLocalTime(Older);
            DateTime newtime = ToLocalTime(Newer);
            if (DateTime.Compare(oldtime, newtime) < 0)
                result = 1;

            return result;
        }

        /// <summary>
        /// Converts a parsed timestamp to local time. A value parsed as Local, which DateTime.Parse
        /// produces for strings with an offset, is kept. Any other value has its fields read as UTC
        /// and is converted, and fractional seconds are dropped.
        /// </summary>
        private DateTime ToLocalTime(string dtString)
        {
            DateTime result;
            try
            {
                DateTime temp = DateTime.Parse(dtString);
                DateTime utcDateTime = new DateTime(temp.Year, temp.Month, temp.Day, temp.Hour, temp.Minute, temp.Second, DateTimeKind.Utc);
                result = temp.Kind == DateTimeKind.Local ? temp : utcDateTime.ToLocalTime();
            }
            catch
            {
                result = DateTime.Parse(dtString);
            }

            return result;
        }

        /// <summary>
        /// Updates execute states against a new snapshot while Inference still holds the old one;
        /// before the first inference is stored it does nothing. States for solutions no longer in
        /// the snapshot are removed, and listed solutions of problems with a freshly true symptom
        /// get their feedback button shown again.
        /// </summary>
        private void ResetSolutionExecuteState(InferenceGram newInference)
        {
            if (Inference != null)
            {
                // A state is dropped when no solution in the new snapshot has its id.
                var removeList = solutionsExecuteState.Where(f => newInference.Solutions.Where(b => b.Id == f.Key).ToList().Count == 0).ToList();
                if (removeList.Any())
                {
                    foreach (var p in removeList)
                    {
                        solutionsExecuteState.Remove(p.Key);
                    }
                }

                // Symptoms that are true in the new snapshot and whose timestamp is later than the
                // same-id symptom in the current one.
                var refreshSymptoms = newInference.Symptoms.Where(b => Inference.Symptoms.Where(p => p.Id == b.Id && CompareUtcTimeStamp(p.TimeStamp, b.TimeStamp) != 0 && b.Result == true).ToList().Any()).ToList();
                // Problems present in both snapshots that list at least one of those refreshed
                // symptoms. Example: symptom S turns true with a newer timestamp, and problem P,
                // which lists S, existed before, so P is selected.
                var refreshProblems = newInference.Problems.Where(b => Inference.Problems.Where(p => p.Id == b.Id).ToList().Any() && refreshSymptoms.Where(s => b.SymptomIds.Contains(s.Id)).ToList().Any()).ToList();
                // States of solutions that belong to the refreshed problems; the matching
                // decorators in the current solution list then get DisplayFeedback set to true.
                var refreshSolutionStates = solutionsExecuteState.Where(s => refreshProblems.Where(p => p.SolutionIds.Contains(s.Key)).ToList().Any()).ToList();
                if (refreshSolutionStates.Any())
                {
                    var removeCollection = SelectedProblemSolutions.Where(s => refreshSolutionStates.Where(r => r.Key == s.Knowledge.Id).ToList().Any()).ToList();
                    if (removeCollection.Any())
                    {
                        foreach (var r in removeCollection)
                        {
                            r.DisplayFeedback = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies a changed snapshot and restarts the problem transfer.
        /// </summary>
        private void RefreshInference(InferenceGram newInference)
        {
            #region Update Inference
            DeselectSolutions();
            // Must run before Inference is replaced, because it compares the old symptoms with the
            // new ones.
            ResetSolutionExecuteState(newInference);
            Inference = newInference;
            #endregion

            #region Grouping
            SetHightLightIssue();
            // One less than the staged count. With only the placeholder problem this gives 0.
            ProblemNum = TmpProblems.Count() - 1;
            GetIssueTitle();
            #endregion

            StartAddIssuesItemTask();
        }

        /// <summary>
        /// Rebuilds TmpProblems from the current inference and keeps the user's mark. The
        /// highlighted problem is preferred over the selected one. If that problem is gone, the
        /// mark moves to the problem that stood just before it, and otherwise to the first problem
        /// after sorting by severity.
        /// </summary>
        private void SetHightLightIssue()
        {
            #region Hight Light
            bool isSelected = false;
            bool problemOrSolution = false;
            string lastSelectId = string.Empty;
            string previousId = string.Empty;
            if (TmpProblems != null)
            {
                if (TmpProblems.Where(p => p.IsHightLight).Any())
                {
                    isSelected = true;
                    problemOrSolution = false;
                    lastSelectId = TmpProblems.Where(p => p.IsHightLight).First().Knowledge.Id;
                    // The neighbour is taken from the old order, before the new list is sorted.
                    if (TmpProblems.FindIndex(p => p.IsHightLight) > 0)
                    {
                        previousId = TmpProblems[TmpProblems.FindIndex(p => p.IsHightLight) - 1].Knowledge.Id;
                    }
                }
                else if (TmpProblems.Where(p => p.Selected).Any())
                {
                    isSelected = true;
                    problemOrSolution = true;
                    lastSelectId = TmpProblems.Where(p => p.Selected).First().Knowledge.Id;
                    if (TmpProblems.FindIndex(p => p.Selected) > 0)
                    {
                        previousId = TmpProblems[TmpProblems.FindIndex(p => p.Selected) - 1].Knowledge.Id;
                    }
                }
                else
                {
                    isSelected = false;
                }
            }

            TmpProblems = new List<ProblemKnowledgeDecorator>();
            // With fewer than two inferred problems, the list holds only the unknown-problem
            // placeholder. It inherits the highlighted or selected mark so the transfer task still
            // selects it.
            if (Inference.Problems.ConvertAll(ProblemConverter).Count() < 2)
            {
                ProblemKnowledgeDecorator problem = new ProblemKnowledgeDecorator();
                problem.Knowledge = new UnknownProblemKnowledge();
                problem.Knowledge.Title = (string)_localizationService.GetLocalizedResource("Terra", "17.00_SubTitle_3");
                problem.Knowledge.Description = (string)_localizationService.GetLocalizedResource("Terra", "17.00_SubDesc_3");

                if (isSelected)
                {
                    if (problemOrSolution)
                    {
                        problem.Selected = true;
                    }
                    else
                    {
                        problem.IsHightLight = true;
                    }
                }
                TmpProblems.Add(problem);
                return;
            }

            // Restore step: the same id gets the same kind of mark back, and hightLightInit stays
            // true only if that id is missing.
            if (isSelected)
            {
                bool hightLightInit = true;
                isSelected = false;
                foreach (ProblemKnowledgeDecorator problem in Inference.Problems.ConvertAll(ProblemConverter))
                {
                    if (problem.Knowledge.Id == lastSelectId)
                    {
                        if (problemOrSolution)
                        {
                            problem.Selected = true;
                        }
                        else
                        {
                            problem.IsHightLight = true;
                        }
                        hightLightInit = false;
                    }
                    TmpProblems.Add(problem);
                }
                // Highest Severity comes first; the sort is stable, so problems with equal
                // severity keep their inference order.
                TmpProblems = TmpProblems.OrderByDescending(s => s.Knowledge.Severity).ToList();

                if (hightLightInit)
                {
                    if (TmpProblems.Where(p => p.Knowledge.Id == previousId).Any())
                    {
                        if (problemOrSolution)
                        {
                            TmpProblems.Where(p => p.Knowledge.Id == previousId).First().Selected = true;
                        }
                        else
                        {
                            TmpProblems.Where(p => p.Knowledge.Id == previousId).First().IsHightLight = true;
                        }
                    }
                    else
                    {
                        if (problemOrSolution)
                        {
                            TmpProblems[0].Selected = true;
                        }
                        else
                        {
                            TmpProblems[0].IsHightLight = true;
                        }
                    }
                }
            }
            else
            {
                // No earlier mark: the id from SetHightLightIssue(string) is highlighted if
                // present and then cleared, so it applies once.
                foreach (ProblemKnowledgeDecorator problem in Inference.Problems.ConvertAll(ProblemConverter))
                {
                    if (!string.IsNullOrEmpty(_highLightId) && problem.Knowledge != null && problem.Knowledge.Id == _highLightId)
                    {
                        problem.IsHightLight = true;
                        _highLightId = string.Empty;

                    }
                    TmpProblems.Add(problem);
                }
                TmpProblems = TmpProblems.OrderByDescending(s => s.Knowledge.Severity).ToList();
            }
            #endregion Hight Light
        }

        /// <summary>
        /// Sets IssuesTitle and ProblemsHeaderText from localized resources. The count used is
        /// TmpProblems.Count - 1.
        /// </summary>
        private void GetIssueTitle()
        {
            #region Get Title
            string currentLang = _localizationSupport.GetLangPath();
            string temp = string.Empty;
            // Czech has three count forms: up to 1, 2 to 4, and 5 or more. Example: ProblemNum 3
            // takes keys 17.00_SubTitle_1b and 17.00_SubTitle_1a1. Other languages use one pair
            // whatever the count.
            if (!string.IsNullOrEmpty(currentLang) && currentLang.Contains("cs-CZ"))
            {
                if (ProblemNum <= 1)
                {
                    IssuesTitle = (string)_localizationService.GetLocalizedResource("Terra", "17.00_SubTitle_1");
                    temp = (string)_localizationService.GetLocalizedResource("Terra", "17.00_SubTitle_1a");
                }
                else if (ProblemNum <= 4)
                {
                    IssuesTitle = (string)_localizationService.GetLocalizedResource("Terra", "17.00_SubTitle_1b");
                    temp = (string)_localizationService.GetLocalizedResource("Terra", "17.00_SubTitle_1a1");
                }
                else
                {
                    IssuesTitle = (string)_localizationService.GetLocalizedResource("Terra", "17.00_SubTitle_1c");
                    temp = (string)_localizationService.GetLocalizedResource("Terra", "17.00_SubTitle_1a2");
                }
            }
            else
            {
                IssuesTitle = (string)_localizationService.GetLocalizedResource("Terra", "17.00_SubTitle_1");
                temp = (string)_localizationService.GetLocalizedResource("Terra", "17.00_SubTitle_1a");
            }
            ProblemsHeaderText = String.Format(temp, (TmpProblems.Count() - 1).ToString());
            #endregion Get Title
        }

        /// <summary>
        /// Runs on a pool thread under _issueLock. It rebuilds Problems from TmpProblems at about
        /// 500 ms per item, restores the selection, then raises OnProblemsAddCompleted.
        /// Cancellation at any check returns at once, with no selection and no event. Example: four
        /// problems take roughly two seconds to appear.
        /// </summary>
        private void TransferTmpProblemList(object tk)
        {
            // The default token is never cancelled, so a null argument makes the loop run to
            // completion.
            CancellationToken token = new CancellationToken();
            try
            {
                lock (_issueLock)
                {
                    // Assigned from this worker thread, so the Problems change notification is
                    // raised off the UI thread; only the Add calls below go through the
                    // dispatcher.
                    Problems = new ObservableCollection<ProblemKnowledgeDecorator>();

                    if (tk != null)
                    {
                        token = (CancellationToken)tk;
                    }
                    foreach (ProblemKnowledgeDecorator item in TmpProblems)
                    {
                        if (token.IsCancellationRequested)
                            return;

                        // The 500 ms pause is taken in ten 50 ms steps, so a cancel request stops
                        // the loop within about 50 ms.
                        for (int i = 10; i > 0 && !token.IsCancellationRequested; i--)
                        {
                            Thread.Sleep(50);
                        }

                        if (token.IsCancellationRequested)
                            return;

                        Action action = new Action(() =>
                        {
                            Problems.Add(item);
                        });

                        // Invoke is synchronous, so the item is in Problems before the
                        // delayed-question check below reads its state.
                        AppCore.UIDispatcher.Invoke(action);

                        if (token.IsCancellationRequested)
                            return;
                        OnPropertyChanged("Problems");

                        // A problem that has a pending delayed question and is not selected is
                        // marked IsDelayQuestion.
                        if (PresentMissingFeedback(item) && !item.Selected)
                            item.IsDelayQuestion = true;
                    }

                    // The first selected problem is selected again, or else the first highlighted
                    // one is re-highlighted. SelectProblem runs on this worker thread and starts
                    // the solution transfer.
                    if (Problems.Any())
                    {
                        if (TmpProblems.Where(p => p.Selected).Any())
                        {
                            SelectProblem(TmpProblems.Where(p => p.Selected).First(), true);
                        }
                        else if (TmpProblems.Where(p => p.IsHightLight).Any())
                        {
                            SelectProblem(TmpProblems.Where(p => p.IsHightLight).First(), false);
                        }
                        else if (IsPortraitInit)
                        {
                            // The portrait flag is consumed here, so only the first fill after it
                            // is set selects the top problem.
                            IsPortraitInit = false;
                            SelectProblem(TmpProblems.First(), true);
                        }
                    }

                    if (OnProblemsAddCompleted != null)
                        OnProblemsAddCompleted(this, null);
                }
            }
            finally { }
        }

        /// <summary>
        /// Restarts the transfer of TmpSolutions into SelectedProblemSolutions with the same
        /// cancel, wait and replace sequence as StartAddIssuesItemTask, using _ctsSolution and
        /// _solutionLock.
        /// </summary>
        private void StartAddSolutionsItemTask()
        {
            try
            {
                if (taskSolution != null && taskSolution.Status != TaskStatus.Canceled && taskSolution.Status != TaskStatus.RanToCompletion && taskSolution.Status != TaskStatus.Faulted)
                {
                    _ctsSolution.Cancel();
                    if (taskSolution.Status != TaskStatus.Canceled)
                    {
                        taskSolution.Wait(50);
                    }

                    _ctsSolution = new CancellationTokenSource();
                }
                this.taskSolution = new System.Threading.Tasks.Task(() => TransferTmpSolutionList(_ctsSolution.Token), _ctsSolution.Token);
                taskSolution.Start();
            }
            catch
            {
                _ctsSolution = new CancellationTokenSource();
            }
        }

        /// <summary>
        /// Runs on a pool thread under _solutionLock. It adds each staged solution after a pause of
        /// about 500 ms and offers its delayed question where one is pending, then raises
        /// OnSolutionsAddCompleted unless it was cancelled.
        /// </summary>
        private void TransferTmpSolutionList(object tk)
        {
            CancellationToken token = new CancellationToken();
            try
            {
                lock (_solutionLock)
                {
                    SelectedProblemSolutions = new ObservableCollection<SolutionKnowledgeDecorator>();

                    if (tk != null)
                    {
                        token = (CancellationToken)tk;
                    }
                    foreach (SolutionKnowledgeDecorator item in TmpSolutions)
                    {
                        if (token.IsCancellationRequested)
                            return;

                        for (int i = 10; i > 0 && !token.IsCancellationRequested; i--)
                        {
                            Thread.Sleep(50);
                        }

                        if (token.IsCancellationRequested)
                            return;

                        Action action = new Action(() =>
                        {
                            SelectedProblemSolutions.Add(item);
                        });

                        // Checked again just before the add, so a solution list superseded during
                        // the pause gets no further items.
                        if (token.IsCancellationRequested)
                            return;

                        AppCore.UIDispatcher.Invoke(action);
                        OnPropertyChanged("SelectedProblemSolutions");

                        // May select this solution and open its delayed question, setting the
                        // problem and fix that SaveUserFeedback will record against.
                        PresentMissingFeedback(SelectedProblem, item);
                    }

                    if (OnSolutionsAddCompleted != null)
                    {
                        OnSolutionsAddCompleted(this, null);
                    }
                }
            }
            finally { }
        }

        /// <summary>
        /// Localized with a null module key, unlike the "Terra" keys used elsewhere in this class.
        /// </summary>
        public string FilterPluginDescription
        {
            get
            {
                return (string)_localizationService.GetLocalizedResource(null, "17.00_Title_1");
            }
        }

        /// <summary>
        /// Each call makes a new decorator, so flags from an earlier list do not carry over;
        /// SetHightLightIssue sets them again.
        /// </summary>
        private ProblemKnowledgeDecorator ProblemConverter(ProblemKnowledge input)
        {
            return new ProblemKnowledgeDecorator { Knowledge = input };
        }

        /// <summary>
        /// Resolves a solution id against the provider's current snapshot rather than
        /// this.Inference. No match gives a decorator with null Knowledge. Duplicate ids make
        /// SingleOrDefault throw, and the catch returns an empty decorator. SelectProblem skips
        /// both.
        /// </summary>
        private SolutionKnowledgeDecorator FixActionConverter(string fixActionId)
        {
            SolutionKnowledgeDecorator knowledgeDecorator = null;
            try
            {
                SolutionKnowledge knowledge = _inferenceProvider.Inferences.Solutions.SingleOrDefault(f => f.Id == fixActionId);
                knowledgeDecorator = new SolutionKnowledgeDecorator { Knowledge = knowledge };
            }
            catch
            {
                knowledgeDecorator = new SolutionKnowledgeDecorator();
            }

            return knowledgeDecorator;
        }

        /// <summary>
        /// Unlike DeselectSolutions, this clears every solution, including one holding a delayed
        /// question.
        /// </summary>
        private void DeselectClickSolutions()
        {
            if (SelectedProblemSolutions == null)
            {
                return;
            }

            foreach (SolutionKnowledgeDecorator solution in SelectedProblemSolutions)
            {
                solution.ClickedSolution = false;
                solution.SelectedSolution = false;
            }
        }

        /// <summary>
        /// Empties the missing or inferred state dictionary when the new agent's matching list is
        /// present and empty; a null list leaves the dictionary as it is.
        /// </summary>
        private void RemoveSolution(InferenceGram newInference)
        {
            if (newInference == null)
            {
                return;
            }

            if (newInference.Agent.MissingFeedbacks != null && newInference.Agent.MissingFeedbacks.Count == 0)
            {
                missingFeedbacksolutionsState.Clear();
            }

            if (newInference.Agent.InferredFeedbacks != null && newInference.Agent.InferredFeedbacks.Count == 0)
            {
                inferredFeedbacksolutionsState.Clear();
            }
        }

        /// <summary>
        /// Rebuilds solutionsExecuteState from the missing-feedback states, then the inferred ones.
        /// For an id in both, the missing-feedback value is kept. The listed solutions are then
        /// brought in line with the rebuilt states.
        /// </summary>
        private void ResetSolutionExecuteState()
        {
            solutionsExecuteState.Clear();

            if (missingFeedbacksolutionsState != null && missingFeedbacksolutionsState.Count > 0)
            {
                foreach (var p in missingFeedbacksolutionsState)
                {
                    if (!solutionsExecuteState.ContainsKey(p.Key))
                    {
                        solutionsExecuteState.Add(p.Key, p.Value);
                    }
                }
            }

            if (inferredFeedbacksolutionsState != null && inferredFeedbacksolutionsState.Count > 0)
            {
                foreach (var p in inferredFeedbacksolutionsState)
                {
                    if (!solutionsExecuteState.ContainsKey(p.Key))
                    {
                        solutionsExecuteState.Add(p.Key, p.Value);
                    }
                }
            }

            if (SelectedProblemSolutions != null)
            {
                foreach (var solution in SelectedProblemSolutions)
                {
                    // A false state hides the button of a solution that is not selected, already
                    // has a Yes answer, and still shows it.
                    if (solutionsExecuteState.ContainsKey(solution.Knowledge.Id) && solutionsExecuteState[solution.Knowledge.Id] == false && !solution.SelectedSolution && solution.FeedbackResult == Feedback.Yes && solution.DisplayFeedback)
                    {
                        solution.DisplayFeedback = false;
                    }

                    // A true state shows the button again on a solution that has it hidden.
                    // Example: an inferred feedback whose ask time has passed gets true, and its
                    // button reappears.
                    if (solutionsExecuteState.ContainsKey(solution.Knowledge.Id) && solutionsExecuteState[solution.Knowledge.Id] == true && !solution.DisplayFeedback)
                    {
                        solution.DisplayFeedback = true;
                    }
                }
            }
        }

        /// <summary>
        /// this function is used to gather all MissingFeedbackItems in the inference to create a list of PendingFeedbackItem
        /// </summary>
        /// <param name="newInference"></param>
        private void GetPendingFeedbackList(InferenceGram newInference)
        {
            // Rebuilds pending feedback from a new snapshot's agent data: the state dictionaries,
            // _pendingFeedbackList and _solutionsDictionary. Exceptions are logged and end the
            // pass where they occur.
            if (newInference == null)
            {
                return;
            }
            try
            {
                #region The old solutions have been chenged into new solutions
                // States for solutions missing from the new snapshot are dropped first, even if
                // the pass then returns early.
                if (Inference != null && solutionsExecuteState != null && solutionsExecuteState.Count > 0)
                {
                    var temp = solutionsExecuteState.Where(f => newInference.Solutions.Where(b => b.Id == f.Key).ToList().Count == 0).ToList();
                    if (temp.Any())
                    {
                        foreach (var p in temp)
                        {
                            solutionsExecuteState.Remove(p.Key);
                        }
                    }
                }
                #endregion

                // Skips the rebuild when the agent data compares equal and the pending count
                // matches the request count. Items dropped for lack of a problem keep the counts
                // apart, so such snapshots are processed again.
                if (this.Inference != null && InferenceGram.CompareAgentData(this.Inference.Agent, newInference.Agent) == 0 && _pendingFeedbackList.Count == newInference.Agent.RequestFeedbacks.Count)
                {
                    return;
                }



                if (this.Inference != null)
                {
                    // Keeps the current inference's agent data in step even when RefreshInference
                    // is skipped or deferred, so SaveUserFeedback finds current missing-feedback
                    // records.
                    this.Inference.Agent = newInference.Agent; //Work around for agent merging bug
                }
                // Both collections are rebuilt from scratch below; _solutionsDictionary is
                // refilled by SaveMissingFeedbackItemToSolutionKnowledage.
                _pendingFeedbackList.Clear();
                _solutionsDictionary.Clear();
                RemoveSolution(newInference);

                #region missingFeedback
                // Missing-feedback states whose solution no longer appears in the agent's
                // MissingFeedbacks are removed.
                var removeList = missingFeedbacksolutionsState.Where(f => newInference.Agent.MissingFeedbacks.Where(b => b.Solution == f.Key).ToList().Count == 0).ToList();
                if (removeList.Any())
                {
                    foreach (var p in removeList)
                    {
                        if (missingFeedbacksolutionsState.ContainsKey(p.Key))
                        {
                            missingFeedbacksolutionsState.Remove(p.Key);
                        }
                    }
                }

                // New missing feedbacks for solutions present in the snapshot start hidden
                // (false); existing entries keep their value.
                foreach (MissingFeedbackKnowledge missingFeedback in newInference.Agent.MissingFeedbacks)
                {
                    var temp = newInference.Solutions.Where(f => f.Id == missingFeedback.Solution).ToList();
                    if (temp.Any() && !missingFeedbacksolutionsState.ContainsKey(missingFeedback.Solution))
                    {
                        missingFeedbacksolutionsState.Add(missingFeedback.Solution, false);
                    }
                }
                #endregion

                #region inferredFeedback
                var removeListInferred = inferredFeedbacksolutionsState.Where(f => newInference.Agent.InferredFeedbacks.Where(b => b.Solution == f.Key).ToList().Count == 0).ToList();
                if (removeListInferred.Any())
                {
                    foreach (var p in removeListInferred)
                    {
                        if (inferredFeedbacksolutionsState.ContainsKey(p.Key))
                        {
                            inferredFeedbacksolutionsState.Remove(p.Key);
                        }
                    }
                }

                foreach (var inferredFeedback in newInference.Agent.InferredFeedbacks)
                {
                    // An inferred feedback is skipped when a missing feedback exists for the same
                    // non-empty problem and solution, since that one is handled as missing
                    // feedback.
                    var temp = newInference.Agent.MissingFeedbacks.Where(f => (!string.IsNullOrEmpty(f.Problem) && !string.IsNullOrEmpty(inferredFeedback.Problem) && !string.IsNullOrEmpty(f.Solution) && !string.IsNullOrEmpty(inferredFeedback.Solution) && f.Problem.Equals(inferredFeedback.Problem) && f.Solution.Equals(inferredFeedback.Solution))).ToList();

                    if (!temp.Any())
                    {
                        var solution = newInference.Solutions.Where(f => f.Id == inferredFeedback.Solution).ToList();
                        if (solution.Any())
                        {
                            DateTime temptime = DateTime.Now;
                            temptime = TerraDateTime.ToLocalTime(inferredFeedback.AskForFeedbackOn);
                            // An ask time in the future stores false (hidden); a time now or past
                            // stores true (shown). Example: an inferred feedback due tomorrow
                            // stays hidden and flips to true on the first snapshot after that
                            // time.
                            if (DateTime.Compare(temptime, DateTime.Now) > 0)
                            {
                                if (!inferredFeedbacksolutionsState.ContainsKey(inferredFeedback.Solution))
                                {
                                    inferredFeedbacksolutionsState.Add(inferredFeedback.Solution, false);
                                }
                                else if (inferredFeedbacksolutionsState.ContainsKey(inferredFeedback.Solution) && inferredFeedbacksolutionsState[inferredFeedback.Solution])
                                {
                                    inferredFeedbacksolutionsState[inferredFeedback.Solution] = false;
                                }
                            }
                            else
                            {
                                if (!inferredFeedbacksolutionsState.ContainsKey(inferredFeedback.Solution))
                                {
                                    inferredFeedbacksolutionsState.Add(inferredFeedback.Solution, true);
                                }
                                else if (inferredFeedbacksolutionsState.ContainsKey(inferredFeedback.Solution) && !inferredFeedbacksolutionsState[inferredFeedback.Solution])
                                {
                                    inferredFeedbacksolutionsState[inferredFeedback.Solution] = true;
                                }
                            }
                        }
                    }
                }
                // The combined states are rebuilt only after both dictionaries are current.
                ResetSolutionExecuteState();
                #endregion

                // Each requested feedback is matched to missing feedbacks by id. An item is kept
                // only when its problem is found in the snapshot, and its solution title and fix
                // are filled when that solution is present too.
                foreach (RequestFeedbackKnowledge requestFeedback in newInference.Agent.RequestFeedbacks)
                {
                    var temp = newInference.Agent.MissingFeedbacks.Where(id => id.Id == requestFeedback.MissingFeedbackId).ToList();
                    foreach (MissingFeedbackKnowledge feedback in temp)
                    {
                        _logger.Log("   Creating MissingFeedbackKnowledge: " + feedback, Category.Debug, Priority.Low);
                        // The display date comes from DateTime.Parse on the record's TimeStamp; a
                        // value it rejects ends the pass in the catch below.
                        PendingFeedbackItem pendingFeedbackItem = new PendingFeedbackItem { Date = DateTime.Parse(feedback.TimeStamp).ToShortDateString() };
                        pendingFeedbackItem.MissingFeedback = feedback;

                        var tempproblem = newInference.Problems.Where(f => f.Id == feedback.Problem).ToList();
                        var tempsolution = newInference.Solutions.Where(f => f.Id == feedback.Solution).ToList();

                        if (tempproblem.Any())
                        {
                            _logger.Log("   Found problem: " + tempproblem[0], Category.Debug, Priority.Low);
                            pendingFeedbackItem.Problem = tempproblem[0];
                            pendingFeedbackItem.Title = tempproblem[0].Title;
                            pendingFeedbackItem.DueDate = feedback.AskForFeedbackOn;
                            pendingFeedbackItem.FeedbackFor = tempproblem[0].Title;
                            if (tempsolution.Any())
                                pendingFeedbackItem.SolutionUsed = tempsolution[0].Title;
                        }
                        if (tempsolution.Any())
                        {
                            _logger.Log("   Found fix\\solution: " + feedback.Solution, Category.Debug, Priority.Low);
                            pendingFeedbackItem.Fix = (FixActionKnowledge)tempsolution[0];
                        }
                        if (pendingFeedbackItem.Problem != null)
                        {
                            _pendingFeedbackList.Add(pendingFeedbackItem);
                            _logger.Log("   Adding " + pendingFeedbackItem.Title + " to PendingFeedbackList", Category.Debug, Priority.Low);
                        }
                        else
                        {
                            _logger.Log("   Problem for MissingFeedbackItem could not be found", Category.Debug, Priority.Low);
                        }
                    }

                }
                // Runs after the pending list is complete, because it reads every pending item.
                SaveMissingFeedbackItemToSolutionKnowledage();
            }
            catch (Exception e)
            {
                _logger.Log("GetPendingFeedbackList has exception: " + e.Message, Category.Exception, Priority.Medium);
            }
        }


        //AutoRetract
        private void RetractFeedback(MissingFeedbackKnowledge mfk)
        {
            // Retracts an answered missing feedback by building a new inference engine from the
            // knowledge store for the user language and the saved user context. It removes the
            // matching feedback subject, saves the context and updates inferences. Failures are
            // logged at low priority.
            try
            {
                string missingFeedbackID = string.Empty;
                InferenceEngine _inferenceEngine = new InferenceEngine();
                string dbcontent = KnowledgeStoreFileHelper.ReadContent(UserContextHelper.Language);
                string contextcontent = UserContextFileHelper.ReadContext();
                _inferenceEngine.InitializeWithContextTtl(dbcontent, contextcontent);
                // The subject to retract is named by the feedback id prefix in place of the
                // missing-feedback prefix.
                if (mfk.Id.Contains("sc:MissingFeedbackID"))
                {
                    missingFeedbackID = mfk.Id.Replace("sc:MissingFeedbackID", "sc:FeedbackID");
                }
                _inferenceEngine.Reasoner.RetractContextWithSubjectId(missingFeedbackID);
                // The context is saved after the retraction, so the stored context no longer
                // contains that subject when inferences are recomputed.
                _inferenceEngine.PersistUserContext();
                _inferenceEngine.Reasoner.UpdateInferences(string.Empty);
                _inferenceEngine.UpdateInferences("");
            }
            catch(Exception e)
            {
                _logger.Log("RetractFeedback has exception" + e.Message, Category.Exception, Priority.Low);
            }
        }

        /// <summary>
        /// this function is used to save the missing feedback message to solutionDecorator
        /// </summary>
        private void SaveMissingFeedbackItemToSolutionKnowledage()
        {
            // Fills _solutionsDictionary from the pending items and then offers delayed questions;
            // nothing happens when there are no pending items.
            if (_pendingFeedbackList == null || _pendingFeedbackList.Count == 0)
            {
                return;
            }
            SolutionKnowledgeDecorator solutionDecorator = null;
            try
            {
                foreach (PendingFeedbackItem pendingFeedbackItem in _pendingFeedbackList)
                {
                    if (pendingFeedbackItem.Fix != null)
                    {
                        solutionDecorator = new SolutionKnowledgeDecorator { Knowledge = pendingFeedbackItem.Fix };
                        if (!string.IsNullOrEmpty(pendingFeedbackItem.Fix.Id)
                            && pendingFeedbackItem.MissingFeedback != null && !string.IsNullOrEmpty(pendingFeedbackItem.MissingFeedback.Problem) && !string.IsNullOrEmpty(pendingFeedbackItem.MissingFeedback.Solution))
                        {
                            solutionDecorator.MissingFeedbackknowledge = pendingFeedbackItem.MissingFeedback;
                            solutionDecorator.DisplayFeedback = true;

                            // Only one entry is kept per fix id: an existing entry is replaced
                            // unless its ask time is earlier than the new one, so the earliest
                            // wins. Example: an entry due on day 10 meets one due on day 5, the
                            // comparison is false, and the day-5 entry replaces it.
                            if (pendingFeedbackItem.Fix.UserFeedbackEnabled && pendingFeedbackItem.Fix.UserFeedbackDelay != 0 && _solutionsDictionary.ContainsKey(pendingFeedbackItem.Fix.Id)
                                && !CommpareAskForFeedbackOn(_solutionsDictionary[pendingFeedbackItem.Fix.Id].MissingFeedbackknowledge.AskForFeedbackOn, pendingFeedbackItem.MissingFeedback.AskForFeedbackOn))
                            {
                                _solutionsDictionary[pendingFeedbackItem.Fix.Id] = solutionDecorator;
                            }
                            // Adds the first entry for a fix id; after a replacement above the key
                            // exists, so this branch does not run.
                            if (pendingFeedbackItem.Fix.UserFeedbackEnabled && pendingFeedbackItem.Fix.UserFeedbackDelay != 0 && !_solutionsDictionary.ContainsKey(pendingFeedbackItem.Fix.Id))
                            {
                                _solutionsDictionary.Add(pendingFeedbackItem.Fix.Id, solutionDecorator);
                            }
                        }
                    }
                }
                // Delayed questions are offered only once the problem list has items.
                if (_solutionsDictionary.Count != 0 && Problems.Any())
                {
                    PresentMissingFeedback();
                }
            }
            catch (Exception e)
            {
                _logger.Log("SaveMissingFeedbackItemToSolutionKnowledage has exception: " + e.Message, Category.Exception, Priority.Medium);
            }
        }

        /// <summary>
        /// Returns true only when both strings are non-empty and Older converts to an earlier local
        /// time than Newer; equal times or an empty value give false.
        /// </summary>
        private bool CommpareAskForFeedbackOn(string Older, string Newer)
        {
            bool result = false;
            if (string.IsNullOrEmpty(Older) || string.IsNullOrEmpty(Newer))
                return result;

            DateTime oldtime = DateTime.Now;
            DateTime newtime = DateTime.Now;
            oldtime = TerraDateTime.ToLocalTime(Older);
            newtime = TerraDateTime.ToLocalTime(Newer);
            if (DateTime.Compare(oldtime, newtime) < 0)
                result = true;

            return result;
        }

        /// <summary>
        /// present missing feedback when init the SolutionCollection
        /// </summary>
        /// <param name="solutionCollection"></param>
        private void PresentMissingFeedback(ProblemKnowledgeDecorator problemDecorator, SolutionKnowledgeDecorator solutionDecorator)
        {
            // Offers the delayed question for one listed solution when _solutionsDictionary holds
            // an entry for its fix. The entry must carry a Yes answer and a pending item with an
            // ask time. The solution then becomes selected and shows its prompt.
            if (_solutionsDictionary.Count == 0)
            {
                return;
            }

            if (_solutionsDictionary.ContainsKey(solutionDecorator.Knowledge.Id))
            {
                // An entry whose recorded answer is anything other than Yes stops here, and the
                // solution is left as it is.
                if (_solutionsDictionary[solutionDecorator.Knowledge.Id].FeedbackResult != Feedback.Yes)
                {
                    return;
                }

                solutionDecorator.MissingFeedbackknowledge = _solutionsDictionary[solutionDecorator.Knowledge.Id].MissingFeedbackknowledge;
                // The pending item is found by the missing-feedback id just copied onto the
                // decorator.
                PendingFeedbackItem pendingFeedbackItem = _pendingFeedbackList.Where(i => i.MissingFeedback.Id.Equals(solutionDecorator.MissingFeedbackknowledge.Id)).FirstOrDefault();

                if (pendingFeedbackItem != null)
                {
                    if (string.IsNullOrEmpty(pendingFeedbackItem.MissingFeedback.AskForFeedbackOn))
                    {
                        return;
                    }

                    // A solution that is already selected or already showing its button is not
                    // taken over; otherwise it becomes SelectedSolution, and its fix and the
                    // problem are remembered for SaveUserFeedback.
                    if (!solutionDecorator.SelectedSolution && !solutionDecorator.DisplayFeedback)
                    {
                        solutionDecorator.SelectedSolution = true;
                        solutionDecorator.DisplayFeedback = true;
                        SelectedSolution = solutionDecorator;
                        SelectedSolution.FeedbackText = string.IsNullOrWhiteSpace(solutionDecorator.Knowledge.FeedbackPromptText) ? (string)_localizationService.GetLocalizedResource("", "17.00_Text_1") : solutionDecorator.Knowledge.FeedbackPromptText;
                        feedbackknowledge = solutionDecorator.Knowledge as FixActionKnowledge;
                        feedbackproblem = problemDecorator.Knowledge;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the answer onto the _solutionsDictionary entry for the solution's fix id. That is
        /// the dictionary's own decorator, which may be a different instance from the listed one.
        /// </summary>
        private void SaveDleayQuestionResult(SolutionKnowledgeDecorator solutionDecorator, Feedback result)
        {
            if (_solutionsDictionary.Count == 0)
            {
                return;
            }
            if (_solutionsDictionary.ContainsKey(solutionDecorator.Knowledge.Id))
            {
                _solutionsDictionary[solutionDecorator.Knowledge.Id].FeedbackResult = result;
            }
        }

        /// <summary>
        /// Reports whether any _solutionsDictionary entry has a pending item, with an ask time, for
        /// this problem's id; with an empty dictionary the loop does not run and the result is
        /// false.
        /// </summary>
        private bool PresentMissingFeedback(ProblemKnowledgeDecorator problemDecorator)
        {
            bool result = false;

            if (_solutionsDictionary.Count == 0)
            {
                result = false;
            }

            // Stops at the first match, so the result does not depend on how many entries match.
            foreach (var item in _solutionsDictionary.Values)
            {
                PendingFeedbackItem temp = _pendingFeedbackList.Where(i => i.MissingFeedback.Id.Equals(item.MissingFeedbackknowledge.Id)).FirstOrDefault();

                if (temp != null && !string.IsNullOrEmpty(temp.MissingFeedback.AskForFeedbackOn) && problemDecorator.Knowledge.Id.Equals(temp.Problem.Id))
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// For each delayed question with a known problem: if the problem is the current one, every
        /// listed solution is offered its question; otherwise the matching item in Problems is
        /// flagged IsDelayQuestion.
        /// </summary>
        private void PresentMissingFeedback()
        {
            if (_solutionsDictionary.Count == 0)
            {
                return;
            }

            ProblemKnowledgeDecorator problem = null;
            foreach (var item in _solutionsDictionary.Values)
            {
                PendingFeedbackItem temp = _pendingFeedbackList.Where(i => i.MissingFeedback.Id.Equals(item.MissingFeedbackknowledge.Id)).FirstOrDefault();
                if (temp != null && temp.MissingFeedback != null && !string.IsNullOrEmpty(temp.MissingFeedback.AskForFeedbackOn)
                    && temp.Problem != null)
                {
                    problem = new ProblemKnowledgeDecorator { Knowledge = temp.Problem };
                    // Compares only the problem id with SelectedProblem, so a freshly made
                    // decorator is enough for the check.
                    if (PresentMissingFeedbackForSelectingIssue(problem))
                    {
                        problem.IsDelayQuestion = false;
                        foreach (SolutionKnowledgeDecorator solutionDecorator in SelectedProblemSolutions)
                        {
                            PresentMissingFeedback(problem, solutionDecorator);
                        }
                    }
                    else
                    {
                        // The flag is set on the listed decorator with the same id, not on the
                        // temporary one.
                        var tempproblem = Problems.Where(i => i.Knowledge != null && !string.IsNullOrEmpty(i.Knowledge.Id) && problem.Knowledge != null && !string.IsNullOrEmpty(problem.Knowledge.Id) && i.Knowledge.Id.Equals(problem.Knowledge.Id)).ToList();
                        if (tempproblem.Any())
                            tempproblem[0].IsDelayQuestion = true;
                    }
                }
            }
        }

        /// <summary>
        /// True only when delayed questions exist and the problem has the same non-null id as
        /// SelectedProblem.
        /// </summary>
        private bool PresentMissingFeedbackForSelectingIssue(ProblemKnowledgeDecorator problem)
        {
            bool result = false;
            if (_solutionsDictionary.Count == 0)
            {
                return result;
            }

            if (SelectedProblem != null && problem != null
                && SelectedProblem.Knowledge.Id != null && problem.Knowledge.Id != null && SelectedProblem.Knowledge.Id.Equals(problem.Knowledge.Id))
            {
                result = true;
            }
            return result;
        }

        #endregion Private Functions
    }
}
