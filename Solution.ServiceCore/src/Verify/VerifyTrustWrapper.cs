/*
 * Checks a file's signature trust through the Windows WinVerifyTrust API. WinVerifyTrust(string)
 * builds a file-info struct and a trust-data struct from it. It then copies an action GUID and the
 * trust data into unmanaged memory, calls the native function and returns true only for a Success
 * result. Any exception yields false, and both structs are disposed afterwards.
 */
using System;
using System.Runtime.InteropServices;

namespace Solution.ServiceCore.Verify
{
    #region WINDOWS_STRUCTS
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.None)]        
    internal struct WINTRUST_FILE_INFO : IDisposable
    {
        public uint cbStruct;                                                    // = sizeof(WINTRUST_FILE_INFO)
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pcwszFilePath;                                              // required, file name to be verified
        public IntPtr hFile;                                                      // optional, open handle to FilePath
        public IntPtr pgKnownSubject;                                             // optional, subject type if known

        public WINTRUST_FILE_INFO(string fileName, Guid subject)
        {
            cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));               
            pcwszFilePath = fileName;
            // An empty subject GUID leaves pgKnownSubject zero, so no unmanaged memory is
            // allocated and Dispose frees nothing.
            if (subject != Guid.Empty)
            {                          
                pgKnownSubject = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
                Marshal.StructureToPtr(subject, pgKnownSubject, false);
            }
            else
            {
                pgKnownSubject = IntPtr.Zero;
            }
            hFile = System.IntPtr.Zero;
        }
       public void Dispose()
       {
           Dispose(true);
       }

       private void Dispose(bool disposing)
       {
           if (pgKnownSubject != IntPtr.Zero)
           {
               Marshal.FreeHGlobal(pgKnownSubject);
           }
       }
    }
    #endregion

    public class VerifyTrustWrapper
    {
        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern WinVerifyTrustResult WinVerifyTrust(
            IntPtr hWnd,
            [In] IntPtr pgActionID,                                   // Action.ID
            [In] IntPtr pWinTrustData                               // WINTRUST_DATA / CATALOG_INFO
            );

        internal static bool WinVerifyTrust(string fileName)
        {
            bool retval = false;                                              
            WINTRUST_FILE_INFO fileInfo = new WINTRUST_FILE_INFO(fileName, Guid.Empty);     
            WINTRUST_DATA data = new WINTRUST_DATA(fileInfo);
 
            try
            {
                // The native function takes the action identifier and trust data by pointer, so
                // both are copied into unmanaged memory first.
                Guid verifyGuid = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");
                IntPtr ptrGuid = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
                IntPtr dataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_DATA)));

                Marshal.StructureToPtr(verifyGuid, ptrGuid, true);
                Marshal.StructureToPtr(data, dataPtr, true);
                // A zero window handle is passed; any result other than Success, including every
                // error code, gives false.
                WinVerifyTrustResult result = WinVerifyTrust(IntPtr.Zero, ptrGuid, dataPtr);
                retval = result == WinVerifyTrustResult.Success;

                Marshal.FreeHGlobal(ptrGuid);
                Marshal.FreeHGlobal(dataPtr);
            }
            catch
            {
                // Any managed exception while marshalling or calling, such as a missing
                // wintrust.dll, makes the check report false rather than propagate.
                retval = false;
            }
            finally
            {
                // Runs whether or not the call succeeded, releasing the known-subject memory held
                // by the file info.
                fileInfo.Dispose();
                data.Dispose();
            }
            return retval;
        }
    }
}
