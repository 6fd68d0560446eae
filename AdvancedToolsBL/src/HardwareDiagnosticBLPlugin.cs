/*
 * Builds the list of hardware diagnostics this machine supports, runs a chosen one and reports the
 * outcome to the UI. GetHardwareDiagnosticTools calls GetAllHWDiagTools, which finds the
 * diagnostic executable folder and sets the shared path fields. It then decides each tool's
 * visibility from files on disk, an INI module list, the registry, config flags, the region and
 * the advanced-settings switch, filling the normal and advanced item collections as it goes;
 * AddNewDiagItems then puts items parsed from XML in front. The execute methods run on a
 * background thread under a state-manager lock, launch the tool, read its XML log into
 * overallresult, log metrics and raise HWDiagFinishEvent on the UI dispatcher, so the path fields
 * must be filled before any execute call. The Dalvetia HDD test goes through a WCF proxy instead.
 */
using System;
using System.IO;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using Microsoft.Win32;
using AdvancedToolsAPI;
using WelbeLio;
using WelbeLio.App;
using WelbeLio.HighPrivilegeCommonFunc;
using WelbeLio.ExternalStatus;
using MiteVel.Utilities.VCUtilities.KnownPath;
using WelbeLio.Localization;
using WelbeLio.Metrics;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;
using MiteVel.Utilities.VCUtilities.FileSecurity;
using AdvancedToolsBL.WcfAgent;
using AdvancedToolsBL.HardwareDiagnostic;
using AdvancedToolsBL.HardwareDiagnostic.DalvetiaWcf;


