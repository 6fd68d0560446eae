// Interop declarations of the Windows UPnP device finder (upnp.dll) members NetworkDiagnosticsBL calls; unused vtable slots are gaps.
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace UPNPLib
{
    [ComImport]
    [Guid("ADDA3D55-6F72-4319-BFF9-18600A539B10")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IUPnPDeviceFinder
    {
        [DispId(1610744809)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IUPnPDevices FindByType([In, MarshalAs(UnmanagedType.BStr)] string bstrTypeURI, [In] int dwFlags);

        [DispId(1610744812)]
        int CreateAsyncFind([In, MarshalAs(UnmanagedType.BStr)] string bstrTypeURI, [In] int dwFlags, [In, MarshalAs(UnmanagedType.IUnknown)] object punkDeviceFinderCallback);

        [DispId(1610744813)]
        void StartAsyncFind([In] int lFindData);

        [DispId(1610744814)]
        void CancelAsyncFind([In] int lFindData);
    }

    [ComImport]
    [Guid("ADDA3D55-6F72-4319-BFF9-18600A539B10")]
    [CoClass(typeof(UPnPDeviceFinderClass))]
    public interface UPnPDeviceFinder : IUPnPDeviceFinder
    {
    }

    [ComImport]
    [Guid("E2085F28-FEB7-404A-B8E7-E659BDEAAA02")]
    [ClassInterface(ClassInterfaceType.None)]
    public class UPnPDeviceFinderClass : IUPnPDeviceFinder, UPnPDeviceFinder
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610744809)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IUPnPDevices FindByType([In, MarshalAs(UnmanagedType.BStr)] string bstrTypeURI, [In] int dwFlags);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610744812)]
        public virtual extern int CreateAsyncFind([In, MarshalAs(UnmanagedType.BStr)] string bstrTypeURI, [In] int dwFlags, [In, MarshalAs(UnmanagedType.IUnknown)] object punkDeviceFinderCallback);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610744813)]
        public virtual extern void StartAsyncFind([In] int lFindData);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610744814)]
        public virtual extern void CancelAsyncFind([In] int lFindData);
    }

    [ComImport]
    [Guid("FDBC0C73-BDA3-4C66-AC4F-F2D96FDAD68C")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IUPnPDevices : IEnumerable
    {
        void _VtblGap1_1();

        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }

    [ComImport]
    [Guid("3D44D0D1-98C9-4889-ACD1-F9D674BF2221")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IUPnPDevice
    {
        void _VtblGap1_8();

        string PresentationURL { [DispId(1610747813)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        string ManufacturerName { [DispId(1610747814)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        string ManufacturerURL { [DispId(1610747815)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }

    [ComImport]
    [Guid("415A984A-88B3-49F3-92AF-0508BEDF0D6C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUPnPDeviceFinderCallback
    {
        void DeviceAdded([In] int lFindData, [In, MarshalAs(UnmanagedType.Interface)] IUPnPDevice pDevice);

        void DeviceRemoved([In] int lFindData, [In, MarshalAs(UnmanagedType.BStr)] string bstrUDN);

        void SearchComplete([In] int lFindData);
    }
}
