/*
 * Wraps a native update-service library behind an MEF-exported ISelfUpdate, loading it at run time
 * from paths read under HKEY_LOCAL_MACHINE. VUInitialize reads two library paths and an
 * application id from the registry, loads the DLLs with LoadLibrary and binds their exports to
 * delegates; the availability flag becomes true only once the application id is read. Each public
 * operation re-runs initialization while the flag is false, calls one bound function with the
 * stored application id and maps its HRESULT-style result to small integer codes, with 5 for
 * success and 6 for general failure. A status query that reaches the library ends by freeing both
 * modules and clearing the flag, so the next call loads them again.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.ComponentModel.Composition;
using UpdateCheckAPI;
using WelbeLio.APIs;

namespace ValteTia
{
    /// <summary>
	/// Summary description for ValteTia.
	/// </summary> 
	[Export]
	[Export(typeof(ISelfUpdate))]
    public class BrineNex : ISelfUpdate
    {
        #region Private Variables
        /// <summary>
        /// The first key supplies the DLL paths (values SSUDLLPath and VCDLLPath); the second
        /// supplies the UpdateAppId that every native call receives as its application name.
        /// </summary>
        private const string VU5_REG_PATH = "SOFTWARE\\Sony Corporation\\PELVOVAN Update";
        private const string VC_REG_PATH = "SOFTWARE\\Sony Corporation\\PELVOVAN Care";
        private const string VU5_START_PATH = "\\Sony\\PELVOVAN Update 5\\PELVOVANUpdt.exe";
        /// <summary>
        /// Set only at the end of a full VUInitialize pass and cleared by ReleaseVUObject, so it
        /// also records whether the native delegates are currently bound.
        /// </summary>
        private bool _isVU5Available = false;
        /// <summary>
        /// Holds the UpdateAppId read from the registry; it stays empty until initialization
        /// succeeds.
        /// </summary>
        private string _appName = string.Empty;
        /// <summary>
        /// Module handles from LoadLibrary; zero means not loaded, and ReleaseVUObject resets them
        /// to zero after FreeLibrary.
        /// </summary>
        private IntPtr _uptodateModule = IntPtr.Zero;
        private IntPtr _SSUModule = IntPtr.Zero;

        /// <summary>
        /// Bit flags in the status value from GetUpdateAvailableStatus; only the patch bit is
        /// tested, so a value of 3 (notification plus patch) still counts as an available update.
        /// </summary>
        private const UInt32 STATUS_NOTIFICATION = 0x00000002;             //PELVOVAN Update 4.0 was found.
        private const UInt32 STATUS_PATCH = 0x00000001;                    //Some updated software was found.
        private const UInt32 STATUS_NOUPDATES = 0x00000000;                //No update is available.

        /// <summary>
        /// HRESULT-style results from the native functions; the high bit marks failures, which is
        /// why these values are held as UInt32.
        /// </summary>
        private const UInt32 S_OK = (UInt32)0x00000000;                   ///OK
        private const UInt32 E_FAIL = (UInt32)0x80004005;                 ///General Error
        private const UInt32 S_VU_VAIOUPDATEBUSY = (UInt32)0x00040486;    ///PELVOVAN Update is already running
        private const UInt32 E_VU_ACCESSINTERNETTIMEOUT = (UInt32)0x80048903;//Failed to communicate with the server or servers. Please try again later.
        private const UInt32 E_VU_INFOFILENOTFOUND = (UInt32)0x80048907;  ///Update information file was not found on the server
        private const UInt32 E_VU_INFOFILEXMLERROR = (UInt32)0x8004890A;  ///Update information file on the server was broken
        private const UInt32 E_VU_PATCHXMLERROR = (UInt32)0x8004890C;
        private const UInt32 E_VU_SELFPATCHUPDATING = (UInt32)0x80048902; ///VU patch is atuomatically installing. Please try again later 
        private const UInt32 E_VU_CANCELDOWNLOAD = (UInt32)0x8004890D;    ///Fail to download the update because the operation is cancelled in Software Download Window.
        private const UInt32 E_VU_INTERNETNOTAVAILABLE = (UInt32)0x80048900;///Failed to execute the Update because the computer has no connection to the Internet
        private const UInt32 E_VU_APPLICATIONPATHINVALID = (UInt32)0x80048905;///The specified Installation file could not be executed.

        #endregion
        #region DLLImport Functions
        /// <summary>
        /// Win32 loader calls used to load the update DLLs by path, resolve exports by name and
        /// unload them again.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetProcAddress(IntPtr hSSUModule, string strProcName);

        [DllImport("kernel32.dll", EntryPoint = "FreeLibrary")]
        private static extern bool FreeLibrary(IntPtr hSSUModule);

        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibrary(string strFileName);
        #endregion
        #region  Delegate
        /// <summary>
        /// Managed signatures for the native exports; strings travel as UTF-16 pointers, and the
        /// out parameters are filled by the callee.
        /// </summary>
        private delegate uint GetUpdateAvailableStatus([MarshalAs(UnmanagedType.LPWStr)] string strAppName, bool bIsMandatory, out int iStatus,
                                                            [MarshalAs(UnmanagedType.LPWStr)] StringBuilder strBuffer, out int iSize, out bool bIsNotifyDUN, out bool bNeedRebootOrShutDown);
        private delegate int DownloadSoftware([MarshalAs(UnmanagedType.LPWStr)] string strAppName);
        private delegate uint InstallSoftware([MarshalAs(UnmanagedType.LPWStr)] string strAppName, [MarshalAs(UnmanagedType.LPWStr)] string strStartPath, 
                                                                  [MarshalAs(UnmanagedType.LPWStr)] string strStartOption);
        private delegate int IsMachineInfoUptodate(out bool bUptodate);
        private delegate int CancelSSUAPI([MarshalAs(UnmanagedType.LPWStr)] string strAppName);
        /// <summary>
        /// Delegates bound to the native exports by VUInitialize; they stay callable only while the
        /// owning module is loaded.
        /// </summary>
        private GetUpdateAvailableStatus fnGetUpdateAvailableStatus = null;
        private DownloadSoftware fnDownloadSoftWare = null;
        private InstallSoftware fnInstallSoftware = null;
        private CancelSSUAPI fnCancelSSUAPI = null;
        private IsMachineInfoUptodate fnIsMachineInfoUptodate = null;
        #endregion
        /// <summary>
        /// A bool value to specify whether PELVOVAN Update is available
        /// </summary>
        public bool IfVU5Available
        {
            get { return _isVU5Available; }
        }

        /// <summary>
        /// Unlike IfVU5Available, this retries initialization first, so it can turn a false flag to
        /// true after a status query has released the libraries.
        /// </summary>
        public bool IsVU5Available()
        {
            if (!_isVU5Available)
            {
                VUInitialize();
            }
            return _isVU5Available;
        }

        #region  Construct
        /// <summary>
        /// Initialization runs at construction, so registry reads and DLL loads happen as soon as
        /// MEF creates the export.
        /// </summary>
        public BrineNex()
        {
            VUInitialize();
        }
        #endregion
        #region Public Functions

        /// <summary>
        /// check if update is available to do self-update.
        /// </summary>
        public bool GetAvailableSelfUpdate()
        {
            bool bAvailable = false;
            bool bStatus = true;
            // Blocks the calling thread for three seconds before the connectivity check, so a
            // caller on a UI thread stalls for at least that long.
            System.Threading.Thread.Sleep(3000);
            if (CUpdateEnvironmentCheck.IsInternetAvailable())
            {
                int iStatus = GetSoftwareUpdateAvailableStatus(out bStatus);
                // An update counts as available only when the query succeeded (code 5) and the
                // patch bit was set; codes 7, 8, 9 and 6 all yield false.
                if (iStatus == 5 && bStatus)
                    bAvailable = true;
            }
            return bAvailable;
        }

        /// <summary>
        /// Download softwares selected.
        /// </summary>
        /// <returns>5 on success, 17 if the download was cancelled, else 6.</returns>
        public int DownloadSoftwares()
        {
            // Starts at 6, so a failed initialization, an unrecognised native result or an
            // exception from the call each returns 6.
            int iRet = 6;
            if (!IfVU5Available)
            {
                VUInitialize();
            }
            if (IfVU5Available)
            {
                try
                {

                    // DownloadSoftware returns int; in the default unchecked context the cast
                    // keeps the bit pattern, so a negative result such as the cancel code compares
                    // equal to its UInt32 constant.
                    UInt32 retval = (UInt32)fnDownloadSoftWare(_appName);
                    if (retval == S_OK)
                    {
                        iRet = 5;
                    }
                    else if (retval == E_VU_CANCELDOWNLOAD)
                    {
                        iRet = 17;
                    }

                }
                catch { }
            }
            return iRet;
        }


       /// <summary>
       /// Install Softwares
       /// </summary>
       /// <param name="path"></param>
       /// <param name="argument"></param>
       /// <returns></returns>
        public int InstallSoftwares(string path,string argument)
        {
            // Only S_OK maps to 5; every other native result, and any exception, leaves the
            // general failure code 6.
            int iRet = 6;
            if (!IfVU5Available)
            {
                VUInitialize();
            }
            if (IfVU5Available)
            {
                try
                {

                    // The caller's path and argument go straight to the native installer together
                    // with the stored application id.
                    UInt32 retval = fnInstallSoftware(_appName, path, argument);
                    if (retval == S_OK)
                    {
                        iRet = 5;

                    }

                }
                catch
                { }
            }
            return iRet;
        }


        /// <summary>
        /// Cancels PELVOVAN Update Action
        /// </summary>
        public void CancelVUAction()
        {
            // Uses the field rather than re-initializing, so after a status query has released the
            // libraries no cancel is sent.
            if (_isVU5Available)
            {
                try
                {
                    fnCancelSSUAPI(_appName);
                }
                catch { }
            }
        }

        /// <summary>
        /// check if update is available to do self-update; the update libraries are released afterwards.
        /// </summary>
        public bool GetAvailableSelfUpdateAndFreeVUObject()
        {
            // Any exception, including one from the connectivity check, becomes false; the library
            // release itself happens inside GetSoftwareUpdateAvailableStatus.
            bool bAvailable = false;
            try
            {
                bool bStatus = true;
                System.Threading.Thread.Sleep(3000);
                if (CUpdateEnvironmentCheck.IsInternetAvailable())
                {
                    int iStatus = GetSoftwareUpdateAvailableStatus(out bStatus);
                    if (iStatus == 5 && bStatus)
                        bAvailable = true;
                }
            }
            catch
            {
                bAvailable = false;
            }
            return bAvailable;
        }

        /// <summary>
        /// Gets PELVOVAN Update available status
        /// </summary>
        /// <returns>Update status code.</returns>
        public int GetSoftwareUpdateAvailableStatus(out bool bStatus)
        {
            // Starts at 6 and bStatus at false, so a failed initialization reports general failure
            // with no update available.
            int iReturn = 6;
            bStatus = false;
            if (!IfVU5Available)
            {
                VUInitialize();
            }
            if (IfVU5Available)
            {
                try
                {
                    bool bStatusVU = true;
                    int iStatus = 0;
                    int iSize = 0;
                    bool bTemp1 = false;
                    bool bTemp2 = false;
                    // Passes a null buffer, so no text is requested; the size and the two extra
                    // flags are received and then ignored.
                    UInt32 retval = fnGetUpdateAvailableStatus(_appName, bStatusVU, out iStatus, null, out iSize, out bTemp1, out bTemp2);
                    if (retval == S_OK)
                    {
                        iReturn = 5; //Status retrieved successfully.

                        // Masks out the patch bit; for example a status of 2 gives 2 & 1 = 0, so
                        // bStatus is false although a notification was reported.
                        if (STATUS_PATCH == (iStatus & STATUS_PATCH))
                        {
                            bStatus = true;
                        }
                        else
                        {
                            bStatus = false;
                        }
                    }
                    else if (retval == E_VU_INTERNETNOTAVAILABLE)
                    {
                        iReturn = 7; //Internet is not available.
                    }
                    else if (retval == E_VU_ACCESSINTERNETTIMEOUT)
                    {
                        iReturn = 8; // Failed to communicate with the server
                    }
                    else if (retval == S_VU_VAIOUPDATEBUSY || retval == E_VU_SELFPATCHUPDATING)
                    {
                        iReturn = 9; //PELVOVAN update busy or self-update in progress
                    }
                    else
                    {
                        iReturn = 6; //Failure others
                    }
                }
                catch { }
                finally
                {
                    // Runs on success, failure and exception alike, unloading both DLLs and
                    // clearing the flag; later calls therefore go through VUInitialize again.
                    ReleaseVUObject();
                 
                }
            }
            return iReturn;
        }

        /// <summary>
        /// initialize vau and initialize code .
        /// </summary>
        private void VUInitialize()
        {
            // Cleared first so that any early return or caught exception below leaves the
            // component reported as unavailable.
            _isVU5Available = false;
            try
            {
                // An absent or empty registry value ends initialization here with the flag still
                // false.
                string vcpath = GetPathRegistData(VU5_REG_PATH, "SSUDLLPath");

                if (string.IsNullOrEmpty(vcpath))
                {
                    return;
                }
                // If the module fails to load, its export binding is skipped and initialization
                // continues with the second library.
                _SSUModule = LoadLibrary(vcpath);
                if (_SSUModule != IntPtr.Zero)
                {
                    // A missing export gives a zero pointer, and GetDelegateForFunctionPointer
                    // throws on it; the outer catch absorbs that and the flag stays false.
                    IntPtr GetUpdateAvailableStatusPtr = GetProcAddress(_SSUModule, "GetUpdateAvailableStatus");
                    fnGetUpdateAvailableStatus = Marshal.GetDelegateForFunctionPointer(GetUpdateAvailableStatusPtr, typeof(GetUpdateAvailableStatus)) as GetUpdateAvailableStatus;
                    if (fnGetUpdateAvailableStatus == null)
                    {
                        return;
                    }
                    IntPtr DownloadSoftwarePtr = GetProcAddress(_SSUModule, "DownloadSoftware");
                    fnDownloadSoftWare = Marshal.GetDelegateForFunctionPointer(DownloadSoftwarePtr, typeof(DownloadSoftware)) as DownloadSoftware;
                    if (fnDownloadSoftWare == null)
                    {
                        return;
                    }

                    IntPtr InstallSoftwarePtr = GetProcAddress(_SSUModule, "InstallSoftware");
                    fnInstallSoftware = Marshal.GetDelegateForFunctionPointer(InstallSoftwarePtr, typeof(InstallSoftware)) as InstallSoftware;
                    if (fnInstallSoftware == null)
                    {
                        return;
                    }


                    IntPtr CancelSSUAPIPtr = GetProcAddress(_SSUModule, "CancelSSUAPI");
                    fnCancelSSUAPI = Marshal.GetDelegateForFunctionPointer(CancelSSUAPIPtr, typeof(CancelSSUAPI)) as CancelSSUAPI;
                    if (fnCancelSSUAPI == null)
                    {
                        return;
                    }
                }
                // The second library supplies IsMachineInfoUptodate and is read from the same
                // registry key as the first.
                string vcpath1 = GetPathRegistData(VU5_REG_PATH, "VCDLLPath");
                if (string.IsNullOrEmpty(vcpath1))
                {
                    return;
                }
                _uptodateModule = LoadLibrary(vcpath1);
                if (_uptodateModule != IntPtr.Zero)
                {
                    IntPtr IsMachineInfoUptodatePtr = GetProcAddress(_uptodateModule, "IsMachineInfoUptodate");
                    fnIsMachineInfoUptodate = Marshal.GetDelegateForFunctionPointer(IsMachineInfoUptodatePtr, typeof(IsMachineInfoUptodate)) as IsMachineInfoUptodate;
                    if (fnIsMachineInfoUptodate == null)
                    {
                        return;
                    }
                }
                // Reaching this point with a non-empty application id is the only way the flag
                // becomes true.
                string APPname = GetPathRegistData(VC_REG_PATH, "UpdateAppId");
                if (!string.IsNullOrEmpty(APPname))
                {
                    _appName = APPname;
                    _isVU5Available = true;
                }
            }
            catch 
            {
            }

        }

      

        /// <summary>
        /// release vau link libarary.
        /// </summary>
        private void ReleaseVUObject()
        {
            // Clearing the flag first makes every public method re-initialize before it calls a
            // delegate that pointed into the freed module.
            _isVU5Available = false;
            if (_SSUModule != IntPtr.Zero)
            {
                FreeLibrary(_SSUModule);
                _SSUModule = IntPtr.Zero;
            }
            if (_uptodateModule != IntPtr.Zero)
            {
                FreeLibrary(_uptodateModule);
                _uptodateModule = IntPtr.Zero;
            }
        }

        /// <summary>
        /// interal api to get path for a register.
        /// </summary>
        private string GetPathRegistData(string strRegPath, string strSubKey)
        {
            string strModulePath = string.Empty;
            try
            {
                // Opens the key read-only under HKEY_LOCAL_MACHINE; a missing key returns null
                // rather than throwing.
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(strRegPath, false);

                if (key != null)
                {
                    object ret = key.GetValue(strSubKey);
                    if (ret != null)
                    {
                        // Whatever type the registry value has, it is converted with ToString, so
                        // it is used as text.
                        strModulePath = ret.ToString();
                    }
                }
                key.Close();
            }
            catch
            {
            }
            // Returns an empty string when the key or value is absent or any registry error is
            // caught, which callers treat as not configured.
            return strModulePath;
        }
        #endregion

    }
}
