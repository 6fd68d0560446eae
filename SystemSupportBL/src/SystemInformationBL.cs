/*
 * Gathers hardware, firmware and OS details through a privileged helper agent and returns them as
 * a full record or a reduced panel record. It also writes them to an XML file, lists file versions
 * found under the program files folder, and registers or removes scheduled tasks. The agent comes
 * from a MEF import or, when that is null, from the application service the first time a Get
 * method runs; the task and registry helpers never look it up themselves. Empty values become
 * "n/a" and most failures are swallowed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.ComponentModel.Composition;
using WelbeLio;
using MiteVel.Utilities.VCUtilities;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Diagnostics;
using MiteVel.Utilities.VCUtilities.FileSecurity;
using MiteVel.Utilities.KeyUtilities;
using WelbeLio.APIs;
using WelbeLio.Logger;
using WelbeLio.HighPrivilegeCommonFunc;
using WelbeLio.App;

namespace SystemSupportBL
{
    /// <summary>
    /// Exported as itself and as ISystemInfomation with a shared policy, so importers get one
    /// instance whose fields, such as the agent and the path list, persist between calls.
    /// </summary>
    [Export]
    [Export(typeof(ISystemInfomation))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SystemInformationBL : ISystemInfomation
    {

        /// <summary>
        /// AllowDefault lets composition succeed without an exporter and leaves this null; the Get
        /// methods then fall back to the application service. An instance made with new gets no
        /// import at all.
        /// </summary>
        [Import(AllowRecomposition = true, AllowDefault = true)]
        private IHighPrivilegeCommonFunc _commonFuncAgent = null;
        [Import(AllowRecomposition=true, AllowDefault=true)]
        private ILogger _logger = null;

        /// <summary>
        /// Captured once at construction. It is the root for the assembly scan and the only folder
        /// where .exe files are listed.
        /// </summary>
        private string _strPathVC = VCPathManager.VCProgramFilesPath;
        private SystemInformationXML _systemInformationXML = new SystemInformationXML();
        /// <summary>
        /// Filled by GetAllPathList and read by WriteAssemblyVersions, and never cleared here, so a
        /// repeat scan on one instance appends the same paths again.
        /// </summary>
        private List<string> _listResultPath = new List<string>();

        const string DEFAULT_VLAUE = "n/a";

        /// <summary>
        /// Get system information to display on System Support menu
        /// </summary>
        /// <returns></returns>
        public SystemInfomation GetSystemInformation()
        {
            // All values start empty and the ref calls below fill them. The version lookup just
            // below sits outside the try, so an exception from it reaches the caller.
            string cpu = string.Empty;
            string cpuClock = string.Empty;
            string serviceTag = string.Empty;
            string biosVersion = string.Empty;
            string sysMemory = string.Empty;
            string osVersion = string.Empty;
            string meVersion = string.Empty;
            string systemTypes = string.Empty;
            string cacheMemory = string.Empty;
            string manufacturer = string.Empty;
            string modelName = string.Empty;
            string serialNumber = string.Empty;

            // Get version of VAIO Care
            string versionVC = VCCommonFunc.Instance.GetVersion();
            // Stays empty unless the file version lookup at the end of the try succeeds; it is not
            // replaced with n/a.
            string copyright = String.Empty;
            try
            {
                //Lazy create
                if (_commonFuncAgent == null)
                {
                    // The instance found here is kept in the field, so later calls, including
                    // CreateTaskScheduler, reuse it.
                    _commonFuncAgent = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                }
                // Without an agent the values stay empty and most become n/a below. If a call
                // throws, the later calls and all n/a checks are skipped, and the record keeps
                // empty strings.
                if (_commonFuncAgent != null)
                {
                    // Get CPU
                    _commonFuncAgent.GetProcessorInfo(ref cpu, ref cpuClock);

                    // Get SystemMemory
                    _commonFuncAgent.GetSystemMemory(ref sysMemory);

                    //Get CacheMemory
                    _commonFuncAgent.GetCachMemory(ref cacheMemory);

                    // Get System Manufacturer and model name
                    _commonFuncAgent.GetComputerSystemInfo(ref manufacturer, ref modelName);

                    // Get Service Tag
                    _commonFuncAgent.GetServiceTag(ref serviceTag);

                    // Get OSVersion, System Type
                    _commonFuncAgent.GetOperatingSystemInfo(ref osVersion, ref systemTypes);

                    // Get MEVersion
                    _commonFuncAgent.GetMeVerInfo(ref meVersion);

                    //Get Serial Number and BiosVersion
                    _commonFuncAgent.GetBIOSInfo(ref serialNumber, ref biosVersion);
                }

                // check variable is null or empty to display “n/a”.
                if (string.IsNullOrEmpty(serialNumber))
                {
                    // Only these nine fields get the n/a fallback; cpu, cpuClock and serviceTag
                    // reach the result exactly as the agent set them, empty included.
                    serialNumber = DEFAULT_VLAUE;
                }
                if (string.IsNullOrEmpty(biosVersion))
                {
                    biosVersion = DEFAULT_VLAUE;
                }
                if (string.IsNullOrEmpty(manufacturer))
                {
                    manufacturer = DEFAULT_VLAUE;
                }
                if (string.IsNullOrEmpty(modelName))
                {
                    modelName = DEFAULT_VLAUE;
                }
                if (string.IsNullOrEmpty(cacheMemory))
                {
                    cacheMemory = DEFAULT_VLAUE;
                }
                if (string.IsNullOrEmpty(sysMemory))
                {
                    sysMemory = DEFAULT_VLAUE;
                }
                if (string.IsNullOrEmpty(osVersion))
                {
                    osVersion = DEFAULT_VLAUE;
                }
                if (string.IsNullOrEmpty(systemTypes))
                {
                    systemTypes = DEFAULT_VLAUE;
                }
                if (string.IsNullOrEmpty(meVersion))
                {
                    meVersion = DEFAULT_VLAUE;
                }

                string strChkSysPath = VCPathManager.VCProgramFilesPath + "NorlaLia.exe";
                FileVersionInfo FVIChkSysPath = FileVersionInfo.GetVersionInfo(strChkSysPath);
                copyright = FVIChkSysPath.LegalCopyright;
            }
            catch
            { }
            return new SystemInfomation()
            {
                CPU = cpu,
                CPUClockFrequency = cpuClock,
                SystemMemory = sysMemory,
                CacheMemory = cacheMemory,
                Manufacturer = manufacturer,
                ModelName = modelName,
                ServiceTagNumber = serviceTag,
                SerialNumber = serialNumber,
                BIOSVersion = biosVersion,
                OSVersion = osVersion,
                MEVersion = meVersion,
                SystemType = systemTypes,
                VersionVC = versionVC,
                Copyright = copyright,
            };
        }

        /// <summary>
        /// Get system information to display on panel
        /// </summary>
        /// <returns></returns>
        public SystemInfomation GetSystemInformationForPanel()
        {
            // Get version of VAIO Care
            string versionVC = DEFAULT_VLAUE;
            // Every field starts as n/a, so one the agent never reaches keeps n/a even if the try
            // is cut short. The checks below restore n/a where a call wrote back null or empty.
            string serviceTag = DEFAULT_VLAUE;
            string manufacturer = DEFAULT_VLAUE;
            string modelName = DEFAULT_VLAUE;
            string biosVersion = DEFAULT_VLAUE;
            string serialNumber = DEFAULT_VLAUE;

            try
            {
                versionVC = VCCommonFunc.Instance.GetVersion();

                //Lazy create
                if (_commonFuncAgent == null)
                {
                    _commonFuncAgent = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                }
                // Only the identity and firmware calls are made; CPU, memory, OS, ME and system
                // type are always reported as n/a on this path.
                if (_commonFuncAgent != null)
                {
                    // Get System Manufacturer and model name
                    _commonFuncAgent.GetComputerSystemInfo(ref manufacturer, ref modelName);

                    // Get Service Tag
                    _commonFuncAgent.GetServiceTag(ref serviceTag);

                    //Get Serial Number and BiosVersion
                    _commonFuncAgent.GetBIOSInfo(ref serialNumber, ref biosVersion);
                }

                // check variable is null or empty to display “n/a”.
                if (string.IsNullOrEmpty(versionVC))
                {
                    versionVC = DEFAULT_VLAUE;
                }
                if (string.IsNullOrEmpty(manufacturer))
                {
                    manufacturer = DEFAULT_VLAUE;
                }

                if (string.IsNullOrEmpty(modelName))
                {
                    modelName = DEFAULT_VLAUE;
                }

                if (string.IsNullOrEmpty(serviceTag))
                {
                    serviceTag = DEFAULT_VLAUE;
                }

                if (string.IsNullOrEmpty(serialNumber))
                {
                    serialNumber = DEFAULT_VLAUE;
                }

                if (string.IsNullOrEmpty(biosVersion))
                {
                    biosVersion = DEFAULT_VLAUE;
                }
            }
            catch (Exception ex)
            {
                if (_logger != null)
                {
                    _logger.Log("Get system information to panel has exception " + ex.Message, Category.Warn, Priority.Low);
                }
            }
            return new SystemInfomation()
                   {
                       CPU = DEFAULT_VLAUE,
                       CPUClockFrequency = DEFAULT_VLAUE,
                       SystemMemory = DEFAULT_VLAUE,
                       CacheMemory = DEFAULT_VLAUE,
                       Manufacturer = manufacturer,
                       ModelName = modelName,
                       ServiceTagNumber = serviceTag,
                       SerialNumber = serialNumber,
                       BIOSVersion = biosVersion,
                       OSVersion = DEFAULT_VLAUE,
                       MEVersion = DEFAULT_VLAUE,
                       SystemType = DEFAULT_VLAUE,
                       VersionVC = versionVC,
                       Copyright = DEFAULT_VLAUE,
                   };
        }

        /// <summary>
        /// Save text file of assembly versions with parameter -versionsave
        /// </summary>
        public bool SaveAssemblyVersions()
        {
            // The listing goes to a fixed file name in the program data folder and is overwritten
            // on each run.
            string MiteVelVersionInfo = VCPathManager.VCProgramDataPath + "MiteVelVersionInfo.txt";
            bool isSuccess = false;
            try
            {
                // Get information for all file Dll child of VC directory
                if (Directory.Exists(_strPathVC))
                {
                    // Collects matching paths into _listResultPath. If the folder is missing, the
                    // list written is whatever this instance gathered before, so a fresh instance
                    // writes an empty file and returns true.
                    GetAllPathList(_strPathVC);
                }
                isSuccess = WriteAssemblyVersions(MiteVelVersionInfo);
            }
            catch
            {
                isSuccess = false;
            }
            return isSuccess;
        }

        #region Support Get system informatin from boot time

        /// <summary>
        /// Save file xml system information with parameter - checksysteminfo
        /// </summary>
        public void SaveSystemInformationFile()
        {
            // Uses the full record, so the agent is looked up here if needed before a caller's
            // CreateTaskScheduler relies on it. The XML writer's success flag is discarded.
            SystemInfomation systemInformation = GetSystemInformation();
            _systemInformationXML.SaveSystemInformationFile(systemInformation);
        }

        /// <summary>
        /// Create Task scheduler
        /// </summary>
        public void CreateTaskScheduler()
        {
            string pathCheckSystemInfo = string.Empty;

            try
            {
                pathCheckSystemInfo = Path.Combine(new string[] { VCPathManager.VCProgramDataPath + "CheckSystemInfo.xml" });
                if (File.Exists(pathCheckSystemInfo))
                {
                    // decryt file
                    FileSecurityManager fileSecurityManager = new FileSecurityManager();
                    // A decrypted copy of the task definition is made for schtasks to read and is
                    // removed right after the command runs.
                    string pathDecFile = fileSecurityManager.GetDecryptFilePath(pathCheckSystemInfo);

                    StringBuilder sb = new StringBuilder(@"/Create /TN ""Sony Corporation\VAIO Care\CheckSystemInfo"" /xml ");
                    string createTaskCommand = sb.Append(@"""").Append(pathDecFile).Append(@"""").ToString();
                    if (_commonFuncAgent != null)
                    {
                        _commonFuncAgent.ExecuteWinSchtasksExe(createTaskCommand);
                    }
                    // Runs even without the agent, but an exception from the schtasks call skips
                    // it and also skips the task deletion below.
                    fileSecurityManager.DeleteDecryptFile(pathDecFile);
                }

                // Xóa task GetSystemInfo
                DeleteFirstTaskscheduler();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Delete Task GetSysInfo
        /// </summary>
        public void DeleteFirstTaskscheduler()
        {
            try
            {
                // /F skips the confirmation prompt. Nothing runs when the agent is null, and an
                // exception from the call is swallowed.
                string command = @"/Delete /TN ""Sony Corporation\VAIO Care\GetSystemInfo"" /F";
                if (_commonFuncAgent != null)
                {
                    _commonFuncAgent.ExecuteWinSchtasksExe(command);
                }
            }
            catch
            {

            }
        }

        #endregion // Support Get system informatin from boot time

        #region Support any function

        /// <summary>
        /// Write enumerator Dictionary to text file with Key - FileName and
        /// Value - File version
        /// </summary>
        /// <param name="strPathVersion"></param>
        private bool WriteAssemblyVersions(string strPathVersion)
        {
            // All version lookups finish before anything is written, so an exception in the first
            // loop leaves the newly created file empty and returns false.
            bool isSuccess = false;
            try
            {
                // Keyed by file name only, so same-named files in different folders give one line,
                // holding the version of whichever path was listed first.
                Dictionary<string, string> myDictionary = new Dictionary<string, string>();

                // Create a new file     
                using (StreamWriter sw = File.CreateText(strPathVersion))
                {
                    int position;
                    string temp;
                    FileVersionInfo FVI;
                    string strAssemblyVersion;
                    foreach (string s in _listResultPath)
                    {
                        // Takes the text after the last backslash, e.g. C:\App\Sub\CoreBL.dll
                        // gives CoreBL.dll, which is written below as the name, four spaces and
                        // the version. With no backslash, -1 + 1 keeps the whole string.
                        position = s.LastIndexOf('\\');
                        temp = s.Substring(position + 1);
                        FVI = FileVersionInfo.GetVersionInfo(s);
                        // FileVersion can be null for a file without a version resource; that line
                        // then ends right after the padding.
                        strAssemblyVersion = FVI.FileVersion;
                        if (!myDictionary.ContainsKey(temp))
                        {
                            myDictionary.Add(temp, strAssemblyVersion);
                        }
                    }

                    foreach (KeyValuePair<string, string> keyValue in myDictionary)
                    {
                        sw.Write(keyValue.Key + "    ");
                        sw.WriteLine(keyValue.Value);
                    }
                    sw.Close();
                    isSuccess = true;
                }
            }
            catch
            {
                isSuccess = false;
            }
            return isSuccess;
        }

        /// <summary>
        /// Get path of all file and assign to -_listResultPath-
        /// </summary>
        /// <param name="pathSearch"></param>
        private void GetAllPathList(string pathSearch)
        {
            string exeString = ".exe";
            string blDllString = "bl.dll";
            string plDllString = "pl.dll";
            try
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(pathSearch);
                DirectoryInfo[] subDir = directoryInfo.GetDirectories();
                FileInfo[] fileInfo = directoryInfo.GetFiles();

                foreach (FileInfo fi in fileInfo)
                {
                    // Executables count only in the root: pathSearch equals _strPathVC only on the
                    // first call, because recursive calls pass subfolder full names.
                    if (fi.FullName.ToLowerInvariant().EndsWith(exeString) && (String.Compare(pathSearch, this._strPathVC) == 0))
                    {
                        _listResultPath.Add(fi.FullName.Trim());
                    }

                    // bl.dll and pl.dll files are collected at every depth and matched regardless
                    // of case, e.g. CoreBL.DLL.
                    if ((fi.FullName.ToLowerInvariant().EndsWith(blDllString)) || (fi.FullName.ToLowerInvariant().EndsWith(plDllString)))
                    {
                        _listResultPath.Add(fi.FullName.Trim());
                    }
                }

                // Gets sub Dir
                foreach (DirectoryInfo di in subDir)
                {
                    // An exception while reading one folder ends the scan of that folder and its
                    // subfolders only; the caller's loop goes on with the next sibling.
                    GetAllPathList(di.FullName);
                }
            }
            catch
            {
                //No action
            }
        }

        /// <summary>
        /// Support function that save the next checking time to registry
        /// </summary>
        /// <param name="currentTime"></param>
        private void SaveNextTrigerTime(DateTime currentTime)
        {
            try
            {
                // The year is unpadded and later fields are padded to two digits, so month 3, day
                // 7 at 9:05:04 gives /03/07 09:05:04 after the year.
                string dateFormat = "{0}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}";
                string nextTrigingTime = string.Format(dateFormat, currentTime.Year, currentTime.Month, currentTime.Day, currentTime.Hour, currentTime.Minute, currentTime.Second);
                if (_commonFuncAgent != null)
                {
                    // The time passed in is stored as is under REG_KEY_LASTVAUCHECK; nothing is
                    // written when the agent is null.
                    _commonFuncAgent.SetRegistryValue(Constants.REG_KEY_LASTVAUCHECK, nextTrigingTime);
                }
            }
            catch
            {

            }
        }

        #endregion // Support any function
    }
}
