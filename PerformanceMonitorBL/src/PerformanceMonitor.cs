/*
 * Builds a performance summary report as an XML tree and logs matching usage metrics. Its data
 * comes from Windows event logs queried with wevtutil, the WMI startup-command list, minidump
 * files and registry values. Initialize creates a fresh report and clears the cached diagnostic
 * query text; ConstructReport then appends constant task rows, average startup and shutdown times
 * compared with the first-boot period, the startup program count, and application and Windows
 * failure counts. CollectSinglePerfLogs is the entry point: in the agent host it sets the
 * reference date, re-initializes and builds the report at most once per registry-tracked week, and
 * in any other host it forwards the call over WCF. The field _currentDateTime anchors every time
 * window, while start and end, set by SetLogDate, frame the metric entries.
 */
using System;
using System.Management;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Security.Permissions;

using MiteVel.Utilities;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;

using WelbeLio.Metrics;

using Microsoft.Win32;
using System.ServiceModel;

using WelbeLio.APIs;
using WelbeLio.App;
using WelbeLio.KnownPath;
using WelbeLio.Localization;

namespace PerformanceMonitorBL
{
    /// <summary>
    /// With the Shared creation policy the composition container hands out one instance. Field
    /// state therefore persists from one caller to the next: the cached query text, the reference
    /// date and the report tree.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IMonitor))]
    public class PerformanceMonitor : IMonitor
    {
        /// <summary>
        /// These are the metric window bounds written into every BaseMetricEntry as StartTicks and
        /// EndTicks. Both hold the construction time until SetLogDate moves start back by the
        /// interval and sets end to _currentDateTime.
        /// </summary>
        private DateTime start = DateTime.Now;
        private DateTime end = DateTime.Now;
        /// <summary>
        /// Initialize replaces this helper only when it gets both a language path and a culture
        /// folder; otherwise the singleton stays.
        /// </summary>
        private VCCommonFunc _vcCommon = VCCommonFunc.Instance;
        /// <summary>
        /// Fixed en-US culture, so that parsing the first-boot value and event timestamps does not
        /// depend on the machine's regional settings.
        /// </summary>
        private readonly CultureInfo _culture = new CultureInfo("en-US");
        /// <summary>
        /// Reference "now" for every window in this class. It starts at construction time and is
        /// replaced by CollectSinglePerfLogs, so callers can build the report as of a given date.
        /// </summary>
        private DateTime _currentDateTime = DateTime.Now;

        /// <summary>
        /// GetRegistryDate passes this second value name and reads it only when the value named by
        /// NewRegNamePerfdatalastcollected is empty.
        /// </summary>
        private const string RegistryvaluePerfdatalastcollected = "IntelDataLastCollected";
        /// <summary>
        /// Value name that SetDatePerfDataLastCollected writes and GetRegistryDate reads first.
        /// </summary>
        private const string NewRegNamePerfdatalastcollected = "PerfDataLastCollected";
        /// <summary>
        /// Resource set name passed with every localized string key below.
        /// </summary>
        private const string OneClickCareBLRes = "OneClickCare";

        /// <summary>
        /// Arguments for wevtutil: qe queries a log, /rd:true returns the newest events first,
        /// /f:xml emits XML, and /q applies an XPath filter. Here the filter selects event ID 1001
        /// in the Application log.
        /// </summary>
        private const string Application1001EventsQuery = "qe Application "
                                            + "/rd:true /f:xml /q:*[System[EventID=1001]]";

        /// <summary>
        /// Selects error-level (Level=2) events with ID 1003 from the System log.
        /// </summary>
        private const string System1003EventQuery = "qe System "
                                            + "/rd:true /f:xml /q:*[System[(Level=2)][(EventID=1003)]]";
        
        /// <summary>
        /// The {0} placeholder gets 100 for startup events or 200 for shutdown events when
        /// SubmitQuery formats the string.
        /// </summary>
        private const string DiagnosticsQuery = "qe Microsoft-Windows-Diagnostics-Performance/Operational "
                                            + "/rd:true /f:xml /q:*[System[(EventID={0})]]";

        /// <summary>
        /// Wrapped XML text of the last event ID 100 query. Null means it has not been fetched
        /// since the last Initialize, and SubmitQuery fills it.
        /// </summary>
        private string _diagnostics100Events = null;
        private string _diagnostics200Events = null;
        /// <summary>
        /// Report root. It is created by Initialize and appended to by AddBasicEntry and
        /// AddTaskEntry, so Initialize must run before ConstructReport or those calls dereference
        /// null.
        /// </summary>
        private XMLWrapper _xmlReport = null;
        /// <summary>
        /// Lower-cased entries from the ignore-list file, without duplicates.
        /// </summary>
        private List<string> _ignoreList = null;
        /// <summary>
        /// Backing cache for FormattedDateTime. Null forces a recomputation from _currentDateTime.
        /// </summary>
        private string _formattedDateTime = null;

