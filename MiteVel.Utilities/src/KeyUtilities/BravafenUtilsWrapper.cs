/*
 * Loads a native utility library whose path comes from the registry, binds its exports to
 * delegates, and offers machine-identity and driver queries through one lazily created shared
 * instance. The private constructor runs Initialize exactly once, and every public query checks
 * m_bIntialed before touching native code. When loading fails, the queries return false or Unknown
 * instead of throwing. Each request is described by a SuCDType passed by reference, and the
 * SuCallDriver export is looked up again on every driver call rather than cached. The finalizer
 * detaches and frees the module when the instance is collected.
 */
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
        /// <summary>
        /// The shared instance, created on first access to Instance and null until then.
        /// </summary>
        static BravafenUtilsWrapper bravafenUtilsWrapper = null;
        /// <summary>
        /// Lock object that serializes creation of the shared instance.
        /// </summary>
        static readonly object padlock = new object();

        /// <summary>
        /// Has no members: it only types the raw 32-bit value GetMachineID receives, so any
        /// returned number is cast into it as is.
        /// </summary>
        public enum SonyMachineIDEnum : uint
        {
        }

        /// <summary>
        /// Result of SuIsSupportedFunction. It is Unknown when the library is not loaded, no
        /// request is supported, or a native call throws.
        /// </summary>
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
                // The constructor always zeroes the last two bytes, so no caller can set them.
                this.m_ucSPICCmd = 0;
                this.m_ucIsSPICSet = 0;
            }
        }

        /// <summary>
        /// Double-checked creation: the outer test skips the lock once the instance exists. The
        /// inner test stops two threads that both saw null from each constructing an instance and
        /// each loading the library.
        /// </summary>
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

        /// <summary>
        /// These signatures must match the native exports, because Initialize binds them by export
        /// name through GetDelegateForFunctionPointer.
        /// </summary>
        private delegate void SuInitialize(int iInitType);
        private delegate bool SuGetMachineIDExHandler(ref UInt32 pdwMachineID);
        private delegate void SuDetach();
        private delegate bool SuIsSupportedFunctionHandler(ref SuCDType rstSuCDType);
        /// <summary>
        /// This delegate is not stored in a field; each driver call resolves "SuCallDriver" again
        /// and wraps it.
        /// </summary>
        private delegate bool SuCallDriverHandler(ref SuCDType rstSuCDType, ref UInt32 pdwParam);

        private const string SUDLL_NAME = "BravafenUtils.dll";
        /// <summary>
        /// Subkey under HKEY_LOCAL_MACHINE whose value named by SUDLL_NAME holds the library path
        /// to load.
        /// </summary>
        private const string SUDLL_DIR = @"Software\Sony Corporation\Shared Info\Shared Dlls";

        /// <summary>
        /// Option passed to SuInitialize once all four exports are bound.
        /// </summary>
        private const int SU_INIT_SUGETMACHINEID = 1; //initialize options

        #region Pinvoke
        /// <summary>
        /// GetProcAddress exists only as an ANSI function, so export names are marshalled as ANSI
        /// strings.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

        [DllImport("kernel32.dll", EntryPoint = "FreeLibrary")]
        private static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary")]
        private static extern IntPtr LoadLibrary(string lpFileName);
        #endregion

        /// <summary>
        /// Nonzero only from a successful LoadLibrary until cleanup in Initialize or in the
        /// finalizer.
        /// </summary>
        private IntPtr m_DllModule = IntPtr.Zero;

        private SuInitialize m_SuInitialize = null;
        private SuGetMachineIDExHandler m_SuGetMachineIDEx = null;
        private SuDetach m_SuDetach = null;
        private SuIsSupportedFunctionHandler m_SuIsSupportedFunction = null;

        /// <summary>
        /// Set only after all four delegates are bound and SuInitialize has returned; every public
        /// query tests it first.
        /// </summary>
        private bool m_bIntialed = false;

        private BravafenUtilsWrapper()
        {
            Initialize();
        }

        /// <summary>
        /// SuDetach runs before FreeLibrary because the delegates point into the module and cannot
        /// be called once it is unloaded. Failures are swallowed, and the handle is cleared either
        /// way.
        /// </summary>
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
                // A missing key, a missing value, or a value that is not a string all leave the
                // library unloaded and m_bIntialed false.
                RegistryKey regKeyCurrent = Registry.LocalMachine.OpenSubKey(SUDLL_DIR);

                if (regKeyCurrent != null)
                {
                    string dllname = regKeyCurrent.GetValue(SUDLL_NAME) as string;
                    regKeyCurrent.Close();

                    if (dllname != null)
                    {
                        // LoadLibrary returns zero on failure, and in that case nothing is bound.
                        m_DllModule = LoadLibrary(dllname);

                        if (IntPtr.Zero != m_DllModule)
                        {
                            IntPtr initProc = GetProcAddress(m_DllModule, "SuInitialize");
                            IntPtr machineIdProc = GetProcAddress(m_DllModule, "SuGetMachineIDEx");
                            IntPtr detachProc = GetProcAddress(m_DllModule, "SuDetach");
                            IntPtr isSupportedFuncProc = GetProcAddress(m_DllModule, "SuIsSupportedFunction");

                            // All four exports must be present; if any one is missing, none of
                            // them is bound.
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
                                    // Initialization happens before the flag is set, so the
                                    // queries never reach an uninitialized library. If this call
                                    // throws, the catch leaves the flag false and the cleanup
                                    // below unloads the module.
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

            // Every failure path, including exceptions, comes through here. It frees the module
            // and nulls the delegates, so no delegate is left pointing into an unloaded library.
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
                // Short-circuit evaluation means the delegate, which is null when not initialized,
                // is only invoked after the flag check. On failure enMachineID keeps the caller's
                // value.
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

            // Reset first, so every failing path reports Unknown.
            machineType = MachineType.Unknown;
            try
            {
                // The four requests are tried in this order. Example: if the first is unsupported
                // and the second is supported, the method returns true with OldMachine, and the
                // third and fourth are never sent.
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

        /// <summary>
        /// Reads the Battery Care function setting from the driver; false when the library is not
        /// loaded or the call fails.
        /// </summary>
        public bool SuCallDriver(ref UInt32 uiParam)
        {
            bool isSuccess = false;
            try
            {
                // When not initialized, no lookup is made and the method returns false without
                // calling native code.
                IntPtr callDriverProc = m_bIntialed ? GetProcAddress(m_DllModule, "SuCallDriver") : IntPtr.Zero;
                if (callDriverProc != IntPtr.Zero)
                {
                    SuCallDriverHandler callDriver = Marshal.GetDelegateForFunctionPointer(callDriverProc, typeof(SuCallDriverHandler)) as SuCallDriverHandler;
                    // Uses the same descriptor as the first check in SuIsSupportedFunction.
                    // uiParam goes to the driver by reference, so the caller's variable receives
                    // what the driver writes.
                    SuCDType stSuCDType = new SuCDType(0, 1, 0x136, 0);
                    isSuccess = callDriver != null && callDriver(ref stSuCDType, ref uiParam);
                }
            }
            catch (Exception)
            {
                isSuccess = false;
            }

            return isSuccess;
        }
            /// <summary>
        /// Whether the machine reports the Battery Care function.
        /// </summary>
        public bool IsSupportBatteryCare()
        {
            // The machine type is discarded; the result is true when any of the four requests is
            // supported.
            MachineType machineType = MachineType.Unknown;
            return SuIsSupportedFunction(ref machineType);
        }

        /// <summary>
        /// Whether the driver reports function 0x13A (boot into BIOS setup) as supported.
        /// </summary>
        public bool IsSupportRebootToBIOS()
        {
            bool isSupport = false;
            try
            {
                // A one-in, zero-out descriptor, identical to the one SetBIOSSetupFlag sends.
                SuCDType stSuCDType = new SuCDType(1, 0, 0x13A, 0x1);
                isSupport = m_bIntialed && m_SuIsSupportedFunction != null && m_SuIsSupportedFunction(ref stSuCDType);
            }
            catch (Exception)
            {
                isSupport = false;
            }
            return isSupport;
        }

        /// <summary>
        /// Asks the driver to enter BIOS setup on the next boot; only sent when supported.
        /// </summary>
        public bool SetBIOSSetupFlag()
        {
            bool isSuccess = false;
            // The value the driver receives with the BIOS setup request.
            UInt32 uiParam = 1;
            try
            {
                IntPtr callDriverProc = m_bIntialed ? GetProcAddress(m_DllModule, "SuCallDriver") : IntPtr.Zero;
                // Both the support check and the export lookup must succeed before anything is
                // sent; otherwise the result is false.
                if (IsSupportRebootToBIOS() && callDriverProc != IntPtr.Zero)
                {
                    SuCallDriverHandler callDriver = Marshal.GetDelegateForFunctionPointer(callDriverProc, typeof(SuCallDriverHandler)) as SuCallDriverHandler;
                    SuCDType stSuCDType = new SuCDType(1, 0, 0x13A, 0x1);
                    isSuccess = callDriver != null && callDriver(ref stSuCDType, ref uiParam);
                }
            }
            catch (Exception)
            {
                isSuccess = false;
            }
            return isSuccess;
        }

        /// <summary>
        /// Wireless switch state read from the driver (bit 0 set when wireless is on).
        /// </summary>
        public bool SuCallDriverForWireless(out UInt32 uiParam)
        {
            // Zeroed first, so the caller sees 0 whenever the request fails or is not sent.
            uiParam = 0;
            return CallWirelessDriver(0, 1, 0x2, ref uiParam);
        }

        public bool SuCallDriverForGetWLANState(out UInt32 uiParam)
        {
            uiParam = 0;
            return CallWirelessDriver(0, 1, 0x3, ref uiParam);
        }

        public bool SuCallDriverForSetWLANState()
        {
            // The set methods take no argument. Each sends a fixed value (3 here, 7 for WWAN) as a
            // one-in, zero-out request.
            UInt32 uiParam = 3;
            return CallWirelessDriver(1, 0, 0x4, ref uiParam);
        }

        public bool SuCallDriverForGetWWANState(out UInt32 uiParam)
        {
            uiParam = 0;
            return CallWirelessDriver(0, 1, 0x7, ref uiParam);
        }

        public bool SuCallDriverForSetWWANState()
        {
            UInt32 uiParam = 7;
            return CallWirelessDriver(1, 0, 0x8, ref uiParam);
        }

        public bool SuCallDriverForIsWWANPresence(out UInt32 uiParam)
        {
            uiParam = 0;
            // Sends command 0 with an output size of 7, the same sizes the support checks in
            // CallWirelessDriver use.
            return CallWirelessDriver(0, 7, 0, ref uiParam);
        }

        /// <summary>
        /// Sends a wireless request: function 0x135 where the driver supports it, else the older
        /// 0x124; false when neither is supported or the library is not loaded.
        /// </summary>
        private bool CallWirelessDriver(ushort usSizeIn, ushort usSizeOut, byte ucCommand, ref UInt32 uiParam)
        {
            bool isSuccess = false;
            try
            {
                IntPtr callDriverProc = m_bIntialed ? GetProcAddress(m_DllModule, "SuCallDriver") : IntPtr.Zero;
                if (callDriverProc != IntPtr.Zero && m_SuIsSupportedFunction != null)
                {
                    SuCallDriverHandler callDriver = Marshal.GetDelegateForFunctionPointer(callDriverProc, typeof(SuCallDriverHandler)) as SuCallDriverHandler;
                    // Both support checks run on every call, before the real request, and the
                    // newer function wins. Example: SuCallDriverForWireless passes command 0x2;
                    // with 0x135 unsupported and 0x124 supported, the driver receives SuCDType(0,
                    // 1, 0x124, 0x2).
                    SuCDType stNewCheck = new SuCDType(0, 7, 0x135, 0);
                    SuCDType stOldCheck = new SuCDType(0, 7, 0x124, 0);
                    ushort usFunction = 0;
                    if (m_SuIsSupportedFunction(ref stNewCheck))
                    {
                        usFunction = 0x135;
                    }
                    else if (m_SuIsSupportedFunction(ref stOldCheck))
                    {
                        usFunction = 0x124;
                    }

                    // usFunction stays 0 when neither function is supported, so no request is sent
                    // and the method returns false.
                    if (usFunction != 0 && callDriver != null)
                    {
                        SuCDType stSuCDType = new SuCDType(usSizeIn, usSizeOut, usFunction, ucCommand);
                        isSuccess = callDriver(ref stSuCDType, ref uiParam);
                    }
                }
            }
            catch (Exception)
            {
                isSuccess = false;
            }
            return isSuccess;
        }
    }
}
