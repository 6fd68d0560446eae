// Interop declarations of the Mobile Broadband managers NetworkDiagnosticsBL creates by CLSID; each carries the IID of its manager interface, so the cast of the created object queries that interface.
using System.Runtime.InteropServices;

namespace MbnApi
{
    [ComImport]
    [Guid("DCBBBAB6-201D-4BBB-AAEE-338E368AF6FA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface MbnConnectionManager
    {
    }

    [ComImport]
    [Guid("DCBBBAB6-201B-4BBB-AAEE-338E368AF6FA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface MbnInterfaceManager
    {
    }

    [ComImport]
    [Guid("DCBBBAB6-200F-4BBB-AAEE-338E368AF6FA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface MbnConnectionProfileManager
    {
    }
}
