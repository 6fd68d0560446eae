/*
 * Serves as the COM callback for an asynchronous UPnP device search and updates the RouterInfo
 * objects in place, so the caller's array sees the manufacturer values. DeviceAdded may run many
 * times before SearchComplete. SearchComplete passes FindData to CancelAsyncFind, so FindData
 * should hold the handle returned by the search that was started.
 */
using System.Runtime.InteropServices;
using NetworkDiagnosticsAPI.Entities;
using UPNPLib;

namespace NetworkDiagnosticsBL
{
    /// <summary>
    /// Receives the devices of an asynchronous UPnP gateway search, fills in the manufacturer of
    /// each router whose presentation page is at its address, and hands the list to the caller's
    /// callback when the search completes.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    internal class DeviceFinderCallBack : IUPnPDeviceFinderCallback
    {
        private readonly UPnPDeviceFinder _finder;
        /// <summary>
        /// The number of leading entries that DeviceAdded compares. If it is larger than the array
        /// length, the indexing throws.
        /// </summary>
        private readonly int _size;
        private readonly RouterInfo[] _routerInfo;
        private readonly IGetRouterInfoCallBack _callBack;

        public DeviceFinderCallBack(UPnPDeviceFinder finder, int size, RouterInfo[] routerInfo, IGetRouterInfoCallBack callBack)
        {
            _finder = finder;
            _size = size;
            _routerInfo = routerInfo;
            _callBack = callBack;
        }

        public int FindData { get; set; }

        public void DeviceAdded(int lFindData, IUPnPDevice pDevice)
        {
            string presentationUrl = pDevice.PresentationURL;
            if (presentationUrl == null)
            {
                return;
            }

            for (int index = 0; index < _size; index++)
            {
                RouterInfo item = _routerInfo[index];
                if (presentationUrl.ToLowerInvariant().Trim() == @"http://" + item.IpAddress + @"/")
                {
                    item.Manufacturer = pDevice.ManufacturerName;
                    item.ManufacturerURL = pDevice.ManufacturerURL;
                }
            }
        }

        public void DeviceRemoved(int lFindData, string bstrUDN)
        {
        }

        public void SearchComplete(int lFindData)
        {
            // This walks the whole array, not just the first _size entries, and replaces null
            // manufacturer fields with empty strings so the callback receives strings.
            foreach (RouterInfo item in _routerInfo)
            {
                if (item.Manufacturer == null)
                {
                    item.Manufacturer = string.Empty;
                }
                if (item.ManufacturerURL == null)
                {
                    item.ManufacturerURL = string.Empty;
                }
            }

            // Ends the search before the list is reported, using the handle held in FindData.
            _finder.CancelAsyncFind(FindData);

            if (_callBack != null)
            {
                _callBack.GetRouterInfoCompleted(_routerInfo);
            }
        }
    }
}
