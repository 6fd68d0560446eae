/*
 * Reboots the machine into BIOS setup and reports whether that menu entry should be shown, as a
 * shared MEF export of IRebootToBios. RebootToBios asks BravafenUtilsWrapper to set the BIOS setup
 * flag, and only if that succeeds calls DoExitWin. DoExitWin enables the shutdown privilege on the
 * process token through P/Invoke, then calls ExitWindowsEx with the reboot flag.
 * IsRebootToBiosVisable is true only when the HDD config enables ShowAdvancedDiagnostics and the
 * wrapper reports support for rebooting to BIOS.
 */
using System;
using MiteVel.Utilities.KeyUtilities;
using System.Runtime.InteropServices;
using System.ComponentModel.Composition;
using AdvancedToolsAPI;

namespace AdvancedToolsBL
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IRebootToBios))]
    public class RebootToBiosPlugin : IRebootToBios
    {
        #region constant and structures 
        //this is for privilege level
        const int SE_PRIVILEGE_ENABLED = 0x00000002;
        const int TOKEN_QUERY = 0x00000008;
        /// <summary>
        /// These access rights let OpenProcessToken return a token whose privileges can be queried
        /// and adjusted.
        /// </summary>
        const int TOKEN_ADJUST_PRIVILEGES = 0X00000020;
        const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";

        /// <summary>
        /// Flags for ExitWindowsEx that can be OR-ed together, for example Reboot | Force = 0x06.
        /// </summary>
        [Flags]
        public enum ExitWindows : uint
        {
            LogOff = 0x00,
            ShutDown = 0x01,
            Reboot = 0x02,
            Force = 0x04,
            PowerOff = 0x08,
            ForceIfHung = 0x10,
        }


        /// <summary>
        /// With Pack = 1 the fields sit with no padding, 4 + 8 + 4 = 16 bytes, matching a Win32
        /// TOKEN_PRIVILEGES that holds one privilege entry.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct TokPriv1Luid
        {
            public int Count;
            public long Luid;
            public int Attr;
        }


        #endregion


        [DllImport("user32.dll")]
        static extern bool ExitWindowsEx(ExitWindows uFlags, uint dwReason);

        [DllImport("kernel32.dll", ExactSpelling = true)]
        static extern IntPtr GetCurrentProcess();

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool LookupPrivilegeValue(string host, string name, ref long pluid);

        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        static extern bool AdjustTokenPrivileges(IntPtr htok, bool disall,
            ref TokPriv1Luid newst, int len, IntPtr prev, IntPtr relen);

        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        static extern bool OpenProcessToken(IntPtr h, int acc, ref IntPtr phtok);

        //this is to reboot
        private static bool DoExitWin(ExitWindows DoFlag)
        {
            // Each step reassigns ok, so a normal return reflects ExitWindowsEx alone. An
            // exception leaves whatever value the last completed step set.
            bool ok = false;
            try
            {

                TokPriv1Luid tp;
                IntPtr hproc = GetCurrentProcess();
                IntPtr htok = IntPtr.Zero;
                //step1: open the process token to adjust the privilege.
                ok = OpenProcessToken(hproc, TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, ref htok);
                tp.Count = 1;
                tp.Luid = 0;
                tp.Attr = SE_PRIVILEGE_ENABLED;

                //step2: adjust the privilege so that the user can reboot now.
                ok = LookupPrivilegeValue(null, SE_SHUTDOWN_NAME, ref tp.Luid);
                // Passing 0 and null pointers means the previous privilege state is not returned.
                ok = AdjustTokenPrivileges(htok, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero);

                //step3: reboot the system.
                ok = ExitWindowsEx(DoFlag, 0x00020000);
            }
            catch { }

            return ok;
        }

        #region IRebootToBios Members

        /// <summary>
        /// Reboot to bios.
        /// </summary>
        public void RebootToBios()
        {
            var keyUtils = BravafenUtilsWrapper.Instance;
            try
            {                
                // No reboot happens unless the flag was set, and exceptions from either call are
                // swallowed.
                bool isOK = keyUtils.SetBIOSSetupFlag();
                if (isOK)
                {
                    DoExitWin(ExitWindows.Reboot);
                }
            }
            catch
            { 
            }
        }
        #endregion

        #region IRebootToBios Members


        /// <summary>
        /// Determines whether the Reboot to BIOS setup menu is presented.
        /// </summary>
        /// <returns>True for present, false for not</returns>
        public bool IsRebootToBiosVisable()
        {
            Boolean blnRet = false;

            Boolean blIsAAD = false;

            IHDDConfigSettingManager hddConfigMgr = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<IHDDConfigSettingManager>();
            blIsAAD = hddConfigMgr.GetConfigSetting().ShowAdvancedDiagnostics;

            var keyUtil = BravafenUtilsWrapper.Instance;
            if (blIsAAD && keyUtil.IsSupportRebootToBIOS())
            {
                blnRet = true;
            }


            return blnRet;
        }


        #endregion
    }
}
