using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Management;

using System.ComponentModel.Composition;

using WelbeLio.App;
using WelbeLio.StateManager;

using MiteVel.Utilities.VCUtilities;

using NetworkDiagnosticsAPI;
using NetworkDiagnosticsAPI.Entities;
using NetworkDiagnosticsBL.Entities;
using NetworkDiagnosticsBL.MobileBroadband;
using NetworkDiagnosticsBL.RegistryMgr;
using NetworkDiagnosticsBL.Wcf;

namespace NetworkDiagnosticsBL
{
    /// <summary>
    /// A single shared instance, so the NLM listener, connectivity flags and recorded proxy
    /// settings are common to all importers.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(INetworkDiagnosticsAPI))]
    public class NetworkDiagnosticsBL : INetworkDiagnosticsAPI
    {

        private const string strHWSwitchPath = @"SOFTWARE\Sony Corporation\VAIO Smart Network\HWSwitch";

        private DeviceManagement _clDevice = new DeviceManagement();
        private WLANManagement _clWaln = new WLANManagement();

        private MobileBroadbandMgr _mbManager = new MobileBroadbandMgr();

        // Metrics
        private const string strMetricsResPass = "Pass";
        private const string strMetricsResFail = "Fail";

        //Registry Monitor
        private RegistryMonitor _regMonitor = null;

        private const string strWin7OS = "win7";
        private VCCommonFunc _VCComm = VCCommonFunc.Instance;

        private NLM _nlm;
        private bool? _internetConnectivityFlag;
        private bool? _gatewayConnectivityFlag;
        private CablePlugin _mbPlugin = new CablePlugin();
        private WinINet.ProxySettings _initialProxySettings;

        /// <summary>
        /// Constructor of NetworkDiagnosticsBL.
        /// </summary>
        public NetworkDiagnosticsBL()
        {
            //listen the "Enable WWAN" software switch's state changed event.
            _regMonitor = new RegistryMonitor(RegRootKey.HKEY_LOCAL_MACHINE, RegChangeNotifyFilter.REG_NOTIFY_CHANGE_LAST_SET, strHWSwitchPath);
            // The handler forwards registry changes under the switch key to RegistryChangeEvent.
            // Monitoring starts in the constructor and runs for the life of this shared instance.
            _regMonitor.RegChangeHandle += new EventHandler<WHSwitchStateArgs>(onRegChange);
            _regMonitor.StartMonitor();
        }

        /// <summary>
        /// Rise event if the registry is changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onRegChange(object sender, WHSwitchStateArgs e)
        {
            if (RegistryChangeEvent != null)
                RegistryChangeEvent(sender, e);
        }
        #region private


        /// <summary>
        /// Enable / Disable Auto config IP.
        /// </summary>
        /// <param name="operation">The operation of Auto config IP, including "RenewDHCPLease" and "ReleaseDHCPLease"</param>
        /// <returns>true: success, false: failed</returns>
        private bool AutoConfigIP(string operation)
        {
            bool blRet = false;

            try
            {
                ManagementClass NICsManagement = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection NICsCollection = NICsManagement.GetInstances();

                foreach (ManagementObject objMO in NICsCollection)
                {
                    // Only adapters with IP enabled are touched. The cast throws if the property
                    // is null, and the catch then reports false for the whole call.
                    if (!((bool)objMO["IPEnabled"]))
                    {
                        continue;
                    }

                    ManagementBaseObject objRet = null;
                    // Operation is passed straight to WMI as a method name; the callers use only
                    // "RenewDHCPLease" and "ReleaseDHCPLease".
                    objRet = objMO.InvokeMethod(operation, null, null);
                    // WMI returns 0 on success. The result is true if at least one adapter
                    // succeeded, and false when there is no adapter or every call failed.
                    if (Convert.ToInt32(objRet["returnValue"]) == 0)
                    {
                        blRet = true;
                    }
                }
            }
            catch
            {
                blRet = false;
            }

            return blRet;
        }

        /// <summary>
        /// Get the initial proxy setting.
        /// </summary>
        /// <returns>true: success, false: failed</returns>
        private bool GetInitialProxySettings()
        {
            bool blRet = false;

            WinINet wininet = new WinINet();
            WinINet.ProxySettings ProxySettings = new WinINet.ProxySettings();

            if (!wininet.queryProxySetting(out ProxySettings))
            {
                blRet = false;
            }
            else
            {
                // Fields are copied one by one into the stored struct. If this query fails, the
                // struct keeps its earlier contents, which are all false before the first success.
                _initialProxySettings.hasValueForAutoConfigURL = ProxySettings.hasValueForAutoConfigURL;
                _initialProxySettings.hasValueForProxyServer = ProxySettings.hasValueForProxyServer;
                _initialProxySettings.isAutoConfigScriptEnable = ProxySettings.isAutoConfigScriptEnable;
                _initialProxySettings.isAutoDetectEnable = ProxySettings.isAutoDetectEnable;
                _initialProxySettings.isProxyServerEnable = ProxySettings.isProxyServerEnable;
                blRet = true;
            }

            return blRet;
        }

        /// <summary>
        /// Recover proxy settings.
        /// </summary>
        /// <returns>true: success, false: failed</returns>
        private bool RecoverProxySettings()
        {
            WinINet winInet = new WinINet();

            // 1 is the WinINet direct-connection flag, so it is always kept set. The other kinds
            // are ORed in from the recorded state.
            int type = 1;

            // Only the enable flags are restored. Whether an address exists is not part of what
            // setProxySettings writes.
            if (_initialProxySettings.isAutoDetectEnable)
            {
                type |= (int)WinINet.PROXYSETTINGS.PROXY_TYPE_AUTO_DETECT;
            }

            if (_initialProxySettings.isAutoConfigScriptEnable)
            {
                type |= (int)WinINet.PROXYSETTINGS.PROXY_TYPE_AUTO_PROXY_URL;
            }

            if (_initialProxySettings.isProxyServerEnable)
            {
                type |= (int)WinINet.PROXYSETTINGS.PROXY_TYPE_PROXY;
            }

            bool blRet = winInet.setProxySettings(type);
            MetricsLog(blRet, MetricsResultType.RecoverProxySettings);

            return blRet;
        }

        /// <summary>
        /// Check if the IP is valid.
        /// </summary>
        /// <returns>true: valid, false: not valid</returns>
        private bool IsAllIPValid()
        {
            bool blRet = true;

            try
            {
                ManagementClass NICsManagement = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection NICsCollection = NICsManagement.GetInstances();

                foreach (ManagementObject objMO in NICsCollection)
                {
                    if (!(bool)objMO["IPEnabled"])
                    {
                        continue;
                    }

                    // Statically addressed adapters are skipped. With no DHCP adapter at all, the
                    // result is true.
                    if (!(bool)objMO["DHCPEnabled"])
                    {
                        continue;
                    }

                    string[] objRet = (string[])objMO["IPAddress"];
                    if (objRet == null || objRet.Length == 0)
                    {
                        blRet = false;
                        break;
                    }
                    else
                    {
                        //check IPV4 address
                        if (objRet[0].Contains(':') || objRet[0].StartsWith("169.254"))
                        {
                            blRet = false;
                            break;
                        }
                    }

                    string strObj;
                    //check DHCP parameters
                    strObj = (string)objMO["DHCPLeaseExpires"];
                    // The WMI datetime must have at least the 14 digits yyyyMMddHHmmss. Anything
                    // shorter counts as no lease.
                    if (strObj == null || strObj.Length < 14)
                    {
                        blRet = false;
                        break;
                    }

                    // Only the first 14 characters are read. The fraction and UTC offset suffix
                    // are ignored, so the expiry is taken as local time.
                    int year = int.Parse(strObj.Substring(0, 4));
                    int mon = int.Parse(strObj.Substring(4, 2));
                    int day = int.Parse(strObj.Substring(6, 2));
                    int hour = int.Parse(strObj.Substring(8, 2));
                    int min = int.Parse(strObj.Substring(10, 2));
                    int sec = int.Parse(strObj.Substring(12, 2));

                    DateTime expires = new DateTime(year, mon, day, hour, min, sec);

                    // An expiry equal to or earlier than now makes the whole result invalid. An
                    // unparsable field throws, and the catch also returns false.
                    if (DateTime.Compare(expires, DateTime.Now) <= 0)
                    {
                        blRet = false;
                        break;
                    }
                }
            }
            catch
            {
                blRet = false;
            }

            return blRet;
        }