        /// <summary>
        /// Computed from _currentDateTime on first read and kept until _formattedDateTime is
        /// cleared, which CollectSinglePerfLogs does whenever it sets a new date.
        /// </summary>
        private string FormattedDateTime
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_formattedDateTime))
                {
                    _formattedDateTime = MetricsUtility.FormatDate(_currentDateTime);
                }
                return _formattedDateTime;
            }
        }

        /// <summary>
        /// ToggleCollector reads the returned pointer as a Unicode string of task names and splits
        /// it on commas.
        /// </summary>
        [DllImport("TaskScheduler.dll")]
        private static extern IntPtr GetAllTaskName();

        /// <summary>
        /// Gives the instance a new empty report and clears the diagnostic query caches. Called
        /// with no arguments, as CollectSinglePerfLogs does, it keeps the current localization
        /// helper.
        /// </summary>
        public void Initialize(string languagePath = null, string cultureFolder = null)
        {
            if (languagePath != null && cultureFolder != null)
            {
                _vcCommon = new VCCommonFunc(languagePath, false);
                _vcCommon.CultureFolder = cultureFolder;
            }
            // A new wrapper each time, so rows from an earlier ConstructReport call do not carry
            // over.
            _xmlReport = new XMLWrapper();
            _xmlReport.Tag = "Performance";
            // Clearing both caches makes the next startup or shutdown average run wevtutil again
            // instead of reusing older event text.
            _diagnostics100Events = null;
            _diagnostics200Events = null;

            // Rebuilt on every Initialize, so edits to the ignore-list file take effect on the
            // next run.
            LoadIgnoreList();
        }

        /// <summary>
        /// Appends rows to _xmlReport in a fixed order and returns that same wrapper typed as
        /// object. When constructForMetrics is true it also logs boot, shutdown and failure metrics
        /// framed by the start and end fields. Startup, shutdown and crash sources swallow their
        /// own errors and report zero, but the WMI startup count and the first-boot shutdown window
        /// are outside any try block here.
        /// </summary>
        public object ConstructReport(bool constructForMetrics = false)
        {
            string info = string.Empty;
            string minute = string.Empty;
            string second = string.Empty;

            // The build version becomes the Area of every metric logged below.
            string vcver = VCCommonFunc.Instance.GetBuildVersion();

            // The service may be absent; then every label and unit below stays an empty string,
            // and the rows are still added.
            ILocalizationService locService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();

            // Network Bandwidth
            string taskNetband = string.Empty;
            string kbps = string.Empty;
            if (locService != null)
            {
                taskNetband = locService.GetLocalizedResource<string>(OneClickCareBLRes, "05.00_Tiles_6_networkband");
                kbps = locService.GetLocalizedResource<string>(OneClickCareBLRes, "05.00_Tiles_KB");
            }
            // Each of these three rows carries constant values rather than measurements: "0" plus
            // a unit, or "100%". The last argument is the sort index.
            AddTaskEntry("NetworkBandwidth", taskNetband, "0 " + kbps, "0 " + kbps, "0", "230");

            // Disk Bandwidth
            string taskDiskband = string.Empty;
            string mbps = string.Empty;
            if (locService != null)
            {
                taskDiskband = locService.GetLocalizedResource<string>(OneClickCareBLRes, "05.00_Tiles_6_diskband");
                mbps = locService.GetLocalizedResource<string>(OneClickCareBLRes, "05.00_Tiles_MB");
            }
            AddTaskEntry("DiskBandwidth", taskDiskband, "0 " + mbps, "0 " + mbps, "0", "240");

            // CPU Available
            string taskCpuavail = string.Empty;
            if (locService != null)
            {
                taskCpuavail = locService.GetLocalizedResource<string>(OneClickCareBLRes, "05.00_Tiles_6_cpuavailable");
            }
            AddTaskEntry("CPUAvailable", taskCpuavail, "100%", "100%", "100", "250");

            string ninetyDays = string.Empty;
            if (locService != null)
            {
                // This one label is shared by the three top-program rows that follow.
                ninetyDays = locService.GetLocalizedResource<string>(OneClickCareBLRes, "05.21_Report_18c");
            }

            //  most cpu intensive programs
            AddBasicEntry("busyproc", "MostCPUIntensivePrograms", ninetyDays, "270");

            // most frequently used applications
            AddBasicEntry("mostInv", "MostFrequentlyUsedApplications", ninetyDays, "260");

            // Most intensive back ground Programs
            AddBasicEntry("mostBusyBack", "MostIntensiveBackgroundPrograms", ninetyDays, "280");

            // Calculate first system boot time according to record in registry
            string firstBootTime = VCCommonFunc.GetRegistryValue("FirstBoot");
            // On the first run no FirstBoot value exists yet. The reference time is stored in
            // yyyy/MM/dd HH:mm:ss form, so later runs measure the first-boot period around this
            // moment.
            if (string.IsNullOrEmpty(firstBootTime))
            {
                DateTime current = _currentDateTime;
                string registryTime = string.Format(
                                        "{0}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}",
                                        current.Year,
                                        current.Month,
                                        current.Day,
                                        current.Hour,
                                        current.Minute,
                                        current.Second);
                VCCommonFunc.SetRegistryValue("FirstBoot", registryTime);
                // The local copy uses the current culture's default format. Convert.ToDateTime
                // below parses it as en-US, and any parse failure lands in the catch that averages
                // all events.
                firstBootTime = _currentDateTime.ToString();
            }

            // Calculate Avg boot time
            DateTime firstDT = new DateTime();
            TimeSpan firstBootDuration;
            int totalInvalidFirstBoot = 0;
            int totalInvalid = 0;

            try
            {
                minute = (locService == null) ? string.Empty : locService.GetLocalizedResource<string>(OneClickCareBLRes, "5.25_intelMonitor_minute");
                second = (locService == null) ? string.Empty : locService.GetLocalizedResource<string>(OneClickCareBLRes, "5.25_intelMonitor_second");

                firstDT = Convert.ToDateTime(firstBootTime, _culture);
                // The first-boot window runs from one day before the recorded first boot up to it.
                // Each call receives the invalid-count variable by reference.
                firstBootDuration = GetAvgTime(firstDT.AddDays(-1), firstDT, DiagnosticType.Startup, ref totalInvalidFirstBoot);
                // A zero average means no events fell in the window, every one was cut off, or the
                // query failed; the code then averages every event in the log instead.
                if (firstBootDuration.TotalSeconds.ToString() == "0")
                {
                    firstBootDuration = GetAvgTimeAll(DiagnosticType.Startup, ref totalInvalidFirstBoot);
                }
            }
            catch
            {
                firstBootDuration = GetAvgTimeAll(DiagnosticType.Startup, ref totalInvalidFirstBoot);
            }
            
            // Startup average over the 30 days up to the reference date.
            TimeSpan bootDuration = GetAvgTime(_currentDateTime.AddDays(-30), _currentDateTime, DiagnosticType.Startup, ref totalInvalid);
            XMLWrapper bootNode = AddBasicEntry("BootTime", "WindowsStartupTime", null, "180");
            // Only the Minutes and Seconds components are shown; for example, a 95,000 ms average
            // reads as 1 minute 35 seconds. Events over 600,000 ms are dropped before averaging,
            // so the average never reaches an hour.
            bootNode.AddAttribute("time", bootDuration.Minutes + " " + minute + " " + bootDuration.Seconds + " " + second);
            bootNode.AddAttribute("first", firstBootDuration.Minutes + " " + minute + " " + firstBootDuration.Seconds + " " + second);

            // The first-boot time goes into a bucket. The cast truncates, so 10.9 seconds becomes
            // 10 and falls in "<=10secs", while 25 seconds gives "10secs-30secs".
            if (constructForMetrics)
            {
                int secs = (int)firstBootDuration.TotalSeconds;
                string cutOff = string.Empty;
                if (secs <= 10)
                {
                    cutOff = "<=10secs";
                }
                else if (secs <= 30)
                {
                    cutOff = "10secs-30secs";
                }
                else if (secs <= 60)
                {
                    cutOff = "30secs-60secs";
                }
                else
                {
                    cutOff = ">60secs";
                }

                MetricsController.LogItem(ApplicationIDEnum.OneClickCare, vcver, "MiteVel", "InitialStartupTime", cutOff);


                // The invalid counts here are the numbers of over-10-minute events skipped by the
                // most recent averaging call that received each variable.
                BaseMetricEntry entry = new BaseMetricEntry
                {
                    NewApplicationID = "VAIO Care",
                    Area = vcver,
                    Function = "MiteVel",
                    Action = "InvalidDataCutoffCount",
                    Result = "InitialStartupTimeCutoff",
                    AggregationType = AggregationType.CountCumulative,
                    Value = totalInvalidFirstBoot,
                    StartTicks = start.Ticks,
                    EndTicks = end.Ticks,
                    ResolutionInSeconds = 3600 * 24 * 7
                };
                MetricsController.LogItem(entry, false);

                entry = new BaseMetricEntry
                {
                    NewApplicationID = "VAIO Care",
                    Area = vcver,
                    Function = "MiteVel",
                    Action = "InvalidDataCutoffCount",
                    Result = "StartupTimeCutoff",
                    AggregationType = AggregationType.CountCumulative,
                    Value = totalInvalid,
                    StartTicks = start.Ticks,
                    EndTicks = end.Ticks,
                    ResolutionInSeconds = 3600 * 24 * 7
                };
                MetricsController.LogItem(entry, false);


                entry = new BaseMetricEntry
                {
                    NewApplicationID = "VAIO Care",
                    Area = vcver,
                    Function = "MiteVel",
                    Action = "StartupTime",
                    AggregationType = AggregationType.Average,
                    Value = Convert.ToInt32(bootDuration.TotalSeconds),
                    StartTicks = start.Ticks,
                    EndTicks = end.Ticks,
                    ResolutionInSeconds = 3600 * 24 * 7
                };
                MetricsController.LogItem(entry, false);
            }

            // result
            TimeSpan tmpDuration = bootDuration.Subtract(firstBootDuration);
            if (tmpDuration.TotalSeconds < 30)
            {
                bootNode.AddAttribute("result", "0");
            }
            if ((tmpDuration.TotalSeconds >= 30) && (tmpDuration.TotalSeconds < 90))
            {
                bootNode.AddAttribute("result", "1");
            }
            if (tmpDuration.TotalSeconds >= 90)
            {
                bootNode.AddAttribute("result", "2");
            }

            // Calculate Avg shutdown time
            TimeSpan shutDuration = GetAvgTime(_currentDateTime.AddDays(-30), _currentDateTime, DiagnosticType.Shutdown, ref totalInvalid);
            // Same one-day first-boot window as for startup, applied to shutdown events.
            TimeSpan firstShutDuration = GetAvgTime(firstDT.AddDays(-1), firstDT, DiagnosticType.Shutdown, ref totalInvalidFirstBoot);
            if (firstShutDuration.TotalSeconds.ToString()=="0")
            {
                firstShutDuration = GetAvgTimeAll(DiagnosticType.Shutdown, ref totalInvalidFirstBoot);
            }
            // bootNode now refers to the new shutdown row; the startup row is already complete.
            bootNode = AddBasicEntry("ShutdownTime", "WindowsShutdownTime", null, "190");
            bootNode.AddAttribute("time", shutDuration.Minutes + " " + minute + " " + shutDuration.Seconds + " " + second);
            bootNode.AddAttribute("first", firstShutDuration.Minutes + " " + minute + " " + firstShutDuration.Seconds + " " + second);

            if (constructForMetrics)
            {
                int secs = (int)firstShutDuration.TotalSeconds;
                string cutOff = string.Empty;
                if (secs <= 10)
                {
                    cutOff = "<=10secs";
                }
                else if (secs <= 30)
                {
                    cutOff = "10secs-30secs";
                }
                else if (secs <= 60)
                {
                    cutOff = "30secs-60secs";
                }
                else
                {
                    cutOff = ">60secs";
                }

                MetricsController.LogItem(ApplicationIDEnum.OneClickCare, vcver, "MiteVel", "InitialShutdownTime", cutOff);

                BaseMetricEntry entry = new BaseMetricEntry
                {
                    NewApplicationID = "VAIO Care",
                    Area = vcver,
                    Function = "MiteVel",
                    Action = "InvalidDataCutoffCount",
                    Result = "InitialShutdownTimeCutoff",
                    AggregationType = AggregationType.CountCumulative,
                    Value = totalInvalidFirstBoot,
                    StartTicks = start.Ticks,
                    EndTicks = end.Ticks,
                    ResolutionInSeconds = 3600 * 24 * 7
                };
                MetricsController.LogItem(entry, false);

                entry = new BaseMetricEntry
                {
                    NewApplicationID = "VAIO Care",
                    Area = vcver,
                    Function = "MiteVel",
                    Action = "InvalidDataCutoffCount",
                    Result = "ShutdownTimeCutoff",
                    AggregationType = AggregationType.CountCumulative,
                    Value = totalInvalid,
                    StartTicks = start.Ticks,
                    EndTicks = end.Ticks,
                    ResolutionInSeconds = 3600 * 24 * 7
                };
                MetricsController.LogItem(entry, false);

                entry = new BaseMetricEntry
                {
                    NewApplicationID = "VAIO Care",
                    Area = vcver,
                    Function = "MiteVel",
                    Action = "ShutdownTime",
                    Value = Convert.ToInt32(shutDuration.TotalSeconds),
                    AggregationType = AggregationType.Average,
                    StartTicks = start.Ticks,
                    EndTicks = end.Ticks,
                    ResolutionInSeconds = 3600 * 24 * 7
                };
                MetricsController.LogItem(entry, false);
            }

            // result
            tmpDuration = shutDuration.Subtract(firstShutDuration);
            if (tmpDuration.TotalSeconds < 30)
            {
                bootNode.AddAttribute("result", "0");
            }
            if ((tmpDuration.TotalSeconds >= 30) && (tmpDuration.TotalSeconds < 90))
            {
                bootNode.AddAttribute("result", "1");
            }
            if (tmpDuration.TotalSeconds >= 90)
            {
                bootNode.AddAttribute("result", "2");
            }

            // Startup App Count
            XMLWrapper startAppNode = AddBasicEntry("TotalStartupApp", "TotalStartupApplications", null, "200");
            // StartupProgramCount has no try block, so a WMI failure here propagates out of
            // ConstructReport.
            startAppNode.AddAttribute("apps", StartupProgramCount().ToString());

            CrashCounts3060 crashCount = GetCrashListCount();
            XMLWrapper crashAppNode = AddBasicEntry("TotalCrashApp", "ApplicationFailures");
            crashAppNode.AddAttribute("crashNow", crashCount.Recent.ToString());
            crashAppNode.AddAttribute("SortIndex", "290");
            crashAppNode.AddAttribute("crashBefore", crashCount.Previous.ToString());
            // A positive difference means more failures in the last 30 days than in the 30 before;
            // for example, 5 recent and 2 previous gives 3.
            crashAppNode.AddAttribute("crashDiff", (crashCount.Recent - crashCount.Previous).ToString());

            int count = GetWindowsCrashListCount();
            XMLWrapper crashWindowNode = AddBasicEntry("TotalWindowCrash", "WindowsFailures", null, "300");
            crashWindowNode.AddAttribute("crashNow", count.ToString ());

            if (constructForMetrics)
            {
                BaseMetricEntry entry = new BaseMetricEntry
                {
                    NewApplicationID = "VAIO Care",
                    Area = vcver,
                    Function = "MiteVel",
                    Action = "WindowsFailure",
                    AggregationType = AggregationType.CountCumulative,
                    StartTicks = start.Ticks,
                    EndTicks = end.Ticks,
                    Value = count,
                    ResolutionInSeconds = 3600 * 24 * 7
                };
                MetricsController.LogItem(entry, false);
            }

            // This is the same instance held in _xmlReport, so later Add calls on this object keep
            // extending what the caller received.
            return _xmlReport;
        }

        /// <summary>
        /// Public entry for logging crash bucket IDs from the last seven days.
        /// </summary>
        public void AddUnResolvedBIdsToMetrics()
        {
            AddBucketIdToMetricsFile();
        }

        /// <summary>
        /// Counts error-level 1003 System events dated within 30 days of the reference date. When
        /// none are found it counts minidump files created in that window instead. Returns 0 when
        /// the query fails, and whatever was counted so far if a later step throws.
        /// </summary>
        private int GetWindowsCrashListCount()
        {
            // These locals shadow the start and end fields, so the metric window is not touched.
            DateTime end = _currentDateTime;
            DateTime start = end.AddDays(-30);

            int result = 0;
            try
            {
                XMLWrapper events = SubmitQuery(QueryType.System1003);
                if (events == null)
                {
                    return 0;
                }

                int total = events.NumChildren;
                for (int i = 0; i < total; i++)
                {
                    XMLWrapper lastNode = events.GetChild(i);
                    // Only events for which FirstChild2 and then GetChild2(5) both succeed have
                    // their SystemTime attribute read.
                    if (lastNode.FirstChild2() == true)
                    {
                        if (lastNode.GetChild2(5) == true)
                        {
                            try
                            {
                                // ConvertToDate keeps only the date at midnight. With end at
                                // 14:00, start is 14:00 thirty days earlier, so an event on that
                                // first day (midnight) falls before start and is excluded, while
                                // events on the current day count.
                                DateTime? when = ConvertToDate(lastNode.GetAttrValue("SystemTime"));
                                if (when.HasValue && start <= when.Value && when.Value <= end)
                                {
                                    result++;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }

                // For Ver 20 of power management driver in which event-warning is not recorded
                //
                if (result == 0)
                {
                    KnownPathManager pathMgr = AppCore.ApplicationService.GetInstanceOf<KnownPathManager>();
                    // The folder is the minidump directory under the Windows root. If it is
                    // missing, GetFiles throws and the outer catch returns the current result of
                    // zero.
                    string folder = string.Format("{0}\\minidump", pathMgr.GetKnownPath(KnownPathManager.PathEnum.WindowsRoot));

                    DirectoryInfo di = new DirectoryInfo(folder);
                    FileInfo[] fileList = di.GetFiles("*.*");
                    // File creation times keep their time of day, unlike event dates, and are
                    // compared against the full window.
                    result += fileList.Count(file => start <= file.CreationTime && file.CreationTime <= end);
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Keeps the first ten characters and parses them exactly as yyyy-MM-dd. The result is the
        /// date at midnight without time-zone conversion. Returns null when the value is null or
        /// the prefix does not parse, and callers treat null as out of every window.
        /// </summary>
        private DateTime? ConvertToDate(string value)
        {
            DateTime? when = null;
            if (value != null)
            {
                if (value.Length > 10)
                {
                    value = value.Remove(10);
                }

                DateTime dumpWhen;
                if (DateTime.TryParseExact(value, "yyyy-MM-dd", _culture, DateTimeStyles.None, out dumpWhen))
                {
                    when = dumpWhen;
                }
            }
            return when;
        }

        /// <summary>
        /// Counts "Windows Error Reporting" 1001 events into two windows: the last 30 days as
        /// Recent, and the 30 days before that as Previous. Any error leaves the counts gathered so
        /// far, and a failed query returns zeros.
        /// </summary>
        private CrashCounts3060 GetCrashListCount()
        {
            CrashCounts3060 crashes;
            crashes.Previous = 0;
            crashes.Recent = 0;

            DateTime end = _currentDateTime;
            DateTime start = end.AddDays(-30);
            // previousStart is 60 days before the reference date and is the lower bound of the
            // Previous window.
            DateTime previousStart = start.AddDays(-30);

            try
            {
                XMLWrapper events = SubmitQuery(QueryType.Application1001);
                if (events == null)
                {
                    return crashes;
                }

                // SubmitQuery wraps the events in one root element, so each child of the document
                // is one event.
                for (XMLWrapper eventElem = events.FirstChild(); eventElem != null; eventElem = eventElem.NextSibling())
                {
                    // The try block is per event, so one malformed event is skipped without ending
                    // the loop.
                    try
                    {
                        XMLWrapper system = eventElem.FindChild("System");
                        XMLWrapper provider = system.FindChild("Provider");
                        string name = provider.GetAttrValue("Name");
                        if (name == "Windows Error Reporting")
                        {
                            XMLWrapper tcNode = system.FindChild("TimeCreated");
                            string timeCreated = tcNode.GetAttrValue("SystemTime");
                            DateTime? when = ConvertToDate(timeCreated);
                            if (when.HasValue && end >= when.Value && start <= when.Value)
                            {
                                crashes.Recent++;
                            }
                            else if (when.HasValue && previousStart <= when.Value)
                            {
                                crashes.Previous++;
                            }
                        }
                    } // End: try
                    catch
                    {
                    }
                } // End: for
            } // End: try
            catch
            {
            }

            return crashes;
        }

        /// <summary>
        /// Returns a new list ordered by value from largest to smallest, for example {a:3, b:7}
        /// gives b then a. The dictionary is unchanged, and List.Sort is unstable, so ties come
        /// back in no fixed order.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, int>> SortDictionary(
                                                       Dictionary<string, int> data)
        {
            var list = new List<KeyValuePair<string, int>>(data);
            list.Sort(delegate(KeyValuePair<string, int> first,
                                  KeyValuePair<string, int> second)
                      {
                          return second.Value.CompareTo(first.Value);
                      }
                      );
            return list;
        }

        /// <summary>
        /// Same descending ordering as the int overload, for long values.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, long>> SortDictionary(
                                                       Dictionary<string, long> data)
        {
            var list = new List<KeyValuePair<string, long>>(data);
            list.Sort(delegate(KeyValuePair<string, long> first,
                                  KeyValuePair<string, long> second)
                      {
                          return second.Value.CompareTo(first.Value);
                      }
                      );
            return list;
        }

        /// <summary>
        /// Runs the command hidden, with standard output redirected, and returns everything it
        /// printed. Any failure, such as a missing executable, yields an empty string. Without
        /// startupPath the working directory is the current directory.
        /// </summary>
        private static string LaunchProgram(string command, string cmdLine, string startupPath, bool waitForWindow)
        {
            string result = string.Empty;
            try
            {
                using (Process pro = new Process())
                {
                    ProcessStartInfo start = new ProcessStartInfo(command);
                    start.WorkingDirectory = (string.IsNullOrEmpty(startupPath)) ? Directory.GetCurrentDirectory() : startupPath;
                    start.Arguments = cmdLine;
                    start.UseShellExecute = false;
                    start.RedirectStandardOutput = true;
                    start.CreateNoWindow = true;
                    start.WindowStyle = ProcessWindowStyle.Hidden;
                    pro.StartInfo = start;
                    pro.Start();
                    // When waitForWindow is false, ReadToEnd still blocks until the process closes
                    // its output, so the caller always receives the full text.
                    if (waitForWindow == true)
                    {
                        pro.WaitForExit();
                    }
                    result = pro.StandardOutput.ReadToEnd();
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Formats old and new values to two decimals, right-aligned to width 6 (2.0 becomes "
        /// 2.00"), and the percentage change to width 6 with no decimals. If either confidence is
        /// below 1, its string is "0" and so is the percentage.
        /// </summary>
        private static void Fmtrow(double oldval, int oldconf, double newval, int newconf, 
                                   ref string oldstr, ref string newstr, ref string pctstr)
        {
            // The caller must pass a non-null oldstr even though it is overwritten.
            if (oldstr == null)
                throw new ArgumentNullException("oldstr");

            oldstr = (oldconf < 1) ? "0" : string.Format("{0,6:F2}", oldval);
            newstr = (newconf < 1) ? "0" : string.Format("{0,6:F2}", newval);
            if ((oldconf < 1) || (newconf < 1))
            {
                pctstr = "0";
                return;
            }

            // The change is relative to the old value, so 2.0 to 3.0 gives 50. When the old value
            // is zero, the new value itself is the fraction, so 0 to 1.5 gives 150.
            double delta = (Math.Abs(oldval - 0.0) > double.Epsilon)
                               ? (newval - oldval) / oldval : newval;

            pctstr = string.Format("{0,6:F0}", delta * 100);
        }

        #region =============== Summary Report Functions ===============
        /// <summary>
        /// Appends an empty child named nodeName and adds each optional attribute only when it is
        /// non-null. Returns the node so callers can attach more attributes.
        /// </summary>
        private XMLWrapper AddBasicEntry(string nodeName, string helpTopic = null,
                                         string name = null, string sortIndex = null)
        {
            XMLWrapper node = _xmlReport.NewChild(nodeName, string.Empty);
            if (helpTopic != null)
            {
                node.AddAttribute("HelpTopic", helpTopic);
            }
            if (name != null)
            {
                node.AddAttribute("Name", name);
            }
            if (sortIndex != null)
            {
                node.AddAttribute("SortIndex", sortIndex);
            }
            return node;
        }

        /// <summary>
        /// Adds a "check" row with all six attributes always set. Result1 to Result3 hold the old
        /// value, the new value and the change.
        /// </summary>
        private void AddTaskEntry(string name, string task, string oldstr, string newstr,
                                  string changestr, string sortIndex)
        {
            XMLWrapper childNode = _xmlReport.NewChild("check", "");
            childNode.AddAttribute("HelpTopic", name);
            childNode.AddAttribute("Task", task);
            childNode.AddAttribute("Result1", oldstr);
            childNode.AddAttribute("Result2", newstr);
            childNode.AddAttribute("Result3", changestr);
            childNode.AddAttribute("SortIndex", sortIndex);
        }
        #endregion

        /// <summary>
        /// Selects both the Diagnostics-Performance query (100 or 200) and the event-data index
        /// that holds the duration.
        /// </summary>
        private enum DiagnosticType
        {
            Startup = 0,
            Shutdown = 1,
        }

        /// <summary>
        /// Each value maps to one wevtutil query in SubmitQuery. Only the two diagnostic queries
        /// have cached output.
        /// </summary>
        private enum QueryType
        {
            Application1001 = 0,
            System1003 = 1,
            Diagnostic100 = 2,
            Diagnostic200 = 3,
        }

        /// <summary>
        /// Averages the durations, in milliseconds, of diagnostic events dated within [start, end].
        /// Events over 600,000 ms are skipped and counted in totalCutEventLog. For example, 40,000,
        /// 700,000 and 50,000 give one cut and a 45,000 ms average. Integer division truncates, so
        /// 1,000, 1,000 and 1,001 average to 1,000. Returns zero on query failure or when no events
        /// are kept.
        /// </summary>
        private TimeSpan GetAvgTime(DateTime start, DateTime end,
                                    DiagnosticType diagnosticType, ref int totalCutEventLog)
        {
            int averageDuration = 0;
            try
            {
                QueryType qType = (diagnosticType == DiagnosticType.Startup) ? QueryType.Diagnostic100 : QueryType.Diagnostic200;
                // Within each event's indexed contents, index 1 holds the timestamp and index 5
                // (startup) or 3 (shutdown) holds the duration.
                int offset = (diagnosticType == DiagnosticType.Startup) ? 5 : 3;

                XMLWrapper events = SubmitQuery(qType);
                if (events == null)
                {
                    return TimeSpan.FromMilliseconds(averageDuration);
                }

                int total = events.NumChildren;
                int totalDuration = 0;
                int count = 0;
                // The counter is reset only once the query has produced a document; on a null
                // query the caller's value is left as it was.
                totalCutEventLog = 0; //Debug info
                for (int i = 0; i < total; i++)
                {
                    XMLWrapper lastNode = events.GetChild(i);
                    // Only events for which LastChild2 succeeds are read; an unparsable date or
                    // duration drops just that event through the inner catch.
                    if (lastNode.LastChild2() == true)
                    {
                        try
                        {
                            DateTime? when = ConvertToDate(lastNode.GetChildContentByIndex(1));
                            if (when.HasValue && start <= when.Value && when.Value <= end)
                            {
                                string value = lastNode.GetChildContentByIndex(offset);
                                int duration = Int32.Parse(value);
                                if ( duration > 600000 )  //Cut off 10 minutes event log
                                {
                                    totalCutEventLog++;           // Debug info
                                    continue;
                                }
                                totalDuration += Int32.Parse(value);
                                count++;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                if (count != 0)
                {
                    averageDuration = totalDuration / count;
                }
            }
            catch
            {
            }
            return TimeSpan.FromMilliseconds(averageDuration);
        }
        /// <summary>
        /// Same averaging and 10-minute cutoff as GetAvgTime, but over every returned event
        /// regardless of date. Used as the fallback when the first-boot window yields zero.
        /// </summary>
        private TimeSpan GetAvgTimeAll(DiagnosticType diagnosticType, ref int totalCutEventLog)
        {
            int averageDuration = 0;
            try
            {
                QueryType qType = (diagnosticType == DiagnosticType.Startup) ? QueryType.Diagnostic100 : QueryType.Diagnostic200;
                int offset = (diagnosticType == DiagnosticType.Startup) ? 5 : 3;

                XMLWrapper events = SubmitQuery(qType);
                if (events == null)
                {
                    return TimeSpan.FromMilliseconds(averageDuration);
                }

                int total = events.NumChildren;
                int totalDuration = 0;
                int count = 0;
                totalCutEventLog = 0; //Debug info
                for (int i = 0; i < total; i++)
                {
                    XMLWrapper lastNode = events.GetChild(i);
                    if (lastNode.LastChild2() == true)
                    {
                        try
                        {
                            string value = lastNode.GetChildContentByIndex(offset);
                            int duration = Int32.Parse(value);
                            if (duration > 600000)  //Cut off 10 minutes event log
                            {
                                totalCutEventLog++;           // Debug info
                                continue;
                            }
                            totalDuration += Int32.Parse(value);
                            count++;
                        }
                        catch
                        {
                        }
                    }
                }
                if (count != 0)
                {
                    averageDuration = totalDuration / count;
                }
            }
            catch
            {
            }
            return TimeSpan.FromMilliseconds(averageDuration);
        }

        /// <summary>
        /// Counts the instances of the WMI Win32_StartupCommand class, disposing the class object
        /// afterwards. Exceptions are not caught here.
        /// </summary>
        private static int StartupProgramCount()
        {
            int count;
            using (var mSearcher = new ManagementClass("Win32_StartupCommand"))
            {
                var processes = mSearcher.GetInstances();
                count = processes.Count;
            }
            return count;
        }

        /// <summary>
        /// Rebuilds _ignoreList from the ignore-list XML file. A missing file or a failed load
        /// leaves the list empty. Each child's content is lower-cased with invariant rules, and a
        /// duplicate is added only once.
        /// </summary>
        private void LoadIgnoreList()
        {
            _ignoreList = new List<string>();
            string filePath = VCPathManager.IgnoreListFilePath;
            if (File.Exists(filePath))
            {
                XMLWrapper ignoreList = new XMLWrapper();
                if (ignoreList.LoadXmlFile(filePath) == true)
                {
                    XMLWrapper root = ignoreList.GetRoot2();
                    for (int i = 0; i < ignoreList.NumChildren; i++)
                    {
                        if (_ignoreList.Contains(ignoreList.GetChildContentByIndex(i).ToLowerInvariant()) == false)
                        {
                            _ignoreList.Add(ignoreList.GetChildContentByIndex(i).ToLowerInvariant());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the files matching pattern in path when the directory exists. Errors while
        /// listing are ignored.
        /// </summary>
        private static void DeleteMultipleFiles(string path, string pattern)
        {
            try
            {
                DirectoryInfo di = new DirectoryInfo(path);
                if (di.Exists)
                {
                    FileInfo[] files = di.GetFiles(pattern);
                    DeleteFiles(files);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Each file has its own try block, so one locked or missing file does not stop the others
        /// from being deleted.
        /// </summary>
        private static void DeleteFiles(IEnumerable<FileInfo> fi)
        {
            foreach(FileInfo item in fi)
            {
                try
                {
                    item.Delete();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// For "Windows Error Reporting" 1001 events in the seven days before the reference date,
        /// logs one set of UnresolvedIssues metric entries per APPCRASH, MoAppCrash or BlueScreen
        /// event. Afterwards it asks the metrics log service to update its file. Other event types
        /// are ignored, and a failure on one event skips only that event.
        /// </summary>
        private void AddBucketIdToMetricsFile()
        {
            DateTime end = _currentDateTime;
            DateTime start = end.AddDays(-7);
            try
            {
                XMLWrapper events = SubmitQuery(QueryType.Application1001);
                if (events == null)
                {
                    return;
                }

                XMLWrapper eventElem = events.FirstChild();
                string vcver = VCCommonFunc.Instance.GetBuildVersion();
                for (; eventElem != null; eventElem = eventElem.NextSibling())
                {
                    try
                    {
                        XMLWrapper system = eventElem.FindChild("System");
                        XMLWrapper provider = system.FindChild("Provider");
                        string name = provider.GetAttrValue("Name");
                        if (name == "Windows Error Reporting")
                        {
                            XMLWrapper tcNode = system.FindChild("TimeCreated");
                            string timeCreated = tcNode.GetAttrValue("SystemTime");
                            DateTime? when = ConvertToDate(timeCreated);
                            if (when.HasValue && start <= when.Value && when.Value <= end)
                            {
                                XMLWrapper eventData = eventElem.FindChild("EventData");
                                // Index 2 of the event data holds the report type that selects the
                                // branch below.
                                string eventType = eventData.GetChildContentByIndex(2);  // Command Line, Bucket ID or file Name
                                // The full timestamp, not just the date, becomes both StartTicks
                                // and EndTicks, so each entry marks a single moment.
                                DateTime dumpWhen = DateTime.Parse(timeCreated, _culture);
                                if (eventType.Equals("APPCRASH"))
                                {
                                    // For APPCRASH the event data holds the bucket at 0, the
                                    // application at 5, its version at 6, and the dependency and
                                    // its version at 8 and 9.
                                    string bucketId = eventData.GetChildContentByIndex(0);
                                    string application = eventData.GetChildContentByIndex(5);
                                    string appVersion = eventData.GetChildContentByIndex(6);
                                    string dependencyName = eventData.GetChildContentByIndex(8);
                                    string dependencyVersion = eventData.GetChildContentByIndex(9);

                                    List<string> perfCountExtensionKeys = new List<string>();
                                    perfCountExtensionKeys.Add("BacketID");
                                    perfCountExtensionKeys.Add(bucketId);
                                    BaseMetricEntry entry = new BaseMetricEntry
                                    {
                                        NewApplicationID = "VAIO Care",
                                        Area = vcver,
                                        Function = "MiteVel",
                                        Action = "UnresolvedIssues",
                                        Result = "APPCRASH",
                                        ResolutionInSeconds = 0,
                                        StartTicks = dumpWhen.Ticks,
                                        EndTicks = dumpWhen.Ticks,
                                        Value = 1
                                    };
                                    // One entry and one key list serve three LogItem calls. The
                                    // list is refilled between calls, so they carry in turn the
                                    // bucket key, the application and version, and the dependency
                                    // and version.
                                    entry.ExtensionKeys = perfCountExtensionKeys;
                                    MetricsController.LogItem(entry, false);
                                    perfCountExtensionKeys.Clear();
                                    perfCountExtensionKeys.Add("AppInfo");
                                    perfCountExtensionKeys.Add(application);
                                    perfCountExtensionKeys.Add(appVersion);
                                    MetricsController.LogItem(entry, false);
                                    perfCountExtensionKeys.Clear();
                                    perfCountExtensionKeys.Add("DependcyInfo");
                                    perfCountExtensionKeys.Add(dependencyName);
                                    perfCountExtensionKeys.Add(dependencyVersion);
                                    MetricsController.LogItem(entry, false);
                                }
                                else if (eventType.Equals("MoAppCrash"))
                                {
                                    // MoAppCrash events put the version at 7 and the dependency
                                    // fields at 9 and 10, one position later than APPCRASH.
                                    string bucketId = eventData.GetChildContentByIndex(0);
                                    string application = eventData.GetChildContentByIndex(5);
                                    string appVersion = eventData.GetChildContentByIndex(7);
                                    string dependencyName = eventData.GetChildContentByIndex(9);
                                    string dependencyVersion = eventData.GetChildContentByIndex(10);

                                    List<string> perfCountExtensionKeys = new List<string>();
                                    perfCountExtensionKeys.Add("BacketID");
                                    perfCountExtensionKeys.Add(bucketId);
                                    BaseMetricEntry entry = new BaseMetricEntry
                                    {
                                        NewApplicationID = "VAIO Care",
                                        Area = vcver,
                                        Function = "MiteVel",
                                        Action = "UnresolvedIssues",
                                        Result = "MoAppCrash",
                                        ResolutionInSeconds = 0,
                                        StartTicks = dumpWhen.Ticks,
                                        EndTicks = dumpWhen.Ticks,
                                        Value = 1
                                    };
                                    entry.ExtensionKeys = perfCountExtensionKeys;
                                    MetricsController.LogItem(entry, false);
                                    perfCountExtensionKeys.Clear();
                                    perfCountExtensionKeys.Add("AppInfo");
                                    perfCountExtensionKeys.Add(application);
                                    perfCountExtensionKeys.Add(appVersion);
                                    MetricsController.LogItem(entry, false);
                                    perfCountExtensionKeys.Clear();
                                    perfCountExtensionKeys.Add("DependcyInfo");
                                    perfCountExtensionKeys.Add(dependencyName);
                                    perfCountExtensionKeys.Add(dependencyVersion);
                                    MetricsController.LogItem(entry, false);
                                }
                                else if (eventType.Equals("BlueScreen"))
                                {
                                    // BlueScreen events log only the bucket key, in a single
                                    // entry.
                                    string bucketId = eventData.GetChildContentByIndex(0);
                                    List<string> perfCountExtensionKeys = new List<string>();
                                    perfCountExtensionKeys.Add("BacketID");
                                    perfCountExtensionKeys.Add(bucketId);
                                    BaseMetricEntry entry = new BaseMetricEntry
                                    {
                                        NewApplicationID = "VAIO Care",
                                        Area = vcver,
                                        Function = "MiteVel",
                                        Action = "UnresolvedIssues",
                                        Result = "BlueScreen",
                                        ResolutionInSeconds = 0,
                                        StartTicks = dumpWhen.Ticks,
                                        EndTicks = dumpWhen.Ticks,
                                        Value = 1
                                    };
                                    entry.ExtensionKeys = perfCountExtensionKeys;
                                    MetricsController.LogItem(entry, false);
                                }
                            }
                        }
                    } // End: try
                    catch
                    {
                    }
                }
                // The update runs once after the loop, even when no crash entries were logged; a
                // missing service skips it.
                IMetricsLog metricsLog = AppCore.ApplicationService.GetInstanceOf<IMetricsLog>();
                if (metricsLog != null)
                {
                    metricsLog.UpdateMetricsFile();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the output of the selected wevtutil query as an XML document, or null when
        /// loading fails or an exception is thrown. The two diagnostic queries reuse the text
        /// cached since the last Initialize.
        /// </summary>
        private XMLWrapper SubmitQuery(QueryType queryType)
        {
            string events = null;
            XMLWrapper eventDoc = null;
            try
            {
                string query;
                switch (queryType)
                {
                    case QueryType.Application1001:
                        query = Application1001EventsQuery;
                        break;
                    case QueryType.Diagnostic100:
                        query = string.Format(DiagnosticsQuery, 100);
                        // Only the two diagnostic queries are cached. The cached text lasts until
                        // the next Initialize call, and calls in between do not re-query the log.
                        events = _diagnostics100Events;
                        break;
                    case QueryType.Diagnostic200:
                        query = string.Format(DiagnosticsQuery, 200);
                        events = _diagnostics200Events;
                        break;
                    case QueryType.System1003:
                        query = System1003EventQuery;
                        break;
                    // Any unlisted type falls back to the System 1003 query.
                    default:
                        query = System1003EventQuery;
                        break;
                }

                if (events == null)
                {
                    // wevtutil prints a sequence of Event elements with no single root. Wrapping
                    // them in rootNode makes the output one loadable document whose children are
                    // the events.
                    events = string.Format("<rootNode>{0}</rootNode>", LaunchProgram("wevtutil", query, "", false));
                }

                // The text is cached before it is parsed, so even output that fails to load is
                // reused until the next Initialize.
                switch (queryType)
                {
                    case QueryType.Diagnostic100:
                        _diagnostics100Events = events;
                        break;
                    case QueryType.Diagnostic200:
                        _diagnostics200Events = events;
                        break;
                }

                eventDoc = new XMLWrapper();
                if (eventDoc.LoadXml(events) == false)
                {
                    eventDoc = null;
                }
            }
            catch (Exception)
            {
            }
            return eventDoc;
        }

        /// <summary>
        /// Builds the weekly report with metrics when the last collection date plus seven days is
        /// earlier than the reference date. The stored date has no time, so with a stored day D the
        /// check passes from day D+7 at any time after midnight. Any exception, such as a missing
        /// configuration service, skips the date update, and the next call tries again.
        /// </summary>
        private void CreateWeeklyPerfReport()
        {
            try
            {
                // When no date is stored, GetDatePerfDataLastCollected writes the reference date
                // and returns it, so the first report waits a full week.
                if (GetDatePerfDataLastCollected().AddDays(7) < _currentDateTime)
                {
                    // The seven-day window must be set before ConstructReport so the metric
                    // entries carry the weekly start and end ticks.
                    SetLogDate(7);
                    ConstructReport(true);
                    IConfigurationMgr configMgr = AppCore.ApplicationService.GetInstanceOf<IConfigurationMgr>();
                    if (configMgr.IsFeatureAvailable("UnResolvedBIds"))
                    {
                        AddUnResolvedBIdsToMetrics();
                    }
                    // The date is recorded only after the report and the bucket IDs have been
                    // logged.
                    SetDatePerfDataLastCollected();
                }
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// Sets the metric window to the interval days before the reference date, up to it; for
        /// example, 7 sets start a week back. Returns false when AddDays throws because the
        /// interval takes the date out of range.
        /// </summary>
        public bool SetLogDate(int interval)
        {
            bool result = true;
            try
            {
                start = _currentDateTime.AddDays(-interval);
                end = _currentDateTime;
            }
            catch
            {
                result = false;
            }
            return result;
        }   

        /// <summary>
        /// Stores the formatted reference date. GetRegistryDate reads it back only if it parses as
        /// yyyy/MM/dd.
        /// </summary>
        private void SetDatePerfDataLastCollected()
        {
            VCCommonFunc.SetRegistryValue(NewRegNamePerfdatalastcollected, FormattedDateTime);
        }

        /// <summary>
        /// Returns the stored collection date. When none can be read it writes the reference date
        /// and returns it, so zero days have elapsed.
        /// </summary>
        private DateTime GetDatePerfDataLastCollected()
        {
            DateTime dateTimeLastCollected = _currentDateTime;
            DateTime? registryDate = GetRegistryDate(RegistryvaluePerfdatalastcollected);
            if (registryDate == null)
            {
                SetDatePerfDataLastCollected();
            }
            else
            {
                dateTimeLastCollected = registryDate.Value;
            }
            return dateTimeLastCollected;
        }

        /// <summary>
        /// Reads the value named by NewRegNamePerfdatalastcollected first and the key argument only
        /// when that is empty. Returns the parsed date only for an exact yyyy/MM/dd match under the
        /// US culture, otherwise null.
        /// </summary>
        private DateTime? GetRegistryDate(string key)
        {
            DateTime? entryTime = null;
            string strEntryTime = string.Empty;

            strEntryTime = VCCommonFunc.GetRegistryValue(NewRegNamePerfdatalastcollected);
            if (string.IsNullOrEmpty(strEntryTime))
            {
                strEntryTime = VCCommonFunc.GetRegistryValue(key);
            }

            DateTime dateTime;
            if (!string.IsNullOrEmpty(strEntryTime)
                                        && (DateTime.TryParseExact(strEntryTime, "yyyy/MM/dd",
                                            MetricsUtility.USCulture, DateTimeStyles.None,
                                            out dateTime)))
            {
                entryTime = dateTime;
            }
            return entryTime;
        }
        
        /// <summary>
        /// In the agent host it runs the weekly collection as of currentDateTime. In any other host
        /// it starts the agent service and forwards the same call through the WCF proxy, closing it
        /// only after the wait succeeds. All exceptions are swallowed.
        /// </summary>
        public void CollectSinglePerfLogs(DateTime currentDateTime)
        {
            try
            {
                if (AppCore.HostProcess == VCHostProcess.Vcagent)
                {
                    _currentDateTime = currentDateTime;
                    // Clearing the cache makes FormattedDateTime, and so the stored collection
                    // date, reflect the new reference date.
                    _formattedDateTime = null;
                    // Re-initializing gives the weekly run an empty report and fresh event-log
                    // queries, while keeping the current localization helper.
                    Initialize();
                    CreateWeeklyPerfReport();
                }
                else
                {
                    VCCommonFunc.Instance.OpenVCAgentServic();
                    PerformanceMonitorBL.WCF.PerformanceProxy perfProxy = new PerformanceMonitorBL.WCF.PerformanceProxy();
                    if (PerformanceMonitorBL.WCF.PerformanceProxy.WaitForEvent(ref perfProxy))
                    {
                        perfProxy.CollectSinglePerfLogs(currentDateTime);
                        perfProxy.Close();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Turns the collector tasks on or off by running schtasks.exe. Returns true whenever the
        /// whole sequence runs without throwing; the outcome of each schtasks command is not
        /// checked here.
        /// </summary>
        public bool ToggleCollector(bool onOrOff)
        {
            bool succeed = false;
            try
            {
                KnownPathManager pathMgr = new KnownPathManager();
                string taskExe = (pathMgr.GetKnownPath(KnownPathManager.PathEnum.SystemRoot) + "\\schtasks.exe");
                string args = string.Empty;
                // In each format, {0} takes the task name inside a fixed scheduler task folder.
                string enableFormat= " /change /TN \"Sony Corporation\\VAIO Care\\{0}\" /enable";
                string runFormat= " /run /TN \"Sony Corporation\\VAIO Care\\{0}\"";
                string disableFormat= " /change /TN \"Sony Corporation\\VAIO Care\\{0}\" /disable";
                string endFormat= " /end /TN \"Sony Corporation\\VAIO Care\\{0}\"";

                // Enable comes before run, so each fixed task is enabled when it is started. End
                // comes before disable, so a running instance is stopped before the task is
                // disabled.
                if (onOrOff)
                {
                    args = string.Format(enableFormat, "VTSvc");
                    VCCommonFunc.Instance.LaunchProgram(taskExe, args, string.Empty, true);
                    args = string.Format(runFormat, "VTSvc");
                    VCCommonFunc.Instance.LaunchProgram(taskExe, args, string.Empty, true);
                    args = string.Format(enableFormat, "VTUsr");
                    VCCommonFunc.Instance.LaunchProgram(taskExe, args, string.Empty, true);
                    args = string.Format(runFormat, "VTUsr");
                    VCCommonFunc.Instance.LaunchProgram(taskExe, args, string.Empty, true);
                }
                else
                {
                    args = string.Format(endFormat, "VTSvc");
                    VCCommonFunc.Instance.LaunchProgram(taskExe, args, string.Empty, true);
                    args = string.Format(disableFormat, "VTSvc");
                    VCCommonFunc.Instance.LaunchProgram(taskExe, args, string.Empty, true);
                    args = string.Format(endFormat, "VTUsr");
                    VCCommonFunc.Instance.LaunchProgram(taskExe, args, string.Empty, true);
                    args = string.Format(disableFormat, "VTUsr");
                    VCCommonFunc.Instance.LaunchProgram(taskExe, args, string.Empty, true);
                }

                // The names come from the native library. Tasks whose names contain "VKSvc" (a
                // case-sensitive substring match) are enabled but not run, or ended and disabled.
                IntPtr ptrTaskName = GetAllTaskName();
                string TaskNames = Marshal.PtrToStringUni(ptrTaskName);
                if (!string.IsNullOrEmpty(TaskNames))
                {
                    // Empty items from consecutive or trailing commas are skipped by the check
                    // below.
                    string[] tasks = TaskNames.Split(',');
                    foreach (string item in tasks)
                    {
                        if ((!string.IsNullOrEmpty(item)) && (item.Contains("VKSvc")))
                        {
                            if (onOrOff)
                            {
                                args = string.Format(enableFormat, item);
                                VCCommonFunc.Instance.LaunchProgram(taskExe, args, string.Empty, true);
                            }
                            else
                            {
                                args = string.Format(endFormat, item);
                                VCCommonFunc.Instance.LaunchProgram(taskExe, args, string.Empty, true);
                                args = string.Format(disableFormat, item);
                                VCCommonFunc.Instance.LaunchProgram(taskExe, args, string.Empty, true);
                            }
                        }
                    }
                }

                succeed = true;
            }
            catch
            {
                succeed = false;
            }
            return succeed;
        }

        /// <summary>
        /// Failure counts for two adjacent 30-day windows: Recent is the last 30 days and Previous
        /// the 30 before. As a struct it is returned by value, and both fields are assigned before
        /// use.
        /// </summary>
        private struct CrashCounts3060
        {
            public int Recent;
            public int Previous;
        };
    }
}