namespace AdvancedToolsBL
{
    /// <summary>
    /// Exported as one shared MEF part under both the interface and its own type, so every importer
    /// gets the same instance and the same mutable fields below.
    /// </summary>
    [Export(typeof(IHardwareDiagnostic))]
    [Export(typeof(HardwareDiagnosticBLPlugin))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class HardwareDiagnosticBLPlugin : IHardwareDiagnostic
    {
        /// <summary>
        /// HKLM subkey whose "InstallPath" string value names the fan-diagnostic executable;
        /// GetAllHWDiagTools reads it through GetRegValue.
        /// </summary>
        private const string REGISTRY_KEY_CPUFANDIAGNOSTICS = @"SOFTWARE\Sony Corporation\VAIO System Diagnostic\CPU Fan Diagnostic";
        /// <summary>
        /// Appended to the common application data folder; ExecuteHWDiagTool looks for this log
        /// first and falls back to the log under the tool folder.
        /// </summary>
        private const string LOGFILENAMENEW = "\\Sony Corporation\\VAIO Hardware Diagnostics\\VHDlog\\vhd_result.xml";
        /// <summary>
        /// Log path relative to the diagnostic tool folder, kept in vhdlog as the fallback log
        /// location.
        /// </summary>
        private const string LOGFILENAME = "\\VHDlog\\vhd_result.xml";
        private const string VHDFILENAME = "\\vhd.exe";
        private const string MEDIACHECKFILENAME = "\\vhdMediachk.exe";
        /// <summary>
        /// Attribute read from the log's result element; its text drives the Pass, Cancel and Fail
        /// mapping in the execute methods.
        /// </summary>
        private const string OVERALLRESULT = "OverallResult";
        private const string TESTNODENAME = "Test";
        private const int DRIVE_CDROM = 5;
        /// <summary>
        /// Compared with GetRegionEnumValue: it forces the advanced HDD pair in
        /// SetVHDandDalvetiaNormal and, together with the config flag, in SetVHDandDalvetiaForWIN8.
        /// </summary>
        private const int RegionCN = 5388;
        /// <summary>
        /// Normal-list items added by GetstringforDiag and AddNewDiagItems; cleared and refilled on
        /// every GetAllHWDiagTools call and handed to callers by reference, so bound views see the
        /// refill.
        /// </summary>
        private ObservableCollection<Diagnostics> _diagnosticsNormalItems = new ObservableCollection<Diagnostics>();
        /// <summary>
        /// Advanced-list counterpart of the normal items, filled by GetstringforAdvancedDiag and by
        /// AddNewDiagItems when the advanced setting is on.
        /// </summary>
        private ObservableCollection<Diagnostics> _diagnosticsAdvancedItems = new ObservableCollection<Diagnostics>();
        /// <summary>
        /// Cached by GetAllHWDiagTools; gates the advanced HDD, ODD, CPU fan and calibration
        /// entries and whether parsed advanced items are added.
        /// </summary>
        private bool _isCheckAdvanceSetting = false;
        /// <summary>
        /// Names the INI file IniReadValue reads. GetAllHWDiagTools sets it to the language INI and
        /// later switches it to the PC card INI, so reads depend on call order.
        /// </summary>
        private string initest = string.Empty;
        /// <summary>
        /// Static, so all instances share it; empty until GetVHDFolder runs, and still empty
        /// afterwards when no candidate executable exists.
        /// </summary>
        static string VHDpath = string.Empty;
        private string command = string.Empty;
        /// <summary>
        /// Captures VHDpath at construction, when it is still empty; GetAllHWDiagTools overwrites
        /// it before any launch uses it as the working folder.
        /// </summary>
        private string workPath = VHDpath;
        private VCCommonFunc VCComm = VCCommonFunc.Instance;
        private string _strPragramDataPath = string.Empty;
        private string _oddFilePath = string.Empty;
        /// <summary>
        /// Holds only the relative log name until GetAllHWDiagTools prefixes the tool folder;
        /// ExecuteHWDiagTool repoints it to the data-folder log when that file exists.
        /// </summary>
        private string vhdlog = VHDpath + LOGFILENAME;
        /// <summary>
        /// Result text of the last run, written on the worker thread and read by the UI-thread
        /// action; null until a log is read, "N/A" when no log could be read.
        /// </summary>
        private string overallresult = null;
        private string _strCPUFanDiagInstallPath = string.Empty;
        /// <summary>
        /// Appended to the common application data folder in LaunchCPUFD to locate the fan tool's
        /// result log.
        /// </summary>
        private string _strCPUFanDiagResultxmlPartPath = "\\Sony Corporation\\VAIO System Diagnostic\\CPU Fan Diagnostic\\cfd_log.xml";
        
        private SeageteTool dalvetia = null;
        private bool IsSeageteCancel = false;

        /// <summary>
        /// AllowDefault lets this stay null when no export exists; LaunchProgram, ExecuteHWDiagTool
        /// and GetAllHWDiagTools call it directly.
        /// </summary>
        [Import(AllowRecomposition = true, AllowDefault = true)]
        private IHighPrivilegeCommonFunc _highCommonFunc;

        /// <summary>
        /// GetResource resolves this from the application service when the import left it null.
        /// </summary>
        [Import(typeof(ILocalizationService))]
        private ILocalizationService _localizationService;

        /// <summary>
        /// AddNewDiagItems resolves this from the application service when the import left it null.
        /// </summary>
        [Import]
        private ILocalizationSupport _localizationSupport;

        //Wrapping Callbacks with delegates
        public event HWDiagFinishEventHandle HWDiagFinishEvent;
        /// <summary>
        /// Raised only through PublishDalvetiaFinishEvent, which dispatches it to the UI thread.
        /// </summary>
        public event DalvetiaFinishEventHandle DalvetiaFinishEvent;
        public event ProgressbarEventHandle SetProgressbarEvent;
        public event StatusTextEventHandle SetStatusTextEvent;
        public event ShowDlgBoxEventHandle ShowDlgBoxEvent;

        #region INT2
        private const int SPI_SETSCREENSAVEACTIVE = 17;
        private const int SPI_GETSCREENSAVEACTIVE = 16;

        [DllImport("kernel32.dll")]
        public static extern uint GetDriveType([MarshalAs(UnmanagedType.LPStr)]string lpRootPathName);

        /// <summary>
        /// Used by IniReadValue with the file named by initest.
        /// </summary>
        [DllImport("kernel32")]
        static extern int GetPrivateProfileString(
                string section,
                string key,
                string def,
                StringBuilder retVal,
                int size,
                string filePath);

        /// <summary>
        /// Used by IsEnoughSpace; its boolean result is not checked there, so a failed call leaves
        /// the free-byte count at 0.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern bool GetDiskFreeSpaceEx(string lpDirectoryName, out ulong lpFreeBytesAvailable, out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);

        [DllImport("kernel32.dll")]
        static extern uint SetThreadExecutionState(uint esFlags);

        [DllImport("user32", CharSet = CharSet.Auto)]
        static extern bool SystemParametersInfo(int uAction, bool uParam, int lpvParam, int fuWinIni);
        #endregion

        #region IHardwareDiagnostic Members

        /// <summary>
        /// Delegates to the agent tool instance and returns its answer unchanged.
        /// </summary>
        public bool AbortCurrentHWTest()
        {
            bool bresult = false;
            bresult = AgentToolInstance.ToolInstance.AbortCurrentHWTest();
            return bresult;
        }

        /// <summary>
        /// Resolves the high-privilege service from the application service on each call; the local
        /// variable hides the imported field, so the import is not used here.
        /// </summary>
        public Dictionary<BatteryType, BatterHealthStatusEnum> GetBatteryHealth()
        {
            IHighPrivilegeCommonFunc _highCommonFunc = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
            Dictionary<BatteryType, BatterHealthStatusEnum> dicHealth = _highCommonFunc.GetBatteryHealth();
            return dicHealth;
        }

        /// <summary>
        /// Retrieve a list of all hardware diag tests 
        /// </summary>
        public List<HWDiagName> GetHardwareDiagnosticTools(ref ObservableCollection<Diagnostics> normallist, ref ObservableCollection<Diagnostics> advancedList)
        {
            #region define
            // Rebuilds everything on each call: both item collections are cleared and refilled,
            // and the path fields are recomputed.
            HardwareDiagnosticTool[] tools = GetAllHWDiagTools();
            List<HWDiagName> visbleList = new List<HWDiagName>();
            #endregion define

            // Names come out in enum order, because each tools[i].name was set to (HWDiagName)i.
            for (int i = 0; i < tools.Length; ++i)
            {
                if (tools[i].isVisible == true)
                {
                    visbleList.Add(tools[i].name);
                }

            }
            // Must follow GetAllHWDiagTools, so that parsed items land in front of the built-in
            // entries and _isCheckAdvanceSetting is already current.
            AddNewDiagItems();
            // The ref parameters receive the field collections themselves, not copies, so a later
            // call's Clear and refill appears in the caller's lists.
            normallist = _diagnosticsNormalItems;
            advancedList = _diagnosticsAdvancedItems;
            
            return visbleList;
        }

        /// <summary>
        /// Execute a specific hardware diag test. HWDiagFinishEvent fires when complete.
        /// </summary>
        /// <param name="tool">HWDiagName of the selected tool</param>
        public void ExecuteHardwareDiagnosticTool(Diagnostics tool)
        {
            (new Thread(() =>
                {
                    // The lock must be granted; if it is refused, the thread ends without running
                    // the tool or raising any event.
                    if (WelbeLio.App.AppCore.StateManager.RequestLock(this, WelbeLio.StateManager.LockType.HardwareDiagnostics))
                    {
                        ExecuteHWDiagTool(tool);
                        // Tools that return before any log is read leave overallresult null, so
                        // metrics and the mapping below see "Not available".
                        if (string.IsNullOrEmpty(overallresult))
                        {
                            overallresult = "Not available";
                        }

                        // The build version labels the metrics entry together with the tool name
                        // and result text.
                        string build = VCCommonFunc.Instance.GetBuildVersion();

                        MetricsController.LogItem(ApplicationIDEnum.ADVANCED_TOOLS, build, "Diagnostic result", tool.Name, overallresult);

                        if (null != this.HWDiagFinishEvent)
                        {
                            Action action = () =>
                            {
                                HWDiagTestResult result = HWDiagTestResult.Fail;
                                // Only "Stopped" and "Pass" change the Fail default; "Not
                                // available", "N/A" and any other text give Fail. Example: a log
                                // reading "Stopped" becomes Cancel.
                                switch (overallresult)
                                {
                                    case "Stopped":
                                        result = HWDiagTestResult.Cancel;
                                        break;
                                    case "Pass":
                                        result = HWDiagTestResult.Pass;
                                        break;
                                    case "Fail":
                                    case "N/A":
                                        result = HWDiagTestResult.Fail;
                                        break;
                                }
                                if (null != this.HWDiagFinishEvent)
                                {
                                    this.HWDiagFinishEvent(result);
                                }
                            };
                            // Invoke blocks this worker until the handler has run on the UI
                            // thread, so the lock below is released only after subscribers have
                            // seen the result.
                            AppCore.UIDispatcher.Invoke(action, DispatcherPriority.DataBind);

                            // Releases the diagnostics lock taken above once the result has been
                            // delivered.
                            if (AppCore.StateManager.IsLocked(WelbeLio.StateManager.LockType.HardwareDiagnostics))
                            {
                                AppCore.StateManager.ReleaseLock(WelbeLio.StateManager.LockType.HardwareDiagnostics);
                            }
                        }
                    }
                }) { IsBackground = true }).Start();
        }

        /// <summary>
        /// Execute a specific hardware diag test. HWDiagFinishEvent fires when complete.
        /// </summary>
        /// <param name="tool">HWDiagName of the selected tool</param>
        public void ExecuteHardwareDiagnosticTool(HWDiagName tool)
        {
            (new Thread(() =>
            {
                if (WelbeLio.App.AppCore.StateManager.RequestLock(this, WelbeLio.StateManager.LockType.HardwareDiagnostics))
                {
                    ExecuteHWDiagTool(tool);
                    if (string.IsNullOrEmpty(overallresult))
                    {
                        overallresult = "Not available";
                    }

                    string build = VCCommonFunc.Instance.GetBuildVersion();

                    // tool.ToString gives the enum member name, which serves as the metrics label
                    // for this overload.
                    MetricsController.LogItem(ApplicationIDEnum.ADVANCED_TOOLS, build, "Diagnostic result", tool.ToString(), overallresult);

                    if (null != this.HWDiagFinishEvent)
                    {
                        Action action = () =>
                        {
                            HWDiagTestResult result = HWDiagTestResult.Fail;
                            switch (overallresult)
                            {
                                case "Stopped":
                                    result = HWDiagTestResult.Cancel;
                                    break;
                                case "Pass":
                                    result = HWDiagTestResult.Pass;
                                    break;
                                case "Fail":
                                case "N/A":
                                    result = HWDiagTestResult.Fail;
                                    break;
                            }

                            // These three start a tool and return true before any log is read, so
                            // overallresult is "Not available", which would map to Fail; they are
                            // reported as Pass instead.
                            if (tool == HWDiagName.MEDIAINFO ||
                                tool == HWDiagName.MEMORY || 
                                tool == HWDiagName.BATTERY)
                            {
                                result = HWDiagTestResult.Pass;
                            }

                            if (null != this.HWDiagFinishEvent)
                            {
                                this.HWDiagFinishEvent(result);
                            }
                        };

                        AppCore.UIDispatcher.Invoke(action, DispatcherPriority.DataBind);
                        if (AppCore.StateManager.IsLocked(WelbeLio.StateManager.LockType.HardwareDiagnostics))
                        {
                            AppCore.StateManager.ReleaseLock(WelbeLio.StateManager.LockType.HardwareDiagnostics);
                        }
                    }
                }
            }) { IsBackground = true }).Start();
        }

        /// <summary>
        /// Stores the common application data folder in _strPragramDataPath, which the execute
        /// methods use to build the preferred log path; any failure falls back to the literal
        /// folder.
        /// </summary>
        private void GetProgramDataPath()
        {
            try
            {
                KnownPathManager _knownPathService = AppCore.ApplicationService.GetInstanceOf<KnownPathManager>();
                _strPragramDataPath = _knownPathService.GetKnownPath(KnownPathManager.PathEnum.CommonAppData);
            }
            catch
            {
                _strPragramDataPath = "C:\\ProgramData";
            }
        }

        /// <summary>
        /// Checks three fixed locations and keeps the last one that exists, so the third path beats
        /// the second, which beats the first. Example: if only the first two exist, the second
        /// wins. Returns an empty string when none exist.
        /// </summary>
        private string GetVHDFolder()
        {
            String defaultPath32 = @"c:\program files\sony\vaio recovery\plugins\vhd.exe";
            String defaultPath64 = @"c:\program files (x86)\sony\vaio recovery\plugins\vhd.exe";
            String factoryPath = @"c:\windows\sonysys\vaio recovery\plugins\vhd.exe";
            string foldername = String.Empty;

            if (File.Exists(defaultPath32))
                foldername = defaultPath32;

            if (File.Exists(defaultPath64))
                foldername = defaultPath64;

            if (File.Exists(factoryPath))
                foldername = factoryPath;

            // FileInfo.Directory drops the executable name, leaving the folder that names such as
            // VHDFILENAME and LOGFILENAME are appended to.
            if (foldername != String.Empty)
            {
                FileInfo fileInfo = new FileInfo(foldername);
                foldername = fileInfo.Directory.ToString();
            }

            return foldername;
        }

        /// <summary>
        /// Reads Key from Section of the file named by initest into a 255-character buffer; a
        /// missing key gives the empty default and longer values are cut off. Any exception gives
        /// an empty string.
        /// </summary>
        private string IniReadValue(string Section, string Key)
        {
            try
            {
                StringBuilder temp = new StringBuilder(255);
                int i = GetPrivateProfileString(Section, Key, "", temp, 255, initest);
                return temp.ToString();

            }
            catch (Exception e)
            {
                string eStr = e.Message;
                return "";
            }
        }

        /// <summary>
        /// Set tool visible or not
        /// </summary>
        private void SetVHDandDalvetia(bool advance, ref HardwareDiagnosticTool[] tools)
        {
            #region Support ALL(HWT Tool) and HDD
            // Example: version 6.1 is below 6.2 and takes the normal path; 6.2 and 10.0 take the
            // WIN8 path.
            Version osVersion = Environment.OSVersion.Version;
            Version minVersion = new Version("6.2");
            if (osVersion >= minVersion)
            {
                SetVHDandDalvetiaForWIN8(advance, ref tools);
            }
            else
            {
                SetVHDandDalvetiaNormal(advance, ref tools);
            }
            #endregion
        }

        private void SetVHDandDalvetiaForWIN8(bool advance, ref HardwareDiagnosticTool[] tools)
        {
            // Both HDD entries start hidden, so at most one of them ends up visible after the
            // branches below.
            tools[(int)HWDiagName.HDD].isVisible = false;
            tools[(int)HWDiagName.HDD_ADVANCE].isVisible = false;

            // The advanced Dalvetia HDD test needs the EnableDalvetia config flag, plus either the
            // CN region or the advanced setting. Without the flag, the plain VHD HDD test is
            // offered instead, and only when vhd.exe exists.
            if (LaunchFeatureIsEnbale("AdvancedTools", "EnableDalvetia")
                && ((int)VCCommonFunc.Instance.GetRegionEnumValue() == RegionCN || advance))
            {
                tools[(int)HWDiagName.HDD_ADVANCE].isVisible = true;
                GetstringforAdvancedDiag("08.10_Label_3a", "08.10_Description_3b", "HD_ADVANCE_QUICK", "hdd_quick.png");
                GetstringforAdvancedDiag("08.10_Label_4a", "08.10_Description_4b", "HD_ADVANCE_EXTENSIVE", "hdd_long.png");
            }
            else
            {
                try
                {
                    if (File.Exists(VHDpath + VHDFILENAME))
                    {
                        tools[(int)HWDiagName.HDD].isVisible = true;
                        GetstringforDiag("08.10_Label_18a", "08.10_Description_18b", "HD", "hdd.png");
                    }
                }
                catch (System.Exception)
                {
                    tools[(int)HWDiagName.HDD].isVisible = false;
                    tools[(int)HWDiagName.HDD_ADVANCE].isVisible = false;
                }
            }
        }

        private void SetVHDandDalvetiaNormal(bool advance, ref HardwareDiagnosticTool[] tools)
        {
            // Region is checked before the advanced setting; either gives the advanced HDD pair.
            // Otherwise the plain HDD entry depends on the executable being present in VHDpath.
            if ((int)VCCommonFunc.Instance.GetRegionEnumValue() == RegionCN)
            {
                tools[(int)HWDiagName.HDD].isVisible = false;
                tools[(int)HWDiagName.HDD_ADVANCE].isVisible = true;
                GetstringforAdvancedDiag("08.10_Label_3a", "08.10_Description_3b", "HD_ADVANCE_QUICK", "hdd_quick.png");
                GetstringforAdvancedDiag("08.10_Label_4a", "08.10_Description_4b", "HD_ADVANCE_EXTENSIVE", "hdd_long.png");
            }
            else if (advance)
            {
                tools[(int)HWDiagName.HDD].isVisible = false;
                tools[(int)HWDiagName.HDD_ADVANCE].isVisible = true;
                GetstringforAdvancedDiag("08.10_Label_3a", "08.10_Description_3b", "HD_ADVANCE_QUICK", "hdd_quick.png");
                GetstringforAdvancedDiag("08.10_Label_4a", "08.10_Description_4b", "HD_ADVANCE_EXTENSIVE", "hdd_long.png");
            }
            else
            {
                try
                {
                    if (File.Exists(VHDpath + VHDFILENAME))
                    {
                        tools[(int)HWDiagName.HDD].isVisible = true;
                        tools[(int)HWDiagName.HDD_ADVANCE].isVisible = false;
                        GetstringforDiag("08.10_Label_18a", "08.10_Description_18b", "HD", "hdd.png");
                    }
                    else
                    {
                        tools[(int)HWDiagName.HDD].isVisible = false;
                        tools[(int)HWDiagName.HDD_ADVANCE].isVisible = false;
                    }
                }
                catch (System.Exception)
                {
                    tools[(int)HWDiagName.HDD].isVisible = false;
                    tools[(int)HWDiagName.HDD_ADVANCE].isVisible = false;
                }
            }
        }

        private void SetHWTest(ref HardwareDiagnosticTool[] tools)
        {
            try
            {
                // Module count from the language INI; this must run while initest still names it,
                // before GetAllHWDiagTools switches initest to the PC card INI.
                string NumString = IniReadValue("INDIVINUM", "NUM");
                // An empty or non-numeric count makes Convert throw, and the catch swallows it, so
                // no module-based entries are added.
                int num = Convert.ToInt32(NumString);

                // Example: NUM=2, with MODULE_0 TESTFILE cpu.dll and MODULE_1 lan.dll, makes CPU
                // and LAN visible and adds their two normal items. File names not listed in the
                // switch are ignored.
                for (int i = 0; i < num; ++i)
                {
                    string testName = IniReadValue("MODULE_" + i.ToString(), "TESTFILE");
                    switch (testName)
                    {
                        case "cpu.dll":
                            tools[(int)HWDiagName.CPU].isVisible = true;
                            GetstringforDiag("08.10_Label_1a", "08.10_Description_1b", "CPU","cpu.png");
                            break;
                        case "video.dll":
                            tools[(int)HWDiagName.VIDEO].isVisible = true;
                            GetstringforDiag("08.10_Label_5a", "08.10_Description_5b", "VIDEO", "video.png");
                            break;
                        case "cdrom.dll":
                            tools[(int)HWDiagName.CDROM].isVisible = true;
                            GetstringforDiag("08.10_Label_6a", "08.10_Description_6b", "CDROM", "cd.png");
                            break;
                        case "dvdrom.dll":
                            tools[(int)HWDiagName.DVDROM].isVisible = true;
                            GetstringforDiag("08.10_Label_7a", "08.10_Description_7b", "DVDROM", "dvd.png");
                            break;
                        case "lan.dll":
                            tools[(int)HWDiagName.LAN].isVisible = true;
                            GetstringforDiag("08.10_Label_11a", "08.10_Description_11b", "LAN", "network.png");
                            break;
                        case "usb.dll":
                            tools[(int)HWDiagName.USB_DIAGNOSTIC].isVisible = true;
                            GetstringforDiag("08.10_Label_10a", "08.10_Description_10b", "USB", "usb.png");
                            break;
                        case "pcmcia.dll":
                            tools[(int)HWDiagName.EXPRESS_CARD_SLOT].isVisible = true;
                            GetstringforDiag("08.10_Label_12a", "08.10_Description_12b", "PCMCIA", "pccard.png");
                            break;
                        case "memorystick.dll":
                            tools[(int)HWDiagName.MEMORY_STICK].isVisible = true;
                            GetstringforDiag("08.10_Label_9a", "08.10_Description_9b", "MEMORYSTICK", "mstick.png");
                            break;
                        case "bdrom.dll":
                            tools[(int)HWDiagName.BDDVD_DRIVE].isVisible = true;
                            GetstringforDiag("08.10_Label_8a", "08.10_Description_8b", "BDROM", "bluray.png");
                            break;
                        case "odd.dll":
                            // Runs the ODD check program synchronously each time odd.dll is
                            // listed; only exit code 1 shows the entry, and its item goes to the
                            // advanced list only when the advanced setting is on.
                            if (SupportODD() == 1)
                            {
                                tools[(int)HWDiagName.ODD].isVisible = true;
                                if (_isCheckAdvanceSetting)
                                {
                                    GetstringforAdvancedDiag("08.10_Label_13a", "08.10_Description_13b", "ODD", "ODD.png");
                                }
                            }
                            break;
                        case "sd.dll":
                            tools[(int)HWDiagName.SD_CARD_SLOT].isVisible = true;
                            GetstringforDiag("08.10_Label_20a", "08.10_Description_20b", "SD", "sd.png");
                            break;
                    }
                }
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// Opens the HKLM subkey read-only. Returns empty when an argument is empty, the key is
        /// missing or access throws, and null when the value is missing or not a string, so callers
        /// test with IsNullOrEmpty.
        /// </summary>
        private string GetRegValue(string strSubKey, string strItem)
        {
            string strValue = string.Empty;
            if (!string.IsNullOrEmpty(strSubKey) && !string.IsNullOrEmpty(strItem))
            {
                try
                {
                    RegistryKey key = Registry.LocalMachine.OpenSubKey(strSubKey, false);
                    if (key != null)
                    {
                        strValue = key.GetValue(strItem) as string;
                        key.Close();
                    }
                }
                catch (Exception)
                {
                    strValue = string.Empty;
                }
            }
            return strValue;
        }

        /// <summary>
        /// Create a process to launch executeble.By this function,you can launch  executeble with special command line.
        /// (Termsrv.exe won't run as System User in session0)
        /// </summary>
        /// <param name="strCmdLine">command line</param>
        private void LaunchProgram(string strCmdLine)
        {
            // Example: command "C:\T\vhd.exe" with "/cpu" gives "\"C:\T\vhd.exe\" /cpu"; the
            // quotes keep a path with spaces as a single argument.
            string strCommandLine = "\"" + command + "\" " + strCmdLine;

            //Decrypt launch process bat
            FileSecurityManager fileSecurity = new FileSecurityManager();
            // The launch helper batch is stored encrypted; a decrypted copy is made for this call
            // and deleted after CreateProcessInConsoleSession returns.
            string decrfile = fileSecurity.GetDecryptFilePath(VCPathManager.LaunchProcessBatPath);
            // Runs in the console session with the tool folder as working directory and passes
            // this process's id.
            _highCommonFunc.CreateProcessInConsoleSession(decrfile, strCommandLine, workPath, true, System.Diagnostics.Process.GetCurrentProcess().Id);
            fileSecurity.DeleteDecryptFile(decrfile);
        }

        /// <summary>
        /// Create a process to launch executeble.By this function,you can launch  executeble with special command line.
        /// (Termsrv.exe won't run as System User in session0)
        /// </summary>
        private void LaunchProgram(Diagnostics tool)
        {
            // Uses the same launch helper as the string overload but with the item's own path and
            // parameters; the working folder is still the one in workPath, and exceptions are
            // swallowed so the caller goes on to read whatever log exists.
            try
            {
                //Decrypt launch process bat
                FileSecurityManager fileSecurity = new FileSecurityManager();
                string decrfile = fileSecurity.GetDecryptFilePath(VCPathManager.LaunchProcessBatPath);
                string strCommandLine = "\"" + tool.Path + "\" " + tool.Parameters;                
                FileInfo fileInfo = new FileInfo(tool.Path);
                String launchPath = fileInfo.ToString();
                _highCommonFunc.CreateProcessInConsoleSession(decrfile, strCommandLine, workPath, true, System.Diagnostics.Process.GetCurrentProcess().Id);
                fileSecurity.DeleteDecryptFile(decrfile);
            }
            catch
            {
            }            
        }      
        
        /// <summary>
        /// Reads FeatureName/ConfigValue with "false" as the default. The comparison ignores case,
        /// so "True" or "TRUE" enables the feature. Without a config manager the flag stays empty
        /// and the result is false.
        /// </summary>
        public bool LaunchFeatureIsEnbale(string FeatureName, string ConfigValue)
        {
            bool launchFlag = false;
            string configFlag = string.Empty;
            IConfigManager _iConfigManager = AppCore.ApplicationService.GetInstanceOf<IConfigManager>();
            if (_iConfigManager != null)
            {
                configFlag = _iConfigManager.GetConfig(FeatureName, ConfigValue, "false");
            }

            if ("true".Equals(configFlag.ToLowerInvariant()))
            {
                launchFlag = true;
            }

            return launchFlag;
        }

        private HardwareDiagnosticTool[] GetAllHWDiagTools()
        {
            if (_diagnosticsNormalItems != null) 
            {
                _diagnosticsNormalItems.Clear();
            }
            if (_diagnosticsAdvancedItems != null)
            {
                _diagnosticsAdvancedItems.Clear();
            }

            // One slot per enum value 0 to 19, all hidden at first; later code indexes by
            // (int)HWDiagName, so every member used must be below 20.
            HardwareDiagnosticTool[] tools = new HardwareDiagnosticTool[20];

            for (int i = 0; i < 20; ++i)
            {
                tools[i] = new HardwareDiagnosticTool();
                tools[i].name = (HWDiagName)i;
                tools[i].isVisible = false;
            }

            // Every path below is derived from VHDpath, so this must come first; an empty result
            // leaves them as bare names such as "\vhd.exe".
            VHDpath = GetVHDFolder();
            _oddFilePath = VHDpath + "\\ODDDiagchk.exe";
            
            command = VHDpath + VHDFILENAME;
            workPath = VHDpath;
            vhdlog = VHDpath + LOGFILENAME;
            
            GetProgramDataPath();

            initest = VHDpath + @"\vhdlang\ENU\initest.ini";
            String pcmciaini = VHDpath + @"\diagpcmcia.ini";

            // The battery entry needs both the module executable in the application folder and a
            // battery reported by the high-privilege service.
            string batteryPath = AppDomain.CurrentDomain.BaseDirectory.ToString() + @"BatteryModule.exe";
            
            if (File.Exists(batteryPath) && _highCommonFunc.IsBatteryExist())
            {
                tools[(int)HWDiagName.BATTERY].isVisible = true;
                GetstringforDiag("08.10_Label_17a", "08.10_Description_17b", "BATTERY", "battery.ico");
            }            

            // The memory test is always offered because it launches the system memory diagnostic,
            // not a file in the tool folder.
            tools[(int)HWDiagName.MEMORY].isVisible = true;
            GetstringforDiag("08.10_Label_2a", "08.10_Description_2b", "MEMORY", "memory.png");

            IHDDConfigSettingManager HDDConfigTest = AppCore.ApplicationService.GetInstanceOf<IHDDConfigSettingManager>();
            // Read once here and cached; everything below and AddNewDiagItems use the cached
            // value.
            _isCheckAdvanceSetting = HDDConfigTest.GetConfigSetting().ShowAdvancedDiagnostics;

            // Order matters: SetHWTest reads through initest, which is replaced by the PC card INI
            // just after.
            SetVHDandDalvetia(_isCheckAdvanceSetting, ref tools);            
            SetHWTest(ref tools);           
            // When the PC card INI exists, its controller count overrides the EXPRESS_CARD_SLOT
            // visibility set by SetHWTest: "0" hides it, and any other value, including empty,
            // shows it and adds a PCMCIA item.
            if (File.Exists(pcmciaini))
            {
                initest = pcmciaini;

                string nControllers = IniReadValue("Settings", "nController");
                if (nControllers == "0")
                {
                    tools[(int)HWDiagName.EXPRESS_CARD_SLOT].isVisible = false;
                }
                else
                {
                    tools[(int)HWDiagName.EXPRESS_CARD_SLOT].isVisible = true;
                    GetstringforDiag("08.10_Label_12a", "08.10_Description_12b", "PCMCIA", "pccard.png");
                }
            }        

            // Kept for LaunchCPUFD, which derives the fan tool's working folder and launch path
            // from it.
            _strCPUFanDiagInstallPath = GetRegValue(REGISTRY_KEY_CPUFANDIAGNOSTICS, "InstallPath");            

            if (!string.IsNullOrEmpty(_strCPUFanDiagInstallPath))
            {
                if (File.Exists(_strCPUFanDiagInstallPath) && _isCheckAdvanceSetting)
                {
                    tools[(int)HWDiagName.CPU_FAN_DIAGNOSTICS].isVisible = true;
                    GetstringforAdvancedDiag("08.10_Label_16a", "08.10_Description_16b", "CPUFD", "cpufan.png");
                }
            }            

            tools[(int)HWDiagName.ESUPPORT_SEARCH].isVisible = VCCommonFunc.IsFeatureAvailable("ESupportSearch");

            // ODD is shown only with the advanced setting, whatever SetHWTest decided.
            if (!_isCheckAdvanceSetting)
            {
                tools[(int)HWDiagName.ODD].isVisible = false;                
            }

            // The media-info entry depends only on its checker executable being in the tool
            // folder.
            if (File.Exists(VHDpath + MEDIACHECKFILENAME))
            {
                tools[(int)HWDiagName.MEDIAINFO].isVisible = true;
                GetstringforDiag("08.10_Label_14a", "08.10_Description_14b", "MEDIAINFO", "MEDIAINFO.png");
            }
            // For BTO machines, not need to deal with battery care issue
            // For machines don't support battery care, not need to deal with battery care issue
            try
            {
                // The calibration entry needs the advanced setting, the tool in the application
                // folder and battery-care support; a throw from any of these checks leaves it
                // hidden.
                string BatteryCalibratePath = AppDomain.CurrentDomain.BaseDirectory.ToString() + @"BatteryCalibrationTool.exe";
                if (_isCheckAdvanceSetting
                    && File.Exists(BatteryCalibratePath)
                    && BravafenUtilsWrapper.Instance.IsSupportBatteryCare())
                {
                    tools[(int)HWDiagName.CALIBRATIONTOOL].isVisible = true;
                    GetstringforAdvancedDiag("08.10_Label_21a", "08.10_Description_21b", "CalibrationTool", "CalibrationTool.png");
                }
            }
            catch
            {
            }
            return tools;

        }

        /// <summary>
        /// Returns true only when the log's OverallResult is "Pass", except BATTERY, MEMORY and
        /// MEDIAINFO, which return true once launched, and CPU fan, which returns LaunchCPUFD's
        /// result. overallresult is reset first, so text from a previous run cannot leak into this
        /// one.
        /// </summary>
        private bool ExecuteHWDiagTool(HWDiagName tool)
        {
            // Default only; every case that reaches LaunchProgram sets its own switch.
            string strCommandLine = "/cpu";
            bool bresult = false;
            bool exists = false;
            overallresult = null;
            switch (tool)
            {
                case HWDiagName.BATTERY:
                    IHighPrivilegeCommonFunc highCommonFunc = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                    // Opens the battery module through the high-privilege service and reports
                    // success without reading any log.
                    highCommonFunc.BatteryModule("Show");
                    return true;
                case HWDiagName.CPU:
                    strCommandLine = "/cpu";
                    break;
                case HWDiagName.HDD:
                    strCommandLine = "/hdd";
                    break;
                case HWDiagName.VIDEO:
                    strCommandLine = "/video";
                    break;
                case HWDiagName.CDROM:
                    strCommandLine = "/cdrom";
                    break;
                case HWDiagName.DVDROM:
                    strCommandLine = "/dvdrom";
                    break;
                case HWDiagName.MEMORY_STICK:
                    strCommandLine = "/memorystick";
                    break;
                case HWDiagName.USB_DIAGNOSTIC:
                    strCommandLine = "/usb";
                    break;
                case HWDiagName.EXPRESS_CARD_SLOT:
                    strCommandLine = "/pcmcia";
                    break;
                case HWDiagName.LAN:
                    strCommandLine = "/lan";
                    break;
                case HWDiagName.MEMORY:
                    // The local workPath hides the field; the system memory diagnostic is started
                    // through the same decrypted batch helper and no log is read.
                    String launchPath = @"c:\windows\System32\MdSched.exe";
                    String workPath = @"c:\windows\System32";

                    String VistaAppPath = launchPath;
                    FileSecurityManager fileSecurity = new FileSecurityManager();
                    string decrfile = fileSecurity.GetDecryptFilePath(VCPathManager.LaunchProcessBatPath);
                    _highCommonFunc.CreateProcessInConsoleSession(decrfile, VistaAppPath, workPath, true);
                    fileSecurity.DeleteDecryptFile(decrfile);
                    return true;
                case HWDiagName.BDDVD_DRIVE:
                    strCommandLine = "/bdrom";
                    break;
                case HWDiagName.CPU_FAN_DIAGNOSTICS:
                    return LaunchCPUFD();
                case HWDiagName.ODD:
                    strCommandLine = "/odd";
                    break;
                case HWDiagName.MEDIAINFO:
                    // Launched with lower privilege and empty arguments, then reported done
                    // without a log.
                    _highCommonFunc.LaunchProgramWithLowerPrivilege(VHDpath + MEDIACHECKFILENAME, "", "", true);
                    return true;
                case HWDiagName.SD_CARD_SLOT:
                    strCommandLine = "/sd";
                    break;
                default:
                    // Members without a case, such as HDD_ADVANCE, ESUPPORT_SEARCH or
                    // CALIBRATIONTOOL, return false with overallresult null, which the caller
                    // turns into "Not available" and then Fail.
                    return false;
            }
            LaunchProgram(strCommandLine);

            XMLWrapper xml = new XMLWrapper();
            // The data-folder log is preferred; when it exists, vhdlog is repointed to it and
            // stays that way for later runs.
            string fileLog = _strPragramDataPath + LOGFILENAMENEW;
            
            if (File.Exists(fileLog))
            {
                vhdlog = fileLog;
                exists = true;
            }
            else
            {
                if (File.Exists(vhdlog))
                {
                    exists = true;
                }
            }
            
            // Short-circuits: nothing is loaded when no file exists, and the attribute is read
            // only after LastChild2 succeeds. Example: "Fail" or "Stopped" give false and keep
            // that text; an unreadable log gives "N/A".
            if (exists && xml.LoadXmlFile(vhdlog) && xml.LastChild2())
            {
                overallresult = xml.GetAttrValue(OVERALLRESULT);
                if (overallresult == "Pass")
                    bresult = true;
                else
                    bresult = false;
            }
            else
            {
                bresult = false;
                overallresult = "N/A";
            }

            return bresult;
        }

        /// <summary>
        /// Reads the log the same way as the enum overload but launches the item's own path; an
        /// exception leaves false and whatever overallresult held at that point, null if the log
        /// was not reached.
        /// </summary>
        private bool ExecuteHWDiagTool(Diagnostics tool)
        {
            bool bresult = false;
            bool exists = false;
            overallresult = null;

            try
            {
                // The click is recorded before the launch, so it is logged even when launching
                // fails.
                MetricsController.LogItem("Diagnostic", tool.Name, "Click", (string)null);
                LaunchProgram(tool);

                XMLWrapper xml = new XMLWrapper();
                string fileLog = _strPragramDataPath + LOGFILENAMENEW;

                if (File.Exists(fileLog))
                {
                    vhdlog = fileLog;
                    exists = true;
                }
                else
                {
                    if (File.Exists(vhdlog))
                    {
                        exists = true;
                    }
                }

                if (exists && xml.LoadXmlFile(vhdlog) && xml.LastChild2())
                {
                    overallresult = xml.GetAttrValue(OVERALLRESULT);
                    if (overallresult == "Pass")
                        bresult = true;
                    else
                        bresult = false;
                }
                else
                {
                    bresult = false;
                    overallresult = "N/A";
                }
            }
            catch
            {

            }


            return bresult;
        }

        /// <summary>
        /// Needs _strCPUFanDiagInstallPath from GetAllHWDiagTools. Returns true whenever the fan
        /// tool's log exists, whether it passed or not; the verdict itself goes into overallresult.
        /// </summary>
        private bool LaunchCPUFD()
        {
            //CPU FAN Diagnostics should be executed by "Current Login User" 
            //So we employ low-privilege way to launch CPU FAN Diagnostics.
            bool bresult = false;
            String workfilePath = Directory.GetParent(_strCPUFanDiagInstallPath).ToString();
            String commandString = "\"" + _strCPUFanDiagInstallPath + "\"";

            // The external flag is set only around the lower-privilege launch of the fan tool and
            // cleared once it returns or throws.
            ExternalStatus.SetExternalFlag(true);

            try
            {
                _highCommonFunc.LaunchProgramWithLowerPrivilege(_strCPUFanDiagInstallPath, "", "", true);
            }
            finally
            {
                ExternalStatus.SetExternalFlag(false);
            }

            // Looks up the data folder again rather than reusing _strPragramDataPath, with the
            // same literal fallback.
            string pragramDataPath = string.Empty;
            try
            {
                KnownPathManager _knownPathService = AppCore.ApplicationService.GetInstanceOf<KnownPathManager>();
                pragramDataPath = _knownPathService.GetKnownPath(KnownPathManager.PathEnum.CommonAppData);
            }
            catch
            {
                pragramDataPath = "C:\\ProgramData";
            }

            string logfilePath = pragramDataPath + _strCPUFanDiagResultxmlPartPath;
            if (File.Exists(logfilePath))
            {
                XMLWrapper xml = new XMLWrapper();
                xml.LoadXmlFile(logfilePath);
                // The fan log's verdict is read from its first child, unlike the diagnostic log,
                // which is read from its last child.
                overallresult = xml.FirstChild().GetAttrValue(OVERALLRESULT);
                bresult = true;
            }

            return bresult;
        }

        /// <summary>
        /// Returns 0 when no checker path is set, 1 when the checker file is missing, and otherwise
        /// the checker's exit code; SetHWTest treats only 1 as supported.
        /// </summary>
        private int SupportODD()
        {
            int iChkResult = 0;
            if (!string.IsNullOrEmpty(_oddFilePath))
            {
                if (File.Exists(_oddFilePath))
                {
                    // No need to low privilege. It cannot detect a usb-wise drive
                    ProcessStartInfo processInfo = new ProcessStartInfo(_oddFilePath);
                    processInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    // Started directly with a hidden window, not through the console-session
                    // helper.
                    Process myProcess = Process.Start(processInfo);

                    // Blocks the calling thread until the checker exits, so building the tool list
                    // waits for it.
                    while (!myProcess.HasExited)
                    {
                        myProcess.WaitForExit();
                    }

                    iChkResult = myProcess.ExitCode;
                }
                else
                {
                    //Cannot find file, we think it's a normal ODD because it is managed by Storage.	
                    iChkResult = 1;
                }
            }

            return iChkResult;
        }

        #region IDiagTool Members

        /// <summary>
        /// Falls back to the key in brackets when no resource is found; example: a missing
        /// "08.10_Label_1a" shows as "[08.10_Label_1a]".
        /// </summary>
        private string GetResource(string key)
        {
            if (_localizationService == null)
            {
                _localizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
            }
            object obj = _localizationService.GetLocalizedResource("AdvancedTools", key) ?? string.Format("[{0}]", key);
            return obj.ToString();
        }

        /// <summary>
        /// Builds a localized item and adds it to the normal list; the tag (for example "CPU") and
        /// the image name go into the Diagnostics constructor.
        /// </summary>
        void GetstringforDiag(string titleId, string descriptionId, string parameters, string imageName)
        {
            String testName = GetResource(titleId);
            String testDescription = GetResource(descriptionId);
            Diagnostics diagnostics = new Diagnostics(testName, testDescription, imageName, "", parameters, "", 0, false);

            _diagnosticsNormalItems.Add(diagnostics);
        }

        /// <summary>
        /// Same construction as GetstringforDiag, but the item goes to the advanced list.
        /// </summary>
        void GetstringforAdvancedDiag(string titleId, string descriptionId, string parameters, string imageName)
        {
            String testName = GetResource(titleId);
            String testDescription = GetResource(descriptionId);
            Diagnostics diagnostics = new Diagnostics(testName, testDescription, imageName, "", parameters, "", 0, false);

            _diagnosticsAdvancedItems.Add(diagnostics);
        }

        /// <summary>
        /// Parsed items are sorted, then each is inserted at index 0, which reverses the sorted
        /// order and places them before the built-in items. Example: sorted A, B, C over built-ins
        /// X, Y gives C, B, A, X, Y. An exception keeps whatever was inserted so far.
        /// </summary>
        private void AddNewDiagItems()
        {
            try
            {
                if (null == _localizationSupport)
                {
                	_localizationSupport = AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>();
                }
                
                AdvancedToolsBL.HardwareDiagnostic.ParseDiagnosticsXml parseTool = new AdvancedToolsBL.HardwareDiagnostic.ParseDiagnosticsXml(_localizationSupport);

                List<Diagnostics> listNormalItems = new List<Diagnostics>();
                List<Diagnostics> listAdvancedItems = new List<Diagnostics>();
                listNormalItems = parseTool.NormalList;
                listAdvancedItems = parseTool.AdvancedList;

                IComparer<Diagnostics> sortCmp = new CompareDiagItem<Diagnostics>();

                if (listNormalItems != null && listNormalItems.Count > 0)
                {
                    listNormalItems.Sort(sortCmp);

                    foreach (var item in listNormalItems)
                    {
                        Diagnostics temp = item;
                        _diagnosticsNormalItems.Insert(0, temp);
                    }
                }

                // Parsed advanced items are added only when the advanced setting cached by
                // GetAllHWDiagTools is on.
                if (_isCheckAdvanceSetting)
                {
                    if (listAdvancedItems != null && listAdvancedItems.Count > 0)
                    {
                        listAdvancedItems.Sort(sortCmp);

                        foreach (var item in listAdvancedItems)
                        {
                            Diagnostics temp = item;
                            _diagnosticsAdvancedItems.Insert(0, temp);
                        }
                    }
                }
            }
            catch
            {
            }

        }
        #endregion

        #region Dalvetia
        /// <summary>
        /// Takes the drive of the current directory; example: "D:\work" becomes "D:\". Fewer than
        /// 1,048,576 free bytes gives false.
        /// </summary>
        public bool IsEnoughSpace()
        {
            bool bFlag = true;
            ulong free = 0, dummy1 = 0, dummy2 = 0;
            // 1 * 1024 * 1024 = 1,048,576 bytes, that is 1 MiB.
            ulong CurrentDriveFreeSpaceLimit = 1 * 1024 * 1024;

            string CurrentPath = System.Environment.CurrentDirectory.Split(':')[0] + @":\";

            GetDiskFreeSpaceEx(CurrentPath, out free, out dummy1, out dummy2);

            if (free < CurrentDriveFreeSpaceLimit)
            {
                bFlag = false;
            }

            return bFlag;
        }

        public void StartDalvetiaHDDDiag(bool isShortTest)
        {
            // A new proxy is made on each call; after StartDalvetiaHDDDiag returns, the channel is
            // aborted rather than kept open.
            DalvetiaProxy proxy = new DalvetiaProxy();
            // The Dalvetia test runs through the admin WCF service. If the service cannot be opened
            // or reached, subscribers are told NotSupport with an empty report number.
            if (VCCommonFunc.Instance.OpenVCAdminServic() && DalvetiaProxy.WaitForWcf(ref proxy))
            {
                proxy.StartDalvetiaHDDDiag(isShortTest);
                proxy.Abort();
            }
            else
            {
                PublishDalvetiaFinishEvent(FinishStatus.NotSupport, "");
            }
        }
        
        public void AbortDalvetiaDiagnostic()
        {
            return;
        }

        public bool ExportDalvetiaReportToHTML(int dalvetiaReport, string fileName)
        {
            return false;
        }
	#endregion
        /// <summary>
        /// Invoke runs the handlers on the UI thread and blocks the caller until they finish; with
        /// no subscribers, nothing is dispatched.
        /// </summary>
        public void PublishDalvetiaFinishEvent(FinishStatus status, string reportFileNum)
        {
            if (null != this.DalvetiaFinishEvent)
            {
                Action action = () =>
                {
                    try
                    {
                        // Exceptions from the UI handler are swallowed, so a failing subscriber
                        // does not break the Dalvetia finish path.
                        this.DalvetiaFinishEvent(status, reportFileNum);
                    }
                    catch
                    {
                        //Note: normally ,because of dalvetia test hanging  or  error in dalvetia test ,can't come here .
                        //Add try,catch  because occurs once in past,can't determine result
                        
                    }
                };
                
                AppCore.UIDispatcher.Invoke(action, DispatcherPriority.DataBind);
            }
        }
        #endregion
    }
}
