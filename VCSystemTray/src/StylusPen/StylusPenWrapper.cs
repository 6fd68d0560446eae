using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace VCSystemTray.StylusPen
{
    /// <summary>
    /// StylusPenDetectionWrapper class use to invoke functions from 
    /// NTrigSensorAPI.dll. Because the functions are in C dll,
    /// so we use delegate to invoke the functions.
    /// </summary>
    public class StylusPenWrapper
    {
        #region Delegate
        // Delegate of the fnDeInitAPI in NTrigSensorAPI.dll.
        private delegate void fnDeInitAPI();
        // Delegate of the fnGetCalibrationStatus in NTrigSensorAPI.dll.
        private delegate NTRIG_STATUS fnGetCalibrationStatus(out NTRIG_CALIBRATION_STATUS CalibrationResult);
        // Delegate of the fnGetCustmerFWVersion in NTrigSensorAPI.dll.
        private delegate NTRIG_STATUS fnGetCustmerFWVersion(IntPtr Buffer, out uint DataSize);
        // Delegate of the fnGetFWVersion in NTrigSensorAPI.dll.
        private delegate NTRIG_STATUS fnGetFWVersion(out ushort PlatformMajor, out ushort PlatformMinor, out ushort ProjectID, out ushort ProjectMajor, out ushort ProjectMinor);
        // Delegate of the fnGetInputMode in NTrigSensorAPI.dll.
        private delegate NTRIG_STATUS fnGetInputMode(out bool PenModeStatus, out bool TouchModeStatus);
        // Delegate of the fnGetPenBatteryMode in NTrigSensorAPI.dll.
        private delegate NTRIG_STATUS fnGetPenBatteryMode(out NTRIG_PEN_BATTERY_STATUS BatteryStaus);
        // Delegate of the fnGetPenButtons in NTrigSensorAPI.dll.
        private delegate NTRIG_STATUS fnGetPenButtons(out NTRIG_PEN_BUTTON_MODE button1, out NTRIG_PEN_BUTTON_MODE button2);
        // Delegate of the fnInitAPI in NTrigSensorAPI.dll.
        private delegate NTRIG_STATUS fnInitAPI();
        // Delegate of the fnIsConnected in NTrigSensorAPI.dll.
        private delegate bool fnIsConnected();
        // Delegate of the fnSetInputMode in NTrigSensorAPI.dll.
        private delegate NTRIG_STATUS fnSetInputMode(bool PenModeStatus, bool TouchModeStatus);
        // Delegate of the fnSetPenButton in NTrigSensorAPI.dll.
        private delegate NTRIG_STATUS fnSetPenButton(NTRIG_PEN_BUTTON_MODE button, uint ButtonId);
        // Delegate of the fnStartCalibration in NTrigSensorAPI.dll.
        private delegate NTRIG_STATUS fnStartCalibration();
        #endregion

        // Delegate variable of the fnInitAPI in NTrigSensorAPI.dll.
        private fnInitAPI _fnInitAPI;
        // Delegate variable of the fnDeInitAPI in NTrigSensorAPI.dll.
        private fnDeInitAPI _fnDeInitAPI;
        // Delegate variable of the fnIsConnected in NTrigSensorAPI.dll.
        private fnIsConnected _fnIsConnected;
        // Delegate variable of the fnStartCalibration in NTrigSensorAPI.dll.
        private fnStartCalibration _fnStartCalibration;
        // Delegate variable of the fnGetCalibrationStatus in NTrigSensorAPI.dll.
        private fnGetCalibrationStatus _fnGetCalibrationStatus;
        // Delegate variable of the fnGetInputMode in NTrigSensorAPI.dll.
        private fnGetInputMode _fnGetInputMode;
        // Delegate variable of the fnSetInputMode in NTrigSensorAPI.dll.
        private fnSetInputMode _fnSetInputMode;
        // Delegate variable of the fnGetFWVersion in NTrigSensorAPI.dll.
        private fnGetFWVersion _fnGetFWVersion;
        // Delegate variable of the fnGetCustmerFWVersion in NTrigSensorAPI.dll.
        private fnGetCustmerFWVersion _fnGetCustmerFWVersion;
        // Delegate variable of the fnGetPenBatteryMode in NTrigSensorAPI.dll.
        private fnGetPenBatteryMode _fnGetPenBatteryMode;
        // Delegate variable of the fnSetPenButton in NTrigSensorAPI.dll.
        private fnSetPenButton _fnSetPenButton;
        // Delegate variable of the fnGetPenButtons in NTrigSensorAPI.dll.
        private fnGetPenButtons _fnGetPenButtons;

        /// <summary>
        /// Store we have initialized delegate or not.
        /// </summary>
        private bool _initializeSucceed = false;

        #region Dll function
        /// <summary>
        /// Import the GetProcAddress function from windows kernel32.dll.
        /// </summary>
        /// <param name="hSSUModule">DLL handle returned by LoadLibrary.</param>
        /// <param name="strProcName">Name of the function we want to invoke.</param>
        /// <returns>Return IntPtr.Zero means failed. Other value means we have successfully retrieved the function.</returns>
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern IntPtr GetProcAddress(IntPtr hSSUModule, string strProcName);

        /// <summary>
        /// Import the FreeLibrary function from windows kernel32.dll.
        /// </summary>
        /// <param name="hSSUModule">Handle of the loaded DLL.</param>
        /// <returns>Return true means successfully free the library.</returns>
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr hSSUModule);

        /// <summary>
        /// Import the LoadLibrary function from windows kernel32.dll.
        /// </summary>
        /// <param name="strFileName">Name of the dll file that want to be loaded.</param>
        /// <returns>The return value is a handle of the DLL module. Zero means fail to load the DLL.</returns>
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibrary(string strFileName);

        /// <summary>
        /// Import the GetLastError function from windows kernel32.dll.
        /// </summary>
        /// <returns>Return value is the calling thread's last-error code value.</returns>
        [DllImport("kernel32.dll")]
        private static extern int GetLastError();
        #endregion

        // Store pen battery status.
        List<NTRIG_PEN_BATTERY_STATUS> _batteryStatusList = new List<NTRIG_PEN_BATTERY_STATUS>()
        {
            NTRIG_PEN_BATTERY_STATUS.NOT_AVAILABLE,
            NTRIG_PEN_BATTERY_STATUS.NOT_AVAILABLE,
            NTRIG_PEN_BATTERY_STATUS.NOT_AVAILABLE
        };

        /// <summary>
        /// Module handle of the sensor library. Zero means it is not loaded. It is freed after a
        /// partial binding failure or by FreeLibraries.
        /// </summary>
        private IntPtr _dllModule = IntPtr.Zero;

        #region Constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        public StylusPenWrapper()
        {

        }
        #endregion

        #region Common function wrapper

        #region Init

        /// <summary>
        /// InitAPI function.
        /// This function initiates the capacitive sensor API library, sets the default settings and opens communication with the capacitive sensor.
        /// </summary>
        /// <returns>Return true if the API is initialized and the device is connected, otherwise false.</returns>
        public bool InitAPI()
        {
            // Returns true only if the library loads, every export binds, fnInitAPI reports
            // SUCCESS and fnIsConnected reports true. Every call loads the library and rebinds all
            // delegates again.
            bool hadPen = false;
            WriteToLog("InitAPI");
            if (InitializeDelegateForFunctionPointer())
            {
                if (_fnInitAPI != null)
                {
                    // The API must initialize successfully before the connection is queried; on
                    // failure this returns false straight away.
                    NTRIG_STATUS retVal = _fnInitAPI();
                    if (retVal == NTRIG_STATUS.SUCCESS)
                    {
                        hadPen = true;
                        WriteToLog("fnInitAPI succeed");
                    }
                    else
                    {
                        WriteToLog("fnInitAPI failed: " + retVal.ToString());
                        return hadPen;
                    }
                }
                if (_fnIsConnected != null)
                {
                    if (_fnIsConnected())
                    {
                        hadPen = true;
                        WriteToLog("fnIsConnected initialized and connected to device");
                    }
                    else
                    {
                        WriteToLog("fnIsConnected initialized and connected to device failed");
                        return hadPen;
                    }
                }
            }
            else
            {
                WriteToLog("Failed to initialize delegate for function pointer");
            }

            return hadPen;
        }
        #endregion

        #region GetInputMode
        /// <summary>
        /// Function GetInputMode.
        /// </summary>
        /// <param name="penModeStatus">Indicates supported pen mode status.</param>
        /// <param name="touchModeStatus">Indicates supported touch mode status.</param>
        /// <returns>Return true if fnGetInputMode returned SUCCESS, otherwise false.</returns>
        public bool GetInputMode(ref bool penModeStatus, ref bool touchModeStatus)
        {
            WriteToLog("GetInputMode");
            bool blRV = false;
            // If binding has not fully succeeded, the refs are left untouched and false is
            // returned.
            if (_initializeSucceed != true || _fnGetInputMode == null)
            {
                return blRV;
            }

            penModeStatus = false;
            touchModeStatus = false;
            // The refs carry the values written by the native call. A disabled pen or touch mode
            // is only logged and still counts as success.
            if (_fnGetInputMode(out penModeStatus, out touchModeStatus) == NTRIG_STATUS.SUCCESS)
            {
                blRV = true;

                if (!penModeStatus)
                {
                    WriteToLog("Pen is disabled");
                }

                if (!touchModeStatus)
                {
                    WriteToLog("Touch is disabled");
                }
            }
            else
            {
                WriteToLog("Failed to call fnGetInputMode method");
            }

            return blRV;
        }
        #endregion

        #region DeInitAPI
        /// <summary>
        /// Function DeInitAPI
        /// </summary>
        public void DeInintAPI()
        {
            WriteToLog("DeInit API");
            // This does nothing unless all exports were bound. It does not unload the library, so
            // call it before FreeLibraries, because the delegates point into the loaded module.
            if(_initializeSucceed != true || _fnDeInitAPI == null)
            {
                return;
            }
            WriteToLog("Succeed to deInit API");
            _fnDeInitAPI();
        }
        #endregion

        #region StartCalibrationStatus
        /// <summary>
        /// Function StartCalibrationStatus
        /// </summary>
        public bool StartCalibrationStatus()
        {
            bool blRV = true;
            WriteToLog("Call fnStartCalibration method in StartCalibrationStatus");
            // Precondition: InitAPI must have bound the delegates first. Otherwise the delegate is
            // null and the call throws NullReferenceException.
            if (_fnStartCalibration() != NTRIG_STATUS.SUCCESS)
            {
                WriteToLog("Failed to call fnStartCalibration method");
                blRV = false;
            }
            return blRV;
        }
        #endregion

        #region GetCalibrationStatus
        /// <summary>
        /// Get calibration status.
        /// </summary>
        /// <param name="status">The calibration status we get.</param>
        public void GetCalibrationStatus(ref NTRIG_CALIBRATION_STATUS status)
        {
            WriteToLog("GetCalibrationStatus");
            // Same precondition as StartCalibrationStatus. A failure is only logged, and the
            // caller receives whatever status the native call wrote back.
            status = NTRIG_CALIBRATION_STATUS.CALIBRATION_STATUS_UNDEFINED;

            if (_fnGetCalibrationStatus(out status) == NTRIG_STATUS.SUCCESS)
            {
                WriteToLog("Get calibration status Succeed");
            }
            else
            {
                WriteToLog("Get calibration status failed");
            }
        }
        #endregion

        #region GetPenBattryMode
        /// <summary>
        /// Function GetPenBattryMode.
        /// </summary>
        public NTRIG_STATUS GetPenBattryMode(ref NTRIG_PEN_BATTERY_STATUS batStatus)
        {
            WriteToLog("GetPenBattryMode");
            NTRIG_STATUS retVal = NTRIG_STATUS.GENERIC_ERROR;
            // Same precondition as StartCalibrationStatus. batStatus is logged and passed back
            // whatever the status, so callers should check the returned code before trusting it.
            retVal = _fnGetPenBatteryMode(out batStatus);
            WriteToLog("GetPenBattryMode battery status is: " + batStatus.ToString());
            return retVal;
        }
        #endregion

        #region WriteToLog
        /// <summary>
        /// Write logs in StylusPenDetection.log file.
        /// </summary>
        /// <param name="log">The message we want to output to the log file.</param>
        public void WriteToLog(string log)
        {
            // Exceptions are swallowed so that logging can never break a caller.
            try
            {
                string logFolder = AppDomain.CurrentDomain.BaseDirectory;
                string logFileName = @"C:\ProgramData\Sony Corporation\VAIO Care\StylusPenDetection.log";

                // Nothing is written unless the file already exists. The file is never created
                // here, so creating it turns logging on.
                if (File.Exists(logFileName))
                {
                    using (StreamWriter writer = File.AppendText(logFileName))
                    {
                        StringBuilder builder = new StringBuilder();
                        // The arguments are placed out of order, so a line reads
                        // "[time]:Category-Stylus pen detection:Priority-High:message". The time
                        // is formatted with the current culture.
                        builder.AppendLine(string.Format("[{0}]:Category-{2}:Priority-{3}:{1}", DateTime.Now, log, "Stylus pen detection", "High"));

                        writer.Write(builder.ToString());
                        writer.Flush();
                        writer.Close();
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region InitializeDelegateForFunctionPointer
        /// <summary>
        /// Load NTrigSensorAPI.dll file and initialize delegates for all
        /// API functions exported by NTrigSensorAPI dll file.
        /// </summary>
        /// <returns>Return true means succeed. Otherwise failed.</returns>
        private bool InitializeDelegateForFunctionPointer()
        {
            string dllLibraryFile = string.Empty;
            bool blRV = true;

            // The library is loaded at runtime from the application folder, so a missing file
            // produces false instead of an exception from a static import.
            dllLibraryFile = AppDomain.CurrentDomain.BaseDirectory + @"NTrigSensorAPI.dll";

            WriteToLog("Library file path: " + dllLibraryFile);
            if (string.IsNullOrEmpty(dllLibraryFile) == false
                && System.IO.File.Exists(dllLibraryFile))
            {
                // LoadLibrary is attempted only when the file exists.
                this._dllModule = LoadLibrary(dllLibraryFile);
            }
            int iErrorCode = GetLastError();

            if (this._dllModule == IntPtr.Zero)
            {
                WriteToLog("this._dllModule == IntPtr.Zero: " + iErrorCode.ToString());
                return false;
            }

            // Exports are resolved one after another, and the first missing export stops the
            // chain. _initializeSucceed becomes true only when all twelve resolve.
            _fnInitAPI = GetDelegateForFunctionPointer<fnInitAPI>(this._dllModule, "fnInitAPI") as fnInitAPI;
            if (_fnInitAPI == null)
            {
                blRV = false;
            }
            else
            {
                _fnDeInitAPI = GetDelegateForFunctionPointer<fnDeInitAPI>(this._dllModule, "fnDeInitAPI") as fnDeInitAPI;
                if (_fnDeInitAPI == null)
                {
                    blRV = false;
                }
                else
                {
                    _fnIsConnected = GetDelegateForFunctionPointer<fnIsConnected>(this._dllModule, "fnIsConnected") as fnIsConnected;
                    if (_fnIsConnected == null)
                    {
                        blRV = false;
                    }
                    else
                    {
                        _fnStartCalibration = GetDelegateForFunctionPointer<fnStartCalibration>(this._dllModule, "fnStartCalibration") as fnStartCalibration;
                        if (_fnStartCalibration == null)
                        {
                            blRV = false;
                        }
                        else
                        {
                            _fnGetCalibrationStatus = GetDelegateForFunctionPointer<fnGetCalibrationStatus>(this._dllModule, "fnGetCalibrationStatus") as fnGetCalibrationStatus;
                            if (_fnGetCalibrationStatus == null)
                            {
                                blRV = false;
                            }
                           else
                            {
                                _fnGetInputMode = GetDelegateForFunctionPointer<fnGetInputMode>(this._dllModule, "fnGetInputMode") as fnGetInputMode;
                                if (_fnGetInputMode == null)
                                {
                                    blRV = false;
                                }
                                else
                                {
                                    _fnSetInputMode = GetDelegateForFunctionPointer<fnSetInputMode>(this._dllModule, "fnSetInputMode") as fnSetInputMode;
                                    if (_fnSetInputMode == null)
                                    {
                                        blRV = false;
                                    }
                                    else
                                    {
                                        _fnGetFWVersion = GetDelegateForFunctionPointer<fnGetFWVersion>(this._dllModule, "fnGetFWVersion") as fnGetFWVersion;
                                        if (_fnGetFWVersion == null)
                                        {
                                            blRV = false;
                                        }
                                        else
                                        {
                                            _fnGetCustmerFWVersion = GetDelegateForFunctionPointer<fnGetCustmerFWVersion>(this._dllModule, "fnGetCustmerFWVersion") as fnGetCustmerFWVersion;
                                            if (_fnGetCustmerFWVersion == null)
                                            {
                                                blRV = false;
                                            }
                                            else
                                            {
                                                _fnGetPenBatteryMode = GetDelegateForFunctionPointer<fnGetPenBatteryMode>(this._dllModule, "fnGetPenBatteryMode") as fnGetPenBatteryMode;
                                                if (_fnGetPenBatteryMode == null)
                                                {
                                                    blRV = false;
                                                }
                                                else
                                                {
                                                    _fnSetPenButton = GetDelegateForFunctionPointer<fnSetPenButton>(this._dllModule, "fnSetPenButton") as fnSetPenButton;
                                                    if (_fnSetPenButton == null)
                                                    {
                                                        blRV = false;
                                                    }
                                                    else
                                                    {
                                                        _fnGetPenButtons = GetDelegateForFunctionPointer<fnGetPenButtons>(this._dllModule, "fnGetPenButtons") as fnGetPenButtons;
                                                        if (_fnGetPenButtons == null)
                                                        {
                                                            blRV = false;
                                                        }
                                                        else
                                                        {
                                                            // This is the only place the flag is set to true,
                                                            // and it is never reset to false.
                                                            _initializeSucceed = true;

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
            }

            // After a partial failure the library is unloaded so that a half-bound module is not
            // kept.
            if (blRV != true && this._dllModule != IntPtr.Zero)
            {
                FreeLibrary(this._dllModule);
                this._dllModule = IntPtr.Zero;
            }

            return blRV;
        }
        #endregion

        #region GetDelegateForFunctionPointer
        /// <summary>
        /// Get the delegate for a function exported by the library.
        /// </summary>
        /// <typeparam name="T">Type of delegate.</typeparam>
        /// <param name="dllModule">The library's file handle.</param>
        /// <param name="functionName">The function we want the special delegate.</param>
        /// <returns>The delegate, or null if the function doesn't exist.</returns>
        private Delegate GetDelegateForFunctionPointer<T>(IntPtr dllModule, string functionName)
        {
            // Returns null for a zero module handle or an empty name without calling the system.
            if (dllModule == IntPtr.Zero || string.IsNullOrEmpty(functionName))
            {
                return null;
            }

            // The name must match the exported symbol exactly.
            IntPtr ptr = GetProcAddress(dllModule, functionName);
            // The function doesn't exist.
            if (ptr == IntPtr.Zero)
            {
                return null;
            }

            // T must be a non-generic delegate type; otherwise
            // Marshal.GetDelegateForFunctionPointer throws ArgumentException. With no
            // UnmanagedFunctionPointer attribute, the platform default calling convention applies.
            Delegate delegateObj = Marshal.GetDelegateForFunctionPointer(ptr, typeof(T));
            return delegateObj;
        }
        #endregion

        #region FreeLibraries
        /// <summary>
        /// FreeLibraries
        /// </summary>
        public void FreeLibraries()
        {
            // Zeroing the handle makes a repeated call do nothing.
            if (this._dllModule != IntPtr.Zero)
            {
                FreeLibrary(this._dllModule);
                this._dllModule = IntPtr.Zero;
            }
        }
        #endregion

        #endregion
    }  
}
