using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace MiteVel.Utilities.KeyUtilities
{
    /// <summary>
    /// Singleton wrapper over BravafenUtils.dll for the machine ID.
    /// </summary>
    public class BravafenUtilsWrapper
    {
        static BravafenUtilsWrapper bravafenUtilsWrapper = null;
        static readonly object padlock = new object();

        public enum SonyMachineIDEnum : uint
        {
        }

        public enum MachineType
        {
            Unknown = 0,
            NewMachine = 1,
            OldMachine = 2
        }

        /// <summary>
        /// Request descriptor passed by reference to the library; field order and sizes are the
        /// native layout.
        /// </summary>
        public struct SuCDType
        {
            private ushort m_usSizeIn;
            private ushort m_usSizeOut;
            private ushort m_usSNCXPiFNum;
            private byte m_ucSNCXPiFCmd;
            private byte m_ucSPICCmd;
            private byte m_ucIsSPICSet;

            public SuCDType(ushort usSizeIn, ushort usSizeOut, ushort usSNCXPiFNum, byte ucSNCXPiFCmd)
            {
                this.m_usSizeIn = usSizeIn;
                this.m_usSizeOut = usSizeOut;
                this.m_usSNCXPiFNum = usSNCXPiFNum;
                this.m_ucSNCXPiFCmd = ucSNCXPiFCmd;
                this.m_ucSPICCmd = 0;
                this.m_ucIsSPICSet = 0;
            }
        }

        public static BravafenUtilsWrapper Instance
        {
            get
            {
                if (bravafenUtilsWrapper == null)
                {
                    lock (padlock)
                    {
                        if (bravafenUtilsWrapper == null)
                        {
                            bravafenUtilsWrapper = new BravafenUtilsWrapper();
                        }
                    }
                }

                return bravafenUtilsWrapper;
            }
        }

        private delegate void SuInitialize(int iInitType);
        private delegate bool SuGetMachineIDExHandler(ref UInt32 pdwMachineID);
        private delegate void SuDetach();
        private delegate bool SuIsSupportedFunctionHandler(ref SuCDType rstSuCDType);

        private const string SUDLL_NAME = "BravafenUtils.dll";
        private const string SUDLL_DIR = @"Software\Sony Corporation\Shared Info\Shared Dlls";

        private const int SU_INIT_SUGETMACHINEID = 1; //initialize options

        #region Pinvoke
        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

        [DllImport("kernel32.dll", EntryPoint = "FreeLibrary")]
        private static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary")]
        private static extern IntPtr LoadLibrary(string lpFileName);
        #endregion

        private IntPtr m_DllModule = IntPtr.Zero;

        private SuInitialize m_SuInitialize = null;
        private SuGetMachineIDExHandler m_SuGetMachineIDEx = null;
        private SuDetach m_SuDetach = null;
        private SuIsSupportedFunctionHandler m_SuIsSupportedFunction = null;

        private bool m_bIntialed = false;

        private BravafenUtilsWrapper()
        {
            Initialize();
        }

        ~BravafenUtilsWrapper()
        {
            if (IntPtr.Zero != m_DllModule)
            {
                try
                {
                    if (m_SuDetach != null)
                    {
                        m_SuDetach();
                    }
                    FreeLibrary(m_DllModule);
                }
                catch
                {
                }
                m_DllModule = IntPtr.Zero;
            }
        }

        /// <summary>
        /// load dll and get the delegate.
        /// </summary>
        private bool Initialize()
        {
            try
            {
                RegistryKey regKeyCurrent = Registry.LocalMachine.OpenSubKey(SUDLL_DIR);

                if (regKeyCurrent != null)
                {
                    string dllname = regKeyCurrent.GetValue(SUDLL_NAME) as string;
                    regKeyCurrent.Close();

                    if (dllname != null)
                    {
                        m_DllModule = LoadLibrary(dllname);

                        if (IntPtr.Zero != m_DllModule)
                        {
                            IntPtr initProc = GetProcAddress(m_DllModule, "SuInitialize");
                            IntPtr machineIdProc = GetProcAddress(m_DllModule, "SuGetMachineIDEx");
                            IntPtr detachProc = GetProcAddress(m_DllModule, "SuDetach");
                            IntPtr isSupportedFuncProc = GetProcAddress(m_DllModule, "SuIsSupportedFunction");

                            if ((initProc != IntPtr.Zero) && (machineIdProc != IntPtr.Zero) && (detachProc != IntPtr.Zero)
                                && (isSupportedFuncProc != IntPtr.Zero))
                            {
                                m_SuInitialize = Marshal.GetDelegateForFunctionPointer(initProc, typeof(SuInitialize)) as SuInitialize;
                                m_SuGetMachineIDEx = Marshal.GetDelegateForFunctionPointer(machineIdProc, typeof(SuGetMachineIDExHandler)) as SuGetMachineIDExHandler;
                                m_SuDetach = Marshal.GetDelegateForFunctionPointer(detachProc, typeof(SuDetach)) as SuDetach;
                                m_SuIsSupportedFunction = Marshal.GetDelegateForFunctionPointer(isSupportedFuncProc,
                                        typeof(SuIsSupportedFunctionHandler)) as SuIsSupportedFunctionHandler;

                                if ((m_SuInitialize != null) && (m_SuGetMachineIDEx != null) && (m_SuDetach != null)
                                    && (m_SuIsSupportedFunction != null))
                                {
                                    m_SuInitialize(SU_INIT_SUGETMACHINEID);
                                    m_bIntialed = true;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            if (!m_bIntialed)
            {
                if (IntPtr.Zero != m_DllModule)
                {
                    FreeLibrary(m_DllModule);
                    m_DllModule = IntPtr.Zero;
                }

                m_SuInitialize = null;
                m_SuGetMachineIDEx = null;
                m_SuDetach = null;
                m_SuIsSupportedFunction = null;
            }

            return m_bIntialed;
        }

        /// <summary>
        /// Get the machine ID from the library; false when it is not loaded or the call fails.
        /// </summary>
        public bool GetMachineID(ref SonyMachineIDEnum enMachineID)
        {
            bool isSuccess = false;
            try
            {
                UInt32 machineId = 0;
                if (m_bIntialed && m_SuGetMachineIDEx(ref machineId))
                {
                    enMachineID = (SonyMachineIDEnum)machineId;
                    isSuccess = true;
                }
            }
            catch (Exception)
            {
                isSuccess = false;
            }

            return isSuccess;
        }

        /// <summary>
        /// Tries the requests in a fixed order and stops at the first one supported; only the
        /// 0x115 request yields OldMachine.
        /// </summary>
        public bool SuIsSupportedFunction(ref MachineType machineType)
        {
            bool isSupport = false;

            machineType = MachineType.Unknown;
            try
            {
                SuCDType StSuCDType = new SuCDType(0, 1, 0x136, 0);
                SuCDType uiStOldBTSuCDType = new SuCDType(0, 1, 0x115, 0);
                SuCDType uiStOldWirelessSuCDType = new SuCDType(0, 1, 0x13F, 0);
                SuCDType uiWakeOnLanControl = new SuCDType(0, 1, 0x170, 0x55);

                if (m_bIntialed && m_SuIsSupportedFunction != null)
                {
                    if (m_SuIsSupportedFunction(ref StSuCDType))
                    {
                        isSupport = true;
                        machineType = MachineType.NewMachine;
                    }
                    else if (m_SuIsSupportedFunction(ref uiStOldBTSuCDType))
                    {
                        isSupport = true;
                        machineType = MachineType.OldMachine;
                    }
                    else if (m_SuIsSupportedFunction(ref uiStOldWirelessSuCDType))
                    {
                        isSupport = true;
                        machineType = MachineType.NewMachine;
                    }
                    else if (m_SuIsSupportedFunction(ref uiWakeOnLanControl))
                    {
                        isSupport = true;
                        machineType = MachineType.NewMachine;
                    }
                }
            }
            catch (Exception)
            {
                isSupport = false;
                machineType = MachineType.Unknown;
            }
            return isSupport;
        }
    }
}
