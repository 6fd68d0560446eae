/*
 * Declares the kernel32 calls for loading a native library at run time, looking up one of its
 * exported functions by name and releasing the library again.
 */
namespace MetricsImprovementAPI
{
    using System;
    using System.Runtime.InteropServices;

    internal static class NativeMethods
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr LoadLibrary(string lpFileName);

        /// <summary>
        /// Export names are ANSI strings, so procName is marshalled as ANSI while LoadLibrary takes
        /// Unicode.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        internal static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool FreeLibrary(IntPtr hModule);
    }
}
