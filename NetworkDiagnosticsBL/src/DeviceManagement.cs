using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using NetworkDiagnosticsBL.Entities;
using MiteVel.Utilities.KeyUtilities;

namespace NetworkDiagnosticsBL
{
    /// <summary>
    ///  This class is used to manage the physical devices on the computer
    /// </summary>
    internal class DeviceManagement
    {
        /// <summary>
        /// the OpenDevice dll  path on x86 OS
        /// </summary>
        private const string strDLLPathX86 = "\\Sony\\VAIO Smart Network\\OpenDevice.dll";
        /// <summary>
        /// the OpenDevice dll  path on x64 OS
        /// </summary>
        private const string strDLLPathX64 = "\\Sony\\VAIO Smart Network\\OpenDevice64.dll";
        /// <summary>
        /// WLAN registry path
        /// </summary>
        private const string strWLANPath = @"SOFTWARE\Sony Corporation\VAIO Smart Network\WLAN";
        /// <summary>
        /// WWAN registry path
        /// </summary>
        private const string strWWANPath = @"SOFTWARE\Sony Corporation\VAIO Smart Network\WWAN";
        /// <summary>
        /// the power state key
        /// </summary>
        private const string strPowerKeyValue = @"dwAvailableStatus";
        /// <summary>
        /// the key of flag to distinguish LAN or WLAN device
        /// </summary>
        private const string strCheckStandard = "104D";
        /// <summary>
        /// HW switch value
        /// </summary>
        private const string strHWSwitchKey = "HWSwitchState";
        /// <summary>
        /// the HW switch path
        /// </summary>
        private const string strHWSwitchPath = @"SOFTWARE\Sony Corporation\VAIO Smart Network\HWSwitch";

        /// <summary>
        /// SW switch value
        /// </summary>
        private const string strSWSwitchKey = "dwSWSwitchExist";
        /// <summary>
        /// the SW switch path
        /// </summary>
        private const string strSWSwitchPath = @"SOFTWARE\Sony Corporation\VAIO Smart Network\SWSwitch";

        /// <summary>
        /// the battery state key
        /// </summary>
        private const string strBatteryStateKey = @"BatteryState";
        /// <summary>
        /// the battery state path
        /// </summary>
        private const string strBatteryStatePath = @"SOFTWARE\Sony Corporation\VAIO Smart Network\BatteryState";

        /// <summary>
        /// os state path
        /// </summary>
        private const string strOSStatePath = @"SOFTWARE\Sony Corporation\VAIO Care";

        /// <summary>
        /// os state key
        /// </summary>
        private const string strOSStateKey = @"UpgradeFlag";

        /// <summary>
        /// Holds "win7", "win7towin8" or "win8" once Init has run. It is set first thing in Init,
        /// so it is filled in even when loading the OpenDevice library fails. While it is empty,
        /// every dispatch switch takes its default branch.
        /// </summary>
        private string _OSstate = string.Empty;
        /// <summary>
        /// LAN device ID list
        /// </summary>
        public static string[] LANAdapterPnPIDList = { @"PCI\VEN_8086&DEV_1559&SUBSYS_00008086", 
                                                        @"PCI\VEN_10EC&DEV_8168&SUBSYS_012310EC"};

        /// <summary>
        /// the WWAN name list
        /// </summary>
        public static string[] WWANAdapterNameList = {  "Qualcomm HS-USB Ethernet Adaptor 9222",
                                                        "Qualcomm Wireless HS-USB Ethernet Adapter 9222",
                                                        "Qualcomm HS-USB Mobile Broadband Device 9222",
                                                        "Qualcomm Gobi 2000 HS-USB Mobile Broadband Device 9225",
                                                        "Qualcomm Gobi 2000 Wireless HS-USB Ethernet Adapter 9225",
                                                        "Huawei Gobi 3000 HS-USB Mobile Broadband Device",
                                                        "HUAWEI Mobile Connect - 3G Network Card",
                                                        "Sierra Wireless Mobile Broadband Network Adapter"};

        /// <summary>
        /// wwan support adapter
        /// </summary>
        public static string[] WWAN_SUPPORT_ADAPTER_NAME_LIST = {"Qualcomm HS-USB Ethernet Adaptor 9222",
                                                        "Qualcomm Wireless HS-USB Ethernet Adapter 9222",
                                                        "Qualcomm HS-USB Mobile Broadband Device 9222",
                                                        "Qualcomm Gobi 2000 HS-USB Mobile Broadband Device 9225",
                                                        "Qualcomm Gobi 2000 Wireless HS-USB Ethernet Adapter 9225",
                                                        "Huawei Gobi 3000 HS-USB Mobile Broadband Device",
                                                        "HUAWEI Mobile Connect - 3G Network Card",
                                                        "Sierra Wireless Mobile Broadband Network Adapter",
                                                        "Huawei EM680 w/Gobi Technology",
                                                        "MC7700",
                                                        "MC7710",
                                                        "MC7750",
                                                        "HUAWEI Mobile Broadband Module"};
        /// <summary>
        /// Initialize the OpenDevice dll
        /// </summary>
        private deInitialize _Init = null;
        private deTurnOnWLANPower _TurnOnWLANPower = null;
        private deTurnOnWWANPower _TurnOnWWANPower = null;
        private deTurnOffWLANPower _TurnOffWLANPower = null;
        private deTurnOffWWANPower _TurnOffWWANPower = null;
        private deIsWLANExist _IsWLANExist = null;
        private deIsWWANExist _IsWWANExist = null;
        /// <summary>
        /// a boolean value which indicate if the OpenDevice dll is initialized or not
        /// </summary>
        private bool bIsInit = false;
        /// <summary>
        /// this is the handle of OpenDevice
        /// </summary>
        private IntPtr hMoudle = IntPtr.Zero;

