/*
 * Builds the native WINTRUST_DATA block for a WinVerifyTrust check of one file, with no UI and no
 * revocation checks. The constructor copies the file info into unmanaged memory that this value
 * owns, and Dispose must run after the trust call to free it.
 */
using System;
using System.Runtime.InteropServices;
using MiteVel.Utilities;

namespace Solution.ServiceCore.Verify
{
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

        public WINTRUST_DATA(WINTRUST_FILE_INFO fileInfo)
        {
            cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA));
            pInfoStruct = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
            // fDeleteOld is false because the block was just allocated and holds no earlier
            // structure to release.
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
                // DestroyStructure frees what the marshaler allocated for the copy's fields before
                // the block itself is freed; zeroing the pointer makes a repeat Dispose on this
                // same value do nothing.
                Marshal.DestroyStructure(pInfoStruct, typeof(WINTRUST_FILE_INFO));
                Marshal.FreeHGlobal(pInfoStruct);
                pInfoStruct = IntPtr.Zero;
            }
        }
    }
}
