/*
 * Wraps two native update DLLs whose paths are read from the local-machine registry, loading them
 * at construction and calling their exports through typed delegates. VUInitialize resolves the
 * exports in a fixed chain and sets the availability flag only when all five functions and an
 * application id are found. The query, download and install methods each check that flag, call one
 * native function with the stored application id, and map its native status code onto the public
 * RETURN_ values. Unrecognised codes and exceptions yield RETURN_FAIL. VUUnInitialize, also run by
 * the finalizer, frees both modules, while GetVUStartPath separately locates the updater
 * executable through registry values and install-folder fallbacks.
 */
#region

using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using Microsoft.Win32;
using MiteVel.Utilities;
using MiteVel.Utilities.VCUtilities.KnownPath;

#endregion

namespace VU5Update
{
    public class PELVOVANUpdate
    {
        /// <summary>
        /// Key under HKEY_LOCAL_MACHINE holding the SSUDLLPath, VCDLLPath and VUAppPath values read
        /// in this class; VU6_INSTALL_REG_PATH below names the same key.
        /// </summary>
        private const String VU5_REG_PATH = @"SOFTWARE\Sony Corporation\PELVOVAN Update";

        /// <summary>
        /// Second place GetVUStartPath looks for VUAppPath when the first key has none.
        /// </summary>
        private const String VU5_INSTALL_REG_PATH = @"SOFTWARE\Sony Corporation\PELVOVAN Update 5";

        private const String VU6_INSTALL_REG_PATH = @"SOFTWARE\Sony Corporation\PELVOVAN Update";

        /// <summary>
        /// Key whose UpdateAppId value becomes m_strAppName, the id passed to every native call.
        /// </summary>
        private const String VC_REG_PATH = @"SOFTWARE\Sony Corporation\PELVOVAN Care";

        /// <summary>
        /// Appended directly to the Program Files (x86) folder path, so each starts with a
        /// backslash; GetVUStartPath tries this one first and falls back to VU5_START_PATH.
        /// </summary>
        private const String VU6_START_PATH = @"\Sony\PELVOVAN Update\PELVOVANUpdt.exe";

        private const String VU5_START_PATH = @"\Sony\PELVOVAN Update 5\PELVOVANUpdt.exe";

        /// <summary>
        /// Bit flags tested against a status value from GetUpdateAvailableStatus; only the patch
        /// bit decides the result there.
        /// </summary>
        private const uint STATUS_NOTIFICATION = 0x00000002;

        private const uint STATUS_PATCH = 0x00000001;

        private const uint STATUS_NOUPDATES = 0x00000000;

        /// <summary>
        /// Native status codes as the DLL functions return them; int results are cast to uint
        /// before comparison so codes with the high bit set can match these constants.
        /// </summary>
        private const uint S_OK = 0; 

        private const uint E_FAIL = 0x80004005;

        private const uint S_VU_VAIOUPDATEBUSY = 0x40406;

        private const uint E_VU_ACCESSINTERNETTIMEOUT = 0x80041003;

        private const uint E_VU_INFOFILENOTFOUND = 0x80041007;

        private const uint E_VU_INFOFILEXMLERROR = 0x8004100A;

        private const uint E_VU_PATCHXMLERROR = 0x8004100C;

        private const uint E_VU_SELFPATCHUPDATING = 0x80041002;

        private const uint E_VU_CANCELDOWNLOAD = 0x80041005;

        private const uint E_VU_INTERNETNOTAVAILABLE = 0x80041000;

        private const uint E_VU_APPLICATIONPATHINVALID = 0x80041008;


        /// <summary>
        /// Public result codes returned by the query, download and install methods; each recognised
        /// native code maps to one of these, and anything else becomes RETURN_FAIL.
        /// </summary>
        public const int RETURN_OK = 5;

        public const int RETURN_FAIL = 6;

        public const int RETURN_INTERNETNOTAVAILABLE = 7;