        /// <summary>
        /// constructor
        /// </summary>
        public DeviceManagement()
        {
            //initial
            if (Init())
            {
                // bIsInit is true only when the library loaded and all exports were bound. Every
                // library call checks it along with the delegate.
                bIsInit = true;
            }
        }
        /// <summary>
        /// destructor
        /// </summary>
        ~DeviceManagement()
        {
            // The module handle is released by the finalizer only, so the library stays loaded
            // until this object is collected.
            if (IntPtr.Zero != hMoudle)
            {
                DLLWrapper.FreeLibrary(hMoudle);
                hMoudle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Detect the device state. 
        /// </summary>
        /// <param name="deviceName">The device name need to be detected</param>
        /// <returns>
        /// <list>
        /// <item>
        /// <term>true</term>: The device is enabled
        /// </item>
        /// <item>
        /// <term>false</term>: The device is not present or disabled
        /// </item>
        /// </list>
        /// </returns> 
        public bool IsDeviceEnable(string deviceName)
        {
            bool bEnabled = false;
            try
            {
                // Only string.Empty is rejected here. A null deviceName throws in
                // ToLowerInvariant, and the catch turns that into false.
                if (deviceName == string.Empty)
                {
                    return bEnabled;
                }
                IntPtr hDevInfo = SetupAPIWrapper.SetupDiGetClassDevs(ref SetupAPIWrapper.GUID_NET,
                                                                     null,
                                                                     IntPtr.Zero,
                                                                     SetupAPIWrapper.DIGCF_PRESENT);
                // ToInt64 compares against INVALID_HANDLE_VALUE. It works for handles of either
                // pointer size.
                if (hDevInfo.ToInt64() == -1)
                {
                    return bEnabled;
                }

                SetupAPIWrapper.SP_DEVINFO_DATA devInfoData = new SetupAPIWrapper.SP_DEVINFO_DATA();
                devInfoData.cbSize = Marshal.SizeOf(typeof(SetupAPIWrapper.SP_DEVINFO_DATA));
                devInfoData.devInst = 0;
                devInfoData.classGuid = Guid.Empty;
                devInfoData.reserved = IntPtr.Zero;
                StringBuilder strSB = new StringBuilder("");
                strSB.Capacity = 1000;

                UInt32 i;
                for (i = 0; SetupAPIWrapper.SetupDiEnumDeviceInfo(hDevInfo, i, devInfoData); i++)
                {
                    // A device whose registry property cannot be read is skipped.
                    if (!SetupAPIWrapper.SetupDiGetDeviceRegistryProperty(
                        hDevInfo, devInfoData, 0, 0, strSB, 1000, IntPtr.Zero)) continue;

                    // The first device whose description contains deviceName, ignoring case,
                    // decides the result. Later matches are never examined.
                    if (strSB.ToString().ToLowerInvariant().Contains(deviceName.ToLowerInvariant()))
                    {
                        if (!IsDeviceDisable(devInfoData))
                        {
                            bEnabled = true;
                        }
                        break;
                    }
                }
                // Any exception inside the loop skips this call, so the device info list is not
                // destroyed on that path.
                SetupAPIWrapper.SetupDiDestroyDeviceInfoList(hDevInfo);
            }
            catch
            {
                return bEnabled;
            }
            return bEnabled;
        }

        /// <summary>
        /// Enable or disable the specified device
        /// </summary>
        /// <param name="deviceName">the device name which need to be disabled</param>
        /// <param name="bEnable">
        /// <list type="number">
        /// <item>
        /// <term>true</term>: to enable the device
        /// </item>
        /// <item>
        /// <term>false</term>: to disbale the device
        /// </item>
        /// </list>
        /// </param>
        /// <returns>operation result</returns>
        public bool SetDeviceState(string deviceName, bool bEnable)
        {
            bool bSuccess = false;
            try
            {
                if (deviceName == string.Empty)
                {
                    return bSuccess;
                }
                IntPtr hDevInfo = SetupAPIWrapper.SetupDiGetClassDevs(ref SetupAPIWrapper.GUID_NET,
                                                                     null,
                                                                     IntPtr.Zero,
                                                                     SetupAPIWrapper.DIGCF_PRESENT);
                if (hDevInfo.ToInt64() == -1)
                {
                    return bSuccess;
                }

                SetupAPIWrapper.SP_DEVINFO_DATA devInfoData = new SetupAPIWrapper.SP_DEVINFO_DATA();
                devInfoData.cbSize = Marshal.SizeOf(typeof(SetupAPIWrapper.SP_DEVINFO_DATA));
                devInfoData.devInst = 0;
                devInfoData.classGuid = Guid.Empty;
                devInfoData.reserved = IntPtr.Zero;
                StringBuilder strSB = new StringBuilder("");
                strSB.Capacity = 1000;

                UInt32 i;
                for (i = 0; SetupAPIWrapper.SetupDiEnumDeviceInfo(hDevInfo, i, devInfoData); i++)
                {
                    if (!SetupAPIWrapper.SetupDiGetDeviceRegistryProperty(
                        hDevInfo, devInfoData, 0, 0, strSB, 1000, IntPtr.Zero)) continue;

                    // Only the first device whose description contains deviceName is enabled or
                    // disabled.
                    if (strSB.ToString().ToLowerInvariant().Contains(deviceName.ToLowerInvariant()))
                    {
                        if (EnableDevice(hDevInfo, devInfoData, bEnable))
                        {
                            bSuccess = true;
                        }
                        break;
                    }
                }
                SetupAPIWrapper.SetupDiDestroyDeviceInfoList(hDevInfo);
            }
            catch
            {
                return bSuccess;
            }
            return bSuccess;
        }

        /// <summary>
        /// Get the device information list
        /// </summary>
        /// <returns>the device information list</returns>
        public DeviceInfo[] GetDeviceInfo()
        {
            List<DeviceInfo> ListDev = new List<DeviceInfo>();
            // LAN and WLAN entries come first, then WWAN entries. The first list takes every
            // present net-class device, so entries also reported as WWAN are skipped there.
            DeviceInfo[] LANandWLANDev = LANandWLANDevList;
            DeviceInfo[] WWANDev = WWANDevList;
            foreach (DeviceInfo info in LANandWLANDev)
            {
                if (WWANDev.Any(w => w.strDes == info.strDes)) continue;
                ListDev.Add(info);
            }
            foreach (DeviceInfo info in WWANDev)
            {
                ListDev.Add(info);
            }
            return ListDev.ToArray();
        }

        /// <summary>
        /// Check if the Wi-Fi HW switch is turned on or not.
        /// </summary>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <term>true</term>: The Wi-Fi HW switch state is on
        /// </item>
        /// <item>
        /// <term>false</term>: The Wi-Fi HW switch state is off
        /// </item>
        /// </list>
        /// </returns>        
        public bool IsWirelessHardwareSwitchOn()
        {
            bool bValid = true;
            switch (_OSstate)
            {
                case "win7":
                    bValid = IsWirelessHardwareSwitchOnForWIN7();
                    break;
                case "win7towin8":
                    bValid = IsWirelessHardwareSwitchOnForWIN7toWIN8();
                    break;
                case "win8":
                    bValid = IsWirelessHardwareSwitchOnForWIN8();
                    break;
                default:
                    break;
            }

            return bValid;
        }

        /// <summary>
        /// Check if the Wireless Functions exist or not.
        /// </summary>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <term>true</term>: the Wireless Functions exist
        /// </item>
        /// <item>
        /// <term>false</term>: the Wireless Functions do not exist
        /// </item>
        /// </list>
        /// </returns>        
        public bool IsWirelessFunctionsExist()
        {
            bool bValid = false;
            switch (_OSstate)
            {
                case "win7":
                    bValid = IsWirelessFunctionsExistForWIN7();
                    break;
                case "win7towin8":
                    bValid = IsWirelessFunctionsExistForWIN7toWIN8();
                    break;
                case "win8":
                    bValid = IsWirelessFunctionsExistForWIN8();
                    break;
                default:
                    break;
            }

            return bValid;
        }

        /// <summary>
        /// Check if the wireless functions are turned off by software switch or not.
        /// </summary>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <term>true</term>: The wireless functions are turned off by software switch
        /// </item>
        /// <item>
        /// <term>false</term>: The wireless functions are not turned off by software switch
        /// </item>
        /// </list>
        /// </returns>       
        public bool IsWirelessFunctionsOff()
        {
            bool bValid = false;
            switch (_OSstate)
            {
                case "win7":
                    bValid = IsWirelessFunctionsOffForWIN7();
                    break;
                case "win7towin8":
                    bValid = IsWirelessFunctionsOffForWIN7toWIN8();
                    break;
                case "win8":
                    bValid = IsWirelessFunctionsOffForWIN8();
                    break;
                default:
                    break;
            }

            return bValid;

        }

        /// <summary>
        /// This methods tends to turn on software wireless switch.
        /// </summary>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <term>true</term>: turn on software switch successfully
        /// </item>
        /// <item>
        /// <term>false</term>: turn on software switch failed
        /// </item>
        /// </list>
        /// </returns>                
        public bool TurnOnSoftwareSwitch()
        {
            bool bSuccess = false;

            NativeWiFiAPIWrapper.WLAN_INTERFACE_INFO wlanIfInfo = new NativeWiFiAPIWrapper.WLAN_INTERFACE_INFO();
            WLANManagement wlanMgr = new WLANManagement();
            try
            {
                if (wlanMgr.GetInterface(ref wlanIfInfo))
                {
                    // This is attempted only when a WLAN interface is found. Any exception gives
                    // false.
                    if (wlanMgr.SetRadioStateToOn(wlanIfInfo.InterfaceGuid))
                    {
                        bSuccess = true;
                    }
                }

            }
            catch
            {
                bSuccess = false;
            }
            return bSuccess;
        }

        /// <summary>
        /// Turn on the power of wireless chip
        /// </summary>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <term>true</term>: Turn on the power of wireless chip successfully
        /// </item>
        /// <item>
        /// <term>false</term>: Turn on the power of wireless chip failed
        /// </item>
        /// </list>
        /// </returns>        
        public bool TurnOnWLANPower()
        {
            bool bSuccess = false;
            // Only "win7" powers the radio, through the OpenDevice library. "win7towin8" and
            // "win8" return false without any action.
            switch (_OSstate)
            {
                case "win7towin8":
                    break;
                case "win8":
                    break;
                case "win7":
                    bSuccess = TurnOnWLANPowerForWIN7();
                    break;
                default:
                    break;
            }

            return bSuccess;
        }

        /// <summary>
        /// Turn on the power of WWAN chip
        /// </summary>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <term>true</term>: Turn on the power of WWAN chip successfully
        /// </item>
        /// <item>
        /// <term>false</term>: Turn on the power of WWAN chip failed
        /// </item>
        /// </list>
        /// </returns>       
        public bool TurnOnWWANPower()
        {
            bool bSuccess = false;
            // Only "win7" powers the WWAN radio. The other OS states return false.
            switch (_OSstate)
            {
                case "win7towin8":
                    break;
                case "win8":
                    break;
                case "win7":
                    bSuccess = TurnOnWWANPowerForWIN7();
                    break;
                default:
                    break;
            }

            return bSuccess;
        }

        /// <summary>
        /// Turn off the power of wireless chip      
        /// </summary>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <term>true</term>: Turn off the power of wireless chip successfully
        /// </item>
        /// <item>
        /// <term>false</term>: Turn off the power of wireless chip failed
        /// </item>
        /// </list>
        /// </returns>        
        public bool TurnOffWLANPower()
        {
            bool bSuccess = false;
            // Turning off power uses the library on every OS state and needs a successful Init.
            // Any nonzero return from the library counts as failure.
            if (null == _TurnOffWLANPower || !bIsInit)
            {
            }
            else
            {
                if (0 == _TurnOffWLANPower())
                {
                    bSuccess = true;
                }
                else
                {
                    bSuccess = false;
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// Turn off the power of WWAN chip      
        /// </summary>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <term>true</term>: Turn off the power of WWAN chip successfully
        /// </item>
        /// <item>
        /// <term>false</term>: Turn off the power of WWAN chip failed
        /// </item>
        /// </list>
        /// </returns>        
        public bool TurnOffWWANPower()
        {
            bool bSuccess = false;
            if (null == _TurnOffWWANPower || !bIsInit)
            {
            }
            else
            {
                if (0 == _TurnOffWWANPower())
                {
                    bSuccess = true;
                }
                else
                {
                    bSuccess = false;
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// Get the Wireless LAN power state
        /// </summary>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <term>4</term>: Wi-Fi power state: ON
        /// </item>
        /// <item>
        /// <term>0</term>: Wi-Fi power state: OFF
        /// </item>
        /// <item>
        /// <term>-1</term>: otherwise
        /// </item>
        /// </list>
        /// </returns>        
        public int GetWLANPowerState()
        {
            int bDisable = -1;
            switch (_OSstate)
            {
                case "win7":
                    bDisable = GetWLANPowerStateForWIN7();
                    break;
                case "win7towin8":
                    bDisable = GetWLANPowerStateForWIN7toWIN8();
                    break;
                case "win8":
                    bDisable = GetWLANPowerStateForWIN8();
                    break;
                default:
                    break;
            }

            return bDisable;
        }

        /// <summary>
        /// Get the WWAN power state
        /// </summary>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <term>2</term>: WWAN power state: ON
        /// </item>
        /// <item>
        /// <term>1</term>: WWAN power state: OFF
        /// </item>
        /// <item>
        /// <term>-1</term>: otherwise
        /// </item>
        /// </list>
        /// </returns>
        public int GetWWANPowerState()
        {
            int bDisable = -1;
            switch (_OSstate)
            {
                case "win7":
                    bDisable = GetWWANPowerStateForWIN7();
                    break;
                case "win7towin8":
                    bDisable = GetWWANPowerStateForWIN7toWIN8();
                    break;
                case "win8":
                    bDisable = GetWWANPowerStateForWIN8();
                    break;
                default:
                    break;
            }

            return bDisable;
        }

        /// <summary>
        /// determine if the WLAN is exist or not by SNC wlan plugin
        /// </summary>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <term>true</term>: WLAN existed.
        /// </item>
        /// <item>
        /// <term>false</term>: WLAN didn't exist
        /// </item>
        /// </list>
        /// </returns>
        public bool IsWLANExist()
        {
            bool bDisable = false;
            //determine which api will be called 
            if (null == _IsWLANExist || !bIsInit)
            {
            }
            else
            {
                // The library result is used as is. This method does not dispatch on _OSstate,
                // unlike IsWWANExist.
                bDisable = _IsWLANExist();

            }
            return bDisable;
        }

        /// <summary>
        /// determine if the WWAN is exist or not by SNC wwan plugin
        /// </summary>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <term>true</term>: WWAN is existed.
        /// </item>
        /// <item>
        /// <term>false</term>: WWAN didn't exist
        /// </item>
        /// </list>        
        /// </returns>
        public bool IsWWANExist()
        {
            bool bDisable = false;

            switch (_OSstate)
            {
                case "win7":
                    bDisable = IsWWANExistForWIN7();
                    break;
                case "win7towin8":
                    bDisable = IsWWANExistForWIN7toWIN8();
                    break;
                case "win8":
                    bDisable = IsWWANExistForWIN8();
                    break;
                default:
                    break;
            }

            return bDisable;
        }

        /// <summary>
        /// Check if the WWAN device is appear
        /// </summary>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <term>true</term>: WWAN device is exist and appear in UI.
        /// </item>
        /// <item>
        /// <term>false</term>: WWAN device is not exist or not appear in UI.
        /// </item>
        /// </list>       
        /// </returns>
        public bool IsWWANDeviceAppear()
        {
            bool b = false;
            DeviceInfo[] WWANDev = WWANDevList;
            // Every access re-enumerates devices through SetupAPI and may also run the WMI query.
            if (WWANDev.Length > 0)
            {
                b = true;
            }
            else
            {
                b = false;
            }
            return b;
        }

        /// <summary>
        ///  Check if the LAN device is exist
        /// </summary>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <term>true</term>: LAN device is exist.
        /// </item>
        /// <item>
        /// <term>false</term>: LAN device is not exist.
        /// </item>
        /// </list>
        /// </returns>
        public bool IsLANExist()
        {
            bool b = false;
            DeviceInfo[] LANandWLANDev = LANandWLANDevList;
            foreach (DeviceInfo info in LANandWLANDev)
            {
                if (info.deviceType == DeviceType.LAN)
                {
                    b = true;
                    break;
                }
            }
            return b;
        }

        /// <summary>
        /// Enable or disable the specified device
        /// </summary>
        /// <param name="hDevInfo">the device information set handle</param>
        /// <param name="devInfoData">the device information data</param>
        /// <param name="bEnable">true to enable the device, false to disable it</param>
        /// <returns>operation result</returns>
        private bool EnableDevice(IntPtr hDevInfo, SetupAPIWrapper.SP_DEVINFO_DATA devInfoData, bool bEnable)
        {
            bool bSuccess = false;
            try
            {

                SetupAPIWrapper.SP_PROPCHANGE_PARAMS propchangeparams = new SetupAPIWrapper.SP_PROPCHANGE_PARAMS();
                propchangeparams.ClassInstallHeader.cbSize = Marshal.SizeOf(typeof(SetupAPIWrapper.SP_CLASSINSTALL_HEADER));
                propchangeparams.ClassInstallHeader.InstallFunction = SetupAPIWrapper.DIF_PROPERTYCHANGE;
                propchangeparams.HwProfile = 0; //Local device configuration change
                // Enabling runs two SetClassInstallParams/ChangeState rounds: first with Scope 1,
                // then again with Scope 2 using the same StateChange of 1. Only the second round
                // decides the return value. Disabling runs a single round with Scope 2 and
                // StateChange 2.
                if (bEnable)
                {
                    //Enable Device
                    propchangeparams.Scope = 1;
                    propchangeparams.StateChange = 1;
                    //strict sequence
                    int iSizeOfStruct = Marshal.SizeOf(propchangeparams);
                    IntPtr ptrStructure = Marshal.AllocHGlobal(iSizeOfStruct);
                    // The structures are marshalled into unmanaged memory, and the device data
                    // copy is taken after the params are set up. That order is what the "strict
                    // sequence" note refers to.
                    Marshal.StructureToPtr(propchangeparams, ptrStructure, true);
                    int iSizeOfDevInfo = Marshal.SizeOf(devInfoData);
                    IntPtr ptrStructureDevInfo = Marshal.AllocHGlobal(iSizeOfDevInfo);
                    Marshal.StructureToPtr(devInfoData, ptrStructureDevInfo, true);


                    if (SetupAPIWrapper.SetupDiSetClassInstallParams(
                        hDevInfo, ptrStructureDevInfo, ptrStructure, Marshal.SizeOf(typeof(SetupAPIWrapper.SP_PROPCHANGE_PARAMS))))
                    {
                        SetupAPIWrapper.SetupDiChangeState(hDevInfo, ptrStructureDevInfo);
                    }

                    propchangeparams.ClassInstallHeader.InstallFunction = SetupAPIWrapper.DIF_PROPERTYCHANGE;
                    propchangeparams.Scope = 2;
                }
                else
                {
                    //Disable Device
                    propchangeparams.Scope = 2;
                    propchangeparams.StateChange = 2;
                }
                //strict sequence
                int iSizeOfStructSecond = Marshal.SizeOf(propchangeparams);
                IntPtr ptrStructureSecond = Marshal.AllocHGlobal(iSizeOfStructSecond);
                Marshal.StructureToPtr(propchangeparams, ptrStructureSecond, true);
                int iSizeOfDevInfoSecond = Marshal.SizeOf(devInfoData);
                IntPtr ptrStructureDevInfoSecond = Marshal.AllocHGlobal(iSizeOfDevInfoSecond);
                Marshal.StructureToPtr(devInfoData, ptrStructureDevInfoSecond, true);
                bool bSetupDiSetClassInstallParams = SetupAPIWrapper.SetupDiSetClassInstallParams(
                                    hDevInfo,
                                    ptrStructureDevInfoSecond,
                                    ptrStructureSecond,
                                    Marshal.SizeOf(typeof(SetupAPIWrapper.SP_PROPCHANGE_PARAMS)));
                bool bSetupDiChangeState = SetupAPIWrapper.SetupDiChangeState(
                        hDevInfo,
                        ptrStructureDevInfoSecond);

                // Success requires both the install-params call and the state change in this final
                // round to succeed.
                if (bSetupDiSetClassInstallParams && bSetupDiChangeState)
                {
                    bSuccess = true;
                }
            }
            catch
            {
            }
            return bSuccess;
        }

        /// <summary>
        /// Detect if the device is disabled.
        /// </summary>
        /// <param name="devInfoData">The device information data.</param>
        /// <returns>
        ///  <list>
        /// <item>
        /// <term>true</term>: The device is disabled
        /// </item>
        /// <item>
        /// <term>false</term>: The device is not present or enabled
        /// </item>
        /// </list>
        /// </returns> 
        private bool IsDeviceDisable(SetupAPIWrapper.SP_DEVINFO_DATA devInfoData)
        {
            bool bDisabled = false;
            try
            {
                IntPtr pulStatus;
                IntPtr pulPMStatus;
                int iResult = SetupAPIWrapper.CM_Get_DevNode_Status(
                    out pulStatus,
                    out pulPMStatus,
                    devInfoData.devInst,
                    0);
                if (SetupAPIWrapper.CR_SUCCESS == iResult)
                {
                    // The device counts as disabled only when the devnode status has the 1024 bit
                    // set and the problem code equals CM_PROB_DISABLED. A CM call that does not
                    // return CR_SUCCESS yields "not disabled".
                    if ((pulStatus.ToInt32() & 1024) == 1024
                        && pulPMStatus.ToInt32() == SetupAPIWrapper.CM_PROB_DISABLED)
                    {
                        bDisabled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // This exception is wrapped and rethrown. In IsDeviceEnable it is swallowed by
                // that method's catch, which returns false.
                throw new Exception("Detect if device is disabled Failed!", ex);
            }
            return bDisabled;
        }

        /// <summary>
        /// Load and initiate the OpenDevice dll
        /// </summary>
        /// <returns>Result of the initialization</returns>
        private bool Init()
        {
            bool bRet = false;
            _OSstate = GetOSVersion();
            // The library path depends on the OS bitness, not the process bitness. See
            // GetDLLFullPath.
            hMoudle = DLLWrapper.LoadLibrary(GetDLLFullPath());
            if (IntPtr.Zero == hMoudle)
            {
                return bRet;
            }
            _Init = (deInitialize)DLLWrapper.GetFunctionAddress(hMoudle, "Initialize", typeof(deInitialize));
            if (null == _Init)
            {
                return bRet;
            }
            // Initialize must succeed before any export is resolved. Every exported function must
            // resolve; the first one missing makes Init fail, bIsInit stays false, and all
            // library-backed calls return false.
            if (!_Init())
            {
                return bRet;
            }
            _TurnOnWLANPower = (deTurnOnWLANPower)DLLWrapper.GetFunctionAddress(hMoudle, "TurnOnWLANPower", typeof(deTurnOnWLANPower));
            if (null == _TurnOnWLANPower)
            {
                return bRet;
            }
            _TurnOnWWANPower = (deTurnOnWWANPower)DLLWrapper.GetFunctionAddress(hMoudle, "TurnOnWWANPower", typeof(deTurnOnWWANPower));
            if (null == _TurnOnWWANPower)
            {
                return bRet;
            }
            _TurnOffWLANPower = (deTurnOffWLANPower)DLLWrapper.GetFunctionAddress(hMoudle, "TurnOffWLANPower", typeof(deTurnOffWLANPower));
            if (null == _TurnOffWLANPower)
            {
                return bRet;
            }
            _TurnOffWWANPower = (deTurnOffWWANPower)DLLWrapper.GetFunctionAddress(hMoudle, "TurnOffWWANPower", typeof(deTurnOffWWANPower));
            if (null == _TurnOffWWANPower)
            {
                return bRet;
            }
            _IsWLANExist = (deIsWLANExist)DLLWrapper.GetFunctionAddress(hMoudle, "IsWLANExist", typeof(deIsWLANExist));
            if (null == _IsWLANExist)
            {
                return bRet;
            }
            _IsWWANExist = (deIsWWANExist)DLLWrapper.GetFunctionAddress(hMoudle, "IsWWANExist", typeof(deIsWWANExist));
            if (null == _IsWWANExist)
            {
                return bRet;
            }
            bRet = true;

            return bRet;
        }

        /// <summary>
        /// the methods tends to get os version.
        /// </summary>
        /// <returns>"win7towin8", "win8" or "win7"</returns>
        public string GetOSVersion()
        {
            string sResult = string.Empty;

            object objValue = null;

            ReadRegistry(strOSStatePath, strOSStateKey, out objValue);

            // The upgrade flag takes priority over the real OS version. A value of "1" always
            // yields "win7towin8". The cast throws InvalidCastException if the value is stored as
            // a non-string type, such as a DWORD.
            if ((string)objValue == "1")
            {
                sResult = "win7towin8";
            }
            else
            {
                Version os = Environment.OSVersion.Version;
                Version win8 = new Version("6.2");
                // Version 6.2 and above maps to "win8". Anything lower, including 6.1, maps to
                // "win7".
                if (os >= win8)
                {
                    sResult = "win8";
                }
                else
                {
                    sResult = "win7";
                }
            }

            return sResult;
        }

        /// <summary>
        /// This methods tends to get the OpenDevice.dll path
        /// </summary>
        /// <returns>the full path of OpenDevice.dll</returns>      
        private string GetDLLFullPath()
        {
            string strFullPath = string.Empty;
            // This is the Program Files folder of the current process, and the file name follows
            // the process too, so a 32-bit process on a 64-bit OS loads the 32-bit library.
            string strProgramPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            if (Environment.Is64BitProcess)
            {
                strFullPath = strProgramPath + strDLLPathX64;
            }
            else
            {
                strFullPath = strProgramPath + strDLLPathX86;
            }
            return strFullPath;
        }

        /// <summary>
        /// it loads the value of key from registry
        /// </summary>
        /// <param name="strPath">registry key path</param>
        /// <param name="strKey">the key</param>
        /// <param name="objValue">the value of key</param>
        private void ReadRegistry(string strPath, string strKey, out Object objValue)
        {
            RegistryKey key = null;
            objValue = null;

            try
            {
                key = Registry.LocalMachine.OpenSubKey(strPath, false);
                if (key == null)
                {
                    return;
                }
                // The key is closed on the success path and in the catch, but not in the early
                // return, where it is already null. Any failure leaves objValue null.
                objValue = key.GetValue(strKey);
                key.Close();

            }
            catch
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        /// <summary>
        /// Get the LAN and WLAN device list
        /// </summary>
        private DeviceInfo[] LANandWLANDevList
        {
            get
            {

                List<DeviceInfo> DevList = new List<DeviceInfo>();
                try
                {
                    IntPtr hDevInfo = SetupAPIWrapper.SetupDiGetClassDevs(ref SetupAPIWrapper.GUID_NET,
                                                                     null,
                                                                     IntPtr.Zero,
                                                                     SetupAPIWrapper.DIGCF_PRESENT);
                    if (hDevInfo.ToInt64() == -1)
                    {
                        return DevList.ToArray();
                    }

                    SetupAPIWrapper.SP_DEVINFO_DATA devInfoData = new SetupAPIWrapper.SP_DEVINFO_DATA();
                    devInfoData.cbSize = Marshal.SizeOf(typeof(SetupAPIWrapper.SP_DEVINFO_DATA));
                    devInfoData.devInst = 0;
                    devInfoData.classGuid = Guid.Empty;
                    devInfoData.reserved = IntPtr.Zero;
                    StringBuilder strSB = new StringBuilder("");
                    StringBuilder hardwareIDStrSB = new StringBuilder("");
                    StringBuilder GUIDStrSB = new StringBuilder("");
                    strSB.Capacity = 1000;
                    hardwareIDStrSB.Capacity = 1000;
                    GUIDStrSB.Capacity = 1000;

                    UInt32 i;
                    for (i = 0; SetupAPIWrapper.SetupDiEnumDeviceInfo(hDevInfo, i, devInfoData); i++)
                    {
                        if (!SetupAPIWrapper.SetupDiGetDeviceRegistryProperty(
                            hDevInfo, devInfoData, 0, 0, strSB, 1000, IntPtr.Zero)) continue;

                        if (!SetupAPIWrapper.SetupDiGetDeviceRegistryProperty(
                            hDevInfo, devInfoData, SetupAPIWrapper.SPDRP_HARDWAREID, 0, hardwareIDStrSB, 1000, IntPtr.Zero)) continue;
                        if (!SetupAPIWrapper.SetupDiGetDeviceRegistryProperty(
                            hDevInfo, devInfoData, SetupAPIWrapper.SPDRP_CLASSGUID, 0, GUIDStrSB, 1000, IntPtr.Zero)) continue;

                        DeviceInfo info = new DeviceInfo();
                        info.strDes = strSB.ToString();
                        info.strGUID = GUIDStrSB.ToString();
                        bool IslanGUID = false;
                        // The hardware ID is treated as LAN when the four characters at index 33
                        // equal strCheckStandard. The Length > 36 guard keeps ToString(33, 4) from
                        // throwing on short IDs. Otherwise the ID is matched, ignoring case,
                        // against LANAdapterPnPIDList. Every other present net-class device,
                        // including virtual adapters, is reported as WLAN.
                        if ((hardwareIDStrSB.Length > 36) && (strCheckStandard == hardwareIDStrSB.ToString(33, 4)))
                        {
                            IslanGUID = true;
                        }
                        else
                        {
                            // The hardware ID is compared, ignoring case, by substring against
                            // each known LAN PnP ID.
                            if (LANAdapterPnPIDList.Where(delegate(string p) { return hardwareIDStrSB.ToString().ToLowerInvariant().Contains(p.ToLowerInvariant()); }).Any())
                            {
                                IslanGUID = true;
                            }
                        }

                        if (IslanGUID)
                        {
                            info.deviceType = DeviceType.LAN;
                        }
                        else
                        {
                            info.deviceType = DeviceType.WLAN;
                        }
                        DevList.Add(info);
                    }
                    SetupAPIWrapper.SetupDiDestroyDeviceInfoList(hDevInfo);
                }
                catch
                {
                    return DevList.ToArray();
                }
                return DevList.ToArray();
            }
        }
        /// <summary>
        /// Get the WWAN device list
        /// </summary>
        private DeviceInfo[] WWANDevList
        {
            get
            {
                List<DeviceInfo> DevList = new List<DeviceInfo>();
                try
                {
                    WMIOperation wmioperation = new WMIOperation();
                    // The WMI query runs before SetupAPI enumeration on every access, even when
                    // its result is not needed.
                    List<string> wwandesList = wmioperation.GetAdapterInfo();
                    IntPtr hDevInfo = SetupAPIWrapper.SetupDiGetClassDevs(ref SetupAPIWrapper.GUID_NET,
                                                                     null,
                                                                     IntPtr.Zero,
                                                                     SetupAPIWrapper.DIGCF_PRESENT);
                    if (hDevInfo.ToInt64() == -1)
                    {
                        return DevList.ToArray();
                    }

                    SetupAPIWrapper.SP_DEVINFO_DATA devInfoData = new SetupAPIWrapper.SP_DEVINFO_DATA();
                    devInfoData.cbSize = Marshal.SizeOf(typeof(SetupAPIWrapper.SP_DEVINFO_DATA));
                    devInfoData.devInst = 0;
                    devInfoData.classGuid = Guid.Empty;
                    devInfoData.reserved = IntPtr.Zero;
                    StringBuilder strSB = new StringBuilder("");
                    strSB.Capacity = 1000;
                    StringBuilder GUIDStrSB = new StringBuilder("");
                    GUIDStrSB.Capacity = 1000;

                    bool bFind = false;
                    UInt32 i;
                    for (i = 0; SetupAPIWrapper.SetupDiEnumDeviceInfo(hDevInfo, i, devInfoData); i++)
                    {
                        if (!SetupAPIWrapper.SetupDiGetDeviceRegistryProperty(
                            hDevInfo, devInfoData, 0, 0, strSB, 1000, IntPtr.Zero)) continue;
                        if (!SetupAPIWrapper.SetupDiGetDeviceRegistryProperty(
                            hDevInfo, devInfoData, SetupAPIWrapper.SPDRP_CLASSGUID, 0, GUIDStrSB, 1000, IntPtr.Zero)) continue;

                        // Matching is a case-insensitive substring test of the friendly
                        // description. At most one entry is added per device, because of the break
                        // below.
                        foreach (string wwanName in WWANAdapterNameList)
                        {
                            if (strSB.ToString().ToLowerInvariant().Contains(wwanName.ToLowerInvariant()))
                            {
                                DeviceInfo info = new DeviceInfo();
                                info.strDes = strSB.ToString();
                                info.strGUID = GUIDStrSB.ToString();
                                info.deviceType = DeviceType.WWAN;
                                DevList.Add(info);
                                bFind = true;

                                break;
                            }
                        }
                    }
                    SetupAPIWrapper.SetupDiDestroyDeviceInfoList(hDevInfo);

                    // The WMI adapter descriptions are only consulted when the SetupAPI pass found
                    // no WWAN device at all. This fallback matches against the longer
                    // WWAN_SUPPORT_ADAPTER_NAME_LIST. It adds at most one entry per listed name,
                    // taking the first matching description. strGUID is left unset.
                    if (!bFind)
                    {
                        foreach (string wwanName in WWAN_SUPPORT_ADAPTER_NAME_LIST)
                        {
                            var info = from wwandes in wwandesList
                                       where wwandes.ToLowerInvariant().Contains(wwanName.ToLowerInvariant())
                                       select wwandes;
                            if (!info.Any())
                            {
                                continue;
                            }

                            DeviceInfo di = new DeviceInfo();
                            di.strDes = info.First();
                            di.deviceType = DeviceType.WWAN;
                            DevList.Add(di);
                        }
                    }


                }
                catch
                {
                    return DevList.ToArray();
                }
                return DevList.ToArray();
            }
        }

        #region IsWirelessHardwareSwitchOn
        /// <summary>
        /// Check if the Wi-Fi HW switch is turned on or not for win7.
        /// </summary>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <term>true</term>: The Wi-Fi HW switch state is on
        /// </item>
        /// <item>
        /// <term>false</term>: The Wi-Fi HW switch state is off
        /// </item>
        /// </list>
        /// </returns> 
        private bool IsWirelessHardwareSwitchOnForWIN7()
        {
            bool bValid = false;
            // If IsWirelessFunctionsExist reports true, the switch is taken as on without reading
            // the HWSwitch key. That check also dispatches on _OSstate.
            if (IsWirelessFunctionsExist())
            {
                bValid = true;
            }
            else
            {
                object objValue = null;
                ReadRegistry(strHWSwitchPath, strHWSwitchKey, out objValue);
                // A missing HWSwitchState value counts as on. Only the exact lowercase string
                // "off" counts as off.
                if (null != objValue)
                {
                    //if hw state key value is NG return false
                    if ("off" == objValue.ToString())
                    {
                        bValid = false;
                    }
                    else
                    {
                        bValid = true;
                    }
                }
                else
                {
                    //return true when wireless switch was on or it does not exist whatever it is wifi or wwan.
                    bValid = true;
                }
            }
            return bValid;
        }

        /// <summary>
        /// Check if the Wi-Fi HW switch is turned on or not for win7toWIN8.
        /// </summary>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <term>true</term>: The Wi-Fi HW switch state is on
        /// </item>
        /// <item>
        /// <term>false</term>: The Wi-Fi HW switch state is off
        /// </item>
        /// </list>
        /// </returns>        
        private bool IsWirelessHardwareSwitchOnForWIN7toWIN8()
        {
            bool bValid = false;

            try
            {
                
                BravafenUtilsWrapper utilsHandle = BravafenUtilsWrapper.Instance;

                uint pulData = 0;

                if (utilsHandle.SuCallDriverForWireless(out pulData))
                {
                    // Only bit 0 of the driver data is tested. A failed driver call or an
                    // exception both count as off.
                    if ((pulData & 0x01) == 0x01)
                    {
                        bValid = true;
                    }
                }
            }
            catch
            {
                bValid = false;
            }

            return bValid;
        }

        /// <summary>
        /// Check if the Wi-Fi HW switch is turned on or not for win8.
        /// </summary>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <term>true</term>: The Wi-Fi HW switch state is on
        /// </item>
        /// <item>
        /// <term>false</term>: The Wi-Fi HW switch state is off
        /// </item>
        /// </list>
        /// </returns>        
        private bool IsWirelessHardwareSwitchOnForWIN8()
        {
            // On "win8" the hardware switch is always reported as on.
            bool bValid = true;
            return bValid;
        }
        #endregion

        #region IsWirelessFunctionsExist
        /// <summary>
        /// Check if the Wireless Functions exist or not for win7.
        /// </summary>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <term>true</term>: the Wireless Functions exist
        /// </item>
        /// <item>
        /// <term>false</term>: the Wireless Functions do not exist
        /// </item>
        /// </list>
        /// </returns>        
        private bool IsWirelessFunctionsExistForWIN7()
        {
            bool bValid = false;
            object objValue = null;
            ReadRegistry(strSWSwitchPath, strSWSwitchKey, out objValue);
            
            if (null != objValue)
            {
                // Only a value of exactly 1 means the functions exist. A missing value gives
                // false. A value that cannot be converted makes Convert throw, and nothing in this
                // method catches it.
                if (1 == Convert.ToInt32(objValue))
                {
                    bValid = true;
                }
                else
                {
                    bValid = false;
                }
            }

            return bValid;
        }

        /// <summary>
        /// Check if the Wireless Functions exist or not for win7toWIN8.
        /// </summary>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <term>true</term>: the Wireless Functions exist
        /// </item>
        /// <item>
        /// <term>false</term>: the Wireless Functions do not exist
        /// </item>
        /// </list>
        /// </returns>        
        private bool IsWirelessFunctionsExistForWIN7toWIN8()
        {
            bool bValid = true;
            return bValid;
        }

        /// <summary>
        /// Check if the Wireless Functions exist or not for win8.
        /// </summary>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <term>true</term>: the Wireless Functions exist
        /// </item>
        /// <item>
        /// <term>false</term>: the Wireless Functions do not exist
        /// </item>
        /// </list>
        /// </returns>        
        private bool IsWirelessFunctionsExistForWIN8()
        {
            bool bValid = true;
            return bValid;
        }
        #endregion

        #region IsWirelessFunctionsOff
        /// <summary>
        /// this methods tends to check if the wireless functions are turned off
        /// by software switch or not
        /// </summary>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <term>true</term>: the wireless functions are turned off by 
        /// software switch
        /// </item>
        /// <item>
        /// <term>false</term>: the wireless functions are not turned off 
        /// by software switch
        /// </item>
        /// </list>
        /// </returns>
        private bool IsWirelessFunctionsOffForWIN7()
        {
            bool bValid = false;
            object objValue = null;
            ReadRegistry(strSWSwitchPath, strPowerKeyValue, out objValue);
            if (null != objValue)
            {
                // A dwAvailableStatus of 0 under the SWSwitch key means off. A missing value means
                // not off.
                if (0 == Convert.ToInt32(objValue))
                {
                    bValid = true;
                }
                else
                {
                    bValid = false;
                }
            }

            return bValid;
        }

        /// <summary>
        /// this methods tends to check if the wireless functions are turned off
        /// by software switch or not for win7to WIN8
        /// </summary>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <term>true</term>: the wireless functions are turned off by 
        /// software switch
        /// </item>
        /// <item>
        /// <term>false</term>: the wireless functions are not turned off 
        /// by software switch
        /// </item>
        /// </list>
        /// </returns>
        private bool IsWirelessFunctionsOffForWIN7toWIN8()
        {
            bool bValid = false;
            return bValid;
        }

        /// <summary>
        /// this methods tends to check if the wireless functions are turned off
        /// by software switch or not for win8
        /// </summary>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <term>true</term>: the wireless functions are turned off by 
        /// software switch
        /// </item>
        /// <item>
        /// <term>false</term>: the wireless functions are not turned off 
        /// by software switch
        /// </item>
        /// </list>
        /// </returns>
        private bool IsWirelessFunctionsOffForWIN8()
        {
            bool bValid = false;
            return bValid;
        }
        #endregion

        #region GetWLANPowerState
        /// <summary>
        /// Get the Wireless LAN power state for win7
        /// </summary>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <term>4</term>: 802.11 power state: ON
        /// </item>
        /// <item>
        /// <term>0</term>: 802.11 power state: OFF
        /// </item>
        /// <item>
        /// <term>-1</term>: otherwise
        /// </item>
        /// </list>
        /// </returns>        
        public int GetWLANPowerStateForWIN7()
        {
            int iResult;
            object objValue;
            ReadRegistry(strWLANPath, strPowerKeyValue, out objValue);
            if (null != objValue)
            {
                // The raw registry value is passed through unchanged. Per the summary, 4 means on
                // and 0 means off; -1 means the value is missing.
                iResult = Convert.ToInt32(objValue);
            }
            else
            {
                iResult = -1;
            }
            return iResult;
        }

        /// <summary>
        /// Get the Wireless LAN power state
        /// 4: 802.11 power state: ON;
        /// 0: 802.11 power state: OFF;
        /// </summary>
        /// <returns>the power state of WLAN</returns>
        public int GetWLANPowerStateForWIN7toWIN8()
        {
            int iResult = -1;
            try
            {

                BravafenUtilsWrapper utilsHandle = BravafenUtilsWrapper.Instance;

                uint pulData = 0;

                // The set call is only made when the driver query succeeds and reports a state
                // other than 3. If the query fails, the set is skipped, but the method still
                // sleeps and then reads the state.
                if (utilsHandle.SuCallDriverForGetWLANState(out pulData) && pulData != 3)
                {
                    //Call suCallDriver with value:0x03 dwDatalen=2byte to make SNC know it is applet to enable wifi.
                    utilsHandle.SuCallDriverForSetWLANState();
                }

                // The fixed 3-second wait comes before the radio state is read through the Native
                // Wifi API. Every call to this method blocks for at least that long.
                System.Threading.Thread.Sleep(3000);
                iResult = GetWLANPowerStateForWIN8();
            }
            catch
            {
                iResult = -1;
            }

            return iResult;
        }

        /// <summary>
        /// Get the Wireless LAN power state
        /// <list type="bullet">
        /// <item>
        /// <term>1: 802.11 power state: ON</term>
        /// </item>
        /// <item>
        /// <term>2: 802.11 power state: OFF;</term>
        /// </item>
        /// </list>
        /// </summary>
        /// <returns>the power state of WLAN</returns>
        public int GetWLANPowerStateForWIN8()
        {
            int iResult = -1;

            NativeWiFiAPIWrapper.WLAN_INTERFACE_INFO interfaceInfo = new NativeWiFiAPIWrapper.WLAN_INTERFACE_INFO();
            NativeWiFiAPIWrapper.WLAN_RADIO_STATE wlanRadioState = new NativeWiFiAPIWrapper.WLAN_RADIO_STATE();
            WLANManagement wlanMgr = new WLANManagement();
            try
            {
                if (wlanMgr.GetInterface(ref interfaceInfo) && wlanMgr.QueryRadioState(interfaceInfo.InterfaceGuid, ref wlanRadioState))
                {
                    // The value returned here is the Native Wifi software radio state enum, not
                    // the 4/0 registry scale that the win7 branch returns. Callers of
                    // GetWLANPowerState receive different value sets depending on _OSstate.
                    iResult= Convert.ToInt32(wlanRadioState.PhyRadioState.dot11SoftwareRadioState);
                }
            }
            catch
            {
                iResult = -1;
            }

            return iResult;
        }
        #endregion

        #region TurnOnWLANPower

        /// <summary>
        /// Turn on the power of wireless chip for win7
        /// </summary>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <term>true</term>: Turn on the power of wireless chip successfully
        /// </item>
        /// <item>
        /// <term>false</term>: Turn on the power of wireless chip failed
        /// </item>
        /// </list>
        /// </returns>        
        private bool TurnOnWLANPowerForWIN7()
        {
            bool bSuccess = false;
            //determine which api will be called 
            if (null == _TurnOnWLANPower || !bIsInit)
            {
            }
            else
            {
                if (0 == _TurnOnWLANPower())
                {
                    bSuccess = true;
                }
                else
                {
                    bSuccess = false;
                }

            }
            return bSuccess;
        }

        /// <summary>
        /// Turn on the power of wireless chip for win7toWIN8
        /// </summary>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <term>true</term>: Turn on the power of wireless chip successfully
        /// </item>
        /// <item>
        /// <term>false</term>: Turn on the power of wireless chip failed
        /// </item>
        /// </list>
        /// </returns>        
        private bool TurnOnWLANPowerForWIN7toWIN8()
        {
            bool bSuccess = false;
            // This turns on the software radio through the Native Wifi API on the first interface
            // that GetInterface returns.
            bSuccess = TurnOnSoftwareSwitch();
            return bSuccess;
        }

        /// <summary>
        /// Turn on the power of wireless chip for win8
        /// </summary>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <term>true</term>: Turn on the power of wireless chip successfully
        /// </item>
        /// <item>
        /// <term>false</term>: Turn on the power of wireless chip failed
        /// </item>
        /// </list>
        /// </returns>        
        private bool TurnOnWLANPowerForWIN8()
        {
            bool bSuccess = false;
            bSuccess = TurnOnSoftwareSwitch();
            return bSuccess;
        }
        #endregion

        #region IsWWANExist
        /// <summary>
        /// determine if the WWAN is exist or not by SNC wwan plugin for win7
        /// </summary>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <term>true</term>: WWAN is existed.
        /// </item>
        /// <item>
        /// <term>false</term>: WWAN didn't exist
        /// </item>
        /// </list>        
        /// </returns>
        private bool IsWWANExistForWIN7()
        {
            bool bDisable = false;
            //determine which api will be called 
            if (null == _IsWWANExist || !bIsInit)
            {
            }
            else
            {
                bDisable = _IsWWANExist();

            }
            return bDisable;
        }

        /// <summary>
        /// determine if the WWAN is exist or not by SNC wwan plugin for win7toWin8
        /// </summary>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <term>true</term>: WWAN is existed.
        /// </item>
        /// <item>
        /// <term>false</term>: WWAN didn't exist
        /// </item>
        /// </list>        
        /// </returns>
        private bool IsWWANExistForWIN7toWIN8()
        {
            bool bDisable = false;

            try
            {
                BravafenUtilsWrapper utilsHandle = BravafenUtilsWrapper.Instance;

                uint pulData = 0;

                if (utilsHandle.SuCallDriverForIsWWANPresence(out pulData))
                {
                    for (int i = 0; i < 4; i++)
                    {
                        // pulData is read as four packed bytes, lowest byte first. Any byte in
                        // 32..41 inclusive, or equal to 80 or 81, counts as WWAN present. For
                        // example, 0x00002100 has byte 1 equal to 0x21, which is 33, so the result
                        // is true.
                        if (((pulData >> i * 8) & 0xff) >= 32 &&
                             ((pulData >> i * 8) & 0xff) <= 41)
                        {
                            bDisable = true;
                            break;
                        }

                        if (((pulData >> i * 8) & 0xff) == 80 ||
                             ((pulData >> i * 8) & 0xff) == 81)
                        {
                            bDisable = true;
                            break;
                        }
                    }
                }
            }
            catch
            {
                bDisable = false;
            }

            return bDisable;
        }

        /// <summary>
        /// determine if the WWAN is exist or not by SNC wwan plugin for win8
        /// </summary>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <term>true</term>: WWAN is existed.
        /// </item>
        /// <item>
        /// <term>false</term>: WWAN didn't exist
        /// </item>
        /// </list>        
        /// </returns>
        private bool IsWWANExistForWIN8()
        {
            bool bDisable = false;
            try
            {
                // The loop polls up to 10 times, with a 3-second sleep before each check. A
                // missing device therefore blocks for about 30 seconds before false is returned,
                // and even a present device costs at least 3 seconds.
                for (int i = 0; i < 10; i++)
                {
                    System.Threading.Thread.Sleep(3000);

                    if (IsWWANDeviceAppear())
                    {
                        bDisable = true;
                        break;
                    }
                }
            }
            catch
            {
                bDisable = false;
            }

            return bDisable;
        }
        #endregion

        #region GetWWANPowerState
        /// <summary>
        /// Get the WWAN power state For win7
        /// </summary>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <term>2</term>: WWAN power state: ON
        /// </item>
        /// <item>
        /// <term>1</term>: WWAN power state: OFF
        /// </item>
        /// <item>
        /// <term>-1</term>: otherwise
        /// </item>
        /// </list>        
        /// </returns>
        private int GetWWANPowerStateForWIN7()
        {
            int iResult;
            object objValue;
            ReadRegistry(strWWANPath, strPowerKeyValue, out objValue);
            if (null != objValue)
            {
                // The raw registry value is passed through unchanged. Per the summary, 2 means on
                // and 1 means off; -1 means the value is missing.
                iResult = Convert.ToInt32(objValue);
            }
            else
            {
                iResult = -1;
            }
            return iResult;
        }

        /// <summary>
        /// Get the WWAN power state for win7 to win8
        /// </summary>
        /// <returns>the power state of WWAN</returns>
        private int GetWWANPowerStateForWIN7toWIN8()
        {
            int iResult = -1;

            BravafenUtilsWrapper utilsHandle = BravafenUtilsWrapper.Instance;

            uint pulData = 0;

            // Only a successful query that reports 7 maps to 1 (off). Any other value, and a
            // failed query, both map to 2 (on). Unlike the other branches, this method has no
            // try/catch, so exceptions from BravafenUtilsWrapper reach the caller.
            if (utilsHandle.SuCallDriverForGetWWANState(out pulData) && pulData == 7)
            {
                iResult = 1;
            }
            else
            {
                iResult = 2;
            }

            return iResult;
        }

        /// <summary>
        /// Get the WWAN power state for win8
        /// </summary>
        /// <returns>the power state of WWAN</returns>
        private int GetWWANPowerStateForWIN8()
        {
            // On "win8" the WWAN power is always reported as 1.
            int iResult = 1;

            return iResult;
        }
        #endregion

        #region TurnOnWWANPower
        /// <summary>
        /// Turn on the power of WWAN chip for win7
        /// </summary>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <term>true</term>: Turn on the power of WWAN chip successfully
        /// </item>
        /// <item>
        /// <term>false</term>: Turn on the power of WWAN chip failed
        /// </item>
        /// </list>
        /// </returns>       
        private bool TurnOnWWANPowerForWIN7()
        {
            bool bSuccess = false;
            if (null == _TurnOnWWANPower || !bIsInit)
            {
            }
            else
            {
                string sBattState = string.Empty;
                object objValue = null;
                ReadRegistry(strBatteryStatePath, strBatteryStateKey, out objValue);

                if (null == objValue)
                {
                    return bSuccess;
                }
                sBattState = objValue.ToString();

                // WWAN power is only switched on when the BatteryState registry value reads "on",
                // compared case-insensitively. A missing value returns false before the library is
                // called.
                if ("on" == sBattState.ToLowerInvariant())
                {
                    if (0 == _TurnOnWWANPower())
                    {
                        bSuccess = true;
                    }
                    else
                    {
                        bSuccess = false;
                    }
                }
                else
                {
                    bSuccess = false;
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Turn on the power of WWAN chip for win7toWIN8
        /// </summary>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <term>true</term>: Turn on the power of WWAN chip successfully
        /// </item>
        /// <item>
        /// <term>false</term>: Turn on the power of WWAN chip failed
        /// </item>
        /// </list>
        /// </returns>        
        private bool TurnOnWWANPowerForWIN7toWIN8()
        {
            bool bSuccess = false;
            try
            {

                BravafenUtilsWrapper utilsHandle = BravafenUtilsWrapper.Instance;

                // True is reported whenever the set call does not throw. Its own result is not
                // checked.
                utilsHandle.SuCallDriverForSetWWANState();

                bSuccess = true;

            }
            catch
            {
                bSuccess = false;
            }
            return bSuccess;
        }

        /// <summary>
        /// Turn on the power of WWAN chip for win8
        /// </summary>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <term>true</term>: Turn on the power of WWAN chip successfully
        /// </item>
        /// <item>
        /// <term>false</term>: Turn on the power of WWAN chip failed
        /// </item>
        /// </list>
        /// </returns>        
        private bool TurnOnWWANPowerForWIN8()
        {
            bool bSuccess = true;

            return bSuccess;
        }
        #endregion
        /// <summary>
        /// Initialize the OpenDevice dll
        /// </summary>
        /// <returns>Result of the initialization</returns>
        private delegate bool deInitialize();

        /// <summary>
        /// determine if the wlan is existed or not by openDevice.dll
        /// </summary>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <term>true</term>: WLAN existed.
        /// </item>
        /// <item>
        /// <term>false</term>: WLAN didn't exist
        /// </item>
        /// </list>    
        /// </returns>
        private delegate bool deIsWLANExist();

        /// <summary>
        /// determine if the WWAN is exist or not
        /// </summary>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <term>true</term>: WWAN is existed.
        /// </item>
        /// <item>
        /// <term>false</term>: WWAN didn't exist
        /// </item>
        /// </list>
        /// </returns>
        private delegate bool deIsWWANExist();

        /// <summary>
        /// this api tend to call OpenDevice dll to turn off wlan device.
        /// </summary>
        /// <returns>0;success
        /// others;failed</returns>
        private delegate int deTurnOffWLANPower();

        /// <summary>
        /// this api tend to call OpenDevice tunr off WWAN device
        /// </summary>
        /// <returns>0;success
        /// others;failed</returns>
        private delegate int deTurnOffWWANPower();

        /// <summary>
        /// this api tend to call OpenDevice tunr on wlan device
        /// </summary>
        /// <returns>0;success
        /// others;failed</returns>
        private delegate int deTurnOnWLANPower();

        /// <summary>
        /// this api tend to call OpenDevice to turn on WWAN device
        /// </summary>
        /// <returns>0;success
        /// others;failed</returns>
        private delegate int deTurnOnWWANPower();
    }
}
