using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using MiteVel.Utilities.VCUtilities.KnownPath;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.ExternalStatus;

namespace CommonPluginBL
{
    /// <summary>
    /// Class used to manage Battery related functions.
    /// </summary>
    public class BatteryManage
    {
        /// <summary>
        /// The helper is looked up beside the running program; this same path is signature-checked,
        /// tested for existence and launched.
        /// </summary>
        private string BATTERY_EXE_PATH = AppDomain.CurrentDomain.BaseDirectory.ToString() + "BatteryModule.exe";

        /// <summary>
        /// The Space character.
        /// </summary>
        private const string SPACE = " ";

        #region DllImport

        /// <summary>
        /// Structure SystemPowerStatus.
        /// </summary>
        private struct SystemPowerStatus
        {
            /// <summary>
            /// The AC Power Line Status.
            /// </summary>
            public byte ACLineStatus;

            /// <summary>
            /// The battery flag.
            /// </summary>
            public byte BatteryFlag;

            /// <summary>
            /// The battery Life Percent.
            /// </summary>
            public byte BatteryLifePercent;

            /// <summary>
            /// The reserved1.
            /// </summary>
            public byte Reserved1;

            /// <summary>
            /// The battery Life Time.
            /// </summary>
            public ulong BatteryLifeTime;

            /// <summary>
            /// The battery Full Life Time.
            /// </summary>
            public ulong BatteryFullLifeTime;
        }

        /// <summary>
        /// Get System Power Status.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetSystemPowerStatus")]
        static extern void GetSystemPowerStatus(ref SystemPowerStatus stSystemPowerStatus);

        #endregion

        /// <summary>
        /// Launches the Battery Module with the specified method.
        /// </summary>
        /// <param name="method">The denoting the operation to be performed by the battery module.</param>
        /// <returns>returns the outcome of the operation.</returns>
        public object BatteryModule(string method)
        {
            // Defaults to the method string itself. Every path that does not capture output,
            // including a failed signature check, an empty method or a missing helper, hands the
            // caller back its own argument.
            object retVal = method;

            // The signature check comes first, so a helper that fails it is never started for any
            // method.
            if ( ! VCCommonFunc.Instance.VerifyDigitalSignature( BATTERY_EXE_PATH) )
            {
                return retVal;
            }

            //if the method is not passed, return
            if (string.IsNullOrEmpty(method))
            {
                return retVal;
            }

            // Only these two methods capture the helper's standard output; they return a
            // List<string> of its lines rather than the method string.
            if (method.Equals("Check") || method.Equals("Log"))
            {
                return retVal = LaunchBatteryModuleGetOutput(method);
            }

            // The external flag is raised only around the launch and cleared both after it and in
            // the catch, so a throwing launch does not leave it set.
            try
            {
                //If the battery module does not exist, return
                if (!System.IO.File.Exists(BATTERY_EXE_PATH))
                {
                    return retVal;
                }

                //Set external state flag before launching external process
                ExternalStatus.SetExternalFlag(true);
                // The quoted helper path is repeated as the first token of the command line; the
                // method follows after one space and is not quoted.
                string arguments = "\"" + BATTERY_EXE_PATH + "\"" + SPACE + method;
                VCCommonFunc.Instance.LaunchProgram(BATTERY_EXE_PATH, arguments, VCPathManager.VCProgramFilesPath, true);
                //Reset external state flag after external process finished.
                ExternalStatus.SetExternalFlag(false);
            }
            catch
            {
                //Reset external state flag after external process finished.
                ExternalStatus.SetExternalFlag(false);
            }
            return retVal;
        }

