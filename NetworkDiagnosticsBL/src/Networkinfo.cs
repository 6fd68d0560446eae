/*
 * Wraps Windows wireless and network-management interfaces for a diagnostics layer. WLANManagement
 * opens one native WLAN client handle in its constructor. Every method that uses the handle checks
 * bIsInit, either directly or through GetInterface. The handle is released only by the finalizer.
 * Connecting chains the calls: GetInterface picks the first adapter, GetWLANNetworkInfo picks the
 * strongest connected-or-profiled network on it, WlanConnect requests that network, and
 * IsConnectToAp then polls the result. WMIOperation lists adapter names through a WQL query whose
 * results sit in static fields. The remaining namespaces only declare COM enums, a structure and
 * interfaces for mobile broadband and the network list manager.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Collections;
using System.Runtime.InteropServices;
using MbnApi;
using NETWORKLIST;
using MiteVel.Utilities;
using Microsoft.Win32;
using System.Timers; 
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace NetworkDiagnosticsBL
{
    #region WLAN管理操作

    /// <summary>
    /// WLAN管理操作
    /// 此方法直接呼叫WLAN API
    /// 需要NativeWiFiAPIWrapper.cs、HelperMethods.cs和WlanAPI.h
    /// </summary>
    internal class WLANManagement
    {
        #region 变量定义

        /// <summary>
        /// Opened once in the constructor and used by every WLAN call below. The finalizer is the
        /// only place it is closed, so the native handle stays open for as long as the object is
        /// reachable.
        /// </summary>
        private IntPtr wlanHandle = IntPtr.Zero;  //WLAN控制代码（WLAN操作最重要的参数）
        /// <summary>
        /// Set only when WlanOpenHandle returns 0 and also yields a non-zero handle. While it is
        /// false, each operation returns false without touching the native API, so a failed open
        /// shows up as every call reporting failure.
        /// </summary>
        private bool bIsInit = false;   //判断wlanHandle有效性

        #endregion

        #region 建構、解構方法

        /// <summary>
        /// 建構：取得wlanHandle
        /// </summary>
        public WLANManagement()
        {
            // Receives the negotiated API version from WlanOpenHandle. The value is not kept after
            // the constructor returns.
            uint version = 0;
            uint resultcode;

            resultcode = NativeWiFiAPIWrapper.WlanOpenHandle(2, IntPtr.Zero, out version, ref wlanHandle);
            // Both conditions are required. A zero result code with a zero handle, or a non-zero
            // handle with an error code, leaves bIsInit false.
            if (0 == resultcode && IntPtr.Zero != wlanHandle)
            {
                bIsInit = true;
            }
        }

        /// <summary>
        /// 解構：釋放資源及清除變量等
        /// </summary>
        ~WLANManagement()
        {
            // The zero check skips closing a handle that was never opened. Resetting the field
            // afterwards means a repeated call finds zero and does nothing.
            if (IntPtr.Zero != wlanHandle)
            {
                NativeWiFiAPIWrapper.WlanCloseHandle(wlanHandle, IntPtr.Zero);
                wlanHandle = IntPtr.Zero;
            }
        }

        #endregion

        #region 查询WLAN无线电状态信息

        /// <summary>
        /// 查询指定接口的WLAN无线电状态
        /// </summary>
        /// <param name="InterfaceGuid">指定WLAN接口标识符</param>
        /// <param name="wlanRadioState">返回无线电状态信息</param>
        /// <returns>True：查询成功，得到无线电状态信息
        ///          False：查询失败</returns>
        public bool QueryRadioState(Guid InterfaceGuid, ref NativeWiFiAPIWrapper.WLAN_RADIO_STATE wlanRadioState)
        {
            // Stays false unless the native query succeeds. On failure, or on any exception caught
            // below, wlanRadioState keeps whatever value the caller passed in.
            bool retValue = false;
            uint resultcode;
            IntPtr resultDataPointer;
            IntPtr IsDataReturn = IntPtr.Zero;  //lpData
            uint dataSize;

            try
            {
                if (bIsInit)
                {
                    resultcode = 0;
                    resultDataPointer = IntPtr.Zero;
                    IsDataReturn = IntPtr.Zero;

                    // The API allocates the result buffer itself and returns it through
                    // resultDataPointer. dataSize receives its length, but only the managed
                    // structure layout decides what is read.
                    resultcode = NativeWiFiAPIWrapper.WlanQueryInterface(this.wlanHandle, ref InterfaceGuid,
                                NativeWiFiAPIWrapper.WLAN_INTF_OPCODE.wlan_intf_opcode_radio_state,
                                IntPtr.Zero, out dataSize, ref resultDataPointer, IntPtr.Zero);

                    if (0 == resultcode)
                    {
                        // The buffer is marshalled into a managed WLAN_RADIO_STATE before
                        // WlanFreeMemory releases it. Swapping these two lines would read freed
                        // memory.
                        wlanRadioState = (NativeWiFiAPIWrapper.WLAN_RADIO_STATE)Marshal.PtrToStructure(resultDataPointer,
                                                    typeof(NativeWiFiAPIWrapper.WLAN_RADIO_STATE));
                        NativeWiFiAPIWrapper.WlanFreeMemory(resultDataPointer);
                        retValue = true;
                    }
                }
            }
            catch { ;}

            return retValue;
        }

        /// <summary>
        /// 设定指定接口的WLAN无线电状态为On
        /// </summary>
        /// <param name="InterfaceGuid">指定WLAN接口标识符</param>
        /// <returns>True：设定成功
        ///          False：设定失败</returns>
        public bool SetRadioStateToOn(Guid InterfaceGuid)
        {
            bool retValue = false;
            NativeWiFiAPIWrapper.WLAN_PHY_RADIO_STATE wlanPhyRadioState = new NativeWiFiAPIWrapper.WLAN_PHY_RADIO_STATE();
            wlanPhyRadioState.dot11SoftwareRadioState = NativeWiFiAPIWrapper.DOT11_RADIO_STATE.dot11_radio_state_on;
            // Targets only the PHY at index 0, and sets only its software radio state.
            wlanPhyRadioState.dwPhyIndex = 0;
            // The size passed to WlanSetInterface and the size of the unmanaged block allocated
            // below both come from Marshal.SizeOf of the same structure, so they always agree.
            uint wlanPhyRadioStateSize = (uint)Marshal.SizeOf(wlanPhyRadioState);
            IntPtr ptrPhyRadioState;

            try
            {
                if (bIsInit)
                {
                    // WlanSetInterface takes a raw pointer, so the structure is copied into
                    // unmanaged memory first. fDeleteOld is false because the freshly allocated
                    // block holds no earlier structure to release.
                    ptrPhyRadioState = Marshal.AllocHGlobal(Marshal.SizeOf(wlanPhyRadioState));
                    Marshal.StructureToPtr(wlanPhyRadioState, ptrPhyRadioState, false);

                    if (0 == NativeWiFiAPIWrapper.WlanSetInterface(this.wlanHandle, ref InterfaceGuid,
                                NativeWiFiAPIWrapper.WLAN_INTF_OPCODE.wlan_intf_opcode_radio_state,
                                wlanPhyRadioStateSize, ptrPhyRadioState, IntPtr.Zero))
                    {
                        retValue = true;
                    }

                    // The unmanaged block is freed whether or not the set call succeeded.
                    if (IntPtr.Zero != ptrPhyRadioState)
                    {
                        Marshal.FreeHGlobal(ptrPhyRadioState);
                    }
                }
            }
            catch { ;}

            return retValue;
        }

        #endregion

        #region WLAN连线和网络信息操作

        /// <summary>
        /// 通过WLAN_INTERFACE_INFO_LIST对象取得第一个WLAN_INTERFACE_INFO对象
        /// </summary>
        /// <param name="interfaceInfo">返回WLAN_INTERFACE_INFO结果</param>
        /// <returns>True：操作成功</returns>
        public bool GetInterface(ref NativeWiFiAPIWrapper.WLAN_INTERFACE_INFO interfaceInfo)
        {
            // Only the first enumerated interface is ever returned. The network-list, connect,
            // disconnect and connection-check paths all go through this method, so any further
            // WLAN adapters are never used by them.
            bool result = false;
            IntPtr ptr;
            NativeWiFiAPIWrapper.WLAN_INTERFACE_INFO_LIST interfaceInfoList;
            uint resultCode;

            try
            {
                if (bIsInit)
                {
                    ptr = IntPtr.Zero;
                    resultCode = NativeWiFiAPIWrapper.WlanEnumInterfaces(this.wlanHandle, IntPtr.Zero, ref ptr);
                    // A non-zero code returns before any list buffer exists, so there is nothing
                    // to free on this path.
                    if (0 != resultCode)
                    {
                        return result;
                    }

                    // marshal the returned pointer to a list of interface information entries.
                    interfaceInfoList = new NativeWiFiAPIWrapper.WLAN_INTERFACE_INFO_LIST(ptr);
                    // With zero interfaces, result stays false and interfaceInfo keeps the
                    // caller's value. The list buffer is still released below.
                    if (interfaceInfoList.dwNumberofItems > 0)
                    {
                        // return the first interface
                        interfaceInfo = interfaceInfoList.InterfaceInfo[0];
                        result = true;
                    }

                    // release the memory associated with the call.
                    if (IntPtr.Zero != ptr)
                    {
                        NativeWiFiAPIWrapper.WlanFreeMemory(ptr);
                    }
                }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// 查询WLAN网络信
        /// </summary>
        /// <param name="availableNetwork">返回网络信息</param>
        /// <returns>True：操作成功</returns>
        public bool GetWLANNetworkInfo(ref NativeWiFiAPIWrapper.WLAN_AVAILABLE_NETWORK availableNetwork)
        {
            // Returns true if at least one network on the first interface is connected or has a
            // saved profile. availableNetwork is set to the strongest such network found.
            bool result = false;
            NativeWiFiAPIWrapper.WLAN_INTERFACE_INFO interfaceInfo;
            IntPtr ptr;
            uint resultCode;
            NativeWiFiAPIWrapper.WLAN_AVAILABLE_NETWORK_LIST availableNetworkList;
            uint strongestSignalQuality;
            uint i;
            NativeWiFiAPIWrapper.WLAN_AVAILABLE_NETWORK net;
            uint signal;

            try
            {
                // Checked here as well as inside GetInterface, so an uninitialised handle exits
                // before any native call.
                if (!bIsInit)
                {
                    return result;
                }

                interfaceInfo = new NativeWiFiAPIWrapper.WLAN_INTERFACE_INFO();
                if (!GetInterface(ref interfaceInfo))
                {
                    return result;
                }

                // perform the netsh equivalent of "WLAN show networks mode=bssid"
                ptr = IntPtr.Zero;
                // IncludeAllAdhocProfiles asks the API to also list ad hoc networks that have
                // profiles, so they can be candidates in the loop below.
                resultCode = NativeWiFiAPIWrapper.WlanGetAvailableNetworkList(this.wlanHandle, interfaceInfo.InterfaceGuid,
                                NativeWiFiAPIWrapper.WlanGetAvailableNetworkFlags.IncludeAllAdhocProfiles, IntPtr.Zero, out ptr);
                if (0 != resultCode)
                {
                    return result;
                }

                // The managed list is built from the native buffer before WlanFreeMemory releases
                // it. From this point, reads go through availableNetworkList only.
                availableNetworkList = new NativeWiFiAPIWrapper.WLAN_AVAILABLE_NETWORK_LIST(ptr);
                NativeWiFiAPIWrapper.WlanFreeMemory(ptr);

                // Starting at 0 with a strict greater-than has two effects. A qualifying network
                // with quality 0 sets result true but is never assigned, and ties keep the earlier
                // entry. Example: qualifying qualities 0, 70, 70 select the second entry (70) and
                // return true.
                strongestSignalQuality = 0;
                for (i = 0; i < availableNetworkList.dwNumberOfItems; i++)
                {
                    net = availableNetworkList.Networks[i];
                    // An entry qualifies if either flag bit is set: it is currently connected, or
                    // it has a saved profile. Entries with neither bit are ignored entirely.
                    if ((NativeWiFiAPIWrapper.AVAILABLE_NETWORK_FLAGS.WLAN_AVAILABLE_NETWORK_CONNECTED == (net.dwFlags & NativeWiFiAPIWrapper.AVAILABLE_NETWORK_FLAGS.WLAN_AVAILABLE_NETWORK_CONNECTED))
                        || (NativeWiFiAPIWrapper.AVAILABLE_NETWORK_FLAGS.WLAN_AVAILABLE_NETWORK_HAS_PROFILE == (net.dwFlags & NativeWiFiAPIWrapper.AVAILABLE_NETWORK_FLAGS.WLAN_AVAILABLE_NETWORK_HAS_PROFILE)))
                    {
                        signal = net.wlanSignalQuality;

                        // 取部分连线状态（已连线或有profile） strongest signal
                        if (signal > strongestSignalQuality) 
                        {
                            availableNetwork = net;
                            strongestSignalQuality = signal;
                        }

                        result = true;
                    }
                }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// 连线到最强讯号的WLAN网络
        /// </summary>
        /// <param name="profileName">最强讯号的WLAN的profile名称</param>
        /// <returns>True：连接成功
        ///          False：连接失败</returns>
        public bool ConnectToWLANNetwork(out string profileName)
        {
            // Initialised first so that every failure path, including exceptions, hands back an
            // empty name.
            profileName = string.Empty;
            bool result = false;
            NativeWiFiAPIWrapper.WLAN_INTERFACE_INFO interfaceInfo;
            NativeWiFiAPIWrapper.WLAN_AVAILABLE_NETWORK availableNetwork;
            NativeWiFiAPIWrapper.WLAN_CONNECTION_PARAMETERS connectParams;
            uint resultCode;
            int i;

            try
            {
                if (!bIsInit)
                {
                    return result;
                }

                interfaceInfo = new NativeWiFiAPIWrapper.WLAN_INTERFACE_INFO();
                // GetWLANNetworkInfo calls GetInterface again internally. Both calls pick the
                // first interface, so the network found there belongs to the same interface used
                // for WlanConnect.
                if (!GetInterface(ref interfaceInfo))
                {
                    return result;
                }

                availableNetwork = new NativeWiFiAPIWrapper.WLAN_AVAILABLE_NETWORK();
                if (!GetWLANNetworkInfo(ref availableNetwork))
                {
                    return result;
                }

                // 如果網路已經連上
                if (NativeWiFiAPIWrapper.AVAILABLE_NETWORK_FLAGS.WLAN_AVAILABLE_NETWORK_CONNECTED == (availableNetwork.dwFlags & NativeWiFiAPIWrapper.AVAILABLE_NETWORK_FLAGS.WLAN_AVAILABLE_NETWORK_CONNECTED))
                {
                    profileName = availableNetwork.strProfileName;
                    result = true;
                    return result;
                }

                connectParams = new NativeWiFiAPIWrapper.WLAN_CONNECTION_PARAMETERS();
                // Profile mode tells the API to connect using the stored profile named below. That
                // is why the SSID and BSSID list pointers are left as zero.
                connectParams.wlanConnectionMode = NativeWiFiAPIWrapper.WLAN_CONNECTION_MODE.wlan_connection_mode_profile;
                connectParams.profile = availableNetwork.strProfileName;
                connectParams.desiredBssidListPtr = IntPtr.Zero;
                connectParams.dot11SsidPtr = IntPtr.Zero;
                connectParams.dot11BssType = NativeWiFiAPIWrapper.DOT11_BSS_TYPE.dot11_BSS_type_any;
                connectParams.flags = (NativeWiFiAPIWrapper.WLAN_CONNECTION_FLAGS)0;

                resultCode = NativeWiFiAPIWrapper.WlanConnect(this.wlanHandle, interfaceInfo.InterfaceGuid, ref connectParams, IntPtr.Zero);
                // A zero code only means the connect request was accepted. Whether the link
                // actually came up is determined by the polling loop that follows.
                if (0 != resultCode)
                {
                    return result;
                }

                // check whether it worked. equivalent of netsh wlan show interfaces.
                // wait while connecting for up to 15 seconds (checked once per second) before determining status.
                for (i = 0; i < 15; i++)
                {
                    System.Threading.Thread.Sleep(1000);
                    if (IsConnectToAp())
                    {
                        profileName = availableNetwork.strProfileName;
                        result = true;
                        break;
                    }
                }
            }
            catch { }

            return result;
        }


        /// <summary>
        /// 切断WLAN网络连接
        /// </summary>
        /// <returns>True：操作成功，目前是任意网络都会返回成功（即使沒网络也返回T）
        /// False：操作失败</returns>
        public bool DisconnectToWLANNetwork()
        {
            // GetInterface already returns false when bIsInit is false, so an uninitialised object
            // exits at that first check.
            bool result = false;
            NativeWiFiAPIWrapper.WLAN_INTERFACE_INFO interfaceInfo = new NativeWiFiAPIWrapper.WLAN_INTERFACE_INFO();
            if (!GetInterface(ref interfaceInfo))
            {
                return false;
            }

            if (bIsInit)
            {
                // Disconnects the first interface, whichever network it is currently on.
                uint resultCode = NativeWiFiAPIWrapper.WlanDisconnect(this.wlanHandle, interfaceInfo.InterfaceGuid, IntPtr.Zero);

                if (0 == resultCode)
                {
                    result = true;
                }
            }
            return result;
        }

        #endregion

        #region WLAN信息转换操作

        /// <summary>
        /// 取得连线授权方式
        /// </summary>
        /// <param name="authAlgorithm">授权算法</param>
        /// <returns>连线授权方式的说明</returns>
        private static string getAuthAlgorithmDescription(NativeWiFiAPIWrapper.DOT11_AUTH_ALGORITHM authAlgorithm)
        {
            // Any value without a case, including undefined numeric values, returns an empty
            // string.
            string result = string.Empty;

            switch (authAlgorithm)
            {
                case NativeWiFiAPIWrapper.DOT11_AUTH_ALGORITHM.DOT11_AUTH_ALGO_IHV_START:
                    result = "IHV_START";
                    break;
                case NativeWiFiAPIWrapper.DOT11_AUTH_ALGORITHM.DOT11_AUTH_ALGO_RSNA:
                    result = "RSNA";
                    break;
                case NativeWiFiAPIWrapper.DOT11_AUTH_ALGORITHM.DOT11_AUTH_ALGO_RSNA_PSK:
                    result = "RSNA_PSK";
                    break;
                case NativeWiFiAPIWrapper.DOT11_AUTH_ALGORITHM.DOT11_AUTH_ALGO_WPA:
                    result = "WPA";
                    break;
                case NativeWiFiAPIWrapper.DOT11_AUTH_ALGORITHM.DOT11_AUTH_ALGO_WPA_NONE:
                    result = "WPA_NONE";
                    break;
                case NativeWiFiAPIWrapper.DOT11_AUTH_ALGORITHM.DOT11_AUTH_ALGO_WPA_PSK:
                    result = "WPA_PSK";
                    break;
                case NativeWiFiAPIWrapper.DOT11_AUTH_ALGORITHM.DOT11_AUTH_ALGO_80211_OPEN:
                    result = "80211_OPEN";
                    break;
                case NativeWiFiAPIWrapper.DOT11_AUTH_ALGORITHM.DOT11_AUTH_ALGO_80211_SHARED_KEY:
                    // Shared-key authentication is reported as "Shared", while the other cases use
                    // the enum name without its prefix.
                    result = "Shared";
                    break;
                case NativeWiFiAPIWrapper.DOT11_AUTH_ALGORITHM.DOT11_AUTH_ALGO_IHV_END:
                    result = "IHV_END";
                    break;
                default:
                    break;
            }

            return result;
        }

        #endregion

        /// <summary>
        /// 是否连上AP
        /// </summary>
        /// <returns>True：已连线
        ///          False：没有连线</returns>
        private bool IsConnectToAp()
        {
            // GetInterface enumerates the interfaces again on every call. That fresh read is what
            // lets the polling loop in ConnectToWLANNetwork see the state change.
            bool result = false;
            NativeWiFiAPIWrapper.WLAN_INTERFACE_INFO interfaceInfo;

            interfaceInfo = new NativeWiFiAPIWrapper.WLAN_INTERFACE_INFO();
            if (!GetInterface(ref interfaceInfo))
            {
                return result;
            }

            // check to see if we are connected
            if (NativeWiFiAPIWrapper.WLAN_INTERFACE_STATE.wlan_interface_state_connected == interfaceInfo.isState)
            {
                result = true;
            }

            return result;
        }
    }
    #endregion

    #region WMI
    /// <summary>
    /// 使用WMI操作
    /// </summary>
    public class WMIOperation
    {
        #region 常量定义

        /// <summary>
        /// Selects every adapter instance with all its properties, without any filter.
        /// </summary>
        private const string WQL_QUERY_NETWORKADAPTER = "SELECT * FROM Win32_NetworkAdapter";

        private const string SIWMI_PR_NAME = "Name";

        #endregion

        #region 变量定义

        /// <summary>
        /// These fields are static, so all instances and any concurrent calls share the same scope,
        /// query, searcher and result collection. Each OpenTable call replaces all four.
        /// </summary>
        private static ManagementScope _scope;
        private static ObjectQuery _query;
        private static ManagementObjectSearcher _seacher;
        private static ManagementObjectCollection _moc;

        #endregion

        #region 查询操作

        /// <summary>
        /// 取得适配器资讯
        /// </summary>
        /// <returns>适配器资讯列表</returns>
        public List<string> GetAdapterInfo()
        {
            List<string> lstAdapter = new List<string>();
            try
            {
                // Enumerates _moc, which OpenTable has just replaced. The list therefore reflects
                // only this query.
                if (OpenTable(WQL_QUERY_NETWORKADAPTER))
                {
                    foreach (ManagementObject mobj in _moc)
                    {
                        // ToString runs before the emptiness check. If an adapter's Name is null,
                        // the call throws, and the catch below returns the names gathered up to
                        // that point.
                        if (!string.IsNullOrEmpty(mobj.Properties[SIWMI_PR_NAME].Value.ToString()))
                        {
                            lstAdapter.Add(mobj.Properties[SIWMI_PR_NAME].Value.ToString());
                        
                        }
                    }
                }
            }
            catch
            {
            }
            return lstAdapter;
        }
        #endregion

        
        #region 共通函数

        /// <summary>
        /// 执行SQL SELECT并选取成功传回TRUE，失败传回FALSE
        /// 指示：先执行OpenTable
        /// </summary>
        /// <param name="strQuery">SQL SELECT</param>
        /// <returns>TRUE：执行成功
        /// FALSE：执行失败</returns>
        private static bool OpenTable(string strQuery)
        {
            // Runs the query synchronously against the default ManagementScope, which targets the
            // local machine. Any exception from building or executing the query turns into false.
            bool bRetValue = false;
            try
            {
                _scope = new ManagementScope();
                _query = new ObjectQuery(strQuery);
                _seacher = new ManagementObjectSearcher(_scope, _query);
                // Get executes the query and stores the result collection in the shared static
                // field that GetAdapterInfo reads afterwards.
                _moc = _seacher.Get();
                if (_moc != null)
                {
                    bRetValue = true;
                }

            }
            catch 
            {
                bRetValue = false;
            }
            return bRetValue;
        }
        #endregion
    }

    #endregion
}

#region 移动宽频使用相关

#region WWAN连线操作

namespace MbnApi
{
    #region 枚举类型

    /// <summary>
    /// MBN连接状态
    /// </summary>
    [Guid("EFB7C00D-BDCD-11DC-A8A8-001321F1405F")]
    [TypeIdentifier("dcbbbab6-0001-4bbb-aaee-338e368af6fa", "MbnApi.MBN_ACTIVATION_STATE")]
    public enum MBN_ACTIVATION_STATE
    {
        /// <summary>
        /// The numeric values cross the COM boundary as integers, so they must stay as written.
        /// Renumbering them would misreport the state.
        /// </summary>
        MBN_ACTIVATION_STATE_NONE = 0,
        MBN_ACTIVATION_STATE_ACTIVATED = 1,
        MBN_ACTIVATION_STATE_ACTIVATING = 2,
        MBN_ACTIVATION_STATE_DEACTIVATED = 3,
        MBN_ACTIVATION_STATE_DEACTIVATING = 4
    }

    /// <summary>
    /// 手机系统类型
    /// </summary>
    [Guid("DCBBBAB6-6002-4BBB-AAEE-338E368AF6FA")]
    [TypeIdentifier("dcbbbab6-0001-4bbb-aaee-338e368af6fa", "MbnApi.MBN_CELLULAR_CLASS")]
    public enum MBN_CELLULAR_CLASS
    {
        /// <summary>
        /// Identifies the cellular system family reported in MBN_INTERFACE_CAPS.cellularClass.
        /// </summary>
        MBN_CELLULAR_CLASS_NONE = 0,
        MBN_CELLULAR_CLASS_GSM = 1,
        MBN_CELLULAR_CLASS_CDMA = 2,
    }

    /// <summary>
    /// 取得MBN连线文件的方式（系统预设或自订义）
    /// </summary>
    [Guid("F601E1EB-BDCD-11DC-A8A8-001321F1405F")]
    [TypeIdentifier("dcbbbab6-0001-4bbb-aaee-338e368af6fa", "MbnApi.MBN_CONNECTION_MODE")]
    public enum MBN_CONNECTION_MODE
    {
        /// <summary>
        /// Passed as the first argument of IMbnConnection.Connect to say how its strProfile
        /// argument is interpreted.
        /// </summary>
        MBN_CONNECTION_MODE_PROFILE = 0,
        MBN_CONNECTION_MODE_TMP_PROFILE = 1,
    }

    [Guid("532A3FE4-BDE6-11DC-A8A8-001321F1405F")]
    [TypeIdentifier("dcbbbab6-0001-4bbb-aaee-338e368af6fa", "MbnApi.MBN_RADIO")]
    public enum MBN_RADIO
    {
        /// <summary>
        /// Read through IMbnRadio.SoftwareRadioState and passed to SetSoftwareRadioState.
        /// </summary>
        MBN_RADIO_OFF = 0,
        MBN_RADIO_ON = 1
    }

    [Guid("DCBBBAB6-6012-4BBB-AAEE-338E368AF6FA")]
    [TypeIdentifier("dcbbbab6-0001-4bbb-aaee-338e368af6fa", "MbnApi.MBN_VOICE_CLASS")]
    public enum MBN_VOICE_CLASS
    {
        /// <summary>
        /// Reported in MBN_INTERFACE_CAPS.voiceClass.
        /// </summary>
        MBN_VOICE_CLASS_NONE = 0,
        MBN_VOICE_CLASS_NO_VOICE = 1,
        MBN_VOICE_CLASS_SEPARATE_VOICE_DATA = 2,
        MBN_VOICE_CLASS_SIMULTANEOUS_VOICE_DATA = 3,
    }

    #endregion

    #region 结构化参数

    /// <summary>
    ///  MBN讯号相关的结构化参数
    /// </summary>
    [Guid("CD1A4B17-BDC9-11DC-A8A8-001321F1405F")]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    [TypeIdentifier("dcbbbab6-0001-4bbb-aaee-338e368af6fa", "MbnApi.MBN_INTERFACE_CAPS")]
    public struct MBN_INTERFACE_CAPS
    {

        /// <summary>
        /// Field order and Pack = 4 must match the native layout, because GetInterfaceCapability
        /// returns this structure by value. Inserting, removing or reordering a field shifts every
        /// field after it.
        /// </summary>
        public MBN_CELLULAR_CLASS cellularClass;
        public MBN_VOICE_CLASS voiceClass;
        public uint dataClass;


        /// <summary>
        /// BStr marshalling converts the native string into a managed string field.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string customDataClass;
        public uint gsmBandClass;
        public uint cdmaBandClass;

        [MarshalAs(UnmanagedType.BStr)]
        public string customBandClass;
        public uint smsCaps;
        public uint controlCaps;

        [MarshalAs(UnmanagedType.BStr)]
        public string deviceID;

        [MarshalAs(UnmanagedType.BStr)]
        public string manufacturer;

        [MarshalAs(UnmanagedType.BStr)]
        public string model;

        [MarshalAs(UnmanagedType.BStr)]
        public string firmwareInfo;
    }



    #endregion

    #region 接口

    /// <summary>
    /// Provides MBN connections.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("DCBBBAB6-200D-4BBB-AAEE-338E368AF6FA")]
    public interface IMbnConnection
    {
        /// <summary>
        /// Returns at once with a requestID. The events interface reports completion with a
        /// matching requestID, so a caller can pair each result with its request.
        /// </summary>
        void Connect([In] MBN_CONNECTION_MODE connectionMode, [In, MarshalAs(UnmanagedType.LPWStr)] string strProfile, out uint requestID);
        void Disconnect(out uint requestID);
        void GetConnectionState(out MBN_ACTIVATION_STATE ConnectionState, [MarshalAs(UnmanagedType.BStr)] out string ProfileName);
    }

    /// <summary>
    /// Provides methods that are called when request completes.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("DCBBBAB6-200E-4BBB-AAEE-338E368AF6FA")]
    public interface IMbnConnectionEvents
    {
        /// <summary>
        /// A sink implementing this interface receives the asynchronous results. status carries the
        /// HRESULT of the completed request, marshalled as an int.
        /// </summary>
        void OnConnectComplete(
          [In, MarshalAs(UnmanagedType.Interface)] IMbnConnection newConnection,
          [In] uint requestID,
          [In, MarshalAs(UnmanagedType.Error)] int status);
        void OnDisconnectComplete(
          [In, MarshalAs(UnmanagedType.Interface)] IMbnConnection newConnection,
          [In] uint requestID,
          [In, MarshalAs(UnmanagedType.Error)] int status);
        /// <summary>
        /// Raised when the connection state changes, independently of any request made through this
        /// code.
        /// </summary>
        void OnConnectStateChange([In, MarshalAs(UnmanagedType.Interface)] IMbnConnection newConnection);
        void OnVoiceCallStateChange([In, MarshalAs(UnmanagedType.Interface)] IMbnConnection newConnection);
    }

    /// <summary>
    /// Manages all mobile connections.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("DCBBBAB6-201D-4BBB-AAEE-338E368AF6FA")]
    public interface IMbnConnectionManager
    {
        /// <summary>
        /// The native SAFEARRAY of IUnknown pointers arrives as a managed Array whose elements can
        /// be cast to IMbnConnection.
        /// </summary>
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UNKNOWN, SafeArrayUserDefinedSubType = typeof(IMbnConnection))]
        Array GetConnections();
    }

    /// <summary>
    /// Provides access to MBN connection profile.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("DCBBBAB6-2010-4BBB-AAEE-338E368AF6FA")]
    public interface IMbnConnectionProfile
    {
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetProfileXmlData();
    }

    /// <summary>
    /// Manages mobile connection profiles.
    /// </summary>
    [ComImport]
    [Guid("DCBBBAB6-200F-4BBB-AAEE-338E368AF6FA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier]
    public interface IMbnConnectionProfileManager
    {
        /// <summary>
        /// Profiles are returned per interface, so an IMbnInterface from GetInterfaces must be
        /// obtained first.
        /// </summary>
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UNKNOWN, SafeArrayUserDefinedSubType = typeof(IMbnConnectionProfile))]
        Array GetConnectionProfiles([In, MarshalAs(UnmanagedType.Interface)] IMbnInterface mbnInterface);
    }

    /// <summary>
    /// Provides mobile cellular interface information.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("DCBBBAB6-2001-4BBB-AAEE-338E368AF6FA")]
    [TypeIdentifier]
    public interface IMbnInterface
    {
        /// <summary>
        /// Returns the capability structure by value, which relies on the exact layout of
        /// MBN_INTERFACE_CAPS.
        /// </summary>
        MBN_INTERFACE_CAPS GetInterfaceCapability();
        [return: MarshalAs(UnmanagedType.Interface)]
        IMbnSubscriberInformation GetSubscriberInformation();
    }

    /// <summary>
    /// Allows client application to get all MBN interfaces.
    /// </summary>
    [ComImport]
    [Guid("DCBBBAB6-201B-4BBB-AAEE-338E368AF6FA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier]
    public interface IMbnInterfaceManager
    {
        /// <summary>
        /// Entry point for enumerating the mobile broadband interfaces. Each Array element can be
        /// cast to IMbnInterface.
        /// </summary>
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UNKNOWN, SafeArrayUserDefinedSubType = typeof(IMbnInterface))]
        Array GetInterfaces();
    }

    /// <summary>
    /// Manages WWAN radio.
    /// </summary>
    [ComImport]
    [Guid("DCCCCAB6-201F-4BBB-AAEE-338E368AF6FA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier]
    public interface IMbnRadio
    {
        /// <summary>
        /// Read-only property. Changes go through SetSoftwareRadioState, which completes
        /// asynchronously and identifies itself by requestID.
        /// </summary>
        MBN_RADIO SoftwareRadioState
        {
            get;
        }
        void SetSoftwareRadioState([In] MBN_RADIO radioState, out uint requestID);
    }

    [ComImport]
    [Guid("DCBBBAB6-2003-4BBB-AAEE-338E368AF6FA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier]
    public interface IMbnSignal
    {
        /// <summary>
        /// Returns the raw signal value as an unsigned integer, without scaling.
        /// </summary>
        uint GetSignalStrength();
    }

    /// <summary>
    /// Provides access to subscriber information.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [Guid("459ECC43-BCF5-11DC-A8A8-001321F1405F")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMbnSubscriberInformation
    {
        /// <summary>
        /// Exposed as an untyped Array. Callers must cast each element themselves.
        /// </summary>
        Array TelephoneNumbers
        {
            get;
        }

    }

    /// <summary>
    /// 连线点接口
    /// </summary>
    [ComImport]
    [Guid("B196B284-BAB4-101A-B69C-00AA00341D07")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier]
    public interface IConnectionPointContainer
    {
        /// <summary>
        /// riid is passed by reference and must be the GUID of the event interface whose connection
        /// point is wanted, such as IMbnConnectionEvents.
        /// </summary>
        void FindConnectionPoint([In] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out IConnectionPoint ppCP);
    }

    [ComImport]
    [Guid("B196B286-BAB4-101A-B69C-00AA00341D07")]
    [TypeIdentifier]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IConnectionPoint
    {
        /// <summary>
        /// The returned cookie must be kept, because Unadvise needs the same value to detach the
        /// sink.
        /// </summary>
        void Advise([In, MarshalAs(UnmanagedType.IUnknown)] object pUnkSink, out uint pdwCookie);
        void Unadvise([In] uint dwCookie);
    }
    #endregion
}

#endregion

#endregion

#region 获取Profile接口定义

namespace NETWORKLIST
{
    [ComImport]
    [Guid("DCB00003-570F-4A9B-8D69-199FDBA5723B")]
    [TypeIdentifier]
    public interface IEnumNetworks : System.Collections.IEnumerable
    {
        /// <summary>
        /// The custom marshaler turns the native enumerator into a managed IEnumerator, so the
        /// collection can be walked with foreach.
        /// </summary>
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [DispId(-4)]
        new IEnumerator GetEnumerator();
    }

    [ComImport]
    [TypeIdentifier]
    [Guid("DCB00002-570F-4A9B-8D69-199FDBA5723B")]
    public interface INetwork
    {
        /// <summary>
        /// The DispId values identify each member for late-bound calls on the network object.
        /// </summary>
        [DispId(5)]
        Guid GetNetworkId();
        [DispId(7)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IEnumNetworkConnections GetNetworkConnections();
        [DispId(12)]
        NLM_NETWORK_CATEGORY GetCategory();
    }

    [ComImport]
    [Guid("DCB00006-570F-4A9B-8D69-199FDBA5723B")]
    [TypeIdentifier]
    public interface IEnumNetworkConnections : System.Collections.IEnumerable
    {
        /// <summary>
        /// Uses the same enumerator marshalling as IEnumNetworks, so connections can also be walked
        /// with foreach.
        /// </summary>
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }

    [ComImport]
    [Guid("DCB00005-570F-4A9B-8D69-199FDBA5723B")]
    [TypeIdentifier]
    public interface INetworkConnection
    {
        /// <summary>
        /// Returns the GUID of the adapter carrying this connection. It can be compared with
        /// interface GUIDs such as WLAN_INTERFACE_INFO.InterfaceGuid.
        /// </summary>
        [DispId(6)]
        Guid GetAdapterId();
    }
}
#endregion
