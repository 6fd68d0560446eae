/*
 * Decides whether a file carries a valid Authenticode signature before it is loaded.
 * VerifyDigitalSignature copies a WINTRUST_FILE_INFO into unmanaged memory, points a WINTRUST_DATA
 * at it, and asks WinVerifyTrust for a verdict without any UI. A zero result means signed, and
 * everything else means false. Whenever the unmanaged block was allocated, the finally step frees
 * it.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace GarleTix.Utilities
{
    /// <summary>
    /// Authenticode check (wintrust.dll WinVerifyTrust) of a file before it is loaded.
    /// </summary>
    public static class ExtractHelper
    {
        private const uint PROVIDER_FLAG_SAFER = 0x00000100;

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern uint WinVerifyTrust(IntPtr hWnd, [In] ref Guid pgActionID, [In] ref WINTRUST_DATA pWVTData);

        /// <summary>
        /// True only when WinVerifyTrust reports success; a missing file or any failure gives
        /// false.
        /// </summary>
        public static bool VerifyDigitalSignature(string fileName)
        {
            // A null, empty or absent path is rejected before any native call or allocation
            // happens.
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                return false;

            // This stays Zero until AllocHGlobal succeeds, so the finally step frees only a block
            // that was actually allocated.
            IntPtr fileInfoPtr = IntPtr.Zero;
            try
            {
                WINTRUST_FILE_INFO fileInfo = new WINTRUST_FILE_INFO();
                // The native side reads cbStruct as the structure's size, so it must match the
                // marshalled layout and not a hand-written number.
                fileInfo.cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
                fileInfo.pcwszFilePath = fileName;
                fileInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
                // fDeleteOld is false because the block is fresh; marshalling puts a native copy
                // of the path string in it, which DestroyStructure later releases.
                Marshal.StructureToPtr(fileInfo, fileInfoPtr, false);

                WINTRUST_DATA data = new WINTRUST_DATA();
                data.cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA));
                data.dwUIChoice = UiChoice.NoUI;
                data.fdwRevocationChecks = RevocationCheckFlags.None;
                data.dwUnionChoice = UnionChoice.File;
                // WINTRUST_DATA holds only a pointer to the file info, so that block must stay
                // allocated until WinVerifyTrust returns.
                data.pInfoStruct = fileInfoPtr;
                data.dwStateAction = StateAction.Ignore;
                data.dwProvFlags = PROVIDER_FLAG_SAFER;
                data.dwUIContext = UIContext.Execute;

                Guid action = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");
                // Zero is success; any nonzero status, for example from an unsigned or untrusted
                // file, gives false.
                return WinVerifyTrust(IntPtr.Zero, ref action, ref data) == 0;
            }
            catch
            {
                // A marshalling or native-call exception counts as unsigned instead of reaching
                // the caller.
                return false;
            }
            finally
            {
                if (fileInfoPtr != IntPtr.Zero)
                {
                    // This frees the native copy of pcwszFilePath first; calling only FreeHGlobal
                    // would leave that string allocated.
                    Marshal.DestroyStructure(fileInfoPtr, typeof(WINTRUST_FILE_INFO));
                    Marshal.FreeHGlobal(fileInfoPtr);
                }
            }
        }

        /// <summary>
        /// The Unicode layout matches the LPWStr path field, so the path goes to wintrust.dll as a
        /// wide string.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_FILE_INFO
        {
            public uint cbStruct;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_DATA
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
            public uint dwProvFlags;
            public UIContext dwUIContext;
        }
    }
}
