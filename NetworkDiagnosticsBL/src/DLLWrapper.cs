using System;
using System.IO;
using System.Runtime.InteropServices;

namespace NetworkDiagnosticsBL
{
    /// <summary>
    /// Loads a vendor library and binds its exports to delegates.
    /// </summary>
    internal static class DLLWrapper
    {
        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary", SetLastError = true)]
        private static extern IntPtr NativeLoadLibrary(string lpFileName);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi)]
        private static extern IntPtr NativeGetProcAddress(IntPtr hModule, string lpProcName);

        [DllImport("kernel32.dll", EntryPoint = "FreeLibrary")]
        private static extern bool NativeFreeLibrary(IntPtr hModule);

        /// <summary>
        /// The module handle, or zero when the file is absent or cannot be loaded.
        /// </summary>
        public static IntPtr LoadLibrary(string dllPath)
        {
            if (string.IsNullOrEmpty(dllPath) || !File.Exists(dllPath))
            {
                return IntPtr.Zero;
            }
            return NativeLoadLibrary(dllPath);
        }

        /// <summary>
        /// The export as a delegate of the given type, or null when the module has no such export.
        /// </summary>
        public static Delegate GetFunctionAddress(IntPtr hModule, string functionName, Type delegateType)
        {
            IntPtr address = NativeGetProcAddress(hModule, functionName);
            if (IntPtr.Zero == address)
            {
                return null;
            }
            return Marshal.GetDelegateForFunctionPointer(address, delegateType);
        }

        public static bool FreeLibrary(IntPtr hModule)
        {
            return NativeFreeLibrary(hModule);
        }
    }
}
