/*
 * Runs a hard-drive diagnostics sequence and writes its results to a numbered XML report. A caller
 * assigns shortTests or longTests to seaCurrentTests and then calls InitializeDalvetiaTest. A
 * one-shot DispatcherTimer then discovers drives through DalvetiaTools and starts the test script,
 * and a second timer polls that script until its device countdown reaches zero. RunNextDiagnostics
 * then chains a defragmentation scan run by IoloToolOpt on a new thread, a usage check built from
 * WMI disk data, and CreateXmlReport, whose file number is kept in a registry value. The steps
 * share listModels, listTestedModels, dictListDeviceInfo and arrDiagsStatus, and
 * currentDiagnostics tells both the chain and CancelClick which step is active.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using System.Management;
using System.Text;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

using DrasaRio;
using MiteVel.Utilities;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;
using AdvancedToolsAPI;
using WelbeLio.Localization;
using WelbeLio.Metrics;
using WelbeLio.APIs;
using System.ComponentModel.Composition;
using WelbeLio.App;
using IoloToolOpt;


namespace AdvancedToolsBL
{
    /// <summary>
    /// Drives the diagnostics as a state machine keyed on currentDiagnostics. Its timer handlers
    /// and scan callbacks move that state forward, and results go out only through the four events
    /// declared below.
    /// </summary>
    internal class SeageteTool : AdvancedToolsBL.ServiceInterface.IIoloToolCallBack
    {
        #region import services and utilities
        /// <summary>
        /// Localization service object.
        /// </summary>
        [Import]
        private ILocalizationService _localize = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
        private INotification _notification = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<INotification>();
        #endregion

        /// <summary>
        /// Describe diagnostics test type.
        /// </summary>
        private enum DiagnosticsTest
        {
            /// <summary>
            /// Short test in Dalvetia tools
            /// </summary>
            DalvetiaToolShort = 0,

            /// <summary>
            /// Long test in Dalvetia tools
            /// </summary>
            DalvetiaToolLong = 1,

            /// <summary>
            /// Scan test in Auslogics tools
            /// </summary>
            AuslogicScan = 2,

            /// <summary>
            /// Check hard Drive usage
            /// </summary>
            HDDUsage = 3
        }

        /// <summary>
        /// Describe diagnostics test status.
        /// </summary>
        private enum TestStatus
        {
            /// <summary>
            /// Test has not be run.
            /// </summary>
            NotStarted = 0,

            /// <summary>
            /// Test is in progress.
            /// </summary>
            InProgress = 1,

            /// <summary>
            /// Test runs well.
            /// </summary>
            Passed = 2,

            /// <summary>
            /// Test runs not well.
            /// </summary>
            Failed = 3,

            /// <summary>
            /// Test is canceled by user.
            /// </summary>
            Canceled = 4,
            
            /// <summary>
            /// Set by OnDalvetiaTimer_Tick when DalvetiaTools returns result code -2. GetTestResult
            /// has no case for this value, so it reports -1 for it, the same as for NotStarted.
            /// </summary>
            Unavailable = -2

        }
        
        /// <summary>
        /// Diagnostics status structure.
        /// </summary>
        private struct DiagnosticsStatus
        {
            /// <summary>
            /// Short test result from Dalvetia tool.
            /// </summary>
            public TestStatus dalvetiaShortTest;

            /// <summary>
            /// Long test result from Dalvetia tool.
            /// </summary>
            public TestStatus dalvetiaLongTest;
            /// <summary>
            /// Shared by the short and the long test. OnDalvetiaTimer_Tick fills it on failure or
            /// unavailability, and CreateXmlReport writes it only when the matching status is
            /// Failed.
            /// </summary>
            public string dalvetiaDescription;

            /// <summary>
            /// Scan test result from Auslogic tool.
            /// </summary>
            public TestStatus auslogicScanTest;

            /// <summary>
            /// Result code for Auslogics.
            /// </summary>
            public int auslogicCode;

            /// <summary>
            /// Descrition for Auslogics Scan result.
            /// </summary>
            public string auslogicResult;

            /// <summary>
            /// Usage diagnostics test result.
            /// 
            /// </summary>
            public TestStatus hddUsageTest;
            /// <summary>
            /// Holds one entry per Windows logical disk of the model, in the same order as the list
            /// from GetListDeviceInfo. CreateXmlReport indexes it with that list's position j, so
            /// the two must stay parallel.
            /// </summary>
            public HDDUsage[] arrHddUsage;
        }
        

        /// <summary>
        /// Dalvetia diagnostics tests Id in Dalvetia tools.
        /// </summary>
        public enum Tests
        {
            /// <summary>
            /// RunDalvetiaTest passes these values to DalvetiaTools.RunScript as plain ints, so
            /// changing a number changes which script is run.
            /// </summary>
            DEVICE_DISCOVERY = 0,
            DEVICE_PREFERENCES = 1,
            INQUIRY = 2,
            SHORT_DST = 3,
            LONG_DST = 4,
            SMART_CHECK = 5,
            RMA_CONFIRM = 6,
            SHORT_GENERIC = 7,
            LONG_GENERIC = 8,
            GET_LOG_SCSI = 9,
            GET_LOG_ATA = 10,
            LOW_FORMAT = 11,
            FIRMWARE_DOWNLOAD = 12,
            SCSI_FORMAT = 13,
            GET_MODE_PAGES = 14,
            SET_MODE_PAGES = 15,
            SET_CAPACITY = 16,
            SET_SECTOR_SIZE = 17,
            STRESS_TEST = 18,
            DRIVE_ERASE_RAPID = 19,
            DRIVE_ERASE_FULL = 20,
            DRIVE_ERASE_DOD = 21,
        }

        /// <summary>
        /// Pairs a test id with its share of the overall Dalvetia progress. Within each set below
        /// the shares add to 100: 1 + 52 + 47 for the short set and 50 + 50 for the long set.
        /// </summary>
        public struct TestInfo
        {
            public Tests testId;
            public int testRatio;

            public TestInfo(Tests id, int ratio)
            {
                testId  = id;
                testRatio = ratio;
            }
        };
        /// <summary>
        /// OnStartDalvetiaTimer_Tick tells short from long by reference equality with this array,
        /// so a caller must assign this exact instance rather than a copy. InitializeDalvetiaTest
        /// selects index 2 (SHORT_GENERIC) of it.
        /// </summary>
        public TestInfo[] shortTests = new TestInfo[] {
        new TestInfo(Tests.SMART_CHECK, 1),
        new TestInfo(Tests.SHORT_DST, 52),
        new TestInfo(Tests.SHORT_GENERIC, 47)};
        /// <summary>
        /// InitializeDalvetiaTest selects index 1 (LONG_GENERIC) of this set for a long run.
        /// </summary>
        public TestInfo[] longTests = new TestInfo[] {
        new TestInfo(Tests.LONG_DST, 50),
        new TestInfo(Tests.LONG_GENERIC, 50)};

        
        /// <summary>
        /// Shared helper that supplies the report culture and the thirty-day check used in
        /// CreateXmlReport.
        /// </summary>
        VCCommonFunc VCComm = VCCommonFunc.Instance;
        

        /// <summary>
        /// Set by CancelClick and cleared by InitializeDalvetiaTest. Timer ticks and
        /// StartDalvetiaTest check it between steps so that a cancelled run stops without raising
        /// another finish event.
        /// </summary>
        private bool _isCancel = false;
        /// <summary>
        /// Set when a run starts and cleared on every finish path: success, failure, failed start
        /// and cancel.
        /// </summary>
        private bool _isAlreadyRun = false;


        private string statusText = string.Empty;
        /// <summary>
        /// Splits the records from GetHDDInfo, which joins its fields with the same '|' character.
        /// Both sides have to use the same separator.
        /// </summary>
        private char[] separator = new char[] { '|' };

        /// <summary>
        /// Registry value that holds the number of the last saved report. CreateXmlReport reads it,
        /// adds one and writes it back only after the file is saved.
        /// </summary>
        private const string REGISTRYVALUE_HDDREPORT_NUM = "HDDReportNumber";
        /// <summary>
        /// These shares repeat the ratios in shortTests and longTests, so a change to a TestInfo
        /// ratio needs the matching change here.
        /// </summary>
        private const int SMART_PERCENT = 1;
        private const int SELF_PERCENT = 52;
        private const int GENERIC_PERCENT = 47;
        private const int LONG_SELF_PERCENT = 50;
        private const int LONG_GENERIC_PERCENT = 50;
        /// <summary>
        /// Split of the SHORT_GENERIC test between its three sub-tests in GetDalvetiaTotalPercent:
        /// 18 + 18 + 64 = 100.
        /// </summary>
        private const int OUTER_SCAN_PERCENT = 18;
        private const int INNER_SCAN_PERCENT = 18;
        private const int RANDOM_READ_PERCENT = 64;

        /// <summary>
        /// Used both as the index of the first model in arrDiagsStatus and as the index of the
        /// first logical disk in a model's disk list.
        /// </summary>
        private const int OS_DRIVE_INDEX = 0;

        /// <summary>
        /// A usage check item gets Result "1" when percentUsed is at least this value. For example,
        /// 89 gives "0" and 90 gives "1".
        /// </summary>
        private const int PERCENT_USED_LIMIT = 90;
        /// <summary>
        /// Field positions in a GetHDDInfo record, laid out as
        /// index|model|serial|deviceId|name|used|size|percent.
        /// </summary>
        private const int INDEX_INDEX = 0;
        private const int MODEL_INDEX = 1;
        private const int SERIAL_INDEX = 2;
        private const int ID_INDEX = 3;
        private const int NAME_INDEX = 4;
        private const int USED_INDEX = 5;
        private const int SIZE_INDEX = 6;
        private const int PERCENT_INDEX = 7;

        private const string HDD_SPACE_LIMITED = "1MB";

        /// <summary>
        /// Set by StartDalvetiaTest and reused in the error text that OnDalvetiaTimer_Tick shows.
        /// </summary>
        private string deviceName;
        private int percentComplete;

        /// <summary>
        /// Has no Equals or GetHashCode override, so as a dictionary key it compares by reference.
        /// For that reason GetListDeviceInfo walks the keys and looks up with the key instance it
        /// found.
        /// </summary>
        private class ModelSerialInfo
        {
            public string model;
            public string serial;

            public ModelSerialInfo()
            {
                this.model = string.Empty;
                this.serial = string.Empty;
            }
            public ModelSerialInfo(string m, string s)
            {
                this.model = m;
                this.serial = s;
            }
        }
        /// <summary>
        /// Counts distinct model/serial pairs, while listModels also keeps duplicates.
        /// GetDalvetiaTotalPercent divides by this count.
        /// </summary>
        private int modelsCount;
        /// <summary>
        /// Polls the running script every 150 ms. RunDalvetiaTest enables it, and
        /// OnDalvetiaTimer_Tick, OnStartDalvetiaTimer_Tick and the scan-finish handler disable it.
        /// </summary>
        public DispatcherTimer dalvetiaTimer;
        public DispatcherTimer scanTimer;
        /// <summary>
        /// One-shot timer armed by InitializeDalvetiaTest. It runs discovery and the test start 100
        /// ms later on the dispatcher.
        /// </summary>
        public DispatcherTimer startDalvetiaTimer;

        /// <summary>
        /// 1-based position in listModels. Arrays use it as seaDeviceIndex - 1.
        /// </summary>
        private int seaDeviceIndex;
        /// <summary>
        /// Index into seaCurrentTests of the test that is run and reported on.
        /// </summary>
        private int seaTestIndex;
        /// <summary>
        /// Null means no Dalvetia run is pending. CancelClick and RunDiagnosticsReport clear it so
        /// that a later start tick does nothing.
        /// </summary>
        public TestInfo[] seaCurrentTests;

        /// <summary>
        /// Result of InitializeSTXConn. DiscoverSupportedDrives treats only 0 as success.
        /// </summary>
        private int stxInitialized;

        /// <summary>
        /// Set by CancelClick during the scan step so that the scan-finish handlers do not go on to
        /// the usage check.
        /// </summary>
        private bool scanCancelTrigger;
        /// <summary>
        /// Starts as DalvetiaToolShort, the enum's zero value. StartDalvetiaTest and each later
        /// step set it before RunNextDiagnostics reads it.
        /// </summary>
        private DiagnosticsTest currentDiagnostics;

        /// <summary>
        /// One status per listModels entry, duplicates included. StartDalvetiaTest recreates it, so
        /// results from an earlier run are dropped.
        /// </summary>
        private DiagnosticsStatus[] arrDiagsStatus;

        private object _dalvetiaSync = new object();
        private object _syncProxy = new object();
        /// <summary>
        /// Running total of fragmented_files_count from the scan status events. RunAuslogic resets
        /// it, and the finish handlers use it as the problem count.
        /// </summary>
        private int IoloResultNum = 0;

        /// <summary>
        /// Windows disks of the model that RunDalvetiaInquiry picked. GetCurrentDeviceName builds
        /// its display name from them.
        /// </summary>
        private List<DeviceInfo> listCurDeviceInfo;
        /// <summary>
        /// Filled once by DiscoverSupportedDrives and kept across runs. While it is non-empty,
        /// StartDalvetiaTest skips discovery.
        /// </summary>
        private List<ModelSerialInfo> listModels = new List<ModelSerialInfo>();
        /// <summary>
        /// Models that had an inquiry in the current run. InitializeDalvetiaTest clears it,
        /// JudgeDeviceValid and CreateXmlReport read it, and GetNextDeviceIndex skips its entries.
        /// </summary>
        private List<ModelSerialInfo> listTestedModels = new List<ModelSerialInfo>();
        /// <summary>
        /// Windows disk lists grouped by normalized model and serial, built by GetHardDrivesInfo.
        /// Keys compare by reference.
        /// </summary>
        private Dictionary<ModelSerialInfo, List<DeviceInfo>> dictListDeviceInfo;
        /// <summary>
        /// Number of short sub-tests that reached 100 percent. It moves the short-run progress bar
        /// forward in quarters.
        /// </summary>
        private int shorttestExecNum = 0;
        /// <summary>
        /// Despite its name this is a countdown. RunDalvetiaTest sets it to the device count, and
        /// each tick that reports a finished test takes one off.
        /// </summary>
        private int _currentTestDeviceIndex = 0;

        /// <summary>
        /// Creates both timers without starting them. A DispatcherTimer raises Tick on the
        /// dispatcher of the thread that created it, so this object should be built on the UI
        /// thread.
        /// </summary>
        public SeageteTool()
        {

            this.dalvetiaTimer = new System.Windows.Threading.DispatcherTimer();
            this.dalvetiaTimer.Interval = new TimeSpan(0, 0, 0, 0, 150);
            this.dalvetiaTimer.Tick += new System.EventHandler(this.OnDalvetiaTimer_Tick);

            this.startDalvetiaTimer = new System.Windows.Threading.DispatcherTimer();
            this.startDalvetiaTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            this.startDalvetiaTimer.Tick += new System.EventHandler(this.OnStartDalvetiaTimer_Tick);

        }

        #region Event handlers
        /// <summary>
        /// Delegate field behind SetProgressbar. The handlers receive the progress value in
        /// percent.
        /// </summary>
        private AdvancedToolsAPI.ProgressbarEventHandle ad;
        /// <summary>
        /// The add and remove loops read the field, build the combined delegate and swap it in with
        /// CompareExchange. They retry whenever another thread changed the field in between, so
        /// concurrent subscriptions are not lost.
        /// </summary>
        public event AdvancedToolsAPI.ProgressbarEventHandle SetProgressbar
        {
            add
            {
                AdvancedToolsAPI.ProgressbarEventHandle handler = ad;
                AdvancedToolsAPI.ProgressbarEventHandle comparand;
                do
                {
                    comparand = handler;
                    AdvancedToolsAPI.ProgressbarEventHandle value2 = (AdvancedToolsAPI.ProgressbarEventHandle)Delegate.Combine(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange<AdvancedToolsAPI.ProgressbarEventHandle>(ref this.ad, value2, comparand);
                }
                while ((object)handler != (object)comparand);
            }
            // Same retry loop as add, using Delegate.Remove.
            remove
            {
                AdvancedToolsAPI.ProgressbarEventHandle handler = ad;
                AdvancedToolsAPI.ProgressbarEventHandle comparand;
                do
                {
                    comparand = handler;
                    AdvancedToolsAPI.ProgressbarEventHandle value2 = (AdvancedToolsAPI.ProgressbarEventHandle)Delegate.Remove(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange<AdvancedToolsAPI.ProgressbarEventHandle>(ref this.ad, value2, comparand);
                }
                while ((object)handler != (object)comparand);
            }
        }

        /// <summary>
        /// Delegate field behind SetStatusText. It carries the localized status line shown while
        /// tests run.
        /// </summary>
        private AdvancedToolsAPI.StatusTextEventHandle ae;
        public event AdvancedToolsAPI.StatusTextEventHandle SetStatusText
        {
            add
            {
                AdvancedToolsAPI.StatusTextEventHandle handler = ae;
                AdvancedToolsAPI.StatusTextEventHandle comparand;
                do
                {
                    comparand = handler;
                    AdvancedToolsAPI.StatusTextEventHandle value2 = (AdvancedToolsAPI.StatusTextEventHandle)Delegate.Combine(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange<AdvancedToolsAPI.StatusTextEventHandle>(ref this.ae, value2, comparand);
                }
                while ((object)handler != (object)comparand);
            }
            remove
            {
                AdvancedToolsAPI.StatusTextEventHandle handler = ae;
                AdvancedToolsAPI.StatusTextEventHandle comparand;
                do
                {
                    comparand = handler;
                    AdvancedToolsAPI.StatusTextEventHandle value2 = (AdvancedToolsAPI.StatusTextEventHandle)Delegate.Remove(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange<AdvancedToolsAPI.StatusTextEventHandle>(ref this.ae, value2, comparand);
                }
                while ((object)handler != (object)comparand);
            }
        }

        /// <summary>
        /// Delegate field behind SetPresentation. It receives the FinishStatus and, on success, the
        /// report number, otherwise null.
        /// </summary>
        private AdvancedToolsAPI.DalvetiaFinishEventHandle af;
        public event AdvancedToolsAPI.DalvetiaFinishEventHandle SetPresentation
        {
            add
            {
                AdvancedToolsAPI.DalvetiaFinishEventHandle handler = af;
                AdvancedToolsAPI.DalvetiaFinishEventHandle comparand;
                do
                {
                    comparand = handler;
                    AdvancedToolsAPI.DalvetiaFinishEventHandle value2 = (AdvancedToolsAPI.DalvetiaFinishEventHandle)Delegate.Combine(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange<AdvancedToolsAPI.DalvetiaFinishEventHandle>(ref this.af, value2, comparand);
                }
                while ((object)handler != (object)comparand);
            }
            remove
            {
                AdvancedToolsAPI.DalvetiaFinishEventHandle handler = af;
                AdvancedToolsAPI.DalvetiaFinishEventHandle comparand;
                do
                {
                    comparand = handler;
                    AdvancedToolsAPI.DalvetiaFinishEventHandle value2 = (AdvancedToolsAPI.DalvetiaFinishEventHandle)Delegate.Remove(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange<AdvancedToolsAPI.DalvetiaFinishEventHandle>(ref this.af, value2, comparand);
                }
                while ((object)handler != (object)comparand);
            }
        }

        /// <summary>
        /// Delegate field behind ShowDlgBoxEvent. NoDrivesFoundDisplay raises it with a message.
        /// </summary>
        private AdvancedToolsAPI.ShowDlgBoxEventHandle ag;
        public event AdvancedToolsAPI.ShowDlgBoxEventHandle ShowDlgBoxEvent
        {
            add
            {
                AdvancedToolsAPI.ShowDlgBoxEventHandle handler = ag;
                AdvancedToolsAPI.ShowDlgBoxEventHandle comparand;
                do
                {
                    comparand = handler;
                    AdvancedToolsAPI.ShowDlgBoxEventHandle value2 = (AdvancedToolsAPI.ShowDlgBoxEventHandle)Delegate.Combine(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange<AdvancedToolsAPI.ShowDlgBoxEventHandle>(ref this.ag, value2, comparand);
                }
                while ((object)handler != (object)comparand);
            }
            remove
            {
                AdvancedToolsAPI.ShowDlgBoxEventHandle handler = ag;
                AdvancedToolsAPI.ShowDlgBoxEventHandle comparand;
                do
                {
                    comparand = handler;
                    AdvancedToolsAPI.ShowDlgBoxEventHandle value2 = (AdvancedToolsAPI.ShowDlgBoxEventHandle)Delegate.Remove(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange<AdvancedToolsAPI.ShowDlgBoxEventHandle>(ref this.ag, value2, comparand);
                }
                while ((object)handler != (object)comparand);
            }
        }

        #endregion

        /// <summary>
        /// Converts a device's raw percentage into overall progress by adding the shares of the
        /// finished tests and a scaled part of the current one. Example: a short run at
        /// SHORT_GENERIC has 1 + 52 = 53 done; in "Inner Scan" at 50 percent it adds
        /// 50*47/100*18/100 = 4.23 plus 18*47/100 = 8.46, giving 65.69, which rounds to 66.
        /// </summary>
        private int GetDalvetiaTotalPercent(int currentPercent)
        {
            double percent = 0f;

            // Adds the full share of each test that comes before the current one in the set.
            for (int i = 0; i < seaTestIndex; i++)
                percent += seaCurrentTests[i].testRatio;

            // A test without sub-tests adds its share scaled by the device percentage. For
            // example, LONG_DST at 40 percent adds 40*50/100 = 20.
            if (seaCurrentTests[seaTestIndex].testId != SeageteTool.Tests.SHORT_GENERIC)
                percent += currentPercent * (double)seaCurrentTests[seaTestIndex].testRatio / 100;
            else
            {
                // Asks DalvetiaTools which sub-test is running on the current device. That name
                // picks the share of the sub-test and the share already finished before it.
                DalvetiaTools sea_tools = new DalvetiaTools();
                string sub_testName = sea_tools.GetSubTest(seaDeviceIndex);
                int curTestPercent;
                int finishedtestpercent;

                switch (sub_testName)
                {
                    case "Outer Scan":
                        curTestPercent = OUTER_SCAN_PERCENT;
                        finishedtestpercent = 0;
                        break;
                    case "Inner Scan":
                        curTestPercent = INNER_SCAN_PERCENT;
                        finishedtestpercent = INNER_SCAN_PERCENT;
                        break;
                    case "Random Read":
                        curTestPercent = RANDOM_READ_PERCENT;
                        finishedtestpercent = OUTER_SCAN_PERCENT + INNER_SCAN_PERCENT;
                        break;
                    // An unknown sub-test name treats the whole generic test as one step, so the
                    // percentage scales its full share.
                    default:
                        curTestPercent = 100;
                        finishedtestpercent = 0;
                        break;
                }

                percent += currentPercent * (double)seaCurrentTests[seaTestIndex].testRatio / 100 * (double)curTestPercent / 100;
                percent += finishedtestpercent * (double)seaCurrentTests[seaTestIndex].testRatio / 100;
            }

            // With more than one listModels entry the total is scaled by seaDeviceIndex /
            // modelsCount. For example, device 1 of 2 models halves it.
            if (this.listModels.Count > 1)
            {
                percent = percent * (double)seaDeviceIndex / (double)this.modelsCount;
            }

            // Adding 0.5 before the int cast rounds half up for non-negative values, so 65.69
            // gives 66.
            return (int)(percent + 0.5);
        }

        /// <summary>
        /// Initialize Dalvetia tools Test.
        /// </summary>
        /// <param name="ShortFlg">True for short tests, false for long tests</param>
        public void InitializeDalvetiaTest(bool ShortFlg)
        {
            // Clears the flags left by any earlier or cancelled run before the start timer can
            // read them.
            _isAlreadyRun = true;
            _isCancel = false;

            // seaCurrentTests is not set here. The caller must assign shortTests or longTests
            // first. OnStartDalvetiaTimer_Tick does nothing while it is null, and it detects a
            // short run by reference equality with shortTests.
            if (ShortFlg)
                this.seaTestIndex = 2;
                else
                this.seaTestIndex = 1;

            // Index 2 selects SHORT_GENERIC in shortTests and index 1 selects LONG_GENERIC in
            // longTests. The run begins on the first listModels entry, with a fresh tested list
            // and zero progress.
            this.seaDeviceIndex = 1;
            this.listTestedModels.Clear();
            this.percentComplete = 0;
            // Each event is raised only when it has a subscriber, here to reset the progress bar
            // and the status line.
            if (this.ad != null)
                this.ad.Invoke(0);
            if (this.ae != null)
                this.ae.Invoke(string.Empty);


            // With no models discovered yet, discovery happens later in StartDalvetiaTest, so only
            // a scanning message is shown now.
            if (this.listModels.Count <= 0)
            {
                if (this.ae != null)
                    this.ae.Invoke((string)_localize.GetLocalizedResource("AdvanceToolsBL", "08.14_ScanningDrives"));
            }
            else
            {
                // Initialize buttons' state, disable tool buttons
                SetButtonsState(true);
            }   //end else for if (listModels.Count <= 0)
            // Returns at once; discovery and the script start happen on the next start-timer tick
            // on the dispatcher.
            this.startDalvetiaTimer.IsEnabled = true;
        }

        /// <summary>
        /// Start Dalvetia tools Test.
        /// </summary>
        /// <param name="shortTest">True for short tests, false for long tests</param>
        /// <param name="status">Finish status reported when the test can't be started</param>
        /// <returns>Whether the test was started.</returns>
        private bool StartDalvetiaTest(bool shortTest, ref AdvancedToolsAPI.FinishStatus status)
        {
            // Discovery runs only when no models are known yet. When it does run, any exception it
            // throws makes the start fail with the caller's status left unchanged.
            if (this.listModels.Count <= 0)
            {
                // if there are not devices discovered before in the scan step, discover them now
                try
                {
                    // scan all the supported drives
                    this.DiscoverSupportedDrives();

                    // check if user cancel the test
                    if (_isCancel)
                    {
                        // A cancel during discovery returns false. OnStartDalvetiaTimer_Tick then
                        // raises no finish event, because CancelClick already raised Cancel.
                        return false;
                    }
                }
                catch (Exception)
                {
                    return false;
                }

                // set button status
                SetButtonsState(true);
            }

            //When can't find device
            if (this.listModels.Count <= 0)
            {
                // Discovery found no usable model, for example when no drives were found or every
                // model name was empty. The start fails with the caller's status.
                return false;
            }
            // Sized from listModels with duplicates, so CreateXmlReport can pair entry i-1 with
            // listModels[i-1].
            this.arrDiagsStatus = new DiagnosticsStatus[this.listModels.Count];
            // Must run before JudgeDeviceValid: it adds the current model to listTestedModels and
            // loads listCurDeviceInfo, which GetCurrentDeviceName needs next.
            RunDalvetiaInquiry();

            // NoModule means no tested model could be matched to a Windows disk. That status goes
            // back to the caller and no test is started.
            FinishStatus status2 = JudgeDeviceValid();
            if (status2 == FinishStatus.NoModule)
            {
                status = status2;
                return false;
            }

            deviceName = GetCurrentDeviceName();
            if (this.ae != null)
                this.ae.Invoke(string.Format((string)_localize.GetLocalizedResource("AdvanceToolsBL", "08.14_DalvetiaTestRunning"), GetCurrentTestName(), deviceName));
            // Selects the devices, starts the script and enables the polling timer. It returns
            // false when there are no devices or the user cancelled.
            bool bret = RunDalvetiaTest();

            // A cancel while the script was starting leaves the statuses NotStarted and returns
            // false.
            if (_isCancel)
            {
                return false;
            }

            if (bret)
            {
                if (shortTest)
                {
                    currentDiagnostics = DiagnosticsTest.DalvetiaToolShort;
                    // The test is marked InProgress only after the script was started.
                    // OnDalvetiaTimer_Tick later replaces this with Passed, Failed or Unavailable.
                    arrDiagsStatus[seaDeviceIndex - 1].dalvetiaShortTest = TestStatus.InProgress;
                }
                else
                {
                    currentDiagnostics = DiagnosticsTest.DalvetiaToolLong;
                    arrDiagsStatus[seaDeviceIndex - 1].dalvetiaLongTest = TestStatus.InProgress;
                }
            }
            // True means the polling timer now owns the run until OnDalvetiaTimer_Tick moves it to
            // the next step.
            return bret;
        }

        /// <summary>
        /// Counts tested models that have no matching Windows disks and returns NoModule when that
        /// count reaches the size of the tested list. An empty tested list also gives NoModule (0
        /// &gt;= 0). Example: two tested models with one unmatched gives 1 &lt; 2, so the result is
        /// the non-NoModule value.
        /// </summary>
        private FinishStatus JudgeDeviceValid()
        {
            int deviceCount = 0;
            FinishStatus status2 = FinishStatus.NoInternetConnection;
            foreach (ModelSerialInfo currMsi in listTestedModels)
            {
                List<DeviceInfo> currDeviceInfoList = GetListDeviceInfo(currMsi);
                if (currDeviceInfoList == null || currDeviceInfoList.Count <= 0)
                {
                    deviceCount++;
                }
            }
            if (deviceCount >= listTestedModels.Count)
                status2 = FinishStatus.NoModule;
            return status2;
        }

        /// <summary>
        /// Run Dalvetia test to run test
        /// </summary>
        /// <returns>Whether run tests successfully.</returns>
        private bool RunDalvetiaTest()
        {
            // Becomes true once at least one device is selected. Zero devices makes the start
            // fail.
            bool devicesTest = false;
            DalvetiaTools dalvetia = new DalvetiaTools();
            // Also sets the countdown that OnDalvetiaTimer_Tick uses to tell when every selected
            // device has finished.
            _currentTestDeviceIndex = dalvetia.GetDeviceCount();
            for (int deviceIndex = 1; deviceIndex <= _currentTestDeviceIndex; deviceIndex++)
            {
                // For LONG_GENERIC a repair handler is attached. It answers repair prompts without
                // showing anything and declines the repair.
                if (seaCurrentTests[seaTestIndex].testId == SeageteTool.Tests.LONG_GENERIC)
                {
                    dalvetia.repairEvent = new DalvetiaTools.RepairEventHandler(this.DisplayRepairWindow);
                }

                // Devices are numbered from 1 in DalvetiaTools. Every device is selected, so one
                // script run covers all of them.
                dalvetia.SelectDeviceForTesting(deviceIndex);

                devicesTest = true;
            }

            // if user cancel test, return false
            if (_isCancel)
            {
                return false;
            }

            if (devicesTest)
            {
                // The script runs once, after all devices are selected. It receives the test id as
                // an int, and then the 150 ms polling starts.
                dalvetia.RunScript((int)seaCurrentTests[seaTestIndex].testId);
                this.dalvetiaTimer.IsEnabled = true;
            }
            return devicesTest;
        }

        /// <summary>
        /// Excute Dalvetia inquiry for retrieving device information
        /// </summary>
        private void RunDalvetiaInquiry()
        {
            DalvetiaTools dalvetia = new DalvetiaTools();
            bool devicesTest = false;
            for (int deviceIndex = 1; deviceIndex <= dalvetia.GetDeviceCount(); deviceIndex++)
            {
                dalvetia.SelectDeviceForTesting(deviceIndex);
                devicesTest = true;
            }
            if (devicesTest)
            {
                ModelSerialInfo currMsi = listModels[this.seaDeviceIndex - 1];
                listCurDeviceInfo = GetListDeviceInfo(currMsi);
                listTestedModels.Add(currMsi);
            }
        }

        /// <summary>
        /// Answers the repair prompt on the user's behalf: it confirms the dialog and asks for no
        /// repair.
        /// </summary>
        private void DisplayRepairWindow(object sender, ref RepairEventArgs args)
        {
            args.dialogResult = true;
            args.noRepair = true;
        }

        /// <summary>
        /// Localized short name for the status line. The SMART check and the short self test both
        /// count as the quick test.
        /// </summary>
        private string GetCurrentTestName()
        {
            string curTestName;
            switch (seaCurrentTests[seaTestIndex].testId)
            {
                case SeageteTool.Tests.SHORT_DST:
                case SeageteTool.Tests.SMART_CHECK:
                case SeageteTool.Tests.SHORT_GENERIC:
                    curTestName = (string)_localize.GetLocalizedResource("AdvanceToolsBL", "08.14_QuickTest");
                    break;
                case SeageteTool.Tests.LONG_DST:
                case SeageteTool.Tests.LONG_GENERIC:
                    curTestName = (string)_localize.GetLocalizedResource("AdvanceToolsBL", "08.14_LongTest");
                    break;
                default:
                    curTestName = (string)_localize.GetLocalizedResource("AdvanceToolsBL", "08.14_UndefinedTest");
                    break;
            }
            return curTestName;
        }

        /// <summary>
        /// Returns a fixed English test name. It prefixes the failure or not-available text stored
        /// in dalvetiaDescription.
        /// </summary>
        private string GetDalvetiaTestName()
        {
            string curTestName;
            switch (seaCurrentTests[seaTestIndex].testId)
            {
                case SeageteTool.Tests.SMART_CHECK:
                    curTestName = "Smart Check Test";
                    break;
                case SeageteTool.Tests.SHORT_DST:
                    curTestName = "Short Self Test";
                    break;
                case SeageteTool.Tests.SHORT_GENERIC:
                    curTestName = "Short Generic Test";
                    break;
                case SeageteTool.Tests.LONG_DST:
                    curTestName = "Long Self Test";
                    break;
                case SeageteTool.Tests.LONG_GENERIC:
                    curTestName = "Long Generic Test";
                    break;
                default:
                    curTestName = "Undefined Test";
                    break;
            }
            return curTestName;
        }

        /// <summary>
        /// Numeric result codes that GetResultDescription turns into text. The negative codes are
        /// handled apart from them.
        /// </summary>
        enum ResultCode {
            PASS = 0,
            FAIL = 1,
            ABORTED = 2,
            NO_DEVICES_FOUND = 3,
            PROGRAM_ERROR = 4,
            UNAVAILABLE = 5,
            IN_PROGRESS = 6
        };

        /// <summary>
        /// Turns a DalvetiaTools result code into a fixed English text. Negative codes -2 and -1
        /// have their own texts, and the others go through ResultCode. For example, 1 gives "result
        /// = FAIL" and 9 gives "result = Undefined result".
        /// </summary>
        private string GetResultDescription(int code)
        {
            string descrip;
            if (code < 0)
            {
                switch (code)
                {
                    case -2:
                        descrip = "result = Test Unavailable";
                        break;
                    case -1:
                        descrip = "result = Invalid Test Index";
                        break;
                    default:
                        descrip = "result = Undefined result";
                        break;
                }
            }
            else
            {
                switch ((ResultCode)code)
                {
                    case ResultCode.ABORTED:
                        descrip = "result = ABORTED";
                        break;
                    case ResultCode.FAIL:
                        descrip = "result = FAIL";
                        break;
                    case ResultCode.IN_PROGRESS:
                        descrip = "result = IN_PROGRESS";
                        break;
                    case ResultCode.NO_DEVICES_FOUND:
                        descrip = "result = NO_DEVICES_FOUND";
                        break;
                    case ResultCode.PASS:
                        descrip = "result = PASS";
                        break;
                    case ResultCode.PROGRAM_ERROR:
                        descrip = "result = PROGRAM_ERROR";
                        break;
                    case ResultCode.UNAVAILABLE:
                        descrip = "result = UNAVAILABLE";
                        break;
                    default:
                        descrip = "result = Undefined result";
                        break;
                }
            }
            return descrip;
        }

        #region Scan diagnostics methods
        /// <summary>
        /// The scan always runs after a Dalvetia test. It is the second step of the chain in
        /// RunNextDiagnostics.
        /// </summary>
        private void RunScanDiagnostics()
        {
            Application.Exit();

            // The step is set before the scan starts, so a cancel from here on takes the StopScan
            // path in CancelClick.
            currentDiagnostics = DiagnosticsTest.AuslogicScan;
            // Cleared here so that a cancel from an earlier scan does not block this scan's finish
            // handler.
            scanCancelTrigger = false;

            SetButtonsState(true);

            RunAuslogic();
        }

        private void RunAuslogic()
        {
            // The scan starts at 98 percent, where the Dalvetia part stopped. The progress
            // handlers add up to 2 more.
            if (this.ad != null)
                this.ad.Invoke(98);
            if (this.ae != null)
                this.ae.Invoke((string)_localize.GetLocalizedResource("AdvanceToolsBL", "08.14_InitializingScanner"));

            // Only the first model entry (OS_DRIVE_INDEX) receives a scan result. CreateXmlReport
            // therefore lists scan items only for that model's disks.
            arrDiagsStatus[OS_DRIVE_INDEX].auslogicScanTest = TestStatus.InProgress;
            // Reset before the scan because the status events add to it.
            IoloResultNum = 0;

            // Returns at once after starting a thread. The result arrives through
            // _iolo_IoloScanFinishEvent, which calls RunUsageDiagnostics.
            StartScan(IoloToolOptTypes.DefragScan);
        }
        #endregion Scan diagnostics methods

        #region Usage diagnostics methods
        /// <summary>
        /// Fills the usage figures for each drive that ran a short or long test. Drives whose
        /// Dalvetia tests never started are skipped and stay NotStarted.
        /// </summary>
        private void RunUsageDiagnostics()
        {
            currentDiagnostics = DiagnosticsTest.HDDUsage;

            for (int i = 0; i < arrDiagsStatus.Length; i++)
            {
                // Entries whose Dalvetia tests never started stay NotStarted here and produce no
                // usage items in the report.
                if (arrDiagsStatus[i].dalvetiaShortTest == TestStatus.NotStarted && arrDiagsStatus[i].dalvetiaLongTest == TestStatus.NotStarted)
                {
                    continue;
                }

                arrDiagsStatus[i].hddUsageTest = TestStatus.InProgress;

                ModelSerialInfo currMsi = listModels[i];
                List<DeviceInfo> currDeviceInfoList = GetListDeviceInfo(currMsi);

                // Passed means Windows disk data was found for the model, whatever the disks' fill
                // level. The fill level is judged later against PERCENT_USED_LIMIT.
                if (currDeviceInfoList != null && currDeviceInfoList.Count > 0)
                {
                    arrDiagsStatus[i].hddUsageTest = TestStatus.Passed;
                    // Parallel to the model's disk list, so CreateXmlReport can read index j of
                    // both.
                    arrDiagsStatus[i].arrHddUsage = new HDDUsage[currDeviceInfoList.Count];
                    for (int j = 0; j < currDeviceInfoList.Count; j++)
                    {
                        DeviceInfo currDeviceInfo = currDeviceInfoList[j];
                        arrDiagsStatus[i].arrHddUsage[j].hddUsed = currDeviceInfo.used;
                        arrDiagsStatus[i].arrHddUsage[j].hddSize = currDeviceInfo.size;
                        arrDiagsStatus[i].arrHddUsage[j].percentUsed = currDeviceInfo.usedPercent;
                    }
                }
                else
                {
                    // No matching Windows disks means no arrHddUsage array. CreateXmlReport only
                    // reads it for models whose disk list is non-empty.
                    arrDiagsStatus[i].hddUsageTest = TestStatus.Failed;
                }
            }

            // Goes on to RunDiagnosticsReport, because currentDiagnostics is now HDDUsage.
            RunNextDiagnostics();
        }

        /// <summary>
        /// Sizes are in whole GiB as produced by GetHDDInfo, and percentUsed runs from 0 to 100.
        /// </summary>
        struct HDDUsage
        {
            public int hddSize;
            public int hddUsed;
            public int percentUsed;
        }
        #endregion Usage diagnostics methods

        /// <summary>
        /// Cancel seage tests
        /// </summary>
        public void CancelClick()
        {
            // Set before taking the lock, so a start tick waiting on the lock sees the cancel and
            // skips StartDalvetiaTest.
            _isCancel = true;
            // This lock is shared with OnStartDalvetiaTimer_Tick, so a cancel and a test start
            // never run at the same time.
            lock (_dalvetiaSync)
            {
                switch (currentDiagnostics)
                {
                    case DiagnosticsTest.DalvetiaToolShort:
                    case DiagnosticsTest.DalvetiaToolLong:
                        // Clearing the test set makes a start tick that has not run yet do
                        // nothing.
                        seaCurrentTests = null;

                        break;
                    case DiagnosticsTest.AuslogicScan:
                        // The trigger stops the scan-finish handlers from going on to the usage
                        // check after StopScan.
                        scanCancelTrigger = true;

                        this.StopScan();

                        break;
                }
                try
                {
                    // The Cancel finish event and the DalvetiaTools abort run for every step. The
                    // empty catch swallows exceptions from either one, so the cancel still
                    // completes.
                    FinishStatus status = FinishStatus.Cancel;
                    if (this.af != null)
                        this.af.Invoke(status, null);

                    DalvetiaTools dalvetia = new DalvetiaTools();
                    dalvetia.AbortTests();
                }
                catch
                {
                }
            }

            _isAlreadyRun = false;
        }

        /// <summary>
        /// Turns the flat GetHDDInfo records into disk lists grouped by model and serial. A new
        /// group starts each time the normalized pair changes, so records A, A, B give A with two
        /// disks and B with one. Because keys compare by reference, a pair that reappears later
        /// gets its own entry instead of an exception.
        /// </summary>
        private void GetHardDrivesInfo()
        {
            List<string> listDeviceInfo = GetHDDInfo();

            this.dictListDeviceInfo = new Dictionary<ModelSerialInfo, List<DeviceInfo>>();

            string curModel = string.Empty;
            string curSerial = string.Empty;
            List<DeviceInfo> listCurrDeviceInfo = new List<DeviceInfo>();
            foreach (string deviceInfo in listDeviceInfo)
            {
                // Each record has the eight fields that GetHDDInfo writes. Convert.ToInt32 throws
                // on a non-number, and that exception reaches StartDalvetiaTest, which fails the
                // start.
                string[] part = deviceInfo.Split(separator);
                DeviceInfo currDeviceInfo = new DeviceInfo();
                currDeviceInfo.id = part[ID_INDEX];
                currDeviceInfo.index = Convert.ToInt32(part[INDEX_INDEX]);
                currDeviceInfo.model = part[MODEL_INDEX];
                currDeviceInfo.name = part[NAME_INDEX];
                currDeviceInfo.serial = part[SERIAL_INDEX];
                currDeviceInfo.size = Convert.ToInt32(part[SIZE_INDEX]);
                currDeviceInfo.used = Convert.ToInt32(part[USED_INDEX]);
                currDeviceInfo.usedPercent = Convert.ToInt32(part[PERCENT_INDEX]);

                // Normalized the same way as the Dalvetia names: trimmed, lower case, spaces
                // removed. For example, " ST500 LM0 " becomes "st500lm0".
                string currModel = currDeviceInfo.model.Trim().ToLowerInvariant().Replace(" ", "");
                string currSerial = currDeviceInfo.serial.Trim().ToLowerInvariant().Replace(" ", "");

                // The first record always starts a group because curModel begins empty. The guard
                // below keeps that empty starting group out of the dictionary.
                if (curModel != currModel || curSerial != currSerial)
                {
                    // if this isn't the first model, add it to the List
                    if (listCurrDeviceInfo != null && listCurrDeviceInfo.Count > 0 && !string.IsNullOrEmpty(curModel))
                    {
                        // Stores the finished group under the pair that was current before the
                        // change.
                        this.dictListDeviceInfo.Add(new ModelSerialInfo(curModel, curSerial), listCurrDeviceInfo);
                    }

                    // reset model and create new list
                    curModel = currModel;
                    curSerial = currSerial;
                    listCurrDeviceInfo = new List<DeviceInfo>();
                }

                listCurrDeviceInfo.Add(currDeviceInfo);
            }
            // Stores the last group. With no records at all this adds an empty pair with an empty
            // list, which callers treat as no match because they check Count > 0.
            this.dictListDeviceInfo.Add(new ModelSerialInfo(curModel, curSerial), listCurrDeviceInfo);
        }
        /// <summary>
        /// Shown through ShowDlgBoxEvent, and only when a handler is subscribed.
        /// </summary>
        private void NoDrivesFoundDisplay()
        {
            if (this.ag != null)
                this.ag((string)_localize.GetLocalizedResource("AdvanceToolsBL", "08.14_NoDrivesFound"));
        }

        /// <summary>
        /// Make the tool to scan all of the supported drives.
        /// </summary>
        private void DiscoverSupportedDrives()
        {
            // Arguments passed to InitializeSTXConn when the DalvetiaTools connection is opened.
            string[] args = new string[] { "/wvc" };

            DalvetiaTools dalvetia = new DalvetiaTools();
            stxInitialized = dalvetia.InitializeSTXConn(args);

            if (_isCancel)
            {
                return;
            }

            // Only a zero result reads the devices and the Windows disk data. Any other result
            // shows the no-drives message and leaves listModels empty.
            if (stxInitialized == 0)
            {
                int deviceCount = dalvetia.GetDeviceCount();
                if (deviceCount < 1)
                {
                    NoDrivesFoundDisplay();
                }
                else
                {
                    this.modelsCount = 0;
                    // Serials is indexed with the same i as Models, so it must be at least as long
                    // as Models.
                    string[] Models = dalvetia.GetDevicesModels();
                    string[] Serials = dalvetia.GetDevicesSerialNumbers();
                    for (int i = 0; i < Models.Length; i++)
                    {
                        string currModel = Models[i];
                        string currSerial = Serials[i];
                        // Models with an empty name are skipped and never become entries.
                        if (!string.IsNullOrEmpty(currModel))
                        {
                            ModelSerialInfo currMsi = new ModelSerialInfo();
                            // Normalized like the Windows names in GetHardDrivesInfo: trimmed,
                            // lower case, spaces removed.
                            currMsi.model = currModel.Trim().ToLowerInvariant().Replace(" ", "");
                            currMsi.serial = currSerial.Trim().ToLowerInvariant().Replace(" ", "");
                            // A duplicate model/serial is still appended to listModels but counted
                            // only once. For example, two identical entries give a list of 2 and a
                            // modelsCount of 1.
                            bool isTheSame = this.listModels.Any(d => (string.Compare(d.model, currMsi.model, true) == 0)
                                                                 && (string.Compare(d.serial, currMsi.serial, true) == 0));
                            if (!isTheSame)
                            {
                                this.modelsCount++;
                            }
                            this.listModels.Add(currMsi);
                        }
                    }
                }

                // Windows disk data is read whenever the connection opened, including the case
                // with no devices, so dictListDeviceInfo exists for later lookups.
                GetHardDrivesInfo();
            }
            else
            {
                NoDrivesFoundDisplay();
            }
        }

        private void SetButtonsState(bool InProgress)
        {
        }

        /// <summary>
        /// One Windows logical disk. used and size are whole GiB, and usedPercent is 0 to 100.
        /// </summary>
        private struct DeviceInfo
        {
            public int index;
            public string model;
            public string serial;
            public string id;
            public string name;
            public int used;
            public int size;
            public int usedPercent;
        }


        #region Run next diagnostics method

        /// <summary>
        /// Run next diagnostics after the current one.
        /// </summary>
        private void RunNextDiagnostics()
        {
            // The fixed order is Dalvetia test, then fragmentation scan, then usage check, then
            // report. Each step calls this when it finishes.
            switch (currentDiagnostics)
            {
                case DiagnosticsTest.DalvetiaToolShort:
                case DiagnosticsTest.DalvetiaToolLong:

                    RunScanDiagnostics();

                    break;
                case DiagnosticsTest.AuslogicScan:

                    RunUsageDiagnostics();

                    break;
                case DiagnosticsTest.HDDUsage:

                    RunDiagnosticsReport();

                    break;
            }
        }
        #endregion


        /// <summary>
        /// Swaps each pair of characters so that serials stored with swapped byte pairs can be
        /// matched. The loop starts from the first pair and works towards the end. "abcd" gives
        /// "badc"; with an odd length the first character stays alone, so "abc" gives "acb".
        /// </summary>
        private string ReverseStringBytes(string serial)
            {
            StringBuilder sb = new StringBuilder();
            int length = serial.Length % 2 + serial.Length / 2;
            for (int i = length - 1; i >= 0; i--)
                {
                // pos is the second character of the pair. pos - 1 is below zero only for the
                // single leading character of an odd-length string.
                int pos = serial.Length - i * 2 - 1;
                sb.Append(serial[pos]);
                if(pos-1 >= 0)
                    sb.Append(serial[pos-1]);
                }
            return sb.ToString();
            }

        /// <summary>
        /// Reads the string as pairs of hex digits and turns each pair into one character, so
        /// "4142" gives "AB". A trailing odd digit is ignored ("414" gives "A"). Any digit that
        /// fails to parse makes the method return the input unchanged.
        /// </summary>
        private string HexString2Ascii(string hexString)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                for (int i = 0; i <= hexString.Length - 2; i += 2)
                {
                    sb.Append(Convert.ToString(Convert.ToChar(Int32.Parse(hexString.Substring(i, 2), System.Globalization.NumberStyles.HexNumber))));
                }
            }
            catch
            {
                sb.Remove(0, sb.Length);
                sb.Append(hexString);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Finds the Windows disks for a Dalvetia model and serial. It returns null when nothing
        /// matches or when the match has no entry. The first match in key order wins.
        /// </summary>
        private List<DeviceInfo> GetListDeviceInfo(ModelSerialInfo dalvetiaMsi)
        {
            List<DeviceInfo> listDeviceInfo = null;
            Dictionary<ModelSerialInfo, List<DeviceInfo>>.KeyCollection keys = dictListDeviceInfo.Keys;
            foreach (ModelSerialInfo winMsi in keys)
            {
                // The Dalvetia serial is tried as stored and pair-swapped, and the Windows serial
                // as stored and hex-decoded. A match needs the model plus any one of the four
                // serial pairings. An empty Dalvetia model or serial is contained in every string,
                // so it matches the first key on that part.
                string dalvetiaModelSerial = this.ReverseStringBytes(dalvetiaMsi.serial);
                string winModelSerial = this.HexString2Ascii(winMsi.serial).Trim().ToLowerInvariant().Replace(" ", "");
                // Matching uses substrings, not equality, so a Dalvetia model contained in a longer
                // Windows model still matches.
                if (winMsi.model.IndexOf(dalvetiaMsi.model) != -1 &&
                    (winMsi.serial.IndexOf(dalvetiaMsi.serial) != -1 ||
                    winMsi.serial.IndexOf(dalvetiaModelSerial) != -1 ||
                    winModelSerial.IndexOf(dalvetiaMsi.serial) != -1 ||
                    winModelSerial.IndexOf(dalvetiaModelSerial) != -1))
                {
                    // Looks up with the key instance found in the loop, which is the only way to
                    // hit a reference-compared key.
                    dictListDeviceInfo.TryGetValue(winMsi, out listDeviceInfo);
                    break;
                }
            }
            return listDeviceInfo;
        }

        /// <summary>
        /// Builds and saves the report. It sets iStatus to -1 and returns false when no tested
        /// model has Windows disks. The document holds one HardDrive node per matched tested model,
        /// then check items for each listModels entry, and is saved under the next
        /// registry-numbered file name.
        /// </summary>
        private bool CreateXmlReport(ref int iStatus)
        {
            iStatus = 0;
            XMLWrapper xml = new XMLWrapper();
            xml.Encoding = "utf-8";
            xml.Standalone = true;
            xml.Tag = "rootNode";
            XMLWrapper reportNode = xml.NewChild("VC", "");

            // The date is formatted with the culture name from VCComm.CurrentCulture.
            reportNode.AddAttribute("Date", (DateTime.Now).ToString(new CultureInfo(VCComm.CurrentCulture)));

            int noresultnum = 0;//no diagnose result num

            foreach (ModelSerialInfo currMsi in this.listTestedModels)
            {
                ModelSerialInfo currListModel = currMsi;
                List<DeviceInfo> currDeviceInfoList = GetListDeviceInfo(currListModel);

                if (currDeviceInfoList != null && currDeviceInfoList.Count > 0)
                {
                    //every device show dalvetias test info once only
                    XMLWrapper HardDriveNode = reportNode.NewChild("HardDrive", "");

                    // The drive's id, model and serial attributes come from its first logical
                    // disk.
                    DeviceInfo currDeviceInfo = currDeviceInfoList[0];

                    HardDriveNode.AddAttribute("id", currDeviceInfo.index.ToString());
                    HardDriveNode.AddAttribute("Model", string.IsNullOrEmpty(currDeviceInfo.model) ? string.Empty : currDeviceInfo.model.Trim());
                    HardDriveNode.AddAttribute("Serial", string.IsNullOrEmpty(currDeviceInfo.serial) ? string.Empty : currDeviceInfo.serial.Trim());

                    for (int j = 0; j < currDeviceInfoList.Count; j++)
                    {
                        XMLWrapper diskNode = HardDriveNode.NewChild("Disk", "");
                        string diskName = string.IsNullOrEmpty(currDeviceInfoList[j].name) ? string.Empty : currDeviceInfoList[j].name.Trim();
                        // A trailing colon is removed from disk names, so "C:" becomes "C".
                        if (!String.IsNullOrEmpty(diskName) && diskName[diskName.Length - 1] == ':')
                        {
                            diskName = diskName.Remove(diskName.Length - 1);
                        }

                        diskNode.AddAttribute("name", diskName);
                    }
                }
                else
                {
                    noresultnum++;
                }
            }

            // An empty tested list also ends here, because 0 >= 0.
            if (noresultnum >= listTestedModels.Count)
            {
                iStatus = -1;
                return false;
            }

            string buildversion = VCCommonFunc.Instance.GetBuildVersion();

            // Walks arrDiagsStatus 1-based. The Hdd attribute gets the 0-based position i - 1.
            for (int i = 1; i <= arrDiagsStatus.Length; i++)
            {
                DiagnosticsStatus currDiagsStatus = arrDiagsStatus[i - 1];
                if (currDiagsStatus.dalvetiaShortTest != TestStatus.NotStarted)
                {
                    XMLWrapper checkItem = reportNode.NewChild("check", "");
                    checkItem.AddAttribute("Task", "Short Test");
                    // The description is written only for a failed test. Passed and unavailable
                    // tests get an empty one.
                    checkItem.AddAttribute("Description", currDiagsStatus.dalvetiaShortTest == TestStatus.Failed ?
                                                                currDiagsStatus.dalvetiaDescription : string.Empty);
                    // Result is the GetTestResult code, so Passed gives "0" and Failed gives "1",
                    // while Unavailable gives "-1".
                    checkItem.AddAttribute("Result", this.GetTestResult(currDiagsStatus.dalvetiaShortTest).ToString());
                    checkItem.AddAttribute("Link", "LongTest");
                    checkItem.AddAttribute("Arg", "0");
                    checkItem.AddAttribute("Clicked", "0");
                    checkItem.AddAttribute("Hdd", (i - 1).ToString());

                    MetricsController.LogItem("HDDDiagnostics", "ShortTest", this.GetTestResult(currDiagsStatus.dalvetiaShortTest).ToString());
                }

                if (currDiagsStatus.dalvetiaLongTest != TestStatus.NotStarted)
                {
                    XMLWrapper checkItem = reportNode.NewChild("check", "");
                    checkItem.AddAttribute("Task", "Long Test");
                    checkItem.AddAttribute("Description", currDiagsStatus.dalvetiaLongTest == TestStatus.Failed ?
                                                                currDiagsStatus.dalvetiaDescription : string.Empty);
                    checkItem.AddAttribute("Result", this.GetTestResult(currDiagsStatus.dalvetiaLongTest).ToString());
                    checkItem.AddAttribute("Link", "Support");
                    checkItem.AddAttribute("Arg", "0");
                    checkItem.AddAttribute("Clicked", "0");
                    checkItem.AddAttribute("Hdd", (i - 1).ToString());

                    MetricsController.LogItem("HDDDiagnostics", "LongTest", this.GetTestResult(currDiagsStatus.dalvetiaLongTest).ToString());
                }

                // Index i - 1 is valid because arrDiagsStatus was sized from listModels.
                ModelSerialInfo currModel = listModels[i - 1];
                List<DeviceInfo> currDeviceInfoList = GetListDeviceInfo(currModel);

                if (currDeviceInfoList != null && currDeviceInfoList.Count > 0)
                {
                    // for Iolo
                    //if the device is system device
                    string currModelName = string.Empty;
                    string currModelSerial = string.Empty;
                    // Read once per model; inside thirty days the scan items show a fixed
                    // no-action text.
                    bool isrunInThirtyDays = VCComm.IsRunInThirtyDays();
                    int currDeviceInfoListcount = currDeviceInfoList.Count;
                    string sendcode = string.Empty;
                    // Buckets the number of logical disks for the metric. For example, 4 disks
                    // gives "3-5" and 7 gives ">=6".
                    if (1 == currDeviceInfoListcount)
                    {
                        sendcode = "1";
                    }
                    else if (2 == currDeviceInfoListcount)
                    {
                        sendcode = "2";
                    }
                    else if (currDeviceInfoListcount >= 6)
                    {
                        sendcode = ">=6";
                    }
                    else
                    {
                        sendcode = "3-5";
                    }

                    MetricsController.LogItem(ApplicationIDEnum.UTILITY, buildversion, "HDDDiagnostics", "LogicalCount", sendcode);
                    int HDDTotalSizeNum = 0;
                    int HDDTotalUsedSizeNum = 0;
                    for (int j = 0; j < currDeviceInfoList.Count; j++)
                    {
                        DeviceInfo currDeviceInfo = currDeviceInfoList[j];
                        // Only the first model entry has a scan status, so scan items are written
                        // only for its disks, one per disk.
                        if (currDiagsStatus.auslogicScanTest != TestStatus.NotStarted)
                        {
                            // Inside thirty days the item reports Result "0" with the no-action
                            // text whatever the scan found. Outside it, the scan's own result code
                            // and text are used.
                            if (isrunInThirtyDays)
                            {
                                currModelName = "0";
                                currModelSerial = (string)_localize.GetLocalizedResource("AdvanceToolsBL", "08.14_NoActionNeeded");
                            }
                            else
                            {
                                currModelName = this.GetTestResult(currDiagsStatus.auslogicScanTest).ToString().ToString();
                                currModelSerial = currDiagsStatus.auslogicResult;
                            }
                            XMLWrapper checkItem = reportNode.NewChild("check", "");
                            checkItem.AddAttribute("Task", "Disk Defragmenter");
                            checkItem.AddAttribute("Description", currModelSerial);
                            checkItem.AddAttribute("Result", currModelName);
                            checkItem.AddAttribute("Code", currDiagsStatus.auslogicCode.ToString());
                            checkItem.AddAttribute("Link", "Auslogics");
                            checkItem.AddAttribute("Arg", "1");
                            checkItem.AddAttribute("Clicked", "0");
                            string diskName = string.IsNullOrEmpty(currDeviceInfo.name) ? string.Empty : currDeviceInfo.name.Trim();
                            if (!String.IsNullOrEmpty(diskName) && diskName[diskName.Length - 1] == ':')
                            {
                                diskName = diskName.Remove(diskName.Length - 1);
                            }

                            checkItem.AddAttribute("Disk", diskName);

                            MetricsController.LogItem("HDDDiagnostics", "Iolo", this.GetTestResult(currDiagsStatus.auslogicScanTest).ToString());
                        }

                        if (currDiagsStatus.hddUsageTest != TestStatus.NotStarted)
                        {
                            XMLWrapper checkItem = reportNode.NewChild("check", "");
                            checkItem.AddAttribute("Task", "Usage");
                            checkItem.AddAttribute("Description", string.Empty);
                            // arrHddUsage[j] exists here because a non-NotStarted usage status
                            // together with a non-empty disk list means RunUsageDiagnostics filled
                            // it.
                            checkItem.AddAttribute("Result", (currDiagsStatus.arrHddUsage[j].percentUsed < PERCENT_USED_LIMIT) ? "0" : "1");
                            // The first model's first disk gets the same Link as the defragmenter
                            // item, with Arg 2. Every other disk links to DiskCleanup with its
                            // drive name.
                            if (i == 1 && j == OS_DRIVE_INDEX)
                            {
                                checkItem.AddAttribute("Link", "Auslogics");
                                checkItem.AddAttribute("Arg", "2");
                            }
                            else
                            {
                                checkItem.AddAttribute("Link", "DiskCleanup");
                                checkItem.AddAttribute("Arg", string.IsNullOrEmpty(currDeviceInfo.name) ? string.Empty : currDeviceInfo.name.Trim());
                            }
                            checkItem.AddAttribute("Clicked", "0");
                            string diskName = string.IsNullOrEmpty(currDeviceInfo.name) ? string.Empty : currDeviceInfo.name.Trim();
                            if (!String.IsNullOrEmpty(diskName) && diskName[diskName.Length - 1] == ':')
                            {
                                diskName = diskName.Remove(diskName.Length - 1);
                            }

                            checkItem.AddAttribute("Disk", diskName);
                            checkItem.AddAttribute("Size", currDiagsStatus.arrHddUsage[j].hddSize.ToString());
                            checkItem.AddAttribute("Used", currDiagsStatus.arrHddUsage[j].hddUsed.ToString());

                            // HDDTotalSizeNum adds free space (size minus used) and
                            // HDDTotalUsedSizeNum adds total size. A disk of 100 with 40 used adds
                            // 60 and 100; these feed NoUsedSize and HDDSize.
                            HDDTotalSizeNum += currDiagsStatus.arrHddUsage[j].hddSize - currDiagsStatus.arrHddUsage[j].hddUsed;
                            HDDTotalUsedSizeNum += currDiagsStatus.arrHddUsage[j].hddSize;
                        }
                    }

                    //send the currmodel metric data.
                    var noused = new BaseMetricEntry
                    {
                        NewApplicationID = "PELVOVAN Care",
                        Area = buildversion,
                        Function = "HDDDiagnostics",
                        Action = "NoUsedSize",
                        AggregationType = AggregationType.Count,
                        StartTicks = DateTime.Now.Ticks,
                        EndTicks = DateTime.Now.Ticks,
                        Value = HDDTotalSizeNum,
                        ResolutionInSeconds = 2592000
                    };
                    // Both metrics are sent once per listModels entry with disks. They send 0 when
                    // the usage test never ran for that entry.
                    MetricsController.LogItem(noused, false);
                    var HDDsize = new BaseMetricEntry
                    {
                        NewApplicationID = "PELVOVAN Care",
                        Area = buildversion,
                        Function = "HDDDiagnostics",
                        Action = "HDDSize",
                        AggregationType = AggregationType.Count,
                        StartTicks = DateTime.Now.Ticks,
                        EndTicks = DateTime.Now.Ticks,
                        Value = HDDTotalUsedSizeNum,
                        ResolutionInSeconds = 2592000
                    };        
                    MetricsController.LogItem(HDDsize, false);
                }
            }

            // Despite its name this holds the last report number from the registry. A missing or
            // non-numeric value counts as 0.
            string buildVersion = GetHDDReportNum();
            if (string.IsNullOrEmpty(buildVersion))
                buildVersion = "0";

            int intBV;
            try
            {
                intBV = Int32.Parse(buildVersion);
            }
            catch (Exception)
            {
                intBV = 0;
            }
            intBV++;

            // For example, a stored value of "41" becomes 42, which gives "HDDReport00042.xml".
            string filename = "HDDReport" + intBV.ToString().PadLeft(5, '0') + ".xml";

            if (!System.IO.Directory.Exists(VCPathManager.HddDiagnosticsReportFolderPath))
            {
                System.IO.Directory.CreateDirectory(VCPathManager.HddDiagnosticsReportFolderPath);
            }
            bool bret = xml.SaveXml(VCPathManager.HddDiagnosticsReportFolderPath + filename);
            if (bret)
            {
                // The counter is stored only after a successful save, so a failed save reuses the
                // same number next time.
                SetHDDReportNum(intBV.ToString());
            }
            return bret;
        }

        /// <summary>
        /// Maps a status to the result code used in the report and the metrics: Passed 0, Failed 1,
        /// Canceled 2, InProgress 3. NotStarted and Unavailable give -1.
        /// </summary>
        private int GetTestResult(TestStatus status)
        {
            int iret = -1;

            switch (status)
            {
                case TestStatus.Canceled: iret = 2; break;
                case TestStatus.Failed: iret = 1; break;
                case TestStatus.InProgress: iret = 3; break;
                case TestStatus.Passed: iret = 0; break;
            }

            return iret;
        }

        /// <summary>
        /// Builds the displayed name as "&lt;drive name&gt; &lt;model&gt;", for example "C: st500".
        /// Without Windows disk data it falls back to the normalized Dalvetia model.
        /// </summary>
        private string GetCurrentDeviceName()
        {
            string modelName = string.Empty;
            if (listCurDeviceInfo != null && listCurDeviceInfo.Count > 0)
            {
                // Uses the first logical disk of the current model for the drive name and model.
                DeviceInfo curDeviceInfo = listCurDeviceInfo[OS_DRIVE_INDEX];
                modelName = curDeviceInfo.name;
                string model = curDeviceInfo.model;
                if (!string.IsNullOrEmpty(model))
                {
                    if (string.IsNullOrEmpty(modelName))
                    {
                        modelName = model;
                    }
                    else
                    {
                        modelName += ' ' + model;
                    }
                }
            }
            else
            {
                // Uses the first disk only when the list is non-empty; otherwise the normalized
                // model from listModels at seaDeviceIndex is used.
                ModelSerialInfo currMsi = listModels[seaDeviceIndex - 1];
                modelName = currMsi.model;
            }
            return modelName;
        }

        /// <summary>
        /// Create the diagnostics report and notify the result.
        /// </summary>
        private void RunDiagnosticsReport()
        {
            // Clearing the test set makes any later start tick or cancel skip the Dalvetia part.
            seaCurrentTests = null;

            // Initialize buttons' state, reset enable/disable state of tool buttons
            SetButtonsState(false);

            // Zero is only the starting value. Each branch below sets a real status before raising
            // the finish event.
            FinishStatus status = 0;
            //创建报告文件
            try
            {
                int iStatus = 0;
                if (CreateXmlReport(ref iStatus))
                {
                    status = FinishStatus.Success;
                    // Read again after the save, so the event gets the new number, for example
                    // "42", not the file name.
                    string reportName = GetHDDReportNum();
                    try
                    {
                       // On success an exception from a handler is swallowed, so _isAlreadyRun is
                       // still cleared.
                       if (this.af != null)
                            this.af.Invoke(status, reportName);
                    }
                    catch
                    { 
                    }

                    _isAlreadyRun = false;
                }
                else
                {
                    // A non-negative iStatus with a false result means the report was built but
                    // SaveXml failed.
                    if (iStatus >= 0)
                    {
                        status = FinishStatus.Fail;
                        if (this.af != null)
                            this.af.Invoke(status, null);
                        _isAlreadyRun = false;
                    }
                    else if (iStatus == -1)
                    {
                        status = FinishStatus.NoModule;
                        if (this.af != null)
                            this.af.Invoke(status, null);
                        _isAlreadyRun = false;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception while the report is built, for example from WMI-derived data or
                // the registry, ends the run as Fail.
                status = FinishStatus.Fail;
                if (this.af != null)
                    this.af.Invoke(status, null);
                _isAlreadyRun = false;
            }

        }

        /// <summary>
        /// Set Dalvetia Test Progress
        /// </summary>
        private void OnDalvetiaTimer_Tick(object sender, EventArgs e)
        {
            // A cancel stops the polling on its next tick. CancelClick already raised the finish
            // event.
            if (_isCancel)
            {
                this.dalvetiaTimer.IsEnabled = false;
                Application.Exit();
                return;
            }

            try
            {
                DalvetiaTools dalvetia = new DalvetiaTools();
                // The code treats a true result as one finished test, and the percentage as the
                // progress of the current device.
                bool testStatus = dalvetia.ProcessRunningTestsDemo();
                int percent = dalvetia.GetTestPercentage(seaDeviceIndex);
                // Each tick that reports a finished test counts one device down. The result is
                // read only when all devices selected in RunDalvetiaTest are done.
                if (testStatus)
                {
                    _currentTestDeviceIndex--;
                }
                if (testStatus && _currentTestDeviceIndex == 0)
                {
                    // Only the result of the device at seaDeviceIndex is read and recorded.
                    int testResult = dalvetia.GetTestResult(seaDeviceIndex);

                    // Zero means pass. -2 marks the test unavailable, and any other value marks it
                    // failed.
                    if (testResult != 0)// if there's error
                    {
                        if (this.ae != null)
                            this.ae.Invoke(string.Format((string)_localize.GetLocalizedResource("AdvanceToolsBL", "08.14_ErrorDalvetiaTest"), GetCurrentTestName(), deviceName));

                        if (testResult == -2)
                        {// if the test is not available we will NOT display an error message
                            if (currentDiagnostics == DiagnosticsTest.DalvetiaToolShort)
                            {
                                arrDiagsStatus[seaDeviceIndex - 1].dalvetiaShortTest = TestStatus.Unavailable;
                            }
                            else
                            {
                                arrDiagsStatus[seaDeviceIndex - 1].dalvetiaLongTest = TestStatus.Unavailable;
                            }
                            // The description is the fixed English test name followed by a
                            // localized suffix, for example "Short Generic Test" plus the
                            // not-available text.
                            arrDiagsStatus[seaDeviceIndex - 1].dalvetiaDescription = GetDalvetiaTestName() + (string)_localize.GetLocalizedResource("AdvanceToolsBL", "08.14_TestNA");
                        }
                        else
                        {// this is a normal error, a message should be displayed
                            if (currentDiagnostics == DiagnosticsTest.DalvetiaToolShort)
                            {
                                arrDiagsStatus[seaDeviceIndex - 1].dalvetiaShortTest = TestStatus.Failed;
                            }
                            else
                            {
                                arrDiagsStatus[seaDeviceIndex - 1].dalvetiaLongTest = TestStatus.Failed;
                            }
                            arrDiagsStatus[seaDeviceIndex - 1].dalvetiaDescription = GetDalvetiaTestName() + (string)_localize.GetLocalizedResource("AdvanceToolsBL", "08.14_Failed");
                        }
                    }
                    else
                    {
                        if (currentDiagnostics == DiagnosticsTest.DalvetiaToolShort)
                        {
                            arrDiagsStatus[seaDeviceIndex - 1].dalvetiaShortTest = TestStatus.Passed;
                        }
                        else
                        {
                            arrDiagsStatus[seaDeviceIndex - 1].dalvetiaLongTest = TestStatus.Passed;
                        }
                    }
                    // The Dalvetia part ends at 98. The scan fills the rest.
                    shorttestExecNum = 0;
                    ad.Invoke(98);
                    // With a Dalvetia step current, this goes on to RunScanDiagnostics.
                    RunNextDiagnostics();
                }
                else
                {
                    if (currentDiagnostics == DiagnosticsTest.DalvetiaToolShort)
                    {
                        // The short run counts in quarters of 98. Example: percent 50 with one
                        // finished sub-test gives 50/4 = 12 (integer division), 12*0.98 = 11.76,
                        // plus 1*98/4 = 24, so 35.76.
                        ad.Invoke(percent / 4 * 0.98 + shorttestExecNum * 98 / 4);
                        if (percent == 100)
                        {
                            shorttestExecNum++;
                        }
                    }
                    else
                    {
                        // The long run maps the device percentage straight onto 0 to 98, so 50
                        // gives 49.
                        ad.Invoke(percent * 0.98);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs on the dispatcher 100 ms after InitializeDalvetiaTest. A failed start ends the run
        /// here and reports its status.
        /// </summary>
        private void OnStartDalvetiaTimer_Tick(object sender, EventArgs e)
        {
            // This is a one-shot timer. It turns itself off so the start runs only once per
            // InitializeDalvetiaTest.
            this.startDalvetiaTimer.IsEnabled = false;

            if (seaCurrentTests != null)
            {
                bool bret;
                FinishStatus status;
                // Reference comparison: only the shortTests instance itself counts as short.
                bool shortTest = (seaCurrentTests == shortTests);

                // Same lock as CancelClick, so a cancel never runs in the middle of the start.
                lock (_dalvetiaSync)
                {
                    // This value means "not NoModule". A failed start reports it unless
                    // StartDalvetiaTest set NoModule.
                    status = FinishStatus.NoInternetConnection;
                    bret = false;
                    if (!_isCancel)
                    {
                        bret = StartDalvetiaTest(shortTest, ref status);
                    }
                }

                // if tests can't be started, then finish test immediately.
                if (!bret)
                {
                    // Stops any polling that RunDalvetiaTest may have enabled before the start
                    // failed.
                    this.dalvetiaTimer.IsEnabled = false;

                    Application.Exit();

                    // After a cancel, CancelClick already raised Cancel, so no second finish event
                    // is sent.
                    if (!_isCancel)
                    {
                        if (this.af != null)
                        {
                            this.af.Invoke(status, null);
                        }
                    }

                    _isAlreadyRun = false;
                }
            }
        }

        /// <summary>
        /// Returns the next 1-based listModels index whose model and serial, ignoring case, are not
        /// yet in listTestedModels, or Count + 1 when none is left. Example: models [A, B, A],
        /// tested [A, B], current 1: index 2 is tested, index 3 is A and tested, so the result is
        /// 4.
        /// </summary>
        private int GetNextDeviceIndex()
        {
            bool contained;
            int nextDeviceIndex = this.seaDeviceIndex;
            do
            {
                nextDeviceIndex++;
                contained = false;
                if (nextDeviceIndex <= this.listModels.Count)
                {
                    ModelSerialInfo currMsi = listModels[nextDeviceIndex - 1];
                    contained = this.listTestedModels.Any(d => (string.Compare(d.model, currMsi.model, true) == 0)
                                                            && (string.Compare(d.serial, currMsi.serial, true) == 0));
                }
            } while (nextDeviceIndex <= this.listModels.Count && contained);

            return nextDeviceIndex;
        }

        #region IIoloToolCallback members
        public void OnProgressCallBack(int progress)
        {
            // Maps scan progress 0 to 100 onto 98 to 100 with integer division: 49 gives 98, 75
            // gives 99 and 100 gives 100.
            int totalProgress = 98 + progress / 50;
            if (this.ad != null)
                this.ad.Invoke(totalProgress);
        }
        /// <summary>
        /// Adds the summary's fragmented_files_count to the running total, so a scan that reports
        /// several summaries sums them.
        /// </summary>
        public void OnStatusCallBack(string status)
        {
            XMLWrapper xmlResult = new XMLWrapper();
            xmlResult.LoadXml(status);
            xmlResult.FindChild2("summary");
            IoloResultNum += Convert.ToInt32(xmlResult.GetAttrValue("fragmented_files_count"));
        }
        /// <summary>
        /// Records the scan result for the first model entry: zero problems is Passed and anything
        /// else Failed. For example, 3 gives Failed, code 3 and "Disk defragmenter :3problem(s)
        /// found". It then continues to the usage check unless the scan was cancelled.
        /// </summary>
        public void OnScanFinishCallBack(string result)
        {
            string statusDesc = result;
            if (string.IsNullOrEmpty(statusDesc))
            {
                statusDesc = (string)_localize.GetLocalizedResource("AdvanceToolsBL", "08.14_TestNA");
            }
            arrDiagsStatus[OS_DRIVE_INDEX].auslogicScanTest = IoloResultNum == 0 ? TestStatus.Passed : TestStatus.Failed;
            arrDiagsStatus[OS_DRIVE_INDEX].auslogicCode = IoloResultNum;
            arrDiagsStatus[OS_DRIVE_INDEX].auslogicResult = "Disk defragmenter :" + IoloResultNum.ToString() + "problem(s) found";

            if (this.ad != null)
                this.ad.Invoke(100);

            if (this.ae != null)
                this.ae.Invoke((string)_localize.GetLocalizedResource("AdvanceToolsBL", "08.14_ScanCompleted"));

            if (!scanCancelTrigger)
            {
                this.RunUsageDiagnostics();
            }

        }
        #endregion

        /// <summary>
        /// A null value is ignored and the stored number is kept.
        /// </summary>
        public void SetHDDReportNum(string strValue)
        {
            if (strValue != null)
                VCCommonFunc.SetRegistryValue(REGISTRYVALUE_HDDREPORT_NUM, strValue);
        }
        public string GetHDDReportNum()
        {
            return VCCommonFunc.GetRegistryValue(REGISTRYVALUE_HDDREPORT_NUM);
        }

        /// <summary>
        /// Reads physical disks through WMI and returns one '|'-joined record per logical disk of
        /// each drive whose interface contains "ide" or "scsi" and whose media type contains
        /// "fixed". Used space and size are in whole GiB. Any WMI error inside the loop is
        /// swallowed, and the records gathered so far are returned.
        /// </summary>
        public List<string> GetHDDInfo()
        {
            char[] separator = { '|' };

            List<string> listDeviceInfo = new List<string>();

            ManagementScope scopeOS = new ManagementScope("\\\\.\\root\\cimv2");
            ObjectQuery queryOS =
              new ObjectQuery("SELECT Index, Model, DeviceID, SerialNumber, InterfaceType, MediaType " +
                                "from Win32_diskdrive");

            ManagementObjectSearcher searcherOS = new ManagementObjectSearcher(scopeOS, queryOS);
            ManagementObjectCollection queryCollectionOS = searcherOS.Get();
            try
            {
                foreach (ManagementObject drive in queryCollectionOS)
                {
                    string currIndex = string.Empty;
                    string currModel = string.Empty;
                    string currDeviceID = string.Empty;
                    string currSerial = string.Empty;
                    string currInterface = string.Empty;
                    string currMediaType = string.Empty;

                    // get the index, model, id, serial, interface and media type of the drive
                    foreach (PropertyData pd in drive.Properties)
                    {
                        // Array-valued properties are skipped; only plain values are read.
                        if (pd.IsArray)
                            continue;

                        if (pd.Name == "Index" && pd.Value != null)
                        {
                            currIndex = pd.Value.ToString();
                        }
                        if (pd.Name == "Model" && pd.Value != null)
                        {
                            currModel = pd.Value.ToString();
                        }
                        if (pd.Name == "DeviceID" && pd.Value != null)
                        {
                            currDeviceID = pd.Value.ToString();
                        }
                        if (pd.Name == "SerialNumber" && pd.Value != null)
                        {
                            currSerial = pd.Value.ToString();
                        }
                        if (pd.Name == "InterfaceType" && pd.Value != null)
                        {
                            currInterface = pd.Value.ToString();
                        }
                        if (pd.Name == "MediaType" && pd.Value != null)
                        {
                            currMediaType = pd.Value.ToString();
                        }
                    }

                    // for non-supported drives, do not do the following steps
                    if (!string.IsNullOrEmpty(currInterface) &&
                        (currInterface.ToLowerInvariant().Contains("ide") || currInterface.ToLowerInvariant().Contains("scsi")) &&
                        !string.IsNullOrEmpty(currMediaType) && currMediaType.ToLowerInvariant().Contains("fixed"))
                    {

                        // These keep their value from one logical disk to the next on the same
                        // drive, so a property missing on a later disk repeats the earlier value.
                        string currDriveName = string.Empty;
                        byte currPercent = 0;
                        long currSize = 0;
                        long currFreeSpace = 0;

                        foreach (ManagementObject partition in drive.GetRelated("Win32_DiskPartition"))
                        {
                            foreach (ManagementBaseObject disk in
                                partition.GetRelated("Win32_LogicalDisk"))
                            {
                                foreach (PropertyData pd in disk.Properties)
                                {
                                    if (pd.IsArray)
                                        continue;

                                    if (pd.Name == "FreeSpace" && pd.Value != null)
                                    {
                                        currFreeSpace = long.Parse(pd.Value.ToString());
                                    }
                                    if (pd.Name == "Size" && pd.Value != null)
                                    {
                                        currSize = long.Parse(pd.Value.ToString());
                                    }
                                    if (pd.Name == "Name" && pd.Value != null)
                                    {
                                        currDriveName = pd.Value.ToString();
                                    }
                                }

                                // calculate percentage
                                if (currSize != 0)
                                {
                                    // Integer percent used, truncated. For example, size 500 with
                                    // 120 free gives 380*100/500 = 76.
                                    currPercent = (byte)((currSize - currFreeSpace) * 100L / currSize);
                                }
                                // Dividing by 1073741824 (2^30) gives whole GiB, truncated, so 1.9
                                // GiB becomes 1.
                                long currUsedSize = (currSize - currFreeSpace) / (long)1073741824;
                                currSize = currSize / (long)1073741824;
                                // The field order must match the *_INDEX constants read by
                                // GetHardDrivesInfo.
                                listDeviceInfo.Add(currIndex + separator[0] + currModel + separator[0] + currSerial + separator[0]
                                                + currDeviceID + separator[0] + currDriveName + separator[0] + currUsedSize.ToString() + separator[0]
                                                + currSize.ToString() + separator[0] + currPercent.ToString());
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return listDeviceInfo;
        }

        /// <summary>
        /// Start scanning process.
        /// </summary>
        public void StartScan(IoloToolOptTypes item)
        {
            Thread thread = new Thread(() =>
            {
                try
                {
                    // _iolo is assigned on the scan thread; StopScan reaches the scanner through
                    // this field.
                    _iolo = new IoloToolOpt.IoloToolOpt();
                    _iolo.IoloProgressEvent += new IoloToolOpt.IoloToolOpt.IoloProgressEventHandle(_iolo_IoloProgressEvent);
                    _iolo.IoloStatusEvent += new IoloToolOpt.IoloToolOpt.IoloStatusEventHandle(_iolo_IoloStatusEvent);
                    _iolo.IoloToolStartEvent +=new IoloToolOpt.IoloToolOpt.IoloToolStartEventHandle(_iolo_IoloToolStartEvent);
                    _iolo.IoloScanFinishEvent +=new IoloToolOpt.IoloToolOpt.IoloScanFinishEventHandle(_iolo_IoloScanFinishEvent);
                    _iolo.RunScan(item);
                }
                catch
                { }
            });
            thread.Start();
        }
        #region Iolo Interface
        private IoloToolOpt.IoloToolOpt _iolo = null;

        /// <summary>
        /// stop scanning process.
        /// </summary>
        public void StopScan()
        {
            if (_iolo != null)
            {
                _iolo.StopScanning();
                _iolo = null;
            }
        }

        /// <summary>
        /// Records the scan result for the first model entry with a localized text. Inside thirty
        /// days it uses the items text after the count, otherwise it formats the count into the
        /// problems text. Unless cancelled it then runs the usage check, which leads on to the
        /// report.
        /// </summary>
        private void _iolo_IoloScanFinishEvent(string result)
        {
            string strInfo = string.Empty;
            bool needdotsplitpoint = false;
            if (VCCommonFunc.Instance.IsRunInThirtyDays())
            {
                strInfo = _localize.GetLocalizedResource<string>("", "5.27_ioloitems_des");
            }
            else
            {
                strInfo = _localize.GetLocalizedResource<string>("", "5.27_ioloproblems_des");
                needdotsplitpoint = true;
            }
            // Zero fragmented files is Passed and anything else Failed. The count also becomes the
            // report's Code attribute.
            arrDiagsStatus[OS_DRIVE_INDEX].auslogicScanTest = IoloResultNum == 0 ? TestStatus.Passed : TestStatus.Failed;
            arrDiagsStatus[OS_DRIVE_INDEX].auslogicCode = IoloResultNum;
            if (needdotsplitpoint)
            {
                arrDiagsStatus[OS_DRIVE_INDEX].auslogicResult = _localize.GetLocalizedResource<string>("", "05.00_Tiles_6_diskdefrag") + ": " + string.Format(strInfo, IoloResultNum.ToString());
                needdotsplitpoint = false;
            }
            else
            {
                arrDiagsStatus[OS_DRIVE_INDEX].auslogicResult = _localize.GetLocalizedResource<string>("", "05.00_Tiles_6_diskdefrag") + ": " + IoloResultNum.ToString() + " " + strInfo;
            }

            if (this.ad != null)
                this.ad.Invoke(100);

            if (this.ae != null)
                this.ae.Invoke((string)_localize.GetLocalizedResource("AdvanceToolsBL", "08.14_ScanCompleted"));

            if (!scanCancelTrigger)
            {
                this.RunUsageDiagnostics();
            }
            // The Dalvetia polling timer is turned off after the usage check and report have run.
            dalvetiaTimer.IsEnabled = false;
        }

        /// <summary>
        /// Same mapping as OnProgressCallBack: 98 plus the scan percentage divided by 50.
        /// </summary>
        void _iolo_IoloProgressEvent(int progress)
        {
            int totalProgress = 98 + progress / 50;
            if (this.ad != null)
                this.ad.Invoke(totalProgress);
        }

        /// <summary>
        /// Same accumulation as OnStatusCallBack, adding each summary's fragmented file count to
        /// IoloResultNum.
        /// </summary>
        void _iolo_IoloStatusEvent(string status)
        {
            XMLWrapper xmlResult = new XMLWrapper();
            xmlResult.LoadXml(status);
            xmlResult.FindChild2("summary");
            IoloResultNum += Convert.ToInt32(xmlResult.GetAttrValue("fragmented_files_count"));
        }

        /// <summary>
        /// Shows the localized defragmenter status line when the scan tool starts. The tool name
        /// and scan flag are not used.
        /// </summary>
        public void _iolo_IoloToolStartEvent(string tool, bool IsScan)
        {
            string strInfo = (string)_localize.GetLocalizedResource("", "05.02_Tiles_6_DiskDefragmenter_2");
            if (this.ae != null)
                this.ae.Invoke(strInfo);
        }
        #endregion
    }
}
