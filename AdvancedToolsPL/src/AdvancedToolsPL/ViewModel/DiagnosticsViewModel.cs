using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using AdvancedToolsAPI;
using WelbeLio.BaseClasses;

namespace AdvancedToolsPL.ViewModel
{
    /// <summary>
    /// The Diagnostics page: the tools the hardware diagnostic lists and the runs started from the
    /// page, the command line or a message.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DiagnosticsViewModel : BaseViewModel
    {
        private const string HDD_QUICK = "HD_ADVANCE_QUICK";
        private const string HDD_EXTENSIVE = "HD_ADVANCE_EXTENSIVE";

        private readonly IHardwareDiagnostic _hardwareDiagnostic;
        private ObservableCollection<Diagnostics> _normalDiagnostics = new ObservableCollection<Diagnostics>();
        private ObservableCollection<Diagnostics> _advancedDiagnostics = new ObservableCollection<Diagnostics>();
        private HWDiagTestResult? _lastResult;

        [ImportingConstructor]
        public DiagnosticsViewModel(IHardwareDiagnostic hardwareDiagnostic)
        {
            _hardwareDiagnostic = hardwareDiagnostic;
            RefreshDetectedDiags(true);
        }

        public ObservableCollection<Diagnostics> NormalDiagnostics
        {
            get { return _normalDiagnostics; }
            private set { Set("NormalDiagnostics", ref _normalDiagnostics, value); }
        }

        public ObservableCollection<Diagnostics> AdvancedDiagnostics
        {
            get { return _advancedDiagnostics; }
            private set { Set("AdvancedDiagnostics", ref _advancedDiagnostics, value); }
        }

        /// <summary>
        /// The result of the last test run from this page; null until one finishes.
        /// </summary>
        public HWDiagTestResult? LastResult
        {
            get { return _lastResult; }
            private set { Set("LastResult", ref _lastResult, value); }
        }

        /// <summary>
        /// Lists the tools again; the first call also follows the finish of the tests.
        /// </summary>
        public void RefreshDetectedDiags(bool isInitialize)
        {
            if (_hardwareDiagnostic == null)
            {
                return;
            }
            if (isInitialize)
            {
                _hardwareDiagnostic.HWDiagFinishEvent += OnHWDiagFinish;
            }
            ObservableCollection<Diagnostics> normal = new ObservableCollection<Diagnostics>();
            ObservableCollection<Diagnostics> advanced = new ObservableCollection<Diagnostics>();
            _hardwareDiagnostic.GetHardwareDiagnosticTools(ref normal, ref advanced);
            NormalDiagnostics = normal;
            AdvancedDiagnostics = advanced;
        }

        /// <summary>
        /// Runs the selected tool; nothing happens without a selection. The built-in entries carry
        /// the tool's name as their parameter and no path; the two advanced HDD entries start the
        /// drive test; entries from the tool's own list run their program.
        /// </summary>
        public void ExecuteDiagAction(Diagnostics diagnostics)
        {
            if (diagnostics == null || _hardwareDiagnostic == null)
            {
                return;
            }
            LastResult = null;
            HWDiagName tool;
            if (diagnostics.Parameters == HDD_QUICK || diagnostics.Parameters == HDD_EXTENSIVE)
            {
                RunHddTest(diagnostics.Parameters == HDD_QUICK);
            }
            else if (string.IsNullOrEmpty(diagnostics.Path) && Enum.TryParse(diagnostics.Parameters, true, out tool))
            {
                _hardwareDiagnostic.ExecuteHardwareDiagnosticTool(tool);
            }
            else
            {
                _hardwareDiagnostic.ExecuteHardwareDiagnosticTool(diagnostics);
            }
        }

        /// <summary>
        /// Starts the short or long drive test when the disk has room for its report.
        /// </summary>
        public void RunHddTest(bool shortTest)
        {
            if (_hardwareDiagnostic != null && _hardwareDiagnostic.IsEnoughSpace())
            {
                _hardwareDiagnostic.StartDalvetiaHDDDiag(shortTest);
            }
        }

        private void OnHWDiagFinish(HWDiagTestResult result)
        {
            LastResult = result;
        }
    }
}