        /// <summary>
        /// Start DHCP and DNS Service.
        /// </summary>
        /// <returns>The error code</returns>
        private long StartDHCPAndDNS()
        {
            // ConnectToInternetFailed is the value for "both services started, keep going".
            // Callers compare against it and stop on any other code, so returning a different code
            // on success would end every auto-fix early.
            long ret = ErrorCode.ConnectToInternetFailed;
            bool blRet = StartDHCPService();
            if (!blRet)
            {
                ret = ErrorCode.StartDHCPServiceFailed;
                return ret;
            }
            // The lease is renewed right after DHCP starts, so adapters that came up without a
            // server get an address. The result is not checked and does not stop the flow.
            RenewIP();

            blRet = StartDNSService();
            if (!blRet)
            {
                ret = ErrorCode.StartDNSServiceFailed;
                return ret;
            }
            // The cache is flushed after DNS starts, so stale failures cached while the service
            // was down are dropped. The result is not checked.
            FlushDNSCache();

            return ret;
        }

        /// <summary>
        /// Enable proxy settings by script.
        /// </summary>
        /// <returns>true: success, false: failed</returns>
        private bool SetProxy()
        {
            bool blRet = false;

            // Records the current state before toggling so that RecoverProxySettings can undo it.
            // The query result is ignored.
            GetInitialProxySettings();

            // Toggles: a configured proxy that is in use gets disabled, and a configured one that
            // is not in use gets enabled. Without any address the settings are left alone and the
            // result is false.
            if (IsProxyAddressSet())
            {
                if (IsProxySettingsEnabled())
                {
                    DisableProxySettings();
                }
                else
                {
                    EnableProxySettings();
                }

                blRet = true;
            }

            MetricsLog(blRet, MetricsResultType.SetProxy);

            return blRet;
        }

        private bool IsWirelessFunctionsOff()
        {
            bool blRet = false;

            // With no wireless function present this is false, so callers do not treat a missing
            // device as switched off.
            if (_clDevice.IsWirelessFunctionsExist())
            {
                if (_clDevice.IsWirelessFunctionsOff())
                {
                    blRet = true;
                }
            }
            else
            {
                return false;
            }

            return blRet;
        }

        #endregion

        #region INetworkDiagnosticsAPI Members

        #region CD provided APIs

        /// <summary>
        /// This method is used to determine whether vaio has the connectivity to a network.
        /// </summary>
        /// <returns>True if the system current has internet connection, else return false</returns>
        public bool IsConnectedToInternet()
        {
            // Return false if no adapter is connected to network
            InternetConnectivityDetector checker = new InternetConnectivityDetector();
            return checker.IsConnected();
        }

        /// <summary>
        /// This method is used to determine the network cateogry info 
        /// which include connection name and network category.
        /// </summary>
        /// <param name="networkCategoryInfo">
        /// The wrapper for all network category info. 
        /// </param>
        /// <returns>
        /// Identify whether the operation on retrieving network category information is success.
        /// </returns> 
        public bool GetNetworkCategoryInfo(out NetworkCategoryInfo[] networkCategoryInfo)
        {
            bool isSucceed = false;

            //initialize it
            networkCategoryInfo = null;


            // The UI host does the work in-process. Any other host forwards the call to the agent
            // service over WCF and gets false when the agent cannot be opened or no proxy arrives.
            if (AppCore.HostProcess == VCHostProcess.MiteVelUserInterface)
            {
                //get status for adapter
                AdapterConnectedInfo[] connectedAdapters = null;

                if (!AdapterInfoManagement.GetAdapterConnectedInfo(out connectedAdapters))
                {
                    networkCategoryInfo = null;

                    return false;
                }

                // One entry per connected adapter, in the order returned; an empty list gives an
                // empty array and true.
                int networkInfoLength = connectedAdapters.Length;

                networkCategoryInfo = new NetworkCategoryInfo[networkInfoLength];

                using (NLM nlm = new NLM())
                {
                    int i = 0;
                    foreach (AdapterConnectedInfo adapterConnectedInfo in connectedAdapters)
                    {
                        NetworkCategoryInfo adapterConnectionInfo = new NetworkCategoryInfo()
                        {
                            ConnectionName = adapterConnectedInfo.ConnectionName,

                            Category = nlm.GetNetworkCategoryByAdapterID(adapterConnectedInfo.AdapterId)
                        };

                        networkCategoryInfo[i] = adapterConnectionInfo;
                        i++;
                    }
                }

                isSucceed = true;
            }
            else
            {
                // The agent's proxy is closed after a single call, so each forwarded call opens a
                // new channel.
                bool isOpen = _VCComm.OpenVCAgentServic();
                if (isOpen)
                {
                    NetworkDiagnosticsProxy ndp = null;
                    if (NetworkDiagnosticsProxy.WaitForEvent(ref ndp))
                    {
                        if (null != ndp)
                        {
                            isSucceed = ndp.GetNetworkCategoryInfo(out networkCategoryInfo);
                            ndp.Close();
                        }
                    }
                }
                else
                {
                    networkCategoryInfo = null;
                    isSucceed = false;
                }
            }

            return isSucceed;
        }

        /// <summary>
        /// Back-end support this to determine whether Vaio has a connected router 
        /// </summary>
        /// <returns>True if router connected</returns>
        public bool IsConnectedToRouter()
        {
            // This model only support one active network interface card now so
            // we only verify connection to the gateway
            GatewayConnectivityDetector checker = new GatewayConnectivityDetector();
            return checker.IsConnected();
        }

        /// <summary>
        /// This method is used to get network adapter information.
        /// </summary>
        /// <returns>True if get adapter info successfully,else return false.</returns>
        public bool GetNetworkAdpterInfo(out AdapterInfo[] adapterInfoList)
        {
            adapterInfoList = null;
            bool blRet = false;
            AdapterBaseInfo[] adapterBaseInfoList = null;
            if (!(AdapterInfoManagement.GetAdapterBaseInfo(out adapterBaseInfoList)))
            {
                return blRet;
            }

            DeviceManagement deviceMgt = new DeviceManagement();
            DeviceInfo[] deviceInfoList = deviceMgt.GetDeviceInfo();

            List<AdapterInfo> adapterInfoListTemp = new List<AdapterInfo>();

            foreach (AdapterBaseInfo adapterBaseInfo in adapterBaseInfoList)
            {
                foreach (DeviceInfo deviceInfo in deviceInfoList)
                {
                    // Adapters are matched to devices by substring of the device description, and
                    // the first match wins. Adapters with no matching device are left out of the
                    // result.
                    if (adapterBaseInfo.AdapterName.Contains(deviceInfo.strDes))
                    {
                        AdapterInfo adapterInfoTemp = new AdapterInfo();
                        adapterInfoTemp.ConnectionName = adapterBaseInfo.ConnectionName;
                        adapterInfoTemp.AdapterName = adapterBaseInfo.AdapterName;
                        adapterInfoTemp.IPv4Address = adapterBaseInfo.IPv4Address;
                        adapterInfoTemp.IPv6Address = adapterBaseInfo.IPv6Address;
                        adapterInfoTemp.MacAddress = adapterBaseInfo.MAC;
                        // Any status other than the exact string "Up" is reported as not
                        // connected.
                        if (adapterBaseInfo.OperationStatus == "Up")
                        {
                            adapterInfoTemp.ConnectionState = true;
                        }
                        else
                        {
                            adapterInfoTemp.ConnectionState = false;
                        }
                        adapterInfoTemp.ConnectionType = deviceInfo.deviceType.ToString();
                        string driverVersion = string.Empty;
                        string driverPublisher = string.Empty;
                        // When the driver query fails the adapter is skipped, not added with
                        // blanks, and the method still returns true.
                        if (!AdapterInfoManagement.GetAdapterDriverInfo(deviceInfo.strDes, out driverVersion, out driverPublisher))
                        {
                            // blRet is ok, but some info has  missed
                            break;
                        }
                        adapterInfoTemp.DriverVersion = driverVersion;
                        adapterInfoTemp.DriverPublisher = driverPublisher;
                        adapterInfoListTemp.Add(adapterInfoTemp);
                        break;
                    }
                }
            }
            adapterInfoList = adapterInfoListTemp.ToArray();
            blRet = true;

            return blRet;
        }

