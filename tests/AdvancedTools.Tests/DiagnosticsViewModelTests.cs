/*
 * Drives the diagnostics page view model with a recording IHardwareDiagnostic that supplies one
 * normal and one advanced entry and logs each call it receives. The first test checks which call
 * each kind of entry reaches and that a finish event raised on the diagnostic sets the page's last
 * result. The second checks that the drive test stays unstarted when the space check answers
 * false.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AdvancedToolsAPI;
using AdvancedToolsPL.ViewModel;
using WelbeLio.HighPrivilegeCommonFunc;
using Xunit;

namespace AdvancedTools.Tests
{
    public class DiagnosticsViewModelTests
    {
        private class Diagnostic : IHardwareDiagnostic
        {
            /// <summary>
            /// Calls in the order received; the assertions compare the whole sequence.
            /// </summary>
            public readonly List<string> Calls = new List<string>();
            /// <summary>
            /// Answers IsEnoughSpace, which itself leaves no entry in Calls.
            /// </summary>
            public bool Space = true;

            /// <summary>
            /// Replaces both lists through ref, so the page sees the entries made here rather than
            /// the ones it passed in.
            /// </summary>
            public List<HWDiagName> GetHardwareDiagnosticTools(ref ObservableCollection<Diagnostics> normallist, ref ObservableCollection<Diagnostics> advancedList)
            {
                normallist = new ObservableCollection<Diagnostics> { new Diagnostics("Memory", "", "", "", "MEMORY", "", 0, false) };
                advancedList = new ObservableCollection<Diagnostics> { new Diagnostics("Quick", "", "", "", "HD_ADVANCE_QUICK", "", 0, false) };
                return new List<HWDiagName> { HWDiagName.MEMORY };
            }
            public void ExecuteHardwareDiagnosticTool(HWDiagName tool) { Calls.Add("tool " + tool); }
            public void ExecuteHardwareDiagnosticTool(Diagnostics tool) { Calls.Add("program " + tool.Path); }
            public bool AbortCurrentHWTest() { return true; }
            public event HWDiagFinishEventHandle HWDiagFinishEvent;
            /// <summary>
            /// Raising with no handler throws NullReferenceException, so the test also needs the
            /// page to have subscribed when it was built.
            /// </summary>
            public void Finish(HWDiagTestResult result) { HWDiagFinishEvent(result); }
            public Dictionary<BatteryType, BatterHealthStatusEnum> GetBatteryHealth() { return null; }
            public bool IsEnoughSpace() { return Space; }
            public void StartDalvetiaHDDDiag(bool isShortTest) { Calls.Add("drive test short=" + isShortTest); }
            public void AbortDalvetiaDiagnostic() { }
            public event DalvetiaFinishEventHandle DalvetiaFinishEvent;
            public event ProgressbarEventHandle SetProgressbarEvent;
            public event StatusTextEventHandle SetStatusTextEvent;
            public event ShowDlgBoxEventHandle ShowDlgBoxEvent;
            public bool ExportDalvetiaReportToHTML(int dalvetiaReport, string fileName) { return false; }
        }

        [Fact]
        public void Page_runs_each_kind_of_entry_through_its_own_call_and_shows_the_result()
        {
            var diagnostic = new Diagnostic();
            var page = new DiagnosticsViewModel(diagnostic);

            page.ExecuteDiagAction(page.NormalDiagnostics[0]);
            page.ExecuteDiagAction(page.AdvancedDiagnostics[0]);
            // Its parameter is MEMORY like the normal entry, yet it is expected to reach the
            // program overload, so the parameter alone does not choose the call.
            page.ExecuteDiagAction(new Diagnostics("Fan", "", "", "/opt/fan.exe", "MEMORY", "FanCheck", 1, true));
            // A null entry adds nothing to Calls.
            page.ExecuteDiagAction(null);
            diagnostic.Finish(HWDiagTestResult.Fail);

            Assert.Equal(new[] { "tool MEMORY", "drive test short=True", "program /opt/fan.exe" }, diagnostic.Calls);
            Assert.Equal(HWDiagTestResult.Fail, page.LastResult);
        }

        [Fact]
        public void Drive_test_does_not_start_without_room_for_its_report()
        {
            var diagnostic = new Diagnostic { Space = false };
            var page = new DiagnosticsViewModel(diagnostic);

            page.RunHddTest(false);

            // Empty Calls shows StartDalvetiaHDDDiag was never reached.
            Assert.Empty(diagnostic.Calls);
        }
    }
}
