/*
 * Loads a native utility library whose path is read from the HKLM key in SUDLL_DIR, binds four of
 * its exports to delegates, and exposes them through a lazily created singleton. Every public
 * query builds SuCDType descriptors and either asks the library whether a function is supported or
 * calls its driver entry with one. Results come back as a bool plus a MachineType or an in/out
 * UInt32. The wireless calls first classify the machine through SuIsSupportedWireless, which may
 * reload the library, and then pick the new or old descriptor. All instance work is serialized on
 * the same static padlock that guards singleton creation, and a static helper writes string values
 * under HKLM.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Security.Principal;
namespace BatteryCheckBL
{
    public class BravafenUtilsWrapper
    {
        /// <summary>
        /// Set on the first read of Instance and never replaced, so the library load in the
        /// constructor happens once per process unless SuIsSupportedWireless reloads it.
        /// </summary>
        static BravafenUtilsWrapper bravafenUtilsWrapper = null;
        /// <summary>
        /// Guards both singleton creation and every instance method. Monitor locks are re-entrant,
        /// so the call-driver methods can hold it and still call SuIsSupportedWireless, and
        /// SetBIOSSetupFlag can call IsSupportRebootToBIOS.
        /// </summary>
        static readonly object padlock = new object();

        /// <summary>
        /// Classification returned by the probing methods. Unknown is also what every probe reports
        /// when the library did not load or a call threw.
        /// </summary>
        public enum MachineType
        {
            Unknown = 0,
            NewMachine = 1,
            OldMachine = 2
        }
        
        public static BravafenUtilsWrapper Instance
        {
            get
            {
                // Double-checked creation: the outer test skips the lock once the instance exists,
                // and the inner one stops two threads that both saw null from each constructing
                // the wrapper and loading the library twice.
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
        /// Descriptor passed by reference to the native entry points. A C# struct is laid out
        /// sequentially by default, so the three ushort fields followed by the three byte fields,
        /// in this order, are what the native side receives; reordering or retyping them changes
        /// the bytes passed.
        /// </summary>
        public struct SuCDType
        {
            private ushort m_usSizeIn;
            private ushort m_usSizeOut;
            private ushort m_usSNCXPiFNum;
            private byte m_ucSNCXPiFCmd;
            private byte m_ucSPICCmd;
            private byte m_ucIsSPICSet;

            /// <summary>
            /// Leaves both trailing byte fields zero. The constructors differ only in how many
            /// trailing bytes they set, and every descriptor built in this class uses this
            /// four-argument form.
            /// </summary>
            public SuCDType(ushort usSizeIn, ushort usSizeOut, ushort usSNCXPiFNum, byte ucSNCXPiFCmd)
            {
                this.m_usSizeIn = usSizeIn;
                this.m_usSizeOut = usSizeOut;
                this.m_usSNCXPiFNum = usSNCXPiFNum;
                this.m_ucSNCXPiFCmd = ucSNCXPiFCmd;
                m_ucSPICCmd = 0;
                this.m_ucIsSPICSet = 0;
            }

            public SuCDType(ushort usSizeIn, ushort usSizeOut, ushort usSNCXPiFNum, byte ucSNCXPiFCmd, byte ucSPICCmd)
            {
                this.m_usSizeIn = usSizeIn;
                this.m_usSizeOut = usSizeOut;
                this.m_usSNCXPiFNum = usSNCXPiFNum;
                this.m_ucSNCXPiFCmd = ucSNCXPiFCmd;
                this.m_ucSPICCmd = ucSPICCmd;
                this.m_ucIsSPICSet = 0;
            }

            public SuCDType(ushort usSizeIn, ushort usSizeOut, ushort usSNCXPiFNum, byte ucSNCXPiFCmd, byte ucSPICCmd,
                byte ucIsSPICSet)
            {
                this.m_usSizeIn = usSizeIn;
                this.m_usSizeOut = usSizeOut;
                this.m_usSNCXPiFNum = usSNCXPiFNum;
                this.m_ucSNCXPiFCmd = ucSNCXPiFCmd;
                this.m_ucSPICCmd = ucSPICCmd;
                this.m_ucIsSPICSet = ucIsSPICSet;
            }
        }

        // Entry points exported by the shared utility library.
        private delegate bool SuCallDriverHandler(ref SuCDType rstSuCDType, ref UInt32 pdwParam);
        /// <summary>
        /// These signatures must match the exports bound in Initialize. SuCDType and the UInt32 go
        /// by reference so the native code can read and write the caller's copies, which is how
        /// driver results reach uiParam.
        /// </summary>
        private delegate void SuDetach();
        private delegate void SuInitialize(int iInitType);
        private delegate bool SuIsSupportedFunctionHandler(ref SuCDType rstSuCDType);


        /// <summary>
        /// Name of the value under the SUDLL_DIR key whose data is the path handed to LoadLibrary;
        /// it is a value name, not a file opened directly.
        /// </summary>
        private const string SUDLL_NAME = "BravafenUtils.dll";
        private const string SUDLL_DIR = @"Software\Sony Corporation\Shared Info\Shared Dlls";
        private const string SUDLL_VERSION = "version";
        private const string SUDLL_VERSION_DIR = @"Software\Sony Corporation\Shared Info\AppDB\Sony Shared Library";

        /// <summary>
        /// Passed to SuInitialize once per successful load in Initialize.
        /// </summary>
        private const int SU_INIT_SUGETMACHINEID = 1; //initialize options


        /// <summary>
        /// Must equal REGISTRY_SONY_KEY plus the child name that SetRegistryValue creates,
        /// otherwise the value write opens a key the creation step never made.
        /// </summary>
        private const string REGISTRY_SUB_KEY_MITEVEL = @"SOFTWARE\Sony Corporation\PELVOVAN Care";
        private const string REGISTRY_SONY_KEY = @"SOFTWARE\Sony Corporation";

        #region Pinvoke
        /// <summary>
        /// GetProcAddress takes an ANSI export name, hence CharSet.Ansi here.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet=CharSet.Ansi)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

        [DllImport("kernel32.dll", EntryPoint = "FreeLibrary")]
        private static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary")]
        private static extern IntPtr LoadLibrary(string lpFileName);
        #endregion

        // Pointer for entry point within dynamic link library
        private IntPtr m_DllModule = IntPtr.Zero;

        //Delegators for entry point
        private SuInitialize m_SuInitialize = null;
        private SuDetach m_SuDetach = null;
        private SuIsSupportedFunctionHandler m_SuIsSupportedFunction = null;
        private SuCallDriverHandler m_SuCallDriver = null;

        //Initialized or not
        private bool m_bIntialed = false;

        /// <summary>
        /// Constructor
        /// </summary>
        private BravafenUtilsWrapper()
        {
            // Runs the load once, inside the lock taken by Instance. Its bool result is not kept,
            // so later methods test m_bIntialed instead.
            Initialize();
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~BravafenUtilsWrapper()
        {
            // Detaches and frees the library if the finalizer runs. While the static field holds
            // the singleton it is not collected, so this does not happen during normal use.
            Uninitialize();
        }


        /// <summary>
        /// load dll and get the delegate.
        /// </summary>
        /// <returns></returns>
        private bool Initialize()
        {
            // Reads the library path from HKLM, loads it, and resolves five exports, all of which
            // must be non-zero, SuGetMachineIDEx included even though it gets no delegate. Only
            // when the four delegates are built does it call SuInitialize and set m_bIntialed.
            IntPtr initProc = IntPtr.Zero;
            IntPtr machineIdProc = IntPtr.Zero;
            IntPtr isSupportedFuncProc = IntPtr.Zero;
            IntPtr callDriver = IntPtr.Zero;
            IntPtr detachProc = IntPtr.Zero;

            // Check if BravafenUtils.dll exists
            try
            {
                // Opened read-only. A missing key leaves m_bIntialed false, and any exception in
                // the whole sequence is swallowed, so a machine without the library just ends up
                // uninitialized.
                RegistryKey regKeyCurrent = Registry.LocalMachine.OpenSubKey(SUDLL_DIR);

                if (regKeyCurrent != null)
                {
                    string dllname = regKeyCurrent.GetValue(SUDLL_NAME).ToString();

                    regKeyCurrent.Close();

                    if (dllname != null)
                    {
                        // Load Dll
                        m_DllModule = LoadLibrary(dllname);

                        // A zero handle means the path did not load; the cleanup below then has
                        // nothing to free.
                        if (IntPtr.Zero != m_DllModule)
                        {
                            //get entry point
                            initProc = GetProcAddress(m_DllModule, "SuInitialize");

                            //not necessary in current wrapper
                            IntPtr lastErrorProc = GetProcAddress(m_DllModule, "SuGetLastErrorCode");

                            //not necessary in current wrapper
                            machineIdProc = GetProcAddress(m_DllModule, "SuGetMachineIDEx");

                            detachProc = GetProcAddress(m_DllModule, "SuDetach");
                            isSupportedFuncProc = GetProcAddress(m_DllModule, "SuIsSupportedFunction");
                            callDriver = GetProcAddress(m_DllModule, "SuCallDriver");

                            //check import proc
                            if ((initProc != IntPtr.Zero) && (machineIdProc != IntPtr.Zero) && (isSupportedFuncProc != IntPtr.Zero)
                                && (callDriver != IntPtr.Zero) && (detachProc != IntPtr.Zero))
                            {
                                //create delegator when importing function is valid
                                m_SuInitialize = Marshal.GetDelegateForFunctionPointer(initProc, typeof(SuInitialize)) 
                                        as SuInitialize;
                                m_SuDetach = Marshal.GetDelegateForFunctionPointer(detachProc, typeof(SuDetach)) as SuDetach;
                                m_SuIsSupportedFunction = Marshal.GetDelegateForFunctionPointer(isSupportedFuncProc, 
                                        typeof(SuIsSupportedFunctionHandler)) as SuIsSupportedFunctionHandler;
                                m_SuCallDriver = Marshal.GetDelegateForFunctionPointer(callDriver, 
                                        typeof(SuCallDriverHandler)) as SuCallDriverHandler;

                                //check delegator
                                if ((m_SuInitialize != null) && (m_SuIsSupportedFunction != null)
                                    && (m_SuCallDriver != null) && (m_SuDetach != null))
                                {
                                    // Called only after every delegate is bound, so a partly
                                    // resolved library is never initialized and never detached.
                                    m_SuInitialize(SU_INIT_SUGETMACHINEID);
                                    m_bIntialed = true;
                                }
                            }
                        }
                    }// BravafenUtils.dll KEY was not found!!
                }// Shared Dlls KEY was not found!!
            }
            catch
            {
            }

            // Every failure after LoadLibrary lands here. The module is released and the delegates
            // are nulled so that none of them outlives the code it points into.
            if (!m_bIntialed)
            {
                if (IntPtr.Zero != m_DllModule)
                {
                    FreeLibrary(m_DllModule);
                    m_DllModule = IntPtr.Zero;
                }

                m_SuDetach = null;
                m_SuInitialize = null;
                m_SuIsSupportedFunction = null;
                m_SuCallDriver = null;
            }

            return m_bIntialed;
        }

        /// <summary>
        /// Free the dynamic link library. clear the Module pointer and delegate.
        /// </summary>
        private void Uninitialize()
        {
            // SuDetach is called only for a load that completed SuInitialize, pairing each
            // initialize with one detach.
            if (m_bIntialed)
            {
                //call detach after finished using current dll
                if (m_SuDetach != null)
                {
                    m_SuDetach();
                }
                m_bIntialed = false;
            }

            // Freeing comes after detach so the detach code is still mapped while it runs. The
            // handle is zeroed so a second Uninitialize skips FreeLibrary.
            if (IntPtr.Zero != m_DllModule)
            {
                FreeLibrary(m_DllModule);
                m_DllModule = IntPtr.Zero;
            }

            m_SuDetach = null;
            m_SuInitialize = null;
            m_SuIsSupportedFunction = null;
            m_SuCallDriver = null;
        }

        #region module function

        /// <summary>
        /// Checks wireless support; the library is initialized again when neither check succeeds.
        /// </summary>
        /// <param name="machineType"></param>
        /// <returns></returns>
        public bool SuIsSupportedWireless(ref MachineType machineType)
        {
            // Probes the 0x135 (new) and 0x124 (old) descriptors and reports the first one
            // supported, with new taking precedence. Both use sizes (0, 7) and command 0, the same
            // pair SuCallDriverForIsWWANPresence sends to the driver.
            bool isSupport = false;

            //default value
            machineType = MachineType.Unknown;
            // The lock covers the whole try statement, so the probes, any reload and the repeated
            // probes all happen under one hold of padlock.
            lock (padlock)
            try
            {
                //check parameter 0/7/309
                SuCDType StSuCDType = new SuCDType(0, 7, 0x135, 0);
                SuCDType uiStOldWirelessSuCDType = new SuCDType(0, 7, 0x124, 0);
                // Without a loaded library nothing is probed, and the method returns false with
                // Unknown.
                if (m_bIntialed && m_SuIsSupportedFunction != null)
                {
                    bool tempnewcheck = m_SuIsSupportedFunction(ref StSuCDType);
                    bool tempoldcheck = m_SuIsSupportedFunction(ref uiStOldWirelessSuCDType);

                    // When neither probe succeeds, the library is unloaded and loaded again, and
                    // each descriptor is then probed a second time below. If the reload fails, the
                    // delegate is null, the second probe throws, and the catch returns false with
                    // Unknown.
                    if (!tempnewcheck && !tempoldcheck)
                    {
                        Uninitialize();
                        Initialize();
                    }

                    //check parameter 0/7/309
                    if (tempnewcheck || m_SuIsSupportedFunction(ref StSuCDType))
                    {
                        // Reached when the first probe or its repeat succeeds. The repeat runs
                        // only when the first attempt failed, because || short-circuits.
                        isSupport = true;
                        machineType = MachineType.NewMachine;
                    }
                    //check parameter 0/7/292, only for old wireless
                    else if (tempoldcheck || m_SuIsSupportedFunction(ref uiStOldWirelessSuCDType))
                    {
                        // Example: new probe false and old probe true skips the reload, repeats
                        // the new probe once, and lands here with OldMachine.
                        isSupport = true;
                        machineType = MachineType.OldMachine;
                    }
                    else
                    {
                        machineType = MachineType.Unknown;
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
        /// Runs up to four support probes in fixed order and stops at the first hit: 0x136 gives
        /// NewMachine, 0x115 OldMachine, 0x13F NewMachine, and 0x170 with command 0x55 NewMachine.
        /// Only 0x115 yields OldMachine, and unlike SuIsSupportedWireless no reload is tried when
        /// all four fail.
        /// </summary>
        public bool SuIsSupportedFunction(ref MachineType machineType)
        {
            bool isSupport = false;

            //default value
            machineType = MachineType.Unknown;
            lock (padlock)
            try
            {
                //check parameter 1/0/310
                SuCDType StSuCDType = new SuCDType(0, 1, 0x136, 0);
                SuCDType uiStOldBTSuCDType = new SuCDType(0, 1, 0x115, 0);
                SuCDType uiStOldWirelessSuCDType = new SuCDType(0, 1, 0x13F, 0);
                SuCDType uiWakeOnLanControl = new SuCDType(0, 1, 0x170, 0x55);


                if (m_bIntialed && m_SuIsSupportedFunction != null)
                {
                    //check parameter 1/0/310
                    if (m_SuIsSupportedFunction(ref StSuCDType))
                    {
                        isSupport = true;
                        machineType = MachineType.NewMachine;
                    }
                    //check parameter 1/0/277, only for old BT
                    else if (m_SuIsSupportedFunction(ref uiStOldBTSuCDType))
                    {
                        isSupport = true;
                        machineType = MachineType.OldMachine;
                    }
                    //check parameter 1/0/319, only for old wireless
                    else if (m_SuIsSupportedFunction(ref uiStOldWirelessSuCDType))
                    {
                        isSupport = true;
                        machineType = MachineType.NewMachine;
                    }
                    //check parameter 1/0/368, only for WakeOnLANControl
                    else if (m_SuIsSupportedFunction(ref uiWakeOnLanControl))
                    {
                        isSupport = true;
                        machineType = MachineType.NewMachine;
                    }
                    else
                    {
                        machineType = MachineType.Unknown;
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
        #endregion

        #region api

        /// <summary>
        /// Call Driver for VSC
        /// </summary>
        /// <param name="uiParam"></param>
        /// <returns></returns>
        public bool SuCallDriverForWireless(ref UInt32 uiParam)
        {
            // Classifies the machine with SuIsSupportedWireless, then sends command 0x2 through
            // the new 0x135 or the old 0x124 descriptor. Because machineType holds one value, at
            // most one driver call runs; Unknown means none runs and false is returned. uiParam
            // carries the value in and whatever the driver writes back out.
            bool isSuccess = false;
            lock (padlock)
            try
            {
                //call driver parameter
                SuCDType StSuCDType = new SuCDType(0, 1, 0x135, 0x2);
                SuCDType uiStOldWirelessSuCDType = new SuCDType(0, 1, 0x124, 0x2);
                MachineType machineType = MachineType.Unknown;
                // Its return value is ignored; only machineType decides which descriptor is used.
                this.SuIsSupportedWireless(ref machineType);

                // m_bIntialed is checked after classification because the reload inside
                // SuIsSupportedWireless may have left the library unloaded.
                if (m_bIntialed && m_SuCallDriver != null && machineType == MachineType.NewMachine
                    && m_SuCallDriver(ref StSuCDType, ref uiParam))
                {
                    isSuccess = true;
                }

                if (m_bIntialed && m_SuCallDriver != null && machineType == MachineType.OldMachine
                        && m_SuCallDriver(ref uiStOldWirelessSuCDType, ref uiParam))
                {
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
        /// Call Driver for VSC, get WLAN state
        /// </summary>
        /// <param name="uiParam"></param>
        /// <returns></returns>
        public bool SuCallDriverForGetWLANState(ref UInt32 uiParam)
        {
            // Same flow as SuCallDriverForWireless with command 0x3; the (0, 1) sizes match the
            // other getters.
            bool isSuccess = false;
            lock (padlock)
            try
            {

                //call driver parameter
                SuCDType StSuCDType = new SuCDType(0, 1, 0x135, 0x3);
                SuCDType uiStOldWirelessSuCDType = new SuCDType(0, 1, 0x124, 0x3);
                MachineType machineType = MachineType.Unknown;
                this.SuIsSupportedWireless(ref machineType);


                if (m_bIntialed && m_SuCallDriver != null && machineType == MachineType.NewMachine
                        && m_SuCallDriver(ref StSuCDType, ref uiParam))
                {
                    isSuccess = true;
                }

                if (m_bIntialed && m_SuCallDriver != null && machineType == MachineType.OldMachine
                        && m_SuCallDriver(ref uiStOldWirelessSuCDType, ref uiParam))
                {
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
        /// Call Driver for VSC, get WWAN state
        /// </summary>
        /// <param name="uiParam"></param>
        /// <returns></returns>
        public bool SuCallDriverForGetWWANState(ref UInt32 uiParam)
        {
            // Same flow as SuCallDriverForWireless with command 0x7.
            bool isSuccess = false;
            lock (padlock)
            try
            {

                //call driver parameter
                SuCDType StSuCDType = new SuCDType(0, 1, 0x135, 0x7);
                SuCDType uiStOldWirelessSuCDType = new SuCDType(0, 1, 0x124, 0x7);
                MachineType machineType = MachineType.Unknown;
                this.SuIsSupportedWireless(ref machineType);

                if (m_bIntialed && m_SuCallDriver != null && machineType == MachineType.NewMachine
                        && m_SuCallDriver(ref StSuCDType, ref uiParam))
                {
                    isSuccess = true;
                }

                if (m_bIntialed && m_SuCallDriver != null && machineType == MachineType.OldMachine
                        && m_SuCallDriver(ref uiStOldWirelessSuCDType, ref uiParam))
                {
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
        /// Call Driver for VSC, set WLAN state
        /// </summary>
        /// <returns></returns>
        public bool SuCallDriverForSetWLANState()
        {
            // Setter form: the descriptors use sizes (1, 0) with command 0x4. The input value 3 is
            // fixed here rather than supplied, so the caller gets only success or failure.
            bool isSuccess = false;
            lock (padlock)
            try
            {

                //call driver parameter
                SuCDType StSuCDType = new SuCDType(1, 0, 0x135, 0x4);
                SuCDType uiStOldWirelessSuCDType = new SuCDType(1, 0, 0x124, 0x4);
                UInt32 uiParam = 3;
                MachineType machineType = MachineType.Unknown;
                this.SuIsSupportedWireless(ref machineType);


                if (m_bIntialed && m_SuCallDriver != null && machineType == MachineType.NewMachine
                        && m_SuCallDriver(ref StSuCDType, ref uiParam))
                {
                    isSuccess = true;
                }

                if (m_bIntialed && m_SuCallDriver != null && machineType == MachineType.OldMachine
                        && m_SuCallDriver(ref uiStOldWirelessSuCDType, ref uiParam))
                {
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
        /// Call Driver for VSC, set WWAN state
        /// </summary>
        /// <returns></returns>
        public bool SuCallDriverForSetWWANState()
        {
            // Setter form with command 0x8 and the fixed input value 7; the flow and result are
            // otherwise as in SuCallDriverForSetWLANState.
            bool isSuccess = false;
            lock (padlock)
            try
            {

                //call driver parameter
                SuCDType StSuCDType = new SuCDType(1, 0, 0x135, 0x8);
                SuCDType uiStOldWirelessSuCDType = new SuCDType(1, 0, 0x124, 0x8);
                UInt32 uiParam = 7;
                MachineType machineType = MachineType.Unknown;
                this.SuIsSupportedWireless(ref machineType);


                if (m_bIntialed && m_SuCallDriver != null && machineType == MachineType.NewMachine
                        && m_SuCallDriver(ref StSuCDType, ref uiParam))
                {
                    isSuccess = true;
                }

                if (m_bIntialed && m_SuCallDriver != null && machineType == MachineType.OldMachine
                        && m_SuCallDriver(ref uiStOldWirelessSuCDType, ref uiParam))
                {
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
        /// Call Driver for VSC, check WWAN presence
        /// </summary>
        /// <param name="uiParam"></param>
        /// <returns></returns>
        public bool SuCallDriverForIsWWANPresence(ref UInt32 uiParam)
        {
            // Sends the exact (0, 7, command 0) descriptors that SuIsSupportedWireless probes, but
            // through the driver call, so uiParam receives a result.
            bool isSuccess = false;
            lock (padlock)
            try
            {

                //call driver parameter
                SuCDType StSuCDType = new SuCDType(0, 7, 0x135, 0);
                SuCDType uiStOldWirelessSuCDType = new SuCDType(0, 7, 0x124, 0);
                MachineType machineType = MachineType.Unknown;
                this.SuIsSupportedWireless(ref machineType);

                if (m_bIntialed && m_SuCallDriver != null && machineType == MachineType.NewMachine
                        && m_SuCallDriver(ref StSuCDType, ref uiParam))
                {
                    isSuccess = true;
                }

                if (m_bIntialed && m_SuCallDriver != null && machineType == MachineType.OldMachine
                        && m_SuCallDriver(ref uiStOldWirelessSuCDType, ref uiParam))
                {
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
        /// Call Driver for VSC with each of the standard function parameters
        /// </summary>
        /// <param name="uiParam"></param>
        /// <returns></returns>
        public bool SuCallDriver(ref UInt32 uiParam)
        {
            // Unlike the probes, all four driver calls run unconditionally, and true means at
            // least one succeeded. The same uiParam goes by reference to each call in turn, so
            // each call sees what the one before left in it.
            bool isSupport = false;
            lock (padlock)
            try
            {
                //check parameter 1/0/310
                SuCDType StSuCDType = new SuCDType(0, 1, 0x136, 0);
                SuCDType uiStOldBTSuCDType = new SuCDType(0, 1, 0x115, 0);
                SuCDType uiStOldWirelessSuCDType = new SuCDType(0, 1, 0x13F, 0);
                SuCDType uiWakeOnLanControl = new SuCDType(0, 1, 0x170, 0x55);


                if (m_bIntialed && m_SuCallDriver != null)
                {
                    if (m_SuCallDriver(ref StSuCDType, ref uiParam))
                    {
                        isSupport = true;
                    }

                    if (m_SuCallDriver(ref uiStOldBTSuCDType, ref uiParam))
                    {
                        isSupport = true;
                    }
                    //check parameter 1/0/319, only for old wireless
                    if (m_SuCallDriver(ref uiStOldWirelessSuCDType, ref uiParam))
                    {
                        isSupport = true;
                    }

                    //check parameter 1/0/368, only for WakeOnLANControl
                    if (m_SuCallDriver(ref uiWakeOnLanControl, ref uiParam))
                    {
                        isSupport = true;
                    }
                }
            }
            catch (Exception)
            {
                isSupport = false;
            }
            return isSupport;
        }

        #endregion
        /// <summary>
        /// Check whether machine support Reboot to BIOS.
        /// 
        /// 1 Supported
        /// 0 Unsupported
        /// </summary>
        /// <returns></returns>
        public bool IsSupportRebootToBIOS()
        {
            // One probe with the (1, 0, 0x13A, 0x1) descriptor, the same one SetBIOSSetupFlag then
            // sends to the driver. Any exception leaves the result false, and nothing is logged.
            bool isSupport = false;
            lock (padlock)
            try
            {
                //check parameter 1/0/314
                SuCDType StSuCDType = new SuCDType(1, 0, 0x13A, 0x1);
                if (m_bIntialed && m_SuIsSupportedFunction(ref StSuCDType))
                {
                    isSupport = true;
                }
            }
            catch (Exception)
            {
            }
            return isSupport;
        }

        /// <summary>
        /// Set BIOS setup flag for reboot.
        /// </summary>
        /// <returns></returns>
        public Boolean SetBIOSSetupFlag()
        {
            // Support is checked first, re-entering padlock inside IsSupportRebootToBIOS, so the
            // driver is called only for a descriptor the library reports as supported. The fixed
            // input value 1 is sent.
            bool isSuccess = false;
            UInt32 uiParam = 1;
            lock (padlock)
            try
            {
                //call driver parameter
                SuCDType StSuCDType = new SuCDType(1, 0, 0x13A, 0x1);
                if (IsSupportRebootToBIOS() && m_SuCallDriver != null && m_SuCallDriver(ref StSuCDType, ref uiParam))
                {
                    isSuccess = true;
                }
            }
            catch
            {
                isSuccess = false;
            }
            
            return isSuccess;
        }

        #region static function
        /// <summary>
        /// Makes sure the PELVOVAN Care key exists under HKLM, then writes the string value. Both
        /// steps need write access to HKLM. Returns false for an empty name or value, or when the
        /// key cannot be opened for writing.
        /// </summary>
        public static Boolean SetRegistryValue(string strItem, string strValue)
        {
            Boolean bSetResult = false;

            // Check PELVOVAN Care sub registry if existed or not, if sub registry
            // PELVOVAN Care not exist then create new one.
            try
            {
                // The parent is opened writable because CreateSubKey needs write access on it. If
                // the parent does not exist, nothing is created and the write below finds no key.
                RegistryKey parentRegistryKey = Registry.LocalMachine.OpenSubKey(REGISTRY_SONY_KEY, true);

                if (parentRegistryKey != null)
                {
                    RegistryKey mitevelRegistryKey = parentRegistryKey.OpenSubKey("PELVOVAN Care");
                    if (mitevelRegistryKey != null)
                    {
                        mitevelRegistryKey.Close();
                    }
                    else
                    {
                        // This child name must match the last segment of REGISTRY_SUB_KEY_MITEVEL,
                        // which is what the second step opens.
                        parentRegistryKey.CreateSubKey("PELVOVAN Care");
                    }

                    parentRegistryKey.Close();
                }
            }
            catch (Exception)
            {   // do nothing
            }

            // Set registry value
            if (!String.IsNullOrEmpty(strItem) && !String.IsNullOrEmpty(strValue))
            {
                try
                {
                    // Failures in the first step are ignored, and this open decides the result: a
                    // null key gives false, and any exception while writing is swallowed, also
                    // giving false.
                    RegistryKey regKeyCurrent = Registry.LocalMachine.OpenSubKey(REGISTRY_SUB_KEY_MITEVEL, true);

                    if (regKeyCurrent != null)
                    {
                        // A string passed to SetValue is stored as REG_SZ, overwriting any
                        // existing value of the same name.
                        regKeyCurrent.SetValue(strItem, strValue);
                        bSetResult = true;
                    }

                    regKeyCurrent.Close();
                }
                catch
                {
                }
            }

            return bSetResult;
        }
        #endregion
    }
}