        /// <summary>
        /// This method is used to retrieve routeInfo synchronously
        /// </summary>
        /// <param name="routerInfo">The router information retrived</param>
        /// <returns>indicate whether retrieve successfully or not</returns>
        public bool GetRouterInfoSync(out RouterInfo[] routerInfo)
        {
            bool ret = false;
            routerInfo = null;

            if (AppCore.HostProcess == VCHostProcess.MiteVelUserInterface)
            {
                RouterInfoOperate rio = new RouterInfoOperate();
                // Low-level data is required first; the high-level step fills in the same array.
                if (!rio.GetRouterInfoLowLevel(out routerInfo))
                {
                    // if low level exception, return false 
                    return ret;
                }

                if (!rio.GetRouterInfoHighLevel(ref routerInfo))
                {
                    // if high level exception, return false 
                    return ret;
                }

                //If low level or high level is not exceptional, return true. no matter what routerInfo is null or not
                ret = true;
            }
            else
            {
                bool isOpen = _VCComm.OpenVCAgentServic();
                if (isOpen)
                {
                    NetworkDiagnosticsProxy ndp = null;
                    if (NetworkDiagnosticsProxy.WaitForEvent(ref ndp))
                    {
                        if (null != ndp)
                        {
                            ret = ndp.GetRouterInfoSync(out routerInfo);
                            ndp.Close();
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// This method is used to retrieve routeInfo asynchronously 
        /// </summary>
        /// <param name="routerInfo">The router information retrived</param>
        /// <returns>indicate whether retrieve successfully or not</returns>
        public bool GetRouterInfoAsync(IGetRouterInfoCallBack callBack, out RouterInfo[] routerInfo)
        {
            bool ret = false;
            routerInfo = null;

            if (AppCore.HostProcess == VCHostProcess.MiteVelUserInterface)
            {
                RouterInfoOperate rio = new RouterInfoOperate();
                if (!rio.GetRouterInfoLowLevel(out routerInfo))
                {
                    // if low level exception, return false 
                    return ret;
                }

                // asych method, spawn a thread to get some info asynchronously
                if (!rio.GetRouterInfoHighLevelAsync(routerInfo, callBack))
                {
                    // if high level exception, return false 
                    return ret;
                }

                //If low level or  begin the asynchronous high level successfully, return true. 
                ret = true;
            }
            else
            {
                bool isOpen = _VCComm.OpenVCAgentServic();
                if (isOpen)
                {
                    NetworkDiagnosticsProxy ndp = null;
                    if (NetworkDiagnosticsProxy.WaitForEvent(ref ndp))
                    {
                        if (null != ndp)
                        {
                            ret = ndp.GetRouterInfoAsync(callBack, out routerInfo);
                            ndp.Close();
                        }
                    }
                }
            }
            return ret;
        }

        public bool CheckProxySettingsAutoDetect()
        {
            WinINet wininet = new WinINet();
            WinINet.ProxySettings ProxySettings = new WinINet.ProxySettings();

            // Keeps direct set, forces auto-detect on, and keeps any script or manual proxy
            // already enabled. If the query fails, the fields read are all false, so only direct
            // and auto-detect are written.
            int type = 1;
            wininet.queryProxySetting(out ProxySettings);

            type |= (int)WinINet.PROXYSETTINGS.PROXY_TYPE_AUTO_DETECT;


            if (ProxySettings.isAutoConfigScriptEnable)
            {
                type |= (int)WinINet.PROXYSETTINGS.PROXY_TYPE_AUTO_PROXY_URL;
            }

            if (ProxySettings.isProxyServerEnable)
            {
                type |= (int)WinINet.PROXYSETTINGS.PROXY_TYPE_PROXY;
            }

            bool blRet = wininet.setProxySettings(type);
            MetricsLog(blRet, MetricsResultType.ProxySettingsAutoDetect);

            return blRet;
        }

        /// <summary>
        /// Enable proxy settings.
        /// </summary>
        /// <returns>true: success, false: failed</returns>
        public bool EnableProxySettings()
        {
            WinINet wininet = new WinINet();
            WinINet.ProxySettings ProxySettings = new WinINet.ProxySettings();

            int type = 1;
            wininet.queryProxySetting(out ProxySettings);

            if (ProxySettings.isAutoDetectEnable)
            {
                type |= (int)WinINet.PROXYSETTINGS.PROXY_TYPE_AUTO_DETECT;
            }

            // A kind is switched on when an address exists, even if it was off, or when it was
            // already on.
            if (ProxySettings.hasValueForAutoConfigURL || ProxySettings.isAutoConfigScriptEnable)
            {
                type |= (int)WinINet.PROXYSETTINGS.PROXY_TYPE_AUTO_PROXY_URL;
            }

            if (ProxySettings.hasValueForProxyServer || ProxySettings.isProxyServerEnable)
            {
                type |= (int)WinINet.PROXYSETTINGS.PROXY_TYPE_PROXY;
            }

            return wininet.setProxySettings(type);
        }

        /// <summary>
        /// Disable proxy settings.
        /// </summary>
        /// <returns>true: success, false: failed</returns>
        public bool DisableProxySettings()
        {
            WinINet wininet = new WinINet();
            WinINet.ProxySettings ProxySettings = new WinINet.ProxySettings();

            int type = 1;
            wininet.queryProxySetting(out ProxySettings);

            if (ProxySettings.isAutoDetectEnable)
            {
                type |= (int)WinINet.PROXYSETTINGS.PROXY_TYPE_AUTO_DETECT;
            }

            // A kind stays on only when it is enabled with no address behind it. A kind that has
            // an address is switched off.
            if (!ProxySettings.hasValueForAutoConfigURL && ProxySettings.isAutoConfigScriptEnable)
            {
                type |= (int)WinINet.PROXYSETTINGS.PROXY_TYPE_AUTO_PROXY_URL;
            }

            if (!ProxySettings.hasValueForProxyServer && ProxySettings.isProxyServerEnable)
            {
                type |= (int)WinINet.PROXYSETTINGS.PROXY_TYPE_PROXY;
            }

            bool blRet = wininet.setProxySettings(type);
            MetricsLog(blRet, MetricsResultType.DisableProxy);

            return blRet;
        }

        /// <summary>
        /// This method is used to check if the proxy address is setted.
        /// </summary>
        /// <returns>true: proxy address is setted, false: proxy address is not setted.</returns>
        public bool IsProxyAddressSet()
        {
            bool blRet = false;

            WinINet wininet = new WinINet();
            WinINet.ProxySettings ProxySettings = new WinINet.ProxySettings();

            if (!wininet.queryProxySetting(out ProxySettings))
            {
                blRet = false;
            }
            else if (ProxySettings.hasValueForAutoConfigURL || ProxySettings.hasValueForProxyServer)
            {
                blRet = true;
            }

            return blRet;
        }

        /// <summary>
        /// This method is used to check if the proxy is used.
        /// </summary>
        /// <returns>true: proxy is used, false: proxy is not used.</returns>
        public bool IsProxySettingsEnabled()
        {
            bool blRet = false;

            WinINet wininet = new WinINet();
            WinINet.ProxySettings ProxySettings = new WinINet.ProxySettings();

            if (!wininet.queryProxySetting(out ProxySettings))
            {
                blRet = false;
            }
            else if (ProxySettings.isProxyServerEnable && ProxySettings.hasValueForProxyServer)
            {
                blRet = true;
            }
            else if (ProxySettings.isAutoConfigScriptEnable && ProxySettings.hasValueForAutoConfigURL)
            {
                blRet = true;
            }

            return blRet;
        }

        /// <summary>
        /// This method is used to determine whether IP is valid.
        /// </summary>
        /// <returns>true: valid, false: not valid</returns>
        public bool IsIPAddressValid()
        {
            bool blRet = false;

            if (AppCore.HostProcess == VCHostProcess.MiteVelUserInterface)
            {
                blRet = IsAllIPValid();
            }
            else
            {
                bool isOpen = _VCComm.OpenVCAgentServic();
                if (isOpen)
                {
                    NetworkDiagnosticsProxy ndp = null;
                    if (NetworkDiagnosticsProxy.WaitForEvent(ref ndp))
                    {
                        if (null != ndp)
                        {
                            blRet = ndp.IsIPAddressValid();
                            ndp.Close();
                        }
                    }
                }
            }

            return blRet;
        }

        /// <summary>
        /// Release IP.
        /// </summary>
        /// <returns>true: success, false: failed</returns>
        public bool ReleaseIP()
        {
            bool blRet = false;

            if (AppCore.HostProcess == VCHostProcess.MiteVelUserInterface)
            {
                blRet = AutoConfigIP("ReleaseDHCPLease");
            }
            else
            {
                bool isOpen = _VCComm.OpenVCAgentServic();
                if (isOpen)
                {
                    NetworkDiagnosticsProxy ndp = null;
                    if (NetworkDiagnosticsProxy.WaitForEvent(ref ndp))
                    {
                        if (null != ndp)
                        {
                            blRet = ndp.ReleaseIP();
                            ndp.Close();
                        }
                    }
                }
            }

            return blRet;
        }

        /// <summary>
        /// Renew IP.
        /// </summary>
        /// <returns>true: success, false: failed</returns>
        public bool RenewIP()
        {
            bool blRet = false;

            if (AppCore.HostProcess == VCHostProcess.MiteVelUserInterface)
            {
                blRet = AutoConfigIP("RenewDHCPLease");
            }
            else
            {
                bool isOpen = _VCComm.OpenVCAgentServic();
                if (isOpen)
                {
                    NetworkDiagnosticsProxy ndp = null;
                    if (NetworkDiagnosticsProxy.WaitForEvent(ref ndp))
                    {
                        if (null != ndp)
                        {
                            blRet = ndp.RenewIP();
                            ndp.Close();
                        }
                    }
                }
            }

            MetricsLog(blRet, MetricsResultType.RenewIP);

            return blRet;
        }

        /// <summary>
        /// Flush dns cache.
        /// </summary>
        /// <returns>true: success, false: failed</returns>
        public bool FlushDNSCache()
        {
            DNSAPI dnsApi = new DNSAPI();
            bool blRet = dnsApi.FlushDNSCache();
            MetricsLog(blRet, MetricsResultType.FlushDNSCache);

            return blRet;
        }

        /// <summary>
        /// Launch windows ND UI.
        /// </summary>
        /// <returns>true: success, false: failed</returns>
        public bool LaunchWindowsNDUI()
        {
            return WindowsNDMgr.LaunchWindowsNDUI();
        }

        /// <summary>
        /// Start DHCP service.
        /// </summary>
        /// <returns>true: success, false: failed</returns>
        public bool StartDHCPService()
        {
            bool blRet = false;

            if (AppCore.HostProcess == VCHostProcess.MiteVelUserInterface)
            {
                blRet = ServiceOperation.StartDHCPService();
            }
            else
            {
                bool isOpen = _VCComm.OpenVCAgentServic();
                if (isOpen)
                {
                    NetworkDiagnosticsProxy ndp = null;
                    if (NetworkDiagnosticsProxy.WaitForEvent(ref ndp))
                    {
                        if (null != ndp)
                        {
                            blRet = ndp.StartDHCPService();
                            ndp.Close();
                        }
                    }
                }
            }

            MetricsLog(blRet, MetricsResultType.StartDHCPService);

            return blRet;
        }

        /// <summary>
        /// Start DNS service.
        /// </summary>
        /// <returns>true: success, false: failed</returns>
        public bool StartDNSService()
        {
            bool blRet = false;

            if (AppCore.HostProcess == VCHostProcess.MiteVelUserInterface)
            {
                blRet = ServiceOperation.StartDNSService();
            }
            else
            {
                bool isOpen = _VCComm.OpenVCAgentServic();
                if (isOpen)
                {
                    NetworkDiagnosticsProxy ndp = null;
                    if (NetworkDiagnosticsProxy.WaitForEvent(ref ndp))
                    {
                        if (null != ndp)
                        {
                            blRet = ndp.StartDNSService();
                            ndp.Close();
                        }
                    }
                }
            }

            MetricsLog(blRet, MetricsResultType.StartDNSService);

            return blRet;
        }

        /// <summary>
        /// Chceck if the given service is running.
        /// </summary>
        /// <param name="serviceName">Name of the service to query</param>
        /// <returns>true: running, false: not in running status.</returns>
        public bool IsServiceRunning(string serviceName)
        {
            return ServiceOperation.IsServiceRunning(serviceName);
        }

        /// <summary>
        /// Identify whether the LAN cable is plugged in.
        /// </summary>
        /// <returns>true: plugged in, false: not plugged in.</returns>
        public bool IsCablePlugIn()
        {
            return _mbPlugin.IsCablePlugin();
        }

        /// <summary>
        /// DSK_NM_06_014 : Connectivity change notification
        /// </summary>
        public event EventHandler<WHSwitchStateArgs> RegistryChangeEvent;

        /// <summary>
        /// Auto fix network issues.
        /// </summary>
        /// <returns> The error code </returns>
        public long AutoFixNetworkIssues()
        {
            long ret = ErrorCode.ConnectToInternetFailed;
            bool bLocked = false;
            try
            {
                //try to lock resource for network fix tasks
                if (!AppCore.StateManager.RequestLock(this, LockType.RepairActionRelated))
                {
                    return ret;
                }
                bLocked = true;

                // Start DHCP service and DNS service
                ret = StartDHCPAndDNS();
                // Any code other than ConnectToInternetFailed means a service failed to start;
                // that code is returned unchanged.
                if (ret != ErrorCode.ConnectToInternetFailed)
                {
                    return ret;
                }

                // check if the connection has established
                if (IsConnectedToInternet())
                {
                    return ErrorCode.ConnectToInternetSuccess;
                }

                // Get the connected network adapters
                MultipleConnectionsInfo[] multipleConnInfo;
                if (!AdapterInfoManagement.GetMultipleConnections(out multipleConnInfo))
                {
                    return ErrorCode.ConnectToInternetFailed;
                }

                // Get the device type of the connected network adapters
                bool LANType = false;
                bool WLANType = false;
                bool WWANType = false;
                foreach (MultipleConnectionsInfo adapter in multipleConnInfo)
                {
                    if (adapter.AdapterDeviceType == DeviceType.LAN)
                    {
                        LANType = true;
                    }
                    else if (adapter.AdapterDeviceType == DeviceType.WLAN)
                    {
                        WLANType = true;
                    }
                    else if (adapter.AdapterDeviceType == DeviceType.WWAN)
                    {
                        WWANType = true;
                    }
                    else
                    {
                        // Device types other than LAN, WLAN and WWAN do not affect which networks
                        // get disconnected.
                        continue;
                    }
                }

                // Decide which kinds of network results in invalid IP.
                // If the connected networks are of all three kinds of device type, first disconnect WLAN network,
                // then disconnect WWAN network. Or do in the other combinations.
                if (LANType && WLANType && WWANType)
                {
                    if (DisconnectToWLANNetwork())
                    {
                        // user experience flow
                        DisconnectToWWANNetwork();                        
                    }
                }
                else if (WWANType && WLANType && !LANType || !WWANType && WLANType && LANType)
                {
                    DisconnectToWLANNetwork();
                }
                else if (WWANType && !WLANType && LANType)
                {
                    DisconnectToWWANNetwork();
                }

                if (IsConnectedToInternet())
                {
                    return ErrorCode.ConnectToInternetSuccess;
                }                
            }
            catch { }
            finally
            {
                //if lock be grant and not be released release the resource
                if (bLocked && AppCore.StateManager.IsLocked(LockType.RepairActionRelated))
                {
                    AppCore.StateManager.ReleaseLock(LockType.RepairActionRelated);
                }
            }
            return ret;
        }
        #endregion

        #region Task provided APIs

        /// <summary>
        /// Identify whether there is a Wired LAN enabled adapter on the current platform supporting.
        /// </summary>
        /// <returns>
        /// Identify whether there is a Wired LAN adapter.
        /// </returns>
        public bool IsLANExist()
        {
            return _clDevice.IsLANExist();
        }

        /// <summary>
        /// Identify whether LAN adapters which has been installed are enabled.
        /// </summary>
        /// <returns>
        /// Identify whether LAN adapters are enabled.
        /// </returns>
        public bool IsLANEnabled()
        {
            bool ret = false;
            DeviceInfo[] DeviceInfos = _clDevice.GetDeviceInfo();
            foreach (DeviceInfo deviceInfo in DeviceInfos)
            {
                // False when there is no LAN device. True only if every LAN device is enabled; the
                // loop stops at the first disabled one.
                if (deviceInfo.deviceType == DeviceType.LAN)
                {
                    ret = _clDevice.IsDeviceEnable(deviceInfo.strDes);
                    if (ret == false)
                    {
                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Enable Wired LAN adapter(s).
        /// </summary>
        /// <returns>
        /// Identify whether the operation of enabling LAN is succeeded.
        /// </returns>
        public bool EnableLAN()
        {
            bool bRet = false;

            if (AppCore.HostProcess == VCHostProcess.MiteVelUserInterface)
            {
                DeviceInfo[] DeviceInfos = _clDevice.GetDeviceInfo();
                foreach (DeviceInfo deviceInfo in DeviceInfos)
                {
                    // Stops at the first device that fails, leaving the devices already changed in
                    // their new state. With no LAN device the result is false.
                    if (deviceInfo.deviceType == DeviceType.LAN)
                    {
                        bRet = _clDevice.SetDeviceState(deviceInfo.strDes, true);
                        if (bRet == false)
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                bool isOpen = _VCComm.OpenVCAgentServic();
                if (isOpen)
                {
                    NetworkDiagnosticsProxy ndp = null;
                    if (NetworkDiagnosticsProxy.WaitForEvent(ref ndp))
                    {
                        if (null != ndp)
                        {
                            bRet = ndp.EnableLAN();
                            ndp.Close();
                        }
                    }
                }
            }

            MetricsLog(bRet, MetricsResultType.EnableLAN);

            return bRet;
        }

        /// <summary>
        /// Disable Wired LAN Adapter(s).
        /// </summary>
        /// <returns>
        /// Identify whether the operation of disabling LAN is succeeded.
        /// </returns>
        public bool DisableLAN()
        {
            bool bRet = false;

            if (AppCore.HostProcess == VCHostProcess.MiteVelUserInterface)
            {
                DeviceInfo[] DeviceInfos = _clDevice.GetDeviceInfo();
                foreach (DeviceInfo deviceInfo in DeviceInfos)
                {
                    if (deviceInfo.deviceType == DeviceType.LAN)
                    {
                        bRet = _clDevice.SetDeviceState(deviceInfo.strDes, false);
                        if (bRet == false)
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                bool isOpen = _VCComm.OpenVCAgentServic();
                if (isOpen)
                {
                    NetworkDiagnosticsProxy ndp = null;
                    if (NetworkDiagnosticsProxy.WaitForEvent(ref ndp))
                    {
                        if (null != ndp)
                        {
                            bRet = ndp.DisableLAN();
                            ndp.Close();
                        }
                    }
                }
            }

            return bRet;
        }

        /// <summary>
        /// Auto fix Wired LAN Configuration.
        /// </summary>
        /// <returns> The error code</returns>
        public long AutoFixLAN()
        {
            long ret = ErrorCode.ConnectToInternetFailed;
            bool bLocked = false;

            try
            {
                //try to lock resource for network fix tasks
                if (!AppCore.StateManager.RequestLock(this,LockType.RepairActionRelated))
                {
                    return ret;
                }
                bLocked = true;

                // Start DHCP service and DNS service
                ret = StartDHCPAndDNS();
                // Stops with the DHCP or DNS error code; only the "keep going" value continues.
                if (ret != ErrorCode.ConnectToInternetFailed)
                {
                    return ret;
                }

                bool bIsEnabled = false;

                if (!IsLANEnabled())
                {
                    if (!EnableLAN())
                    {
                        ret = ErrorCode.EnableLANFailed;
                        return ret;
                    }
                    bIsEnabled = true;

                    // Need to wait a moment for LAN Enabled.
                    int i;
                    // Two 5 s sleeps, 10 s in all, so the adapter can come up before the cable
                    // state is read.
                    for (i = 0; i < 2; i++)
                    {
                        System.Threading.Thread.Sleep(5000);
                    }
                }

                // Identify whether the LAN cable is plugged in
                if (!IsCablePlugIn())
                {
                    ret = ErrorCode.CableNotPlugIn;
                    return ret;
                }

                // If the LAN be enabled, check the Internet connectivity status
                if (IsConnectedToInternet())
                {
                    return ErrorCode.ConnectToInternetSuccess;
                }

                // Only an adapter that this call enabled gets the extra wait. Two 5 s retries give
                // up to 10 s more for the link to get a lease.
                if (bIsEnabled)
                {
                    bool isConnected = false;

                    // Need to wait a moment for connection established
                    for (int i = 0; i < 2; i++)
                    {
                        System.Threading.Thread.Sleep(5000);
                        isConnected = IsConnectedToInternet();
                        if (isConnected)
                        {
                            ret = ErrorCode.ConnectToInternetSuccess;
                            break;
                        }
                    }
                    
                    if (isConnected)
                    {
                        return ret;
                    }
                }

                // Auto-detect is turned on before SetProxy records the initial settings.
                // RecoverProxySettings therefore restores the state with auto-detect already on,
                // not the state the user had before.
                CheckProxySettingsAutoDetect();
                if (!SetProxy())
                {
                    return ret;
                }

                System.Threading.Thread.Sleep(2000);

                if (IsConnectedToInternet())
                {
                    ret = ErrorCode.ConnectToInternetSuccess;
                    return ret;
                }

                // The toggled proxy did not help, so the settings recorded in SetProxy are written
                // back. The method still reports failure.
                RecoverProxySettings();
            }
            catch { }
            finally
            {
                //if lock be grant and not be released release the resource
                if (bLocked && AppCore.StateManager.IsLocked(LockType.RepairActionRelated))
                {
                    AppCore.StateManager.ReleaseLock(LockType.RepairActionRelated);
                }
            }

            // Every path that falls through, including a caught exception and a
            // RecoverProxySettings call, ends in failure. A success code leaves the method only
            // through the early returns.
            return ErrorCode.ConnectToInternetFailed;
        }
        #endregion

        #region WLAN
        /// <summary>
        /// check whether there is a wlan adapter installed.
        /// </summary>
        /// <returns>true or false</returns>
        public bool IsWLANExist()
        {
            return _clDevice.IsWLANExist();
        }

        /// <summary>
        /// check whether all the wlan adapters are enabled.
        /// </summary>
        /// <returns>true or false.</returns>
        public bool IsWLANEnabled()
        {
            bool ret = false;
            DeviceInfo[] DeviceInfos = _clDevice.GetDeviceInfo();
            foreach (DeviceInfo deviceInfo in DeviceInfos)
            {
                // Same rule as IsLANEnabled: false when there is none, true only if all are
                // enabled.
                if (deviceInfo.deviceType == DeviceType.WLAN)
                {
                    ret = _clDevice.IsDeviceEnable(deviceInfo.strDes);
                    if (ret == false)
                    {
                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Enable the wlan adapter.
        /// </summary>
        /// <returns>true: success, false: failed</returns>
        public bool EnableWLAN()
        {
            bool bRet = false;

            if (AppCore.HostProcess == VCHostProcess.MiteVelUserInterface)
            {
                DeviceInfo[] DeviceInfos = _clDevice.GetDeviceInfo();
                foreach (DeviceInfo deviceInfo in DeviceInfos)
                {
                    // Stops at the first failure; WLAN devices already enabled stay enabled.
                    if (deviceInfo.deviceType == DeviceType.WLAN)
                    {
                        bRet = _clDevice.SetDeviceState(deviceInfo.strDes, true);
                        if (bRet == false)
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                bool isOpen = _VCComm.OpenVCAgentServic();
                if (isOpen)
                {
                    NetworkDiagnosticsProxy ndp = null;
                    if (NetworkDiagnosticsProxy.WaitForEvent(ref ndp))
                    {
                        if (null != ndp)
                        {
                            bRet = ndp.EnableWLAN();
                            ndp.Close();
                        }
                    }
                }
            }

            MetricsLog(bRet, MetricsResultType.EnableWLAN);

            return bRet;
        }

        /// <summary>
        /// Disable the wlan adapters.
        /// </summary>
        /// <returns>true: success, false: failed</returns>
        public bool DisableWLAN()
        {
            bool bRet = false;

            if (AppCore.HostProcess == VCHostProcess.MiteVelUserInterface)
            {
                DeviceInfo[] DeviceInfos = _clDevice.GetDeviceInfo();
                foreach (DeviceInfo deviceInfo in DeviceInfos)
                {
                    if (deviceInfo.deviceType == DeviceType.WLAN)
                    {
                        bRet = _clDevice.SetDeviceState(deviceInfo.strDes, false);
                        if (bRet == false)
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                bool isOpen = _VCComm.OpenVCAgentServic();
                if (isOpen)
                {
                    NetworkDiagnosticsProxy ndp = null;
                    if (NetworkDiagnosticsProxy.WaitForEvent(ref ndp))
                    {
                        if (null != ndp)
                        {
                            bRet = ndp.DisableWLAN();
                            ndp.Close();
                        }
                    }
                }
            }

            return bRet;
        }

        ///<summary>
        ///This method is used to get wlan power state.
        ///</summary>
        /// <param name="wlanPowerState">return the power state of the wlan</param>
        ///<returns>true: success, false: failed(it means can't get wlan power state)</returns>
        public bool GetWLANPowerState(out WLANPowerState wlanPowerState)
        {
            bool blRet = false;
            wlanPowerState = WLANPowerState.NoWLAN;

            int wlanPowerStateFromWLANManager = _clDevice.GetWLANPowerState();
            switch (wlanPowerStateFromWLANManager)
            {
                // 1 maps to PowerOn, and 0 or 2 to PowerOff. -1 and any other value return false
                // with NoWLAN.
                case 1:
                    wlanPowerState = WLANPowerState.PowerOn;
                    blRet = true;
                    break;

                case 0:
                case 2:
                    wlanPowerState = WLANPowerState.PowerOff;
                    blRet = true;
                    break;

                // Failed to get the WLAN power state
                case -1:
                    blRet = false;
                    break;
            }

            return blRet;
        }

        ///<summary>
        ///This method is used to turn software switch.
        ///</summary>
        ///<returns>true: success, false: failed</returns>
        public bool TurnOnSoftwareSwitch()
        {
            bool blRet = _clDevice.TurnOnSoftwareSwitch();
            return blRet;
        }

        /// <summary>
        /// Turn on wlan power.
        /// </summary>
        /// <returns>true: success, false: failed</returns>
        public bool TurnOnWLANPower()
        {
            bool blRet = _clDevice.TurnOnWLANPower();
            MetricsLog(blRet, MetricsResultType.TurnOnWLANPower);
            return blRet;
        }

        ///<summary>
        ///This method is used to turn off wlan power.
        ///</summary>
        ///<returns>true: success, false: failed</returns>
        public bool TurnOffWLANPower()
        {
            return _clDevice.TurnOffWLANPower();
        }

        /// <summary>
        /// Connect to wlan network.
        /// </summary>
        /// <param name="profileName">The profile name of the connected network. </param>
        /// <returns>true: success, false: failed</returns>
        public bool ConnectToWLANNetwork(out string profileName)
        {
            bool blRet = _clWaln.ConnectToWLANNetwork(out profileName);
            MetricsLog(blRet, MetricsResultType.ConnectToWLANNetwork);
            return blRet;
        }

        /// <summary>
        /// Disconnect to wlan network.
        /// </summary>
        /// <returns>true: success, false: failed</returns>
        public bool DisconnectToWLANNetwork()
        {
            bool blRet = _clWaln.DisconnectToWLANNetwork();
            MetricsLog(blRet, MetricsResultType.DisconnectToWLANNetwork);
            return blRet;
        }

        /// <summary>
        /// Auto fix WLAN Configuration.
        /// </summary>
        /// <returns>The error code</returns>
        public long AutoFixWLAN()
        {
            long ret = ErrorCode.ConnectToInternetFailed;
            bool bLocked = false;
            try
            {
                if (!AppCore.StateManager.RequestLock(this, LockType.RepairActionRelated))
                {
                    return ret;
                }
                bLocked = true;

                // Returns failure when a wireless kill state is reported, because software steps
                // cannot bring the radio up.
                if (IsWirelessFunctionsOff())
                {
                    return ret;
                }

                // Start DHCP service and DNS service
                ret = StartDHCPAndDNS();
                if (ret != ErrorCode.ConnectToInternetFailed)
                {
                    return ret;
                }

                if (!IsWLANEnabled())
                {
                    if (!EnableWLAN())
                    {
                        ret = ErrorCode.EnableWLANFailed;
                        return ret;
                    }

                    // Need to wait a moment for WLAN Enabled.
                    for (int i = 0; i < 2; i++)
                    {
                        System.Threading.Thread.Sleep(5000);
                    }
                }

                WLANPowerState wlanPowerState;
                if (!GetWLANPowerState(out wlanPowerState))
                {
                    ret = ErrorCode.GetWLANPowerStateFailed;
                    return ret;
                }
                if (WLANPowerState.PowerOff == wlanPowerState)
                {
                    if (!TurnOnWLANPower())
                    {
                        ret = ErrorCode.TurnOnWLANPowerFailed;
                        return ret;
                    }

                    // Need to wait a moment for WLAN connect.
                    for (int i = 0; i < 2; i++)
                    {
                        System.Threading.Thread.Sleep(5000);
                    }
                }

                string strSSID = string.Empty;
                if (!ConnectToWLANNetwork(out strSSID))
                {
                    ret = ErrorCode.ConnectToWLANNetworkFailed;
                    return ret;
                }

                // 2 s for the new association to get an address before connectivity is tested.
                System.Threading.Thread.Sleep(2000);

                if (IsConnectedToInternet())
                {
                    ret = ErrorCode.ConnectToInternetSuccess;
                    return ret;
                }

                CheckProxySettingsAutoDetect();

                if (!SetProxy())
                {
                    return ret;
                }

                System.Threading.Thread.Sleep(2000);

                if (IsConnectedToInternet())
                {
                    ret = ErrorCode.ConnectToInternetSuccess;
                    return ret;
                }

                // The toggled proxy did not help, so the recorded settings are restored; the
                // result stays failure.
                RecoverProxySettings();
            }
            catch { }
            finally
            {
                //if lock be grant and not be released release the resource
                if (bLocked && AppCore.StateManager.IsLocked(LockType.RepairActionRelated))
                {
                    AppCore.StateManager.ReleaseLock(LockType.RepairActionRelated);
                }
            }

            return ErrorCode.ConnectToInternetFailed;
        }
        #endregion

        #region WWAN

        /// <summary>
        /// Identify whether there is a Wide-area network (WWAN) adapter.
        /// </summary>
        /// <returns>
        /// Identify whether there is a Wide-area network (WWAN) adapter.
        /// </returns>
        public bool IsWWANExist()
        {
            return _clDevice.IsWWANExist();
        }

        /// <summary>
        /// Identify whether Wide-area network (WWAN) adapter is enabled.
        /// </summary>
        /// <returns>
        /// Identify whether Wide-area network (WWAN) adapter is enabled.
        /// </returns>
        public bool IsWWANEnabled()
        {
            bool ret = false;
            DeviceInfo[] DeviceInfos = _clDevice.GetDeviceInfo();
            foreach (DeviceInfo deviceInfo in DeviceInfos)
            {
                // Same rule as IsLANEnabled, for WWAN devices.
                if (deviceInfo.deviceType == DeviceType.WWAN)
                {
                    ret = _clDevice.IsDeviceEnable(deviceInfo.strDes);
                    if (ret == false)
                    {
                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Enable Wide-area network (WWAN) adapter.
        /// </summary>
        /// <returns>
        /// Identify whether the operation of enabling WWAN is succeeded.
        /// </returns>
        public bool EnableWWAN()
        {
            bool bRet = false;

            if (AppCore.HostProcess == VCHostProcess.MiteVelUserInterface)
            {
                DeviceInfo[] DeviceInfos = _clDevice.GetDeviceInfo();
                foreach (DeviceInfo deviceInfo in DeviceInfos)
                {
                    // Stops at the first failure; earlier WWAN devices stay enabled.
                    if (deviceInfo.deviceType == DeviceType.WWAN)
                    {
                        bRet = _clDevice.SetDeviceState(deviceInfo.strDes, true);
                        if (bRet == false)
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                bool isOpen = _VCComm.OpenVCAgentServic();
                if (isOpen)
                {
                    NetworkDiagnosticsProxy ndp = null;
                    if (NetworkDiagnosticsProxy.WaitForEvent(ref ndp))
                    {
                        if (null != ndp)
                        {
                            bRet = ndp.EnableWWAN();
                            ndp.Close();
                        }
                    }
                }
            }

            MetricsLog(bRet, MetricsResultType.EnableWWAN);

            return bRet;
        }

        /// <summary>
        /// Disable Wide-area network (WWAN) adapter.
        /// </summary>
        /// <returns>
        /// Identify whether the operation of diasbling WWAN is succeeded.
        /// </returns>
        public bool DisableWWAN()
        {
            bool bRet = false;

            if (AppCore.HostProcess == VCHostProcess.MiteVelUserInterface)
            {
                DeviceInfo[] DeviceInfos = _clDevice.GetDeviceInfo();
                foreach (DeviceInfo deviceInfo in DeviceInfos)
                {
                    if (deviceInfo.deviceType == DeviceType.WWAN)
                    {
                        bRet = _clDevice.SetDeviceState(deviceInfo.strDes, false);
                        if (bRet == false)
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                bool isOpen = _VCComm.OpenVCAgentServic();
                if (isOpen)
                {
                    NetworkDiagnosticsProxy ndp = null;
                    if (NetworkDiagnosticsProxy.WaitForEvent(ref ndp))
                    {
                        if (null != ndp)
                        {
                            bRet = ndp.DisableWWAN();
                            ndp.Close();
                        }
                    }
                }
            }

            return bRet;
        }

        /// <summary>
        /// Get Wide-area network (WWAN) power state.
        /// </summary>
        /// <param name="wwanPowerState">indicate power state of WWAN</param>
        /// <returns>
        /// Identify whether get WWAN power state is succeeded.
        /// </returns>
        public bool GetWWANPowerState(out WWANPowerState wwanPowerState)
        {
            bool bRet = true;
            wwanPowerState = WWANPowerState.NoWWAN;

            int powerState = _clDevice.GetWWANPowerState();
            switch (powerState)
            {
                // Unlike the WLAN version, an unlisted value returns true with NoWWAN; only -1
                // reports failure.
                case 1: // power on
                    wwanPowerState = WWANPowerState.PowerOn;
                    break;

                case 0:
                case 2: // power off
                    wwanPowerState = WWANPowerState.PowerOff;
                    break;

                case -1: // Get power state failed
                    bRet = false;
                    break;
            }

            return bRet;
        }

        /// <summary>
        /// Turn on Wide-area network (WWAN) power.
        /// </summary>
        /// <returns>
        /// Identify whether this operation is succeeded.
        /// </returns>
        public bool TurnOnWWANPower()
        {
            bool blRet = _clDevice.TurnOnWWANPower();
            MetricsLog(blRet, MetricsResultType.TurnOnWWANPower);
            return blRet;
        }

        /// <summary>
        /// Turn off Wide-area network (WWAN) power.
        /// </summary>
        /// <returns>
        /// Identify whether this operation is succeeded.
        /// </returns>
        public bool TurnOffWWANPower()
        {
            return _clDevice.TurnOffWWANPower();
        }

        /// <summary>
        /// Connect to Wide-area network (WWAN) network.
        /// </summary>
        /// <returns>
        /// Identify whether the operation of connecting to WWAN network is succeeded.
        /// </returns>
        public bool ConnectToWWANNetwork()
        {
            bool blRet = _mbManager.ConnectToWWANNetwork();
            MetricsLog(blRet, MetricsResultType.ConnectToWWANNetwork);
            return blRet;
        }

        /// <summary>
        /// Disconnect to Wide-area network (WWAN) network.
        /// </summary>
        /// <returns>
        /// Identify whether the operation of disconnecting to WWAN network is succeeded.
        /// </returns>
        public bool DisconnectToWWANNetwork()
        {
            bool blRet = _mbManager.DisconnectMobileBroadband();
            MetricsLog(blRet, MetricsResultType.DisconnectToWWANNetwork);
            return blRet;
        }

        /// <summary>
        /// Get cellular device type
        /// </summary>
        /// <param name="cellularDevType"></param>
        /// <returns></returns>
        public bool GetCellularDeviceType(out CellularDeviceType cellularDevType)
        {
            return _mbManager.GetCellularDeviceType(out cellularDevType);
        }

        /// <summary>
        /// Is WWAN activated.
        /// </summary>
        /// <returns>true: activated, false: not in this status.</returns>
        public bool IsWWANActivated()
        {
            return _mbManager.IsWWANActivated();
        }

        /// <summary>
        /// Is WWAN software radio on.
        /// </summary>
        /// <returns>true: on, false: not on.</returns>
        public bool IsWWANSoftwareRadioOn()
        {
            return _mbManager.IsWWANSoftwareRadioOn();
        }

        /// <summary>
        /// Turn on WWAN software radio.
        /// </summary>
        public void TurnOnWWANSoftwareRadio()
        {
            _mbManager.TurnOnWWANSoftwareRadio();
        }


        /// <summary>
        /// Auto fix WWAN Configuration.
        /// </summary>
        /// <returns>The error code</returns>
        public long AutoFixWWAN()
        {
            long ret = ErrorCode.ConnectToInternetFailed;
            bool bLocked = false;

            try
            {
                //try to lock resource for network fix tasks
                if (!AppCore.StateManager.RequestLock(this, LockType.RepairActionRelated))
                {
                    return ret;
                }
                bLocked = true;

                if (IsWirelessFunctionsOff())
                {
                    return ret;
                }

                // check if need to turn on WWAN power
                WWANPowerState powerState;
                if (!GetWWANPowerState(out powerState))
                {
                    ret = ErrorCode.GetWWANPowerStateFailed;
                    return ret;
                }
                if (WWANPowerState.PowerOff == powerState)
                {
                    // need to turn the power on
                    if (!TurnOnWWANPower())
                    {
                        ret = ErrorCode.TurnOnWWANPowerFailed;
                        return ret;
                    }
                    //need to wait a moment for boot wwan
                    System.Threading.Thread.Sleep(10000);
                }

                //need wait the driver install if necessary
                for (int i = 0; i < 10; i++)
                {
                    System.Threading.Thread.Sleep(3000);
                    if (_clDevice.IsWWANDeviceAppear())
                    {
                        break;
                    }
                }

                if (!IsWWANEnabled())
                {
                    //it is disable
                    if (!EnableWWAN())
                    {
                        //need another way to enable it
                        ret = ErrorCode.EnableWWANFailed;
                        return ret;
                    }
                    // Need to wait a moment for WWAN Enabled.
                    for (int i = 0; i < 2; i++)
                    {
                        System.Threading.Thread.Sleep(5000);
                    }
                }

                // The software radio is checked and turned on only when the OS string equals
                // "win7". On other versions this step is skipped.
                if (_clDevice.GetOSVersion() == strWin7OS)
                {
                    if (!IsWWANSoftwareRadioOn())
                    {
                        TurnOnWWANSoftwareRadio();
                        // Need 5s to have a try
                        for (int i = 0; i < 2; i++)
                        {
                            System.Threading.Thread.Sleep(5000);
                        }
                    }
                }

                if (!IsWWANActivated())
                {
                    ret = ErrorCode.WWANDeviceIsNotActived;
                    return ret;
                }


                // The proxy is disabled only if an address is set and in use. The settings are
                // recorded first, so the flag limits recovery to the case where this method
                // changed them.
                bool bProxyDisabled = false;
                // repair for Proxy
                if (IsProxyAddressSet())
                {
                    if (IsProxySettingsEnabled())
                    {
                        //need to record the init setting here
                        GetInitialProxySettings();
                        DisableProxySettings();
                        bProxyDisabled = true;
                        System.Threading.Thread.Sleep(2000);
                    }
                }

                // Disconnect WLAN network first.
                DisconnectToWLANNetwork();


                if (ConnectToWWANNetwork())
                {
                    System.Threading.Thread.Sleep(2000);
                    if (IsConnectedToInternet())
                    {
                        ret = ErrorCode.ConnectToInternetSuccess;
                    }
                    else
                    {
                        // The proxy is restored only when this method disabled it. After a
                        // successful connect it stays disabled.
                        if (bProxyDisabled)
                        {
                            RecoverProxySettings();
                        }
                    }
                }
                else
                {
                    //could not connect to the network
                    ret = ErrorCode.ConnectToWWANNetworkFailed;
                    if (bProxyDisabled)
                    {
                        RecoverProxySettings();
                    }
                }
            }
            catch { }
            finally
            {
                //if lock be grant and not be released release the resource
                if (bLocked && AppCore.StateManager.IsLocked(LockType.RepairActionRelated))
                {
                    AppCore.StateManager.ReleaseLock(LockType.RepairActionRelated);
                }
            }

            return ret;
        }
        #endregion

        /// <summary>
        /// Check whether wireless hardware switch(such as WiFi, Wi-Max and Wwan all are included) is on.
        /// </summary>
        /// <returns></returns>
        public bool IsWirelessHardwareSwitchOn()
        {
            return _clDevice.IsWirelessHardwareSwitchOn();
        }

        /// <summary>
        /// DSK_NM_06_013 : Connectivity change notification
        /// </summary>
        public event EventHandler<ConnectivityChangedArgs> InternetConnectivityChanged;

        private bool? InternetConnectivityFlag
        {
            set
            {
                // Raises InternetConnectivityChanged only on the first value or when the value
                // flips; the XOR is true only when the stored and new values differ. The field is
                // written only when the event fires, so while nobody is subscribed it stays null
                // and the next set is treated as a first value again.
                if ((_internetConnectivityFlag == null || (value != null && _internetConnectivityFlag.Value ^ value.Value)) && InternetConnectivityChanged != null)
                {
                    _internetConnectivityFlag = value;
                    InternetConnectivityChanged(this, new ConnectivityChangedArgs { IsConnected = _internetConnectivityFlag.Value });
                }
            }
        }
        /// <summary>
        /// DSK_NM_06_012 : Router connectivity change notification
        /// </summary>
        public event EventHandler<ConnectivityChangedArgs> RouterConnectivityChanged;

        private bool? GatewayConnectivityFlag
        {
            set
            {
                // Same rule as InternetConnectivityFlag: fire on the first value or on a flip, and
                // store the value only when a handler exists to receive it.
                if ((_gatewayConnectivityFlag == null || (value != null && _gatewayConnectivityFlag.Value ^ value.Value)) && RouterConnectivityChanged != null)
                {
                    _gatewayConnectivityFlag = value;
                    RouterConnectivityChanged(this, new ConnectivityChangedArgs { IsConnected = _gatewayConnectivityFlag.Value });
                }
            }
        }
        /// <summary>
        /// The initialization method for connectivity notifications
        /// </summary>
        /// <returns>
        /// Identify whether Initialization is succeeded
        /// </returns>
        public bool InitializeConnectivityNotifications()
        {
            bool bRet = false;

            if (AppCore.HostProcess == VCHostProcess.MiteVelUserInterface)
            {
                // Disposes any earlier NLM so that calling Initialize twice does not leave a
                // second listener raising events.
                if (_nlm != null)
                {
                    _nlm.Dispose();
                }

                _nlm = new NLM();


                // Runs on a separate thread because the two detector calls can block. The method
                // returns true as soon as the thread starts, before any state is known.
                new System.Threading.Thread(
                    () =>
                    {
                        // The starting values are set before the NLM handlers are attached, so
                        // subscribers get an initial state before any change is reported. Setting
                        // the flags from the handlers afterwards only raises events on real flips.
                        InternetConnectivityFlag = IsConnectedToInternet();
                        GatewayConnectivityFlag = IsConnectedToRouter();

                        _nlm.InternetConnectivityChanged +=
                            (sender, e) =>
                            {
                                // A "connected" report from NLM is checked again with this class's
                                // own detector before it is published. A "disconnected" report is
                                // passed through as is, so a loss is published at once.
                                InternetConnectivityFlag = e.IsConnected ? IsConnectedToInternet() : e.IsConnected;
                            };

                        _nlm.NetworkStatusChanged +=
                            (sender, e) =>
                            {
                                GatewayConnectivityFlag = IsConnectedToRouter();
                            };
                    }).Start();

                bRet = true;
            }
            else
            {
                bool isOpen = _VCComm.OpenVCAgentServic();
                if (isOpen)
                {
                    NetworkDiagnosticsProxy ndp = null;
                    if (NetworkDiagnosticsProxy.WaitForEvent(ref ndp))
                    {
                        if (null != ndp)
                        {
                            bRet = ndp.InitializeConnectivityNotifications();
                            ndp.Close();
                        }
                    }
                }
            }

            return bRet;
        }

        /// <summary>
        /// The finalization method for connectivity notifications
        /// </summary>
        /// <returns>
        /// Identify whether Initialization is succeeded
        /// </returns>
        public bool FinalizeConnectivityNotifications()
        {
            bool bRet = false;

            if (AppCore.HostProcess == VCHostProcess.MiteVelUserInterface)
            {
                if (_nlm != null)
                {
                    // Only disposes the NLM; _nlm keeps the disposed instance. If Initialize was
                    // never called, the method returns false.
                    _nlm.Dispose();

                    bRet = true;
                }
            }
            else
            {
                bool isOpen = _VCComm.OpenVCAgentServic();
                if (isOpen)
                {
                    NetworkDiagnosticsProxy ndp = null;
                    if (NetworkDiagnosticsProxy.WaitForEvent(ref ndp))
                    {
                        if (null != ndp)
                        {
                            bRet = ndp.FinalizeConnectivityNotifications();
                            ndp.Close();
                        }
                    }
                }
            }

            return bRet;
        }

        #region Metrics

        /// <summary>
        /// This method is used to log Metrics with condition
        /// </summary>
        /// <param name="resCondition">The condition of the result</param>
        /// <param name="metricsResultType">The type of metrics result</param>
        public void MetricsLog(bool resCondition, MetricsResultType metricsResultType)
        {
            // Writes "Pass" or "Fail" under the NetworkDiag area with the Solution action.
            string strMetricsRes = resCondition ? strMetricsResPass : strMetricsResFail;
            WelbeLio.Metrics.MetricsController.LogItem(MetricsAreaType.NetworkDiag.ToString(),
                                                              MetricsActionType.Solution.ToString(),
                                                              metricsResultType.ToString(), strMetricsRes);
        }

        /// <summary>
        /// This method is used to log Metrics with no condition
        /// </summary>
        /// <param name="metricsActionType">The type of metrics action</param>
        /// <param name="metricsResultType">The type of metrics result</param>
        public void MetricsLog(MetricsActionType metricsActionType, MetricsResultType metricsResultType)
        {
            // Logs the action with no result string.
            WelbeLio.Metrics.MetricsController.LogItem(MetricsAreaType.NetworkDiag.ToString(),
                                                              metricsActionType.ToString(),
                                                              metricsResultType.ToString(), null);
        }
        #endregion
        #endregion
    }
}