        /// <summary>
        /// Runs the helper with standard output sent to a file, waits for it to exit and returns
        /// the file's lines; any failure returns the method string.
        /// </summary>
        private object LaunchBatteryModuleGetOutput(string method)
        {
            object retVal = method;
            KnownPathManager km = new KnownPathManager();
            // Fixed file name in common app data; it is deleted before the launch and again in
            // finally, so output from an earlier run is never read back.
            string sFilePath = System.IO.Path.Combine(km.GetKnownPath(KnownPathManager.PathEnum.MiteVelCommonAppDataPath), "BatteryModule.dat");
            SafeFileHandle sfh = null;
            try
            {
                //If the battery module does not exist, return
                if (System.IO.File.Exists(BATTERY_EXE_PATH))
                {
                    //Set external state flag before launching external process
                    ExternalStatus.SetExternalFlag(true);

                    //Delete File if exist.
                    if (System.IO.File.Exists(sFilePath))
                    {
                        NativeMethods.DeleteFile(sFilePath);
                    }

                    // Security attributes.
                    NativeMethods.SECURITY_ATTRIBUTES attributes = new NativeMethods.SECURITY_ATTRIBUTES();
                    attributes.Length = Marshal.SizeOf(attributes);
                    attributes.lpSecurityDescriptor = IntPtr.Zero;
                    // The handle must be inheritable, together with the inherit flag passed to
                    // CreateProcess2, for the child to write into it as its standard output.
                    attributes.bInheritHandle = true;

                    IntPtr NullSecurity = Marshal.AllocHGlobal(Marshal.SizeOf(attributes));

                    Marshal.StructureToPtr(attributes, NullSecurity, true);

                    uint accessToken = 0x40000000; // GENERIC_WRITE
                    // Share mode 0 keeps the file exclusive while this handle is open, which is
                    // why the handle is disposed before the file is reopened for reading.
                    uint shareMode = 0;
                    uint flagsAndAttributes = 0x80; // FILE_ATTRIBUTE_NORMAL

                    // Create the file.
                    sfh = NativeMethods.CreateFile2( sFilePath, accessToken, shareMode, NullSecurity, 2 /* CREATE_ALWAYS */, flagsAndAttributes, IntPtr.Zero);

                    // The output file could not be created: release what was acquired, clear the
                    // flag and return the method string.
                    if (sfh.IsInvalid)
                    {
                        Marshal.FreeHGlobal(NullSecurity);
                        DisposeSafeHandle(sfh);
                        ExternalStatus.SetExternalFlag(false);
                        return retVal;
                    }

                    // Start up info.
                    NativeMethods.PROCESS_INFORMATION lpProcessInformation = new NativeMethods.PROCESS_INFORMATION();
                    NativeMethods.STARTUPINFO2 si = new NativeMethods.STARTUPINFO2();
                    si.cb = Marshal.SizeOf(si);
                    si.dwFlags = 0x100; // STARTF_USESTDHANDLES
                    si.hStdOutput = sfh;

                    // Creation flags: CREATE_NO_WINDOW | CREATE_DEFAULT_ERROR_MODE | CREATE_UNICODE_ENVIRONMENT.
                    const int dwCreationFlags = 0x0C000400;

                    // Command line.
                    string commandline = "\"" + BATTERY_EXE_PATH + "\"" + SPACE + method;

                    // Create the process.
                    bool created = NativeMethods.CreateProcess2( BATTERY_EXE_PATH, commandline, IntPtr.Zero, IntPtr.Zero, true, dwCreationFlags, IntPtr.Zero, VCPathManager.VCProgramFilesPath, ref si, out lpProcessInformation);

                    if (!created)
                    {
                        int result = Marshal.GetLastWin32Error();
                        Marshal.FreeHGlobal(NullSecurity);
                        DisposeSafeHandle(sfh);
                        ExternalStatus.SetExternalFlag(false);
                        return retVal;
                    }

                    // Waits with no timeout, so a helper that never exits blocks this call. The
                    // file is read only after exit so that all output is present.
                    NativeMethods.WaitForSingleObject(lpProcessInformation.hProcess, 0xFFFFFFFF); // INFINITE

                    Marshal.FreeHGlobal(NullSecurity);
                    NativeMethods.CloseHandle(lpProcessInformation.hProcess);
                    NativeMethods.CloseHandle(lpProcessInformation.hThread);

                    DisposeSafeHandle(sfh);
                    List<string> l = new List<string>();
                    System.IO.FileStream fl = new System.IO.FileStream(sFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                    System.IO.StreamReader reader = new System.IO.StreamReader(fl);

                    // read rest
                    if (reader != null)
                    {
                        while (!reader.EndOfStream)
                        {
                            l.Add(reader.ReadLine());
                        }
                    }
                    reader.Close();
                    // An empty output file gives an empty list, not the method string.
                    retVal = l;

                    //Reset external state flag after external process finished.
                    ExternalStatus.SetExternalFlag(false);
                }
            }
            catch
            {
                //Reset external state flag after external process finished.
                ExternalStatus.SetExternalFlag(false);
            }
            finally
            {
                // Runs on every path, including those that already disposed the handle, since
                // DisposeSafeHandle tolerates a repeat. The output file never outlives the call.
                DisposeSafeHandle(sfh);
                if (System.IO.File.Exists(sFilePath))
                {
                    NativeMethods.DeleteFile(sFilePath);
                }
            }
            return retVal;
        }


        /// <summary>
        /// Accepts null and swallows any exception from Dispose, so it can be called more than once
        /// on the same handle.
        /// </summary>
        void DisposeSafeHandle(SafeFileHandle safeFilehandle)
        {
            try
            {
                if (safeFilehandle != null)
                {
                    safeFilehandle.Dispose();
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Check if battery exists.
        /// </summary>
        /// <returns>Flag indicating if battery status.</returns>
        public bool IsBatteryExist()
        {

            bool retVal = false;

            SystemPowerStatus systemPowerStatus = new SystemPowerStatus();

            try
            {
                GetSystemPowerStatus(ref systemPowerStatus);
                // Bit 128 of BatteryFlag means no system battery. The value 255 (unknown status)
                // also has this bit set, so it counts as absent; a throwing call also leaves
                // false.
                if (128 != (128 & systemPowerStatus.BatteryFlag))
                {
                    retVal = true;
                }
            }
            catch (Exception)
            {
            }

            return retVal;
        }
    }
}
