/*
 * Runs the status checks built by OCCChecks.Create, keeps every run as a numbered XML report in
 * OCCReportStore, and repairs items through a check's Fix delegate or by launching a program. The
 * Begin methods start checks, fix-all and tune-up on background threads. One lock guards the
 * report store and the three observable collections, so each read, change and save of the latest
 * report happens as one step. RunChecks adds a report, while Recheck and MarkClicked rewrite the
 * latest one in place. UpdateCollections copies the latest report into the collections handed to
 * GetOCCReport, so they stay unfilled until that call. Outcomes go to IOneClickCarePresentation
 * through Notify, and errors go to the logger; both are looked up in AppCore.ApplicationService.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Linq;
using JalreZa;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;
using OneClickCareAPI;
using WelbeLio.App;
using WelbeLio.HighPrivilegeCommonFunc;
using WelbeLio.Logger;

namespace OneClickCareBL
{
    /// <summary>
    /// The status check of the performance, system settings and security groups: runs the checks,
    /// keeps each run as a report, repairs what it can and asks the user (FixAllCheckRetry) about
    /// the rest. Completion is told to the IOneClickCarePresentation of the container.
    /// </summary>
    [Export(typeof(IOneClickCare))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class OneClickCare : IOneClickCare, ioloToolsTypeLib.IToolProgress
    {
        /// <summary>
        /// A check needs this much free space on the report drive.
        /// </summary>
        public const long RequiredSpace = 10L * 1024 * 1024;

        /// <summary>
        /// Bit flags for the options of SystemTuneup: 1 runs the disk defragmenter, 2 the disk
        /// cleaner, and 3 both. An option value of 0 takes the choice from the tune-up settings.
        /// </summary>
        public const int TuneupDefragmenter = 1;
        public const int TuneupCleaner = 2;

        /// <summary>
        /// Guards the report store and the three collections, because checks, fixes and tune-ups
        /// run on their own threads and all read or rewrite the latest report.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Built once in the constructor. Lookups go by TaskId, or by SortIndex in FixAIssue.
        /// </summary>
        private readonly List<OCCCheck> _checks;
        private readonly OCCReportStore _store;
        private readonly DiskCleaner _cleaner;
        private readonly IDiskConfigSettingManager _diskSettings = new DiskConfigSettingManager();
        private readonly ITuneupConfigSettingManager _tuneupSettings = new TuneupConfigSettingManager();
        /// <summary>
        /// Null until GetOCCReport hands them in; Fill skips a null collection.
        /// </summary>
        private ObservableCollection<OCCItem> _performanceChecks;
        private ObservableCollection<OCCItem> _systemSettingsChecks;
        private ObservableCollection<OCCItem> _securityChecks;

        /// <summary>
        /// Raised on the thread of FixAll, once for each failing item that has no Fix delegate.
        /// </summary>
        public event CheckRetryEventHandler FixAllCheckRetry;

        /// <summary>
        /// Called afresh for each clean. With the default CleanerFolders, a change to the disk
        /// settings applies to the next clean.
        /// </summary>
        private readonly Func<IEnumerable<string>> _cleanerFolders;

        /// <summary>
        /// Uses the report folder of the path manager, a CleanBackup folder under program data for
        /// cleaner backups, and the folders chosen in the disk settings.
        /// </summary>
        public OneClickCare()
            : this(VCPathManager.ReportFolderPath, Path.Combine(VCPathManager.VCProgramDataPath, "CleanBackup"), null, OCCChecks.MaxCleanableBytes)
        {
        }

        /// <summary>
        /// cleanerFolders null takes the folders chosen in the disk settings.
        /// </summary>
        public OneClickCare(string reportFolder, string backupFolder, Func<IEnumerable<string>> cleanerFolders, long maxCleanableBytes)
        {
            _store = new OCCReportStore(reportFolder);
            _cleaner = new DiskCleaner(backupFolder);
            _cleanerFolders = cleanerFolders ?? CleanerFolders;
            // The delegate handed to OCCChecks.Create cleans the folders current at call time and
            // returns true once Clean returns.
            _checks = OCCChecks.Create(_cleanerFolders, () => { _cleaner.Clean(_cleanerFolders()); return true; }, maxCleanableBytes);
        }

        public bool BeginOneClickCare(FixType type = FixType.All, CheckType check = CheckType.Auto)
        {
            // The free-space check uses the drive root of report 1's path, taken as the drive of
            // the report folder.
            string root = Path.GetPathRoot(Path.GetFullPath(_store.PathOf(1)));
            try
            {
                // A root that DriveInfo rejects with ArgumentException, such as a network share
                // path, skips the space check, and the run still starts.
                if (new DriveInfo(root).AvailableFreeSpace < RequiredSpace)
                {
                    Notify(CheckResultEventArgs.E_SPACE_NOT_ENOUGH, OCCOperation.OneClickCare, type);
                    return false;
                }
            }
            catch (ArgumentException)
            {
            }

            // True only means the thread started; the outcome of the run arrives later through
            // Notify.
            new Thread(() => RunChecks(type)) { IsBackground = true, Name = "OCC Check" }.Start();
            return true;
        }

        /// <summary>
        /// Checks the groups in <paramref name="type"/> and stores them as a new report; the other
        /// groups are carried over from the last report.
        /// </summary>
        public void RunChecks(FixType type)
        {
            // Stays S_OK unless an exception is caught. Notify runs only after the lock is
            // released.
            int result = CheckResultEventArgs.S_OK;
            lock (_lock)
            {
                try
                {
                    // The previous report is read before the new one is numbered. It is null when
                    // none exists, and then the groups not checked are left out of the new report.
                    XDocument last = _store.Load(_store.LatestNumber());
                    XElement root = new XElement("OCCReport", new XAttribute("TimeStamp", DateTime.Now.ToString("o", CultureInfo.InvariantCulture)));
                    AddSystemInfo(root);
                    foreach (OCCCheck check in _checks)
                    {
                        // Category and type are flags, and a check runs when its category shares a
                        // bit with type. For example, Performance | Security runs the checks of
                        // both groups.
                        if ((check.Category & type) != 0)
                        {
                            root.Add(OCCReportStore.ToElement(check, check.Evaluate()));
                        }
                        else if (last != null)
                        {
                            // Items of groups not checked are copied from the last report by
                            // TaskId. Add copies elements that already have a parent, so the last
                            // report is left unchanged.
                            root.Add(last.Root.Elements("Item").Where(i => (string)i.Attribute("TaskId") == check.TaskId));
                        }
                    }
                    // Numbered one past the latest, so every run adds a report, and older ones
                    // stay until DeleteOCCReport removes them.
                    _store.Save(_store.LatestNumber() + 1, new XDocument(root));
                    UpdateCollections();
                }
                catch (Exception ex)
                {
                    Log("OneClickCare check failed: " + ex.Message);
                    result = CheckResultEventArgs.E_FAILED;
                }
            }
            Notify(result, OCCOperation.OneClickCare, type);
        }

        /// <summary>
        /// Keeps the three collections for later updates and fills them from the latest report.
        /// Returns null, with the collections untouched, when no report exists yet. TimeStamp is
        /// parsed in the round-trip form that RunChecks writes with format o.
        /// </summary>
        public OCCReport GetOCCReport(ObservableCollection<OCCItem> performanceChecks, ObservableCollection<OCCItem> systemSettingsChecks, ObservableCollection<OCCItem> securityChecks)
        {
            lock (_lock)
            {
                _performanceChecks = performanceChecks;
                _systemSettingsChecks = systemSettingsChecks;
                _securityChecks = securityChecks;
                XDocument report = UpdateCollections();
                if (report == null)
                    return null;

                return new OCCReport
                {
                    TimeStamp = DateTime.Parse((string)report.Root.Attribute("TimeStamp"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
                    System = new SystemInfo
                    {
                        ModelName = (string)report.Root.Attribute("ModelName"),
                        SerialNumber = (string)report.Root.Attribute("SerialNumber"),
                        ServiceTag = (string)report.Root.Attribute("ServiceTag")
                    }
                };
            }
        }

        public void BeginFixAll(FixType type = FixType.All)
        {
            // Returns at once; FixAll notifies when it is done.
            new Thread(() => FixAll(type)) { IsBackground = true, Name = "OCC Fix All" }.Start();
        }

        /// <summary>
        /// Repairs every item of <paramref name="type"/> that needs action: items the suite can
        /// repair are repaired and checked again; for the others FixAllCheckRetry lets the user
        /// start the item's program (CheckLaunchApplication) before CheckNext checks it again.
        /// </summary>
        public void FixAll(FixType type)
        {
            // The failing list is taken from the latest report under the lock, and the lock is
            // then released so long fixes and user prompts do not block other callers. Each
            // Recheck takes the lock again.
            List<OCCCheck> failing;
            lock (_lock)
            {
                XDocument report = _store.Load(_store.LatestNumber());
                // Only items whose stored Result is ActionNeeded are picked; items missing from
                // the latest report are skipped.
                failing = _checks.Where(c => (c.Category & type) != 0 && NeedsAction(report, c.TaskId)).ToList();
            }

            for (int i = 0; i < failing.Count; i++)
            {
                OCCCheck check = failing[i];
                if (check.Fix != null)
                {
                    // Fix runs, then Recheck evaluates the item again and writes its result into
                    // the latest report and the collections.
                    check.Fix();
                    Recheck(check.TaskId);
                }
                else if (FixAllCheckRetry != null)
                {
                    // Raised synchronously, so the loop waits for the handler. LastCheck is true
                    // when this item is the last in the failing list.
                    FixAllCheckRetry(this, new CheckRetryEventArgs
                    {
                        TaskId = check.TaskId,
                        TaskName = check.TaskName,
                        HelpTopic = check.HelpTopic,
                        LinkCommand = check.Link,
                        LinkArg = check.LinkParam,
                        LinkDescription = check.TaskName,
                        LastCheck = i == failing.Count - 1
                    });
                }
            }
            // S_OK is sent whatever the single repairs gave; their results are in the latest
            // report.
            Notify(CheckResultEventArgs.S_OK, OCCOperation.FixAll, type);
        }

        /// <summary>
        /// Runs on the caller's thread. A Fix delegate takes precedence over cmdAppName, and with
        /// neither the item is only checked again. An unknown taskId gives E_FAILED, reported under
        /// FixType.All.
        /// </summary>
        public void BeginFixCheck(string HelpTopic, string taskId, string cmdAppName, string cmdParameter)
        {
            OCCCheck check = _checks.FirstOrDefault(c => c.TaskId == taskId);
            int result = CheckResultEventArgs.E_FAILED;
            if (check != null)
            {
                if (check.Fix != null)
                    check.Fix();
                else if (!string.IsNullOrEmpty(cmdAppName))
                    VCCommonFunc.Instance.LaunchProgram(cmdAppName, cmdParameter, string.Empty, true);
                // S_OK when the recheck no longer finds ActionNeeded; E_FAILED otherwise, or when
                // no report exists.
                result = Recheck(taskId) ? CheckResultEventArgs.S_OK : CheckResultEventArgs.E_FAILED;
            }
            Notify(result, OCCOperation.FixCheck, check != null ? check.Category : FixType.All);
        }

        /// <summary>
        /// Checks the item again after the user's program ran. The result goes into the latest
        /// report and the collections, but nothing is notified.
        /// </summary>
        public void CheckNext(string HelpTopic, string taskId)
        {
            Recheck(taskId);
        }

        public void CheckLaunchApplication(string appName, string appArgs)
        {
            // Passes false as the last LaunchProgram argument, where BeginFixCheck passes true.
            VCCommonFunc.Instance.LaunchProgram(appName, appArgs, string.Empty, false);
        }

        /// <summary>
        /// testItem is matched against SortIndex, not TaskId. Gives E_FAILED when nothing matches
        /// or the item has no Fix; otherwise the recheck decides the result, and nothing is
        /// notified.
        /// </summary>
        public int FixAIssue(int testItem)
        {
            OCCCheck check = _checks.FirstOrDefault(c => c.SortIndex == testItem);
            if (check == null || check.Fix == null)
                return CheckResultEventArgs.E_FAILED;
            check.Fix();
            return Recheck(check.TaskId) ? CheckResultEventArgs.S_OK : CheckResultEventArgs.E_FAILED;
        }

        public void MarkFixItemAsClicked(string title)
        {
            // Marks every item of the latest report whose TaskName equals title.
            MarkClicked(i => (string)i.Attribute("TaskName") == title);
        }

        public void MarkItemAsClicked(string sortIndex)
        {
            // sortIndex is compared as text with the stored SortIndex attribute, so it must be
            // written exactly as stored.
            MarkClicked(i => (string)i.Attribute("SortIndex") == sortIndex);
        }

        public void UndoCleaning(int cleanIndex)
        {
            // A failed undo is only logged; callers get no result.
            if (!_cleaner.Undo(cleanIndex))
                Log("OneClickCare: no cleaning " + cleanIndex + " to undo");
        }

        public bool ExportReportToHTML(int occReport, string fileName)
        {
            lock (_lock)
            {
                return _store.ExportToHtml(occReport, fileName);
            }
        }

        public bool DeleteOCCReport(int occReport)
        {
            lock (_lock)
            {
                return _store.Delete(occReport);
            }
        }

        public bool ViewOCCReport(int occReport, string fileName)
        {
            // Viewing is the same HTML export to fileName.
            return ExportReportToHTML(occReport, fileName);
        }

        public DateTime GetLastPerformanceDate()
        {
            // DateTime.MinValue when no report exists.
            XDocument report = _store.Load(_store.LatestNumber());
            return report == null ? DateTime.MinValue : DateTime.Parse((string)report.Root.Attribute("TimeStamp"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        public bool IsBattLogDataExist()
        {
            // True only when the container, the high-privilege service and a non-empty
            // List<string> from BatteryModule are all present. Any other return type counts as no
            // data.
            IHighPrivilegeCommonFunc highPrivilege = AppCore.ApplicationService == null ? null : AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
            List<string> log = highPrivilege == null ? null : highPrivilege.BatteryModule("Log") as List<string>;
            return log != null && log.Count > 0;
        }

        /// <summary>
        /// Options 0 takes the steps from the tune-up settings; otherwise bit 1 is the disk
        /// defragmenter and bit 2 the disk cleaner. The registry and defragmenting steps are the
        /// tuning engine's.
        /// </summary>
        public void BeginSystemTuneup(int Options, string publisher)
        {
            // Runs SystemTuneup on a background thread, which reports its end through Notify.
            new Thread(() => SystemTuneup(Options)) { IsBackground = true, Name = "OCC Tuneup" }.Start();
        }

        public void SystemTuneup(int options)
        {
            TuneupConfigSettings settings = _tuneupSettings.GetConfigSetting();
            bool cleaner = options == 0 ? settings.HardDiskCleaner : (options & TuneupCleaner) != 0;
            // Options 0 takes cleaner and defragmenter from the settings and also allows the
            // registry steps. Options 2 runs only the cleaner. Options 3 runs cleaner and
            // defragmenter but no registry step, since those need options 0. The defragmenter
            // setting counts only when it equals true.
            bool defragmenter = options == 0 ? settings.HardDiskDefragmenter == true : (options & TuneupDefragmenter) != 0;
            int result = CheckResultEventArgs.S_OK;

            if (cleaner)
            {
                // Cleaning runs before the tuning engine, outside the try. The DiskCleaner item is
                // then checked again so the latest report shows the result.
                _cleaner.Clean(_cleanerFolders());
                Recheck("DiskCleaner");
            }
            try
            {
                if (options == 0 && settings.RegistryCleaner)
                    IoloSharedObjects.GetRegCleaner(this);
                if (options == 0 && settings.RegistryDefragmenter)
                    IoloSharedObjects.GetRegCompactorTool(this);
                if (defragmenter)
                    IoloSharedObjects.GetDiskDefragTool(this);
            }
            catch (COMException ex)
            {
                Log("OneClickCare tune-up: " + ex.Message);
                result = CheckResultEventArgs.E_FAILED;
            }
            // Reported as a FixAll of the Performance group.
            Notify(result, OCCOperation.FixAll, FixType.Performance);
        }

        /// <summary>
        /// The folders the disk cleaner empties, as chosen in the disk settings.
        /// </summary>
        public IEnumerable<string> CleanerFolders()
        {
            // The body runs lazily, so the settings are read when enumeration starts, not when
            // CleanerFolders is called. A folder is yielded only for each option that is set.
            DiskConfigSettings settings = _diskSettings.GetConfigSetting();
            string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (settings.TempWinFiles)
                yield return Path.GetTempPath();
            if (settings.IECache)
                yield return Path.Combine(local, "Microsoft", "Windows", "INetCache");
            if (settings.ChromeCache)
                yield return Path.Combine(local, "Google", "Chrome", "User Data", "Default", "Cache");
            if (settings.FFCache)
                yield return Path.Combine(local, "Mozilla", "Firefox", "Profiles");
            if (settings.SafariCache)
                yield return Path.Combine(local, "Apple Computer", "Safari");
        }

        private static bool NeedsAction(XDocument report, string taskId)
        {
            // False when there is no report or no item with this TaskId. Result must hold a
            // CheckResult name, since Enum.Parse throws on any other text.
            XElement item = report == null ? null : report.Root.Elements("Item").FirstOrDefault(i => (string)i.Attribute("TaskId") == taskId);
            return item != null && (CheckResult)Enum.Parse(typeof(CheckResult), (string)item.Attribute("Result")) == CheckResult.ActionNeeded;
        }

        /// <summary>
        /// Checks one item again and writes the result into the latest report.
        /// </summary>
        private bool Recheck(string taskId)
        {
            // False for an unknown taskId.
            OCCCheck check = _checks.FirstOrDefault(c => c.TaskId == taskId);
            if (check == null)
                return false;
            // Evaluated before the lock is taken, so a slow check does not block other callers.
            CheckResult result = check.Evaluate();
            lock (_lock)
            {
                int number = _store.LatestNumber();
                XDocument report = _store.Load(number);
                // With no report, the fresh result is discarded and false is returned.
                if (report == null)
                    return false;
                XElement item = report.Root.Elements("Item").FirstOrDefault(i => (string)i.Attribute("TaskId") == taskId);
                if (item == null)
                    report.Root.Add(OCCReportStore.ToElement(check, result));
                else
                    item.SetAttributeValue("Result", result.ToString());
                // Saved under the same number, so the latest report is rewritten instead of a new
                // one being added.
                _store.Save(number, report);
                UpdateCollections();
            }
            // True means the item no longer needs action.
            return result != CheckResult.ActionNeeded;
        }

        private void MarkClicked(Func<XElement, bool> match)
        {
            lock (_lock)
            {
                int number = _store.LatestNumber();
                XDocument report = _store.Load(number);
                if (report == null)
                    return;
                foreach (XElement item in report.Root.Elements("Item").Where(match))
                    item.SetAttributeValue("Clicked", true);
                // The report is saved even when no item matched. The collections are not refreshed
                // here.
                _store.Save(number, report);
            }
        }

        /// <summary>
        /// Brings the collections handed to GetOCCReport in line with the latest report.
        /// </summary>
        private XDocument UpdateCollections()
        {
            // Returns the report it used so that GetOCCReport reads the same one.
            XDocument report = _store.Load(_store.LatestNumber());
            if (report == null)
                return null;
            Fill(_performanceChecks, report, FixType.Performance);
            Fill(_systemSettingsChecks, report, FixType.SystemSettings);
            Fill(_securityChecks, report, FixType.Security);
            return report;
        }

        private static void Fill(ObservableCollection<OCCItem> items, XDocument report, FixType category)
        {
            if (items == null)
                return;
            // The Category attribute is compared with the enum name, such as Performance.
            foreach (XElement element in report.Root.Elements("Item").Where(i => (string)i.Attribute("Category") == category.ToString()))
            {
                OCCItem fresh = OCCReportStore.ToItem(element);
                OCCItem existing = items.FirstOrDefault(i => i.TaskId == fresh.TaskId);
                // New TaskIds are appended. An existing item keeps its instance and only takes the
                // new Result, and items absent from the report are not removed.
                if (existing == null)
                    items.Add(fresh);
                else
                    existing.Result = fresh.Result;
            }
        }

        private static void AddSystemInfo(XElement root)
        {
            // An exception leaves that value and the ones after it empty, and nulls become empty.
            // All three attributes are therefore always written, so GetOCCReport can read them.
            string model = string.Empty, serial = string.Empty, tag = string.Empty;
            try
            {
                SystemInformationWrapper.Instance.GetModelName(ref model);
                SystemInformationWrapper.GetSerialNumber(ref serial);
                SystemInformationWrapper.GetServiceTag(ref tag);
            }
            catch (Exception)
            {
            }
            root.Add(new XAttribute("ModelName", model ?? string.Empty), new XAttribute("SerialNumber", serial ?? string.Empty), new XAttribute("ServiceTag", tag ?? string.Empty));
        }

        private static void Notify(int result, OCCOperation operation, FixType type)
        {
            // Nothing happens when no container or presentation is registered.
            IOneClickCarePresentation presentation = AppCore.ApplicationService == null ? null : AppCore.ApplicationService.GetInstanceOf<IOneClickCarePresentation>();
            if (presentation != null)
                presentation.UpdateCompletedOperation(result, operation, type);
        }

        private static void Log(string message)
        {
            // Messages go out as high-priority errors and are dropped when no logger is
            // registered.
            ILogger logger = AppCore.ApplicationService == null ? null : AppCore.ApplicationService.GetInstanceOf<ILogger>();
            if (logger != null)
                logger.Log(message, Category.Error, Priority.High);
        }

        #region IToolProgress of the tuning engine

        public bool GetCancel(ioloToolsTypeLib.Tools toolId, ioloToolsTypeLib.Operations operation)
        {
            // Never asks the tuning engine to cancel, so each step runs to its end.
            return false;
        }

        public void OnToolBegin(ioloToolsTypeLib.Tools toolId, ioloToolsTypeLib.Operations operation)
        {
        }

        public void OnToolEnd(ioloToolsTypeLib.Tools toolId, ioloToolsTypeLib.Operations operation)
        {
        }

        /// <summary>
        /// Progress of the engine is not passed on to the presentation.
        /// </summary>
        public void OnToolProgress(ioloToolsTypeLib.Tools toolId, ioloToolsTypeLib.Operations operation, int overallPct, int currentTaskPct, string msg, bool indeterminate)
        {
        }

        #endregion
    }
}
