/*
 * Collects hardware, operating-system and network details from WMI and a few Win32 calls, returns
 * them as strings through ref parameters, and can restart or shut down Windows. Most static
 * getters pass a WQL query to OpenTable, which stores the result in the shared static _moc, and
 * then loop over _moc, so the last returned row wins. Because each getter reads _moc right after
 * its own OpenTable call, a query made in between from another thread would replace the rows being
 * read. Sizes in kilobytes go through convertKByteToString, which scales them and adds localized
 * unit suffixes. Only the model name is cached, on the singleton instance under its own lock, and
 * most failures are caught so that outputs are left as they were or set to empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Security.Principal;

using System.Runtime.InteropServices;
using Microsoft.Win32;



using WelbeLio.Localization;
using static WelbeLio.App.AppCore;


namespace MiteVel.Utilities.KeyUtilities
{
    /// <summary>
    /// Only GetModelName, GetProcessorManufacturer and GetMachineID need the singleton from
    /// Instance; every other public member is static and can be called without it.
    /// </summary>
    public class SystemInformationWrapper
    {


        #region Singleton
        /// <summary>
        /// Created on first access to Instance and kept for the life of the process.
        /// </summary>
        private static SystemInformationWrapper _sysInfoWrapper = null;
        private static object _object = new object();
        private static object _objectOS = new object();
        /// <summary>
        /// Guards _modelName, so concurrent GetModelName calls cannot both run the WMI query and
        /// write the cache at the same time.
        /// </summary>
        private static object _objectModule = new object();

        public static SystemInformationWrapper Instance
        {
            get
            {               
                if (_sysInfoWrapper == null)
                {
                    // The second null check inside the lock stops two threads that both passed the
                    // outer check from each creating an instance.
                    lock (_object)
                    {
                        if (_sysInfoWrapper == null)
                        {
                            _sysInfoWrapper = new SystemInformationWrapper();
                        }                       
                    }
                }
                return _sysInfoWrapper;
            }
        }      
        #endregion

        #region Model Member Variables
        /// <summary>
        /// An empty string means "not read yet", so a model that reads back as empty is queried
        /// again on every call.
        /// </summary>
        private string _modelName = string.Empty;

        /// <summary>
        /// The native call writes its result in kilobytes into the variable passed by reference.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern bool GetPhysicallyInstalledSystemMemory(ref UInt64 hModule);

        /// <summary>
        /// Reads dwOSVersionInfoSize to learn the structure size, so that field must be set before
        /// the call.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern bool GetVersionEx(ref OSVersionInfo osvi);

        [DllImport("User32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Winapi)]
        static extern int GetSystemMetrics(int index);

        /// <summary>
        /// Only the returned bool is used by this class; the flags written to Description are
        /// discarded.
        /// </summary>
        [DllImport("wininet.dll")]
        static extern bool InternetGetConnectedState(out int Description, int ReservedValue);

        /// <summary>
        /// Succeeds only when the calling token has the shutdown privilege enabled, which DoExitWin
        /// arranges first.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        static extern bool ExitWindowsEx(ExitWindows uFlags, uint dwReason);

        [DllImport("kernel32.dll", ExactSpelling = true)]
        internal static extern IntPtr GetCurrentProcess();

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool LookupPrivilegeValue(string host, string name, ref long pluid);

        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool AdjustTokenPrivileges(IntPtr htok, bool disall, ref TokPriv1Luid newst, int len, IntPtr prev, IntPtr relen);

        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool OpenProcessToken(IntPtr h, int acc, ref IntPtr phtok);


        /// <summary>
        /// Values are bit flags and may be combined, such as Reboot | Force; LogOff is 0 and so
        /// sets no bit.
        /// </summary>
        [Flags]
        public enum ExitWindows : uint
        {
            LogOff = 0x00,
            ShutDown = 0x01,
            Reboot = 0x02,
            Force = 0x04,
            PowerOff = 0x08,
            ForceIfHung = 0x10
        }

        /// <summary>
        /// Field order and the 128-character inline string must match the native version structure,
        /// since GetVersionEx fills it in place.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct OSVersionInfo            //only use for GetVersionEx
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
        }

        /// <summary>
        /// A token-privileges block holding exactly one privilege: Count is the number of entries,
        /// Luid identifies the privilege and Attr holds its enable flags; Pack = 1 keeps the fields
        /// adjacent with no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TokPriv1Luid
        {
            public int Count;
            public long Luid;
            public int Attr;
        }

        #endregion

        #region Constructor and Init Method
        /// <summary>
        /// Constructor
        /// </summary>
        private SystemInformationWrapper()
        {
        }
        #endregion



        /// <summary>
        /// get Model name
        /// </summary>
        /// <param name="strModelName"></param>
        /// <returns></returns>
        public bool GetModelName(ref string strModelName)
        {
            // Stays true when the cached value is reused; becomes false only if reading the WMI
            // rows throws.
            bool bReturn = true;

            lock (_objectModule)
            {
                // Runs the WMI query only while nothing is cached; after one non-empty read, later
                // calls return the cached model with no query.
                if (string.Empty == _modelName)
                {
                    ManagementClass mc = new ManagementClass(WIN32_COMPUTER_SYSTEM);
                    ManagementObjectCollection moc = mc.GetInstances();

                    try
                    {
                        // If several rows are returned, each overwrites _modelName, so the last
                        // one is kept.
                        foreach (ManagementObject mo in moc)
                        {
                            // A null Model property throws here, is caught below and makes the
                            // method return false, leaving the cache empty.
                            _modelName = mo[MODEL_NAME].ToString().Trim();
                        }
                    }
                    catch (Exception)
                    {
                        bReturn = false;
                    }
                }

                // Set under the lock, so the caller always sees a completed value: the cached
                // model or, after a failure, whatever _modelName held.
                strModelName = _modelName;
            }



            return bReturn;
        }

        /// <summary>
        /// get Serial Number
        /// </summary>
        /// <param name="strSerialNumber"></param>
        /// <returns></returns>
        public static bool GetSerialNumber(ref string strSerialNumber)
        {
            // Not cached; every call queries the BIOS class again.
            bool bReturn = true;
            ManagementClass mc = new ManagementClass(WIN32_BIOS);
            ManagementObjectCollection moc = mc.GetInstances();

            try
            {
                foreach (ManagementObject mo in moc)
                {
                    // With no rows, strSerialNumber is left as passed in and the method still
                    // returns true.
                    strSerialNumber = mo[SERIAL_NUMBER].ToString().Trim();
                }
            }
            catch (Exception)
            {
                bReturn = false;
            }
            return bReturn;

        }//GetSerialNumber

        /// <summary>
        /// Get Service Tag (WMI provide)
        /// </summary>
        /// <param name="strServiceTag"></param>
        /// <returns></returns>
        public static bool GetServiceTag(ref string strServiceTag)
        {
            bool bReturn = true;
            ManagementClass mc = new ManagementClass(WIN32_COMPUTER_SYSTEM_PRODUCT);
            ManagementObjectCollection moc = mc.GetInstances();

            try
            {
                foreach (ManagementObject mo in moc)
                {
                    // The Version property of the system-product class is what this method returns
                    // as the service tag.
                    strServiceTag = mo[VERSION].ToString().Trim();
                }
            }
            catch (Exception)
            {
                bReturn = false;
            }

            return bReturn;
        }

        /// <summary>
        /// Get Ip or Gateway address
        /// </summary>
        /// <param name="strIP"></param>
        /// <param name="strGateway"></param>
        /// <param name="strPing"></param>
        /// <param name="strMAC"></param>
        /// <returns></returns>
        public static bool GetIPAddress(ref string strIP, ref string strGateway, ref string strPing, ref string strMAC)
        {
            bool bReturn = true;
            try
            {
                // Only adapters with IP enabled are returned, so disabled or unbound adapters
                // never touch the outputs.
                ManagementObjectSearcher search = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = 'TRUE'");

                ManagementObjectCollection MOC = search.Get();

                // When no adapter matches, the ping check is skipped too, every ref value is left
                // unchanged and the method returns true.
                if (MOC.Count > 0)
                {
                    foreach (ManagementObject queryObj in MOC)
                    {
                        // A missing address or gateway array throws at its index, ending this
                        // adapter only; outputs assigned before the throw keep this adapter's
                        // value, and later outputs keep the previous adapter's.
                        try
                        {
                            string[] ipAddress = (string[])queryObj["IPAddress"];
                            // Takes the first entry of the adapter's address list; further
                            // addresses on the same adapter are ignored.
                            strIP = ipAddress[0];

                            string[] gateWay = (string[])queryObj["DefaultIPGateway"];
                            strGateway = gateWay[0];

                            string strTempMac = (string)queryObj["MACAddress"];
                            strMAC = strTempMac;
                        }
                        catch
                        {
                            //we can continue in GetIpAddress method
                        }
                    }

                    try
                    {
                        // The ping runs through WMI rather than a socket, so any failure to query
                        // or read the status ends up in the catch below.
                        search = new ManagementObjectSearcher("Select * From Win32_PingStatus where Address = 'www.vendor.example'");

                        MOC = search.Get();
                        foreach (ManagementObject queryObj in MOC)
                        {
                            // Test whether the address is valid
                            if (queryObj.Properties["StatusCode"].Value != null && System.Convert.ToInt32(queryObj.Properties["StatusCode"].Value) == 0)
                            {
                                strPing = "testPass";
                            }

                        }
                    }
                    catch
                    {
                        strPing = "testFail";
                    }

                }
            }
            catch
            {
                bReturn = false;
            }
            return bReturn;

        }
        /// <summary>
        /// Check system internet state
        /// </summary>
        /// <returns>
        /// ture network is alive
        /// false offline
        /// </returns>
        public static bool IsInternertConnected()
        {
            int Desc = 0;
            bool bConnect = false;

            // Returns the native result directly: true while the system reports an internet
            // connection, otherwise false.
            bConnect = InternetGetConnectedState(out Desc, 0);
            return bConnect;
        }

        /// <summary>
        /// Get process info
        /// </summary>
        /// <param name="cpuInfo"></param>
        /// <param name="clockSpeed"></param>
        public static void GetProcessorInfo(ref string cpuInfo, ref string clockSpeed)
        {
            // With several processor rows, each overwrites the outputs, so the last one is kept.
            UInt64 nTmpClockSpeed = 0;

            try
            {
                if (OpenTable(WQL_QUERY_PROCESSOR))
                {
                    foreach (ManagementObject mObj in _moc)
                    {
                        cpuInfo = mObj.Properties[SIWMI_PR_NAME].Value.ToString();
                        nTmpClockSpeed = Convert.ToUInt64(mObj.Properties[SIWMI_PR_MAXCLOCKSPEED].Value);
                        // MaxClockSpeed is in megahertz, so 3600 becomes 3.6 and is printed as
                        // "3.60 GHz".
                        clockSpeed = string.Format("{0:F2} GHz", nTmpClockSpeed / 1000.0);
                    }
                }
            }
            catch
            {
                // Any failure, including a null Name that throws on ToString, clears both outputs,
                // even if an earlier row had set them.
                cpuInfo = string.Empty;
                clockSpeed = string.Empty;
            }
        }

        /// <summary>
        /// Get system memory
        /// </summary>
        /// <param name="strInstalledMemory"></param>
        public static void GetSystemMemory(ref string strInstalledMemory)
        {
            double DimmSize = 0;
            UInt64 TotalRAM = 0;
            UInt64 MemoryInBytes = 0;

            try
            {
                if (OpenTable(WQL_QUERY_COMPUTERSYSTEM))
                {
                    foreach (ManagementObject mObj in _moc)
                    {
                        // Sums TotalPhysicalMemory, in bytes, over every returned row.
                        MemoryInBytes += Convert.ToUInt64(mObj.Properties[SIWMI_CS_TOTALPHYSICALMEMORY].Value);
                    }
                }
                // Rounds the total up to a multiple of 4 MB. Example: 8,499,000,000 bytes gives
                // 8,299,804 KB, 8,105.28 MB and a ceiling of 2,027 blocks of 4 MB. TotalRAM is
                // then 2,027 * 1024 * 4 = 8,302,592 KB. The result is written to
                // strInstalledMemory only when the native call below fails.
                DimmSize = Math.Ceiling((Convert.ToDouble(MemoryInBytes / (UInt64)1024) / 1024.0) / 4);

                //get total memory
                TotalRAM = Convert.ToUInt64(DimmSize) * 1024 * 4;
                string temp = convertKByteToString(TotalRAM);
            }
            catch
            {
                // This empty value does not last, because the second block below always runs and
                // overwrites strInstalledMemory.
                strInstalledMemory = string.Empty;
            }

            try
            {
                // This call overwrites MemoryInBytes with a size in kilobytes. The string below
                // therefore comes from this call and not from the WMI sum. If the call fails, the
                // rounded WMI total in kilobytes is used instead.
                if (!GetPhysicallyInstalledSystemMemory(ref MemoryInBytes))
                {
                    MemoryInBytes = TotalRAM;
                }
                strInstalledMemory = convertKByteToString(MemoryInBytes);
            }
            catch
            {
                strInstalledMemory = string.Empty;
            }
        }

        /// <summary>
        /// Get cache memory
        /// </summary>
        /// <param name="strCacheMemory"></param>
        public static void GetCachMemory(ref string strCacheMemory)
        {
            // Rows with Level 4 are summed into the value named L1 and rows with Level 5 into the
            // value named L2; each MaxCacheSize is treated as kilobytes.
            UInt64 nCachMemoryL1 = 0;
            UInt64 nCachMemoryL2 = 0;
            string strCachMemoryL1 = string.Empty;
            string strCachMemoryL2 = string.Empty;

            try
            {
                if (OpenTable(WQL_QUERY_CACHEMEMORY + " Where level = 4"))
                {
                    foreach (ManagementObject mObj in _moc)
                    {
                        nCachMemoryL1 += Convert.ToUInt64(mObj.Properties[SIWMI_CM_MAXCACHESIZE].Value);
                    }
                }

                strCachMemoryL1 = convertKByteToString(nCachMemoryL1);
            }
            catch
            {
                strCacheMemory = string.Empty;
            }

            try
            {
                if (OpenTable(WQL_QUERY_CACHEMEMORY + " Where level = 5"))
                {
                    foreach (ManagementObject mObj in _moc)
                    {
                        nCachMemoryL2 += Convert.ToUInt64(mObj.Properties[SIWMI_CM_MAXCACHESIZE].Value);
                    }
                }

                strCachMemoryL2 = convertKByteToString(nCachMemoryL2);
            }
            catch
            { 
            }


            // A zero sum is blanked rather than shown as "0 KBytes", which also keeps the L2 part
            // from being appended below.
            if (0 == nCachMemoryL1 || string.IsNullOrEmpty(strCachMemoryL1))
            {
                strCachMemoryL1 = string.Empty;
            }

            strCacheMemory = strCachMemoryL1;

            // Appends L2 only when both parts are non-empty; for example 256 and 8192 give "256
            // KBytes/8 MBytes" with the default suffixes.
            if (!string.IsNullOrEmpty(strCachMemoryL2) && 0 != nCachMemoryL2 && !string.IsNullOrEmpty(strCacheMemory))
            {
                strCacheMemory = strCacheMemory + '/' + strCachMemoryL2;
            }
        }

        /// <summary>
        /// Get system manufacturer
        /// </summary>
        /// <param name="strManufacturer"></param>
        /// <param name="strModel"></param>
        public static void GetComputerSystemInfo(ref string strManufacturer, ref string strModel)
        {
            try
            {
                // Selects only the two properties read below, so the rows carry nothing else.
                string strQuery = "SELECT Manufacturer, Model FROM Win32_ComputerSystem";
                if (OpenTable(strQuery))
                {
                    foreach (ManagementObject mObj in _moc)
                    {
                        // A null Manufacturer or Model throws and clears both outputs in the
                        // catch, even if one was already set.
                        strManufacturer = mObj.Properties[SIWMI_CS_MANUFACTURER].Value.ToString();
                        strModel = mObj.Properties[MODEL_NAME].Value.ToString();
                    }
                }
            }
            catch
            {
                strManufacturer = string.Empty;
                strModel = string.Empty;
            }
        }

        /// <summary>
        /// Get BIOS serial number and version
        /// </summary>
        /// <param name="strSerialNumber"></param>
        /// <param name="strBIOSVer"></param>
        public static void GetBIOSInfo(ref string strSerialNumber, ref string strBIOSVer)
        {
            try
            {
                // Like GetComputerSystemInfo, a null property in any row clears both outputs.
                string strQuery = "SELECT SerialNumber, SMBIOSBIOSVersion FROM Win32_BIOS";
                if (OpenTable(strQuery))
                {
                    foreach (ManagementObject mObj in _moc)
                    {
                        strSerialNumber = mObj.Properties[SERIAL_NUMBER].Value.ToString();
                        strBIOSVer = mObj.Properties[SIWMI_BI_SMBIOSBIOSVERSION].Value.ToString();
                    }
                }
            }
            catch
            {
                strSerialNumber = string.Empty;
                strBIOSVer = string.Empty;
            }
        }

        /// <summary>
        /// Get OS
        /// </summary>
        /// <param name="strOS"></param>
        public static void GetOSCaption(ref string strOS)
        {
            try
            {
                if (OpenTable(WQL_QUERY_OPERATINGSYSTEM))
                {
                    foreach (ManagementObject mObj in _moc)
                    {
                        // A null caption is skipped rather than allowed to throw, so strOS keeps
                        // its earlier value.
                        if (mObj.Properties[SIWMI_OS].Value != null)
                        {
                            strOS = mObj.Properties[SIWMI_OS].Value.ToString();
                        }
                        
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Get Operating System Info
        /// </summary>
        /// <param name="strOS"></param>
        /// <param name="strSystemType"></param>
        public static void GetOperatingSystemInfo(ref string strOS, ref string strSystemType)
        {
            // The caption and service-pack text are collected in locals so that strOS can still be
            // built after a failed query.
            string strOSCaption = string.Empty;
            string strOSSPVer = string.Empty;
            try
            {
                if (OpenTable(WQL_QUERY_OPERATINGSYSTEM))
                {
                    foreach (ManagementObject mObj in _moc)
                    {
                        strSystemType = mObj.Properties[SIWMI_OS_ARCHITECTURE].Value.ToString();

                        if(mObj.Properties[SIWMI_OS].Value != null)
                        {
                            strOSCaption = mObj.Properties[SIWMI_OS].Value.ToString();
                        }

                        if (mObj.Properties[SIWMI_OS_CSDVERSION].Value != null)
                        {
                            strOSSPVer = mObj.Properties[SIWMI_OS_CSDVERSION].Value.ToString();
                        }
                    }
                }
            }
            catch
            {
            }

            // A caption with no service-pack text becomes "caption " from EditOSCaption, and Trim
            // drops the trailing space; if both are empty the result is "".
            strOS = EditOSCaption(strOSCaption, strOSSPVer).Trim();
        }

        /// <summary>
        /// Get Me version
        /// </summary>
        /// <param name="strOemInfo"></param>
        public static void GetMeVerInfo(ref string strOemInfo)
        {
            string[] strOemInfoArray = null;
            try
            {
                if (OpenTable(WQL_QUERY_COMPUTERSYSTEM))
                {
                    foreach (ManagementObject mObj in _moc)
                    {
                        // Keeps the OEM string array of the last row returned.
                        strOemInfoArray = (string[])mObj.Properties[SIWMI_CS_OEMINFO].Value;
                    }
                }
                // Uses the fifth entry only when the array has at least five entries; otherwise
                // strOemInfo keeps its incoming value.
                if (strOemInfoArray != null && 5 <= strOemInfoArray.Length)
                {
                    strOemInfo = strOemInfoArray[4];
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Get name and used percentage of each hard disk drive
        /// </summary>
        /// <returns></returns>
        public static string[] GetHDDInfoForOCC()
        {
            // Builds a flat array of pairs, drive name followed by percent used, for each logical
            // disk reached through disk drive and partition that reports a hard-disk media type.
            List<string> hddInfo = new List<string>();
            string strName = string.Empty;
            long lFree = 0;
            long lTotal = 0;
            long lDrivePercentage = 0;
            bool bHDD = false;

            // Targets root\cimv2 on the local machine; the query is built and run outside the try
            // below, so failures there go to the caller.
            ManagementScope MnmgtScope = new ManagementScope("\\\\.\\root\\cimv2");
            ObjectQuery ObjQuery = new ObjectQuery("SELECT * FROM Win32_Diskdrive");
            ManagementObjectSearcher moSearch = new ManagementObjectSearcher(MnmgtScope, ObjQuery);
            ManagementObjectCollection moReturn = moSearch.Get();

            try
            {
                foreach (ManagementObject mo in moReturn)
                {
                    // Follows WMI associations from each physical disk to its partitions and from
                    // each partition to its logical disks.
                    foreach (ManagementObject mo2 in mo.GetRelated("Win32_DiskPartition"))
                    {
                        foreach (ManagementObject mo3 in mo2.GetRelated("Win32_LogicalDisk"))
                        {
                            foreach (PropertyData pD in mo3.Properties)
                            {
                                if (!pD.IsArray)
                                {
                                    switch (pD.Name)
                                    {
                                        // For a logical disk, Caption holds the name that is added
                                        // to the result.
                                        case SIWMI_OS:
                                            // A null value here, or in FreeSpace or Size, throws
                                            // and the outer catch ends the whole walk, returning
                                            // the pairs gathered so far.
                                            strName = pD.Value.ToString();
                                            break;
                                        case "FreeSpace":
                                            string temp = pD.Value.ToString();
                                            lFree = long.Parse(temp);
                                            break;
                                        case "Size":
                                            lTotal = long.Parse(pD.Value.ToString());
                                            break;
                                        case "MediaType":                                            
                                            // Only a MediaType of 12 counts as a hard disk here;
                                            // any other value, or none, leaves the disk out of the
                                            // result.
                                            if (pD.Value != null && pD.Value.ToString() == "12")
                                            {
                                                bHDD = true;
                                            }                                          
                                            break;
                                    }

                                }
                            }
                            if (bHDD)
                            {
                                hddInfo.Add(strName);
                                if (lTotal != 0)
                                {
                                    // Integer percent used, truncated: Size 500,000,000,000 and
                                    // FreeSpace 125,000,000,000 give 375,000,000,000 * 100 /
                                    // 500,000,000,000 = 75; the product must fit in a long.
                                    lDrivePercentage = ((lTotal - lFree) * 100) / lTotal;
                                }
                                // With Size 0 the division is skipped and "0" is added, because
                                // the percentage was reset after the previous disk.
                                hddInfo.Add(lDrivePercentage.ToString());
                                				
                            }

                            

                            // Reset after every logical disk so that its values and the hard-disk
                            // flag cannot carry over to the next one.
                            bHDD = false;
                            strName = null;
                            lTotal = 0;
                            lDrivePercentage = 0;
                            lFree = 0;
                        }
                    }
                }

            }
            catch
            {
            }

            return hddInfo.ToArray();
        }

        public static void RestartSystem()
        {
            // The bool from DoExitWin is discarded, so callers cannot tell whether the restart was
            // accepted.
            DoExitWin(ExitWindows.Reboot);
        }

        public static void ShutdownSystem()
        {
            DoExitWin(ExitWindows.ShutDown);

        }
        /// <summary>
        /// Opens this process's token for privilege adjustment and query, enables the shutdown
        /// privilege, and only then calls ExitWindowsEx, which is refused without that privilege.
        /// </summary>
        private static bool DoExitWin(ExitWindows DoFlag)
        {
            bool flag = false;

            try
            {
                TokPriv1Luid tp;
                IntPtr hproc = GetCurrentProcess();
                IntPtr htok = IntPtr.Zero;
                // 0x0020 | 0x0008 has the same value as TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY.
                flag = OpenProcessToken(hproc, 0x0020 | 0x0008, ref htok);
                tp.Count = 1;
                tp.Luid = 0;
                // One privilege entry, with Attr 2 equal to SE_PRIVILEGE_ENABLED, so the
                // adjustment turns the privilege on.
                tp.Attr = 2;
                flag = LookupPrivilegeValue(null, SE_SHUTDOWN_NAME, ref tp.Luid);
                flag = AdjustTokenPrivileges(htok, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero);

                // flag is overwritten by each call, so the returned value reflects only
                // ExitWindowsEx.
                flag = ExitWindowsEx(DoFlag, 0x00030000);
            }
            catch
            {
            }

            return flag;

        }

        /// <summary>
        /// Get processor manufacturer
        /// </summary>
        /// <param name="strManufacturer"></param>
        /// <returns></returns>
        public bool GetProcessorManufacturer(ref string strManufacturer)
        {
            bool bReturn = true;

            ManagementClass mc = new ManagementClass(WIN32_PROCESSOR);
            ManagementObjectCollection moc = mc.GetInstances();

            try
            {
                foreach (ManagementObject mo in moc)
                {
                    // With several processor rows, the last row's manufacturer is kept; a null
                    // value throws and returns false.
                    strManufacturer = mo[SIWMI_CS_MANUFACTURER].ToString().Trim();
                }
            }
            catch (Exception)
            {
                bReturn = false;
            }
            return bReturn;
        }

        /// <summary>
        /// Get the machine id
        /// </summary>
        /// <param name="enMachineID"></param>
        /// <returns>
        /// return true if get ID
        /// return false if not
        /// </returns>
        public bool GetMachineID(ref BravafenUtilsWrapper.SonyMachineIDEnum enMachineID)
        {
            // Stays false unless the wrapper's own GetMachineID returns true; any exception from
            // it is swallowed.
            bool bReturn = false;
            BravafenUtilsWrapper bravafenUtils = BravafenUtilsWrapper.Instance;

            try
            {
                if (bravafenUtils.GetMachineID(ref enMachineID))
                {
                    bReturn = true;
                }
            }
            catch (Exception)
            {
            }

            return bReturn;
        }


        /// <summary>
        /// Ignores the caption it is given and returns the fixed Media Center name, a space and the
        /// service-pack text.
        /// </summary>
        private static string EditOSCaptionForMCE(string strOSCaption, string strOSSPVer)
        {
            string strReturn = string.Empty;

            strReturn += "Microsoft Windows XP Media Center Edition" + " " + strOSSPVer;

            return strReturn;
        }

        private static string EditOSCaption(string strOSCaption, string strOSSPVer)
        {
            string strReturn = string.Empty;

            // Zero-initialized, so if GetVersionEx fails the platform id stays 0 and the plain
            // caption branch is taken.
            OSVersionInfo osVerInfo = new OSVersionInfo();
            
            try 
            {
                osVerInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVersionInfo));
                GetVersionEx(ref osVerInfo);
                // Only NT platform version 5.1 with a non-zero SM_MEDIACENTER metric gets the
                // fixed Media Center caption.
                if (osVerInfo.dwPlatformId == VER_PLATFORM_WIN32_NT
                    && osVerInfo.dwMajorVersion == 5 
                    && osVerInfo.dwMinorVersion == 1 
                    && GetSystemMetrics(SM_MEDIACENTER) != 0)
                {
                    strReturn = EditOSCaptionForMCE(strOSCaption, strOSSPVer);
                }
                else
                {
                    // Always inserts a space, even when the service-pack text is empty; callers
                    // such as GetOperatingSystemInfo trim it.
                    strReturn = strOSCaption + " " + strOSSPVer;
                }
 
            }
            catch                   
	        {
	        }
            
            // An exception from the native calls yields an empty string, not the raw caption.
            return strReturn;
            
        }

        private static string convertKByteToString(ulong nSize)
        {
            // Unit suffixes come from the localization service; any suffix that comes back as an
            // empty string is replaced by the fixed default below.
            ILocalizationService localService = ApplicationService.GetInstanceOf<ILocalizationService>();

            string kb = (string)localService.GetLocalizedResource(string.Empty, "05.00_System_KB");
            string mb = (string)localService.GetLocalizedResource(string.Empty, "05.00_System_MB");
            string gb = (string)localService.GetLocalizedResource(string.Empty, "05.00_System_GB");

            if (string.Empty == kb)
            {
                kb = " KBytes";
            }

            if (string.Empty == mb)
            {
                mb = " MBytes";
            }

            if (string.Empty == gb)
            {
                gb = " GBytes";
            }

            int nSizeSetp = 0;
            double dUnitSize = 0;
            string strSize = string.Empty;
            // The index into this array is the number of times the size was divided by 1024,
            // starting from kilobytes.
            string[] strSizeToken = new string[] { kb, mb, gb, " TBytes", " PBytes" };

            try
            {
                dUnitSize = Convert.ToDouble(nSize);

                // Divides by 1024 while the value is at least 1024: 8,302,592 KB becomes 8,108 and
                // then 7.918, stopping at index 2, the gigabyte suffix.
                for (nSizeSetp = 0; (dUnitSize >= 1024) && nSizeSetp < 5; nSizeSetp++, dUnitSize = Convert.ToDouble(dUnitSize) / 1024)
                {
                }

            }
            catch (Exception)
            {
            }

            // Fractional values get two decimals, so 7.918 prints as "7.92 GBytes"; whole values
            // print plainly, so 16,777,216 KB prints as "16 GBytes".
            if (dUnitSize % 1 != 0)
            {
                strSize = string.Format("{0:F2}" + strSizeToken[nSizeSetp], dUnitSize);
            }
            else
            {
                strSize = string.Format("{0}" + strSizeToken[nSizeSetp], dUnitSize);
            }

            return strSize;
        }


        /// <summary>
        /// Open WQL table
        /// </summary>
        /// <param name="strQuery">WQL</param>
        /// <returns>if open table fail ,return false.if successful,return true </returns>		
        private static bool OpenTable(string strQuery)
        {
            // Each call replaces all four shared static query fields, so callers must finish
            // iterating _moc before anything else calls OpenTable.
            bool blnFlag = false;

            try
            {
                // A default ManagementScope refers to the local root\cimv2 namespace.
                _scope = new ManagementScope();
                _query = new ObjectQuery(strQuery);
                _seacher = new ManagementObjectSearcher(_scope, _query);
                _moc = _seacher.Get();

                // True whenever Get returns a collection, even an empty one, so callers still see
                // no rows and leave their outputs unchanged.
                if (null != _moc)
                {
                    blnFlag = true;
                }
            }
            catch
            {
                blnFlag = false;
            }


            return blnFlag;
        }

        #region Private Class Member & Constants
        private const string WQL_QUERY_PROCESSOR = "SELECT * FROM Win32_Processor";
        private const string WQL_QUERY_CACHEMEMORY = "SELECT * FROM Win32_CacheMemory";
        private const string WQL_QUERY_COMPUTERSYSTEM = "SELECT * FROM Win32_ComputerSystem";
        private const string WQL_QUERY_PHYSICALMEMORY = "SELECT * FROM Win32_PhysicalMemory";
        private const string WQL_QUERY_BIOS = "SELECT * FROM Win32_BIOS";
        private const string WQL_QUERY_OPERATINGSYSTEM = "SELECT * FROM Win32_OperatingSystem";
        private const string WQL_QUERY_SYSTEMENCLOSURE = "SELECT * FROM Win32_SystemEnclosure";

        private const string MODEL_NAME = "Model";

        private const string WIN32_COMPUTER_SYSTEM = "Win32_ComputerSystem";
        private const string SERIAL_NUMBER = "SerialNumber";
        private const string WIN32_BIOS = "Win32_Bios";
        private const string VERSION = "Version";
        private const string WIN32_COMPUTER_SYSTEM_PRODUCT = "Win32_ComputerSystemProduct";


        /// <summary>
        /// Shared by every static getter through OpenTable, with no lock around them.
        /// </summary>
        private static ManagementScope _scope;
        private static ObjectQuery _query;
        private static ManagementObjectSearcher _seacher;
        private static ManagementObjectCollection _moc;

        private const string SIWMI_PR_NAME = "Name";
        private const string SIWMI_PR_MAXCLOCKSPEED = "MaxClockSpeed";

        private const string SIWMI_CS_TOTALPHYSICALMEMORY = "TotalPhysicalMemory";

        private const string SIWMI_CM_MAXCACHESIZE = "MaxCacheSize";

        private const string SIWMI_CS_MANUFACTURER = "Manufacturer";

        private const string WIN32_PROCESSOR = "Win32_Processor";

        private const string SIWMI_BI_SMBIOSBIOSVERSION = "SMBIOSBIOSVersion";
        private const string SIWMI_OS = "Caption";
        private const string SIWMI_OS_CSDVERSION = "CSDVersion";
        private const string SIWMI_OS_MSSMBIOS = "MSSMBios_RawSMBiosTables";
        private const string SIWMI_OS_ARCHITECTURE = "OSArchitecture";

        private const string IDS_OS_CAPTION_MCE = "Microsoft Windows XP Media Center Edition";

        private const string SIWMI_CS_OEMINFO = "OEMStringArray";
        /// <summary>
        /// Index passed to GetSystemMetrics in EditOSCaption to check for Media Center.
        /// </summary>
        private const int SM_MEDIACENTER = 87;

        /// <summary>
        /// Compared with dwPlatformId from GetVersionEx in EditOSCaption.
        /// </summary>
        private const int VER_PLATFORM_WIN32_NT = 2;

        /// <summary>
        /// DoExitWin uses literal values equal to SE_PRIVILEGE_ENABLED and the two token access
        /// constants below rather than these names.
        /// </summary>
        private const int SE_PRIVILEGE_ENABLED = 0x00000002;
        private const int TOKEN_QUERY = 0x00000008;
        private const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;
        /// <summary>
        /// Privilege name looked up by DoExitWin to find the identifier it enables in the token.
        /// </summary>
        private const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";
        #endregion
    }//end of class
}