        public const int RETURN_ACCESSINTERNETTIMEOUT = 8;

        public const int RETURN_VAIOUPDATEBUSY = 9;

        public const int RETURN_SELFPATCHUPDATING = 16;

        public const int RETURN_CANCELDOWNLOAD = 17;


        /// <summary>
        /// True only after VUInitialize has resolved every export and read an application id; every
        /// method that calls a delegate checks it first.
        /// </summary>
        private bool m_bVU5Available = false;

        private String m_strAppName = String.Empty;

        /// <summary>
        /// Module handles from LoadLibrary, zero when not loaded; VUUnInitialize frees both and
        /// resets them to zero.
        /// </summary>
        private IntPtr m_hUptodateModule = IntPtr.Zero;

        private IntPtr m_hSSUModule = IntPtr.Zero;

        /// <summary>
        /// Delegates bound to the DLL exports in VUInitialize; they stay null until then.
        /// </summary>
        GetUpdateAvailableStatus fnGetUpdateAvailableStatus;

        DownloadSoftware fnDownloadSoftWare;

        InstallSoftware fnInstallSoftware;

        CancelSSUAPI fnCancelSSUAPI;

        IsMachineInfoUptodate fnIsMachineInfoUptodate;

        /// <summary>
        /// Signatures the native exports must match; strings go out as UTF-16 pointers, and
        /// delegates from GetDelegateForFunctionPointer use the platform default calling
        /// convention.
        /// </summary>
        private delegate int CancelSSUAPI([MarshalAs(UnmanagedType.LPWStr)] String strAppName);

        private delegate int DownloadSoftware([MarshalAs(UnmanagedType.LPWStr)] String strAppName);

        /// <summary>
        /// Besides the return code, the native function fills the out parameters; the caller in
        /// this class passes a null buffer.
        /// </summary>
        private delegate uint GetUpdateAvailableStatus([MarshalAs(UnmanagedType.LPWStr)] String strAppName, bool bIsMandatory, out int iStatus, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder strBuffer, out int iSize, out bool bIsNotifyDUN, out bool bNeedRebootOrShutDown);

        private delegate uint InstallSoftware([MarshalAs(UnmanagedType.LPWStr)] String strAppName, [MarshalAs(UnmanagedType.LPWStr)] String strStartPath, [MarshalAs(UnmanagedType.LPWStr)] String strStartOption);

        private delegate int IsMachineInfoUptodate(out bool bUptodate);

        /// <summary>
        /// Loading happens at once, so check IfVU5Available after construction before relying on
        /// any operation.
        /// </summary>
        public PELVOVANUpdate()
        {
            VUInitialize();
        }

        /// <summary>
        /// Runs when the object is collected and frees the modules; calling VUUnInitialize directly
        /// releases them earlier.
        /// </summary>
        ~PELVOVANUpdate()
        {
            VUUnInitialize();
        }

        public bool IfVU5Available
        {
            get { return m_bVU5Available; }
        }

        /// <summary>
        /// Clears the flag first so the gated methods stop calling into the modules being freed.
        /// FreeLibrary on a zero handle just returns false, so calling this twice or after a failed
        /// initialization has no further effect.
        /// </summary>
        public void VUUnInitialize()
        {
            m_bVU5Available = false;

            FreeLibrary(m_hSSUModule);

            m_hSSUModule = IntPtr.Zero;

            FreeLibrary(m_hUptodateModule);

            m_hUptodateModule = IntPtr.Zero;
        }

