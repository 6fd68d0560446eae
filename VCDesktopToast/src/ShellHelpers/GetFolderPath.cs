/*
 * Wraps the Shell32 SHGetFolderPath call so callers can turn a CSIDL folder constant, such as the
 * common programs folder used by ToastManager, into a path string.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace VCDesktopToast.ShellHelpers
{
    public static class GetFolderPath
    {
        public const int CSIDL_COMMON_PROGRAM = 0x0017;
        public const int CSIDL_COMMON_DESKTOPDIRECTORY = 0x0019;
        const Int32 MAX_PATH = 260;
        const int SHDFP_TYPE_CURRENT = 0;

        [DllImport("Shell32.dll", CharSet = CharSet.Auto)]
        public static extern int SHGetFolderPath(IntPtr hwndOwer, int nFolder, IntPtr hToken, int dwFlag, System.Text.StringBuilder lpszPath);

        /// <summary>
        /// Returns the shell result, where 0 means success; folderPath is assigned from the buffer
        /// whatever the result, so callers check the return value first, as TryCreateShortcut does.
        /// </summary>
        public static int GetSystemFolderPath(int csidl, ref string folderPath)
        {
            // A capacity of MAX_PATH characters gives the shell function room to write a full
            // path.
            var sb = new StringBuilder(MAX_PATH);
            int ret = SHGetFolderPath(IntPtr.Zero, csidl, IntPtr.Zero, SHDFP_TYPE_CURRENT, sb);
            folderPath = sb.ToString();

            return ret;
        }
    }
}
