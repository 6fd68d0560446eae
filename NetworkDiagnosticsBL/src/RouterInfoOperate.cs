/*
 * Builds one router record per connected adapter and fills it in two stages. GetRouterInfoLowLevel
 * sets each record's connection name and gateway address, then resolves each gateway's MAC address
 * by ARP. The high-level methods take those records and search for UPnP Internet gateway devices.
 * A device matches a record when its presentation URL points at the record's gateway. The
 * synchronous method fills the manufacturer fields in place; the async method starts a search
 * whose results go to the caller's callback.
 */
using System;
using UPNPLib;
using NetworkDiagnosticsBL.Entities;
using NetworkDiagnosticsAPI.Entities;
using System.Security.Permissions;

namespace NetworkDiagnosticsBL
{
  internal class RouterInfoOperate
  {
    public bool GetRouterInfoLowLevel(out RouterInfo[] routerInfo)
    {
      bool rtn = false;
      AdapterConnectedInfo[] adapterInfos = null;

      // A failed adapter query gives false with a null array; no connected adapters gives true
      // with an empty array.
      if (!AdapterInfoManagement.GetAdapterConnectedInfo(out adapterInfos))
      {
        routerInfo = null;
        return false;
      }

      if (adapterInfos == null || adapterInfos.Length == 0)
      {
        routerInfo = new RouterInfo[0];
        return true;
      }

      int size = adapterInfos.Length;
      routerInfo = new RouterInfo[size];

      for (int i = 0; i < size; i++)
      {
        RouterInfo item = new RouterInfo();
        item.ConnectionName = adapterInfos[i].ConnectionName;
        item.IpAddress = adapterInfos[i].GatewayAddress;
        routerInfo[i] = item;
      }

      // The ARP result only sets MacAddress, which is empty on failure; the method still returns
      // true even if every ARP request fails.
      foreach (RouterInfo item in routerInfo)
      {
        string destMac;
        rtn=ARPSender.SendARPMessage(item.IpAddress,"0.0.0.0", out destMac );
        item.MacAddress = rtn ? destMac : string.Empty;
      }

      rtn = true;
      return rtn;
    }

    public bool GetRouterInfoHighLevel(ref RouterInfo[] routerInfo)
    {
      bool rtn = false;

      if (routerInfo == null || routerInfo.Length == 0)
      {
        rtn = true;
        routerInfo = new RouterInfo[0];
        return rtn;
      }

      UPnPDeviceFinder finder;
      IUPnPDevices foundDeviceCollection;
      try
      {
        finder = new UPnPDeviceFinderClass();

        // Runs a synchronous search for devices of the InternetGatewayDevice type. Any failure
        // here returns false and leaves the records unchanged.
        foundDeviceCollection = finder.FindByType(@"urn:schemas-upnp-org:device:InternetGatewayDevice:1", 0);
      }
      catch
      {
        rtn = false;
        return false;
      }

      int size = routerInfo.Length;

      for (int index = 0; index < size; index++)
      {
        RouterInfo item = routerInfo[index];

        foreach (IUPnPDevice device in foundDeviceCollection)
        {
          if (device.PresentationURL != null && device.PresentationURL.ToLowerInvariant().Trim() == @"http://" + item.IpAddress + @"/")
          {
            item.Manufacturer = device.ManufacturerName;
            item.ManufacturerURL = device.ManufacturerURL;

            routerInfo[index] = item;
            break;
          }
        }

        // Records with no matching device get empty strings instead of null for both manufacturer
        // fields.
        if (item.Manufacturer == null)
        {
          item.Manufacturer = string.Empty;
        }

        if (item.ManufacturerURL == null)
        {
          item.ManufacturerURL = string.Empty;
        }

        routerInfo[index] = item;
      }
      rtn = true;
      return rtn;
    }

    public bool GetRouterInfoHighLevelAsync(RouterInfo[] routerInfo,  IGetRouterInfoCallBack callBack)
    {
      bool ret = false;
      // With no records, returns true without starting a search or calling the callback.
      if (routerInfo == null || routerInfo.Length == 0)
      {
        ret = true;
        routerInfo = new RouterInfo[0];
        return ret;
      }

      int size = routerInfo.Length;

      UPnPDeviceFinder finder;
      DeviceFinderCallBack call;
      int findData;
      try
      {
        finder = new UPnPDeviceFinderClass();

        // The callback object is given the finder, the record count, the records and the caller's
        // callback, and it receives the search results.
        call = new DeviceFinderCallBack(finder, size, routerInfo, callBack);

        findData = finder.CreateAsyncFind(@"urn:schemas-upnp-org:device:InternetGatewayDevice:1", 0, call);
        // The search handle is stored on the callback before StartAsyncFind, so it is already in
        // place when results arrive.
        call.FindData = findData;
        finder.StartAsyncFind(findData);
      }
      catch
      {
        ret = false;
        return ret;
      }
      // True means only that the search was started, not that any router was identified.
      ret = true;
      return ret;
    }
  }
}