        public void VUInitialize()
        {
            // Starts false so any early exit or exception leaves the object unavailable.
            m_bVU5Available = false;

            try
            {
                // Each step below runs only if the previous one succeeded; GetPathRegistData
                // returns an empty string for a missing key or value, which stops the chain.
                String strSSUDllPath = GetPathRegistData(VU5_REG_PATH, "SSUDLLPath");

                if (!String.IsNullOrEmpty(strSSUDllPath))
                {
                    m_hSSUModule = LoadLibrary(strSSUDllPath);

                    if (m_hSSUModule != IntPtr.Zero)
                    {
                        // If an export is missing, GetProcAddress returns zero and
                        // GetDelegateForFunctionPointer throws on it, which the catch below turns
                        // into an unavailable state.
                        IntPtr swAddrss = GetProcAddress(m_hSSUModule, "GetUpdateAvailableStatus");

                        fnGetUpdateAvailableStatus = Marshal.GetDelegateForFunctionPointer(swAddrss, typeof(GetUpdateAvailableStatus)) as GetUpdateAvailableStatus;

                        if (fnGetUpdateAvailableStatus != null)
                        {
                            IntPtr dsAddrss = GetProcAddress(m_hSSUModule, "DownloadSoftware");

                            fnDownloadSoftWare = Marshal.GetDelegateForFunctionPointer(dsAddrss, typeof(DownloadSoftware)) as DownloadSoftware;

                            if (fnDownloadSoftWare != null)
                            {
                                IntPtr isAddrss = GetProcAddress(m_hSSUModule, "InstallSoftware");

                                fnInstallSoftware = Marshal.GetDelegateForFunctionPointer(isAddrss, typeof(InstallSoftware)) as InstallSoftware;

                                if (fnInstallSoftware != null)
                                {
                                    IntPtr cdAddrss = GetProcAddress(m_hSSUModule, "CancelSSUAPI");

                                    fnCancelSSUAPI = Marshal.GetDelegateForFunctionPointer(cdAddrss, typeof(CancelSSUAPI)) as CancelSSUAPI;

                                    if (fnCancelSSUAPI != null)
                                    {
                                        // The second DLL supplies only IsMachineInfoUptodate and
                                        // is loaded from its own registry value.
                                        String strVCDllPath = GetPathRegistData(VU5_REG_PATH, "VCDLLPath");

                                        if (!String.IsNullOrEmpty(strVCDllPath))
                                        {
                                            m_hUptodateModule = LoadLibrary(strVCDllPath);

                                            if (m_hUptodateModule != IntPtr.Zero)
                                            {
                                                IntPtr ipmAddrss = GetProcAddress(m_hUptodateModule, "IsMachineInfoUptodate");

                                                fnIsMachineInfoUptodate = Marshal.GetDelegateForFunctionPointer(ipmAddrss, typeof(IsMachineInfoUptodate)) as IsMachineInfoUptodate;

                                                if (fnIsMachineInfoUptodate != null)
                                                {
                                                    // The application id comes from a different key;
                                                    // without it nothing is marked available even though
                                                    // both modules stay loaded.
                                                    String strAppName = GetPathRegistData(VC_REG_PATH, "UpdateAppId");

                                                    if (!String.IsNullOrEmpty(strAppName))
                                                    {
                                                        m_strAppName = strAppName;

                                                        // Set last, after every delegate and the id are in
                                                        // place.
                                                        m_bVU5Available = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A failure partway through can leave a module handle loaded; VUUnInitialize still
                // frees it.
                m_bVU5Available = false; 
            }
        } 



        /// <summary>
        /// Asks the second DLL whether machine information is current. S_OK gives RETURN_OK with
        /// bUptodate copied from the native flag, E_VU_INTERNETNOTAVAILABLE gives
        /// RETURN_INTERNETNOTAVAILABLE, and other codes give RETURN_FAIL; when unavailable or on an
        /// exception it returns RETURN_FAIL with bUptodate false.
        /// </summary>
        public int GetPELVOVANSoftwareUptodate(out bool bUptodate)
        {
            bUptodate = false;

            int iReturn = RETURN_FAIL;

            try
            {
                if (IfVU5Available)
                {
                    bool bIsUptodate = false;

                    // The native int result is reinterpreted as uint so a negative value can
                    // compare equal to high-bit constants such as E_VU_INTERNETNOTAVAILABLE.
                    uint iResult = (uint)fnIsMachineInfoUptodate(out bIsUptodate);

                    if (iResult == S_OK)
                    {
                        if (bIsUptodate)
                        {
                            bUptodate = true;
                        }
                        else
                        {
                            bUptodate = false;
                        }

                        iReturn = RETURN_OK;
                    }
                    else if (iResult == E_VU_INTERNETNOTAVAILABLE)
                    {
                        iReturn = RETURN_INTERNETNOTAVAILABLE;
                    }
                    else
                    {
                        iReturn = RETURN_FAIL;
                    }
                }
            }
            catch
            { }

            return iReturn;
        }

        /// <summary>
        /// Reports in bStatus whether a patch is available for m_strAppName; bStatus stays false
        /// unless the native call returns S_OK with the patch bit set.
        /// </summary>
        public int GetSoftwareUpdateAvailableStatus(out bool bStatus)
        {
            int iReturn = RETURN_FAIL;

            bStatus = false;

            if (IfVU5Available)
            {
                try
                {
                    bool bIsMandatory = true;

                    int iFileNumber = 0;

                    int iStatus = 0;

                    bool bIsNotifyDUN = false;

                    bool bNeedRebootOrShutDown = false;

                    if (fnGetUpdateAvailableStatus != null)
                    {
                        // The third argument, iFileNumber, is the value tested for the status bits
                        // below; no text buffer is requested.
                        uint lResult = fnGetUpdateAvailableStatus(m_strAppName, bIsMandatory, out iFileNumber, null, out iStatus, out bIsNotifyDUN, out bNeedRebootOrShutDown);

                        if (lResult == S_OK)
                        {
                            // Example: a status of 3 has both notification and patch bits, 3 & 1 =
                            // 1, so bStatus is true; a status of 2 gives 2 & 1 = 0, so it is
                            // false.
                            iReturn = RETURN_OK;

                            //UPDATE_AVAILABLE_STATUS_NOTIFICATION 和UPDATE_AVAILABLE_STATUS_PATCH 两个只关心PATCH就行。
                            if (STATUS_PATCH == (iFileNumber & STATUS_PATCH))
                            {
                                bStatus = true;
                            }
                            else
                            {
                                bStatus = false;
                            }
                        }
                        else if (lResult == E_VU_INTERNETNOTAVAILABLE)
                        {
                            iReturn = RETURN_INTERNETNOTAVAILABLE;
                        }
                        else if (lResult == E_VU_ACCESSINTERNETTIMEOUT)
                        {
                            iReturn = RETURN_ACCESSINTERNETTIMEOUT;
                        }
                        else if (lResult == S_VU_VAIOUPDATEBUSY || lResult == E_VU_SELFPATCHUPDATING)
                        {
                            // Both the busy code and the self-patch code are reported as
                            // RETURN_VAIOUPDATEBUSY, so callers see one busy result for either.
                            iReturn = RETURN_VAIOUPDATEBUSY;
                        }
                        else
                        {
                            iReturn = RETURN_FAIL;
                        }

                    }

                }
                catch
                { }
            }

            return iReturn;
        }

        /// <summary>
        /// Downloads the pending software for m_strAppName. S_OK gives RETURN_OK,
        /// E_VU_CANCELDOWNLOAD gives RETURN_CANCELDOWNLOAD, and other codes, exceptions or an
        /// unavailable object give RETURN_FAIL.
        /// </summary>
        public int DownloadSoftwares()
        {
            int iReturn = RETURN_FAIL;

            if (IfVU5Available)
            {
                try
                {
                    if (fnDownloadSoftWare != null)
                    {
                        uint lResult = (uint)fnDownloadSoftWare(m_strAppName);

                        if (lResult == S_OK)
                        {
                            iReturn = RETURN_OK;
                        }
                        else if (lResult == E_VU_CANCELDOWNLOAD)
                        {
                            iReturn = RETURN_CANCELDOWNLOAD;
                        }
                        else
                        {
                            iReturn = RETURN_FAIL;
                        }
                    }
                }
                catch
                { }
            }

            return iReturn;
        }

        /// <summary>
        /// Runs the native install with the stored application id, passing strPath and strArgument
        /// through as the start path and start option; only S_OK counts as success.
        /// </summary>
        public int InstallSoftwares(String strPath,String strArgument)
        { 
            int iReturn = RETURN_FAIL;

            if (IfVU5Available)
            {
                try
                {
                    if (fnInstallSoftware != null)
                    {
                        uint lResult = fnInstallSoftware(m_strAppName, strPath, strArgument);

                        if (lResult == S_OK)
                        {
                            iReturn = RETURN_OK;
                        }
                        else
                        {
                            iReturn = RETURN_FAIL;
                        }
                    }
                }
                catch
                { }
            }

            return iReturn;
        }

        /// <summary>
        /// Asks the first DLL to cancel work for the application id; the native result is discarded
        /// and exceptions are swallowed, so callers get no indication whether cancellation took
        /// effect.
        /// </summary>
        public void CancelVUAction()
        {
            if (IfVU5Available)
            {
                try
                {
                    if (fnCancelSSUAPI != null)
                    {
                        fnCancelSSUAPI(m_strAppName);
                    }
                }
                catch
                { }
            }
        }

        /// <summary>
        /// kernel32 imports with the default ANSI string marshalling; GetProcAddress takes ANSI
        /// export names, and LoadLibrary resolves to its ANSI form.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress")]
        private static extern IntPtr GetProcAddress(IntPtr hSSUModule, String strProcName);

        [DllImport("kernel32.dll", EntryPoint = "FreeLibrary")]
        private static extern bool FreeLibrary(IntPtr hSSUModule);

        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary")]
        private static extern IntPtr LoadLibrary(String strFileName);

        /// <summary>
        /// Reads a value from a read-only HKEY_LOCAL_MACHINE key and returns it as text, or an
        /// empty string when the key or value is absent or reading throws; callers treat empty as
        /// not found.
        /// </summary>
        private String GetPathRegistData(String strRegPath, String strSubKey)
        {
            String strPath = String.Empty;

            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(strRegPath, false);

                if (key != null)
                {
                    object objPath = key.GetValue(strSubKey);

                    if (objPath != null)
                    {
                        // ToString turns any registry value type into text, so a non-string value
                        // still yields a non-empty result.
                        strPath = objPath.ToString();
                    }

                    key.Close();
                }
            }
            catch
            { }

            return strPath;
        }

        /// <summary>
        /// Finds the updater executable: VUAppPath under the first key, then under the versioned
        /// key, then a path built under Program Files (x86). File.Exists is checked only for the
        /// VU6 location; the VU5 fallback is returned unchecked, and an exception returns whatever
        /// was found so far.
        /// </summary>
        public String GetVUStartPath()
        {
            String strPath = String.Empty;

            try
            {
                strPath = GetPathRegistData(VU5_REG_PATH, "VUAppPath");

                if (String.IsNullOrEmpty(strPath))
                {
                    strPath = GetPathRegistData(VU5_INSTALL_REG_PATH, "VUAppPath");

                    if (String.IsNullOrEmpty(strPath))
                    {
                        // KnownPathManager supplies the 32-bit program files folder, onto which
                        // the start paths are concatenated.
                        KnownPathManager knownPath = new KnownPathManager();

                        String strProgramFilesdPath = knownPath.GetKnownPath(KnownPathManager.PathEnum.ProgramFilesX86);

                        strPath = strProgramFilesdPath + VU6_START_PATH;

                        if (!File.Exists(strPath))
                        {
                            strPath = strProgramFilesdPath + VU5_START_PATH;
                        }
                    }
                } 
            }
            catch
            { }

            return strPath;
        }
    }
}
