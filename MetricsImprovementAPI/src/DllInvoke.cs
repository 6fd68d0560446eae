/*
 * Loads one native library by path into a held module handle and turns its exported functions into
 * managed delegates. Release frees the handle, and the finalizer calls Release again.
 */
namespace MetricsImprovementAPI
{
    using System;
    using System.Runtime.InteropServices;

    public class DllInvoke
    {
        private IntPtr _HModule = IntPtr.Zero;

        public DllInvoke(string dllPath)
        {
            this.Release();
            if (dllPath != null)
            {
                // A null path skips loading and leaves the handle zero.
                this._HModule = NativeMethods.LoadLibrary(dllPath);
            }
        }

        ~DllInvoke()
        {
            this.Release();
        }

        public Delegate Invoke(string funName, Type funType)
        {
            IntPtr ptrFun = NativeMethods.GetProcAddress(this._HModule, funName);
            if (IntPtr.Zero != ptrFun)
            {
                // funType must be a delegate type that matches the export's signature. Delegates
                // returned here may become invalid once Release frees the library.
                return Marshal.GetDelegateForFunctionPointer(ptrFun, funType);
            }

            return null;
        }

        /// <summary>
        /// Release can be called directly and again by the finalizer. It resets the handle
        /// afterwards.
        /// </summary>
        public void Release()
        {
            if (IntPtr.Zero != this._HModule)
            {
                NativeMethods.FreeLibrary(this._HModule);
                this._HModule = IntPtr.Zero;
            }
        }
    }
}
