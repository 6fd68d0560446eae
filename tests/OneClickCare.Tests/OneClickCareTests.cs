/*
 * These tests drive the OneClickCare business object against a unique temporary tree, with Report
 * and Backup folders under one root. The cleaner's folder delegate always returns a single junk
 * folder, so cleaning touches nothing else. The Presentation double is registered as the
 * IOneClickCarePresentation service and records how each operation ended. Tests that start work in
 * the background wait on its Done event. RunChecks fills the report, and GetOCCReport splits it
 * into three lists. Dispose clears the service and deletes the root.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using OneClickCareAPI;
using OneClickCareBL;
using Tests.Shared;
using WelbeLio.App;
using Xunit;

namespace OneClickCare.Tests
{
    [Collection("AppCore")]
    public class OneClickCareTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "occ-" + Guid.NewGuid().ToString("N"));
        private readonly string _junk;
        private readonly Presentation _presentation = new Presentation();
        private readonly OneClickCareBL.OneClickCare _occ;

        public OneClickCareTests()
        {
            _junk = Path.Combine(_root, "junk");
            Directory.CreateDirectory(Path.Combine(_junk, "sub"));
            // Registering the presentation here is what routes the business object's completion
            // reports to _presentation.
            AppCore.ApplicationService = new Services().Add<IOneClickCarePresentation>(_presentation);
            // The folder delegate always yields only _junk, so files outside the test tree are
            // never cleaned.
            _occ = new OneClickCareBL.OneClickCare(Path.Combine(_root, "Report"), Path.Combine(_root, "Backup"), () => new[] { _junk }, 10);
        }

        public void Dispose()
        {
            // The service is cleared so the next test in the collection does not find this test's
            // presentation.
            AppCore.ApplicationService = null;
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// The three lists come back in the order the asserts rely on: DiskCleaner and HDDUsage in
        /// the first, UserAccountControlsettings and InternetConnectivity in the second, and
        /// Firewall in the third.
        /// </summary>
        private ObservableCollection<OCCItem>[] Report()
        {
            var lists = new[] { new ObservableCollection<OCCItem>(), new ObservableCollection<OCCItem>(), new ObservableCollection<OCCItem>() };
            _occ.GetOCCReport(lists[0], lists[1], lists[2]);
            return lists;
        }

        private CheckResult ResultOf(string taskId)
        {
            // Single throws if the task id is missing from every list or appears more than once.
            return Report().SelectMany(l => l).Single(i => i.TaskId == taskId).Result;
        }

        // Job 1: the status check (RunOCCCommand / StatusCheckXME / -performance...) reaches the business part.
        [Fact]
        public void StatusCheckReportsEveryItemOfEachGroup()
        {
            // BeginOneClickCare returns once the work has started. The end arrives through the
            // presentation, so the test waits up to 30 seconds on Done before reading the result.
            Assert.True(_occ.BeginOneClickCare(FixType.All, CheckType.User));
            Assert.True(_presentation.Done.WaitOne(30000));
            Assert.Equal(CheckResultEventArgs.S_OK, _presentation.Result);
            Assert.Equal(OCCOperation.OneClickCare, _presentation.Operation);

            var lists = Report();
            Assert.Contains(lists[0], i => i.TaskId == "DiskCleaner");
            Assert.Contains(lists[1], i => i.TaskId == "UserAccountControlsettings");
            Assert.Contains(lists[2], i => i.TaskId == "Firewall");
            Assert.DoesNotContain("OCCReport", File.ReadAllText(Path.Combine(_root, "Report", "Report1.xml")));
        }

        [Fact]
        public void CheckingOneGroupKeepsTheOthersFromTheLastReport()
        {
            _occ.RunChecks(FixType.All);
            // The second run checks only the Security group. Report2.xml exists, and the list-0
            // item HDDUsage is still present, so the report merges the new checks with the groups
            // from the first run.
            _occ.RunChecks(FixType.Security);

            var lists = Report();
            Assert.True(File.Exists(Path.Combine(_root, "Report", "Report2.xml")));
            Assert.Contains(lists[0], i => i.TaskId == "HDDUsage");
            Assert.Contains(lists[1], i => i.TaskId == "InternetConnectivity");
        }

        // Job 2: fix one item, then undo the cleaning it did.
        [Fact]
        public void FixOneCleansAndUndoPutsTheFilesBack()
        {
            string file = Path.Combine(_junk, "sub", "old.tmp");
            // The file sits in a subfolder of the junk folder, so the check and the cleaning must
            // reach nested folders.
            File.WriteAllText(file, "more than ten bytes");
            _occ.RunChecks(FixType.Performance);
            Assert.Equal(CheckResult.ActionNeeded, ResultOf("DiskCleaner"));

            // No wait follows this call, so the presentation and the file are expected to be
            // updated by the time BeginFixCheck returns.
            _occ.BeginFixCheck("DiskCleaner", "DiskCleaner", string.Empty, string.Empty);

            Assert.Equal(OCCOperation.FixCheck, _presentation.Operation);
            Assert.Equal(CheckResultEventArgs.S_OK, _presentation.Result);
            Assert.False(File.Exists(file));
            Assert.Equal(CheckResult.Good, ResultOf("DiskCleaner"));

            // Undoing report 1's cleaning restores the deleted file with its original content.
            _occ.UndoCleaning(1);
            Assert.Equal("more than ten bytes", File.ReadAllText(file));
        }

        // Job 2: fix all asks the user about each item only the user can repair.
        [Fact]
        public void FixAllOffersTheProgramOfEachItemItCannotRepair()
        {
            _occ.RunChecks(FixType.All);
            // The expected order is every ActionNeeded item of the third list after a full run.
            // The handler answers each question through CheckNext with its help topic and task id,
            // as a user would. The questions asked must match that list in order.
            var expected = Report()[2].Where(i => i.Result == CheckResult.ActionNeeded).Select(i => i.TaskId).ToList();
            var asked = new List<CheckRetryEventArgs>();
            _occ.FixAllCheckRetry += (s, e) => { asked.Add(e); _occ.CheckNext(e.HelpTopic, e.TaskId); };

            _occ.FixAll(FixType.Security);

            Assert.Contains("Firewall", expected);
            Assert.Equal(expected, asked.Select(e => e.TaskId).ToList());
            Assert.All(asked, e => Assert.Equal("control.exe", e.LinkCommand));
            Assert.True(asked.Last().LastCheck);
            Assert.Equal(OCCOperation.FixAll, _presentation.Operation);
        }

        // Job 2: view, export and delete a report (ViewReportXME / ExportReportXME / DeleteReportXME).
        [Fact]
        public void ReportIsViewedAsHtmlAndDeleted()
        {
            _occ.RunChecks(FixType.All);
            string html = Path.Combine(_root, "HtmlReport", "Report1.html");

            // The HTML is written to the given path from report 1. After the report is deleted,
            // exporting it returns false.
            Assert.True(_occ.ViewOCCReport(1, html));
            Assert.Contains("Firewall", File.ReadAllText(html));
            Assert.True(_occ.DeleteOCCReport(1));
            Assert.False(_occ.ExportReportToHTML(1, html));
        }

        // Job 2: system tune-up with option 2 (disk cleaner) as the history module publishes it.
        [Fact]
        public void TuneupOptionTwoRunsTheDiskCleaner()
        {
            string file = Path.Combine(_junk, "a.tmp");
            File.WriteAllText(file, "more than ten bytes");
            _occ.RunChecks(FixType.All);

            _occ.SystemTuneup(OneClickCareBL.OneClickCare.TuneupCleaner);

            Assert.False(File.Exists(file));
            Assert.Equal(CheckResult.Good, ResultOf("DiskCleaner"));
        }

        [Fact]
        public void TuneupStepOfTheMissingEngineReportsFailure()
        {
            _occ.RunChecks(FixType.All);
            // The defragmenter step ends with E_FAILED reported through the presentation, not with
            // an exception.
            _occ.SystemTuneup(OneClickCareBL.OneClickCare.TuneupDefragmenter);
            Assert.Equal(CheckResultEventArgs.E_FAILED, _presentation.Result);
        }
    }
}
