// Interop declarations of the Windows Network List Manager (netprofm) that NetworkDiagnosticsBL calls; compiled into that assembly next to its own NETWORKLIST declarations (Networkinfo.cs), whose types these use.
using System;
using System.Runtime.InteropServices;

namespace NETWORKLIST
{
    public enum NLM_ENUM_NETWORK
    {
        NLM_ENUM_NETWORK_CONNECTED = 1
    }

    public enum NLM_NETWORK_CATEGORY
    {
        NLM_NETWORK_CATEGORY_PUBLIC = 0,
        NLM_NETWORK_CATEGORY_PRIVATE = 1
    }

    /// <summary>
    /// Unlike the Windows enums, this and NLM_NETWORK_PROPERTY_CHANGE name no flags, so their
    /// values can be read only as raw numbers.
    /// </summary>
    [Flags]
    public enum NLM_CONNECTIVITY
    {
    }

    [Flags]
    public enum NLM_NETWORK_PROPERTY_CHANGE
    {
    }

    [ComImport]
    [Guid("DCB00000-570F-4A9B-8D69-199FDBA5723B")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetworkListManager
    {
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IEnumNetworks GetNetworks([In] NLM_ENUM_NETWORK Flags);

        void _VtblGap1_3();

        bool IsConnectedToInternet { [DispId(6)] get; }
    }

    [ComImport]
    [Guid("DCB00001-570F-4A9B-8D69-199FDBA5723B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface INetworkListManagerEvents
    {
        void ConnectivityChanged([In] NLM_CONNECTIVITY newConnectivity);
    }

    [ComImport]
    [Guid("DCB00004-570F-4A9B-8D69-199FDBA5723B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface INetworkEvents
    {
        void NetworkAdded([In] Guid networkId);

        void NetworkDeleted([In] Guid networkId);

        void NetworkConnectivityChanged([In] Guid networkId, [In] NLM_CONNECTIVITY newConnectivity);

        void NetworkPropertyChanged([In] Guid networkId, [In] NLM_NETWORK_PROPERTY_CHANGE Flags);
    }
}
