/*
 * Checks files before use: whether a file is a managed assembly, and whether its Authenticode
 * signature verifies through WinVerifyTrust. VerifyDigitalSignature builds a WINTRUST_FILE_INFO
 * naming the file and has WINTRUST_DATA copy it into unmanaged memory. It then passes that data
 * and an action GUID to the native call as pointers to unmanaged blocks. Every block is released
 * in the finally clause, either directly or through the two structs' Dispose methods. Verification
 * runs with no UI and no revocation checks.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace MiteVel.Utilities
{
    /// <summary>
    /// Authenticode check of files before they are loaded or run.
    /// </summary>
    public class ExtractHelper
    {
        /// <summary>
        /// Returns the native verdict as WinVerifyTrustResult; the action id and the trust data go
        /// in as pointers to unmanaged copies.
        /// </summary>
        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern WinVerifyTrustResult WinVerifyTrust(
            IntPtr hWnd,
            [In] IntPtr pgActionID,
            [In] IntPtr pWinTrustData
            );

        /// <summary>
        /// True for a file that cannot be loaded as a plug-in: not a managed assembly.
        /// </summary>
        public static bool IsSpecialDLLs(string fileName)
        {
            try
            {
                // GetAssemblyName reads only metadata; a native DLL or other non-assembly file
                // throws BadImageFormatException. Other exceptions, such as for a missing file,
                // are not caught here and reach the caller.
                System.Reflection.AssemblyName.GetAssemblyName(fileName);
                return false;
            }
            catch (BadImageFormatException)
            {
                return true;
            }
        }

        /// <summary>
        /// True only when WinVerifyTrust reports Success for the file; a missing file or any
        /// exception gives false.
        /// </summary>
        public static bool VerifyDigitalSignature(string fileName)
        {
            bool retval = false;

            // Null, empty or missing paths return before any unmanaged memory is allocated.
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                return retval;
            }

            // Guid.Empty leaves pgKnownSubject at zero, so no subject buffer is allocated.
            WINTRUST_FILE_INFO fileInfo = new WINTRUST_FILE_INFO(fileName, Guid.Empty);
            // This constructor already allocates unmanaged memory for a copy of fileInfo, which
            // data.Dispose in the finally clause frees.
            WINTRUST_DATA data = new WINTRUST_DATA(fileInfo);
            IntPtr ptrGuid = IntPtr.Zero;
            IntPtr dataPtr = IntPtr.Zero;

            try
            {
                Guid verifyGuid = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");
                ptrGuid = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
                dataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_DATA)));

                // The import takes raw pointers, so the GUID and the data struct are copied into
                // their own blocks; fDeleteOld is false because both blocks are fresh.
                Marshal.StructureToPtr(verifyGuid, ptrGuid, false);
                Marshal.StructureToPtr(data, dataPtr, false);
                WinVerifyTrustResult result = WinVerifyTrust(IntPtr.Zero, ptrGuid, dataPtr);
                // Any result other than Success gives false.
                retval = result == WinVerifyTrustResult.Success;
            }
            catch
            {
                retval = false;
            }
            finally
            {
                if (ptrGuid != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ptrGuid);
                }
                if (dataPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(dataPtr);
                }
                // Disposing data destroys the marshalled copy of fileInfo, which frees its native
                // path string, and then frees that block.
                fileInfo.Dispose();
                data.Dispose();
            }
            return retval;
        }
    }

    /// <summary>
    /// Managed mirror of the file-info block WinVerifyTrust reads; the field order and the Unicode
    /// string layout must match the native struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct WINTRUST_FILE_INFO : IDisposable
    {
        public uint cbStruct;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pcwszFilePath;
        public IntPtr hFile;
        public IntPtr pgKnownSubject;

        public WINTRUST_FILE_INFO(string fileName, Guid subject)
        {
            // cbStruct carries the marshalled size of the struct, which the native side reads to
            // learn its layout.
            cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
            pcwszFilePath = fileName;
            if (subject != Guid.Empty)
            {
                // A nonempty subject GUID gets its own unmanaged copy, which Dispose frees.
                pgKnownSubject = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
                Marshal.StructureToPtr(subject, pgKnownSubject, false);
            }
            else
            {
                pgKnownSubject = IntPtr.Zero;
            }
            hFile = IntPtr.Zero;
        }

        public void Dispose()
        {
            // Zeroing the pointer makes a second Dispose on this same instance do nothing.
            if (pgKnownSubject != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(pgKnownSubject);
                pgKnownSubject = IntPtr.Zero;
            }
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct WINTRUST_DATA : IDisposable
    {
        public uint cbStruct;
        public IntPtr pPolicyCallbackData;
        public IntPtr pSIPClientData;
        public UiChoice dwUIChoice;
        public RevocationCheckFlags fdwRevocationChecks;
        public UnionChoice dwUnionChoice;
        public IntPtr pInfoStruct;
        public StateAction dwStateAction;
        public IntPtr hWVTStateData;
        public IntPtr pwszURLReference;
        public TrustProviderFlags dwProvFlags;
        public UIContext dwUIContext;

        /// <summary>
        /// Allocates the block pInfoStruct points to and sets the union choice to File, so the
        /// native side reads that block as file info; the caller must Dispose to free it.
        /// </summary>
        public WINTRUST_DATA(WINTRUST_FILE_INFO fileInfo)
        {
            cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA));
            pInfoStruct = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
            Marshal.StructureToPtr(fileInfo, pInfoStruct, false);
            dwUnionChoice = UnionChoice.File;
            pPolicyCallbackData = IntPtr.Zero;
            pSIPClientData = IntPtr.Zero;
            dwUIChoice = UiChoice.NoUI;
            fdwRevocationChecks = RevocationCheckFlags.None;
            dwStateAction = StateAction.Ignore;
            hWVTStateData = IntPtr.Zero;
            pwszURLReference = IntPtr.Zero;
            dwProvFlags = TrustProviderFlags.Safer;
            dwUIContext = UIContext.Execute;
        }

        public void Dispose()
        {
            if (pInfoStruct != IntPtr.Zero)
            {
                // DestroyStructure frees what marshalling allocated inside the block, such as the
                // path string, before the block itself is released.
                Marshal.DestroyStructure(pInfoStruct, typeof(WINTRUST_FILE_INFO));
                Marshal.FreeHGlobal(pInfoStruct);
                pInfoStruct = IntPtr.Zero;
            }
        }
    }
}
