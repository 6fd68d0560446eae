using System;
using System.Runtime.InteropServices;

namespace NetworkDiagnosticsBL
{
    /// <summary>
    /// Native Wifi API (wlanapi.dll) functions and structures used by WLANManagement.
    /// </summary>
    public static class NativeWiFiAPIWrapper
    {
        [DllImport("wlanapi.dll")]
        public static extern uint WlanOpenHandle(uint dwClientVersion, IntPtr pReserved, out uint pdwNegotiatedVersion, ref IntPtr phClientHandle);

        [DllImport("wlanapi.dll")]
        public static extern uint WlanCloseHandle(IntPtr hClientHandle, IntPtr pReserved);

        [DllImport("wlanapi.dll")]
        public static extern uint WlanEnumInterfaces(IntPtr hClientHandle, IntPtr pReserved, ref IntPtr ppInterfaceList);

        [DllImport("wlanapi.dll")]
        public static extern uint WlanQueryInterface(IntPtr hClientHandle, ref Guid pInterfaceGuid, WLAN_INTF_OPCODE OpCode, IntPtr pReserved,
                                                     out uint pdwDataSize, ref IntPtr ppData, IntPtr pWlanOpcodeValueType);

        [DllImport("wlanapi.dll")]
        public static extern uint WlanSetInterface(IntPtr hClientHandle, ref Guid pInterfaceGuid, WLAN_INTF_OPCODE OpCode, uint dwDataSize,
                                                   IntPtr pData, IntPtr pReserved);

        [DllImport("wlanapi.dll")]
        public static extern uint WlanGetAvailableNetworkList(IntPtr hClientHandle, [MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid,
                                                              WlanGetAvailableNetworkFlags dwFlags, IntPtr reservedPtr, out IntPtr availableNetworkListPtr);

        [DllImport("wlanapi.dll")]
        public static extern uint WlanConnect(IntPtr hClientHandle, [MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid,
                                              ref WLAN_CONNECTION_PARAMETERS connectionParameters, IntPtr pReserved);

        [DllImport("wlanapi.dll")]
        public static extern uint WlanDisconnect(IntPtr hClientHandle, [MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid, IntPtr pReserved);

        [DllImport("wlanapi.dll")]
        public static extern void WlanFreeMemory(IntPtr pMemory);

        public enum WLAN_INTF_OPCODE
        {
            wlan_intf_opcode_radio_state = 4
        }

        [Flags]
        public enum WlanGetAvailableNetworkFlags
        {
            IncludeAllAdhocProfiles = 0x00000001
        }

        [Flags]
        public enum AVAILABLE_NETWORK_FLAGS
        {
            WLAN_AVAILABLE_NETWORK_CONNECTED = 0x00000001,
            WLAN_AVAILABLE_NETWORK_HAS_PROFILE = 0x00000002
        }

        public enum WLAN_INTERFACE_STATE
        {
            wlan_interface_state_connected = 1
        }

        public enum DOT11_RADIO_STATE
        {
            dot11_radio_state_unknown = 0,
            dot11_radio_state_on = 1,
            dot11_radio_state_off = 2
        }

        public enum DOT11_BSS_TYPE
        {
            dot11_BSS_type_infrastructure = 1,
            dot11_BSS_type_independent = 2,
            dot11_BSS_type_any = 3
        }

        public enum DOT11_AUTH_ALGORITHM : uint
        {
            DOT11_AUTH_ALGO_80211_OPEN = 1,
            DOT11_AUTH_ALGO_80211_SHARED_KEY = 2,
            DOT11_AUTH_ALGO_WPA = 3,
            DOT11_AUTH_ALGO_WPA_PSK = 4,
            DOT11_AUTH_ALGO_WPA_NONE = 5,
            DOT11_AUTH_ALGO_RSNA = 6,
            DOT11_AUTH_ALGO_RSNA_PSK = 7,
            DOT11_AUTH_ALGO_IHV_START = 0x80000000,
            DOT11_AUTH_ALGO_IHV_END = 0xffffffff
        }

        public enum DOT11_CIPHER_ALGORITHM : uint
        {
        }

        public enum WLAN_CONNECTION_MODE
        {
            wlan_connection_mode_profile = 0
        }

        [Flags]
        public enum WLAN_CONNECTION_FLAGS
        {
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WLAN_INTERFACE_INFO
        {
            public Guid InterfaceGuid;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string strInterfaceDescription;

            public WLAN_INTERFACE_STATE isState;
        }

        /// <summary>
        /// The WLAN_INTERFACE_INFO_LIST the API allocated, read from its pointer.
        /// </summary>
        public struct WLAN_INTERFACE_INFO_LIST
        {
            public int dwNumberofItems;
            public int dwIndex;
            public WLAN_INTERFACE_INFO[] InterfaceInfo;

            public WLAN_INTERFACE_INFO_LIST(IntPtr pList)
            {
                dwNumberofItems = Marshal.ReadInt32(pList, 0);
                dwIndex = Marshal.ReadInt32(pList, 4);
                InterfaceInfo = new WLAN_INTERFACE_INFO[dwNumberofItems];
                int size = Marshal.SizeOf(typeof(WLAN_INTERFACE_INFO));
                for (int i = 0; i < dwNumberofItems; i++)
                {
                    IntPtr pItem = new IntPtr(pList.ToInt64() + 8 + i * size);
                    InterfaceInfo[i] = (WLAN_INTERFACE_INFO)Marshal.PtrToStructure(pItem, typeof(WLAN_INTERFACE_INFO));
                }
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct DOT11_SSID
        {
            public uint uSSIDLength;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string ucSSID;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WLAN_AVAILABLE_NETWORK
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string strProfileName;

            public DOT11_SSID dot11Ssid;
            public DOT11_BSS_TYPE dot11BssType;
            public uint uNumberOfBssids;
            public bool bNetworkConnectable;
            public uint wlanNotConnectableReason;
            public uint uNumberOfPhyTypes;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public uint[] dot11PhyTypes;

            public bool bMorePhyTypes;
            public uint wlanSignalQuality;
            public bool bSecurityEnabled;
            public DOT11_AUTH_ALGORITHM dot11DefaultAuthAlgorithm;
            public DOT11_CIPHER_ALGORITHM dot11DefaultCipherAlgorithm;
            public AVAILABLE_NETWORK_FLAGS dwFlags;
            public uint dwReserved;
        }

        /// <summary>
        /// The WLAN_AVAILABLE_NETWORK_LIST the API allocated, read from its pointer.
        /// </summary>
        public struct WLAN_AVAILABLE_NETWORK_LIST
        {
            public uint dwNumberOfItems;
            public uint dwIndex;
            public WLAN_AVAILABLE_NETWORK[] Networks;

            public WLAN_AVAILABLE_NETWORK_LIST(IntPtr pList)
            {
                dwNumberOfItems = (uint)Marshal.ReadInt32(pList, 0);
                dwIndex = (uint)Marshal.ReadInt32(pList, 4);
                Networks = new WLAN_AVAILABLE_NETWORK[dwNumberOfItems];
                int size = Marshal.SizeOf(typeof(WLAN_AVAILABLE_NETWORK));
                for (int i = 0; i < dwNumberOfItems; i++)
                {
                    IntPtr pItem = new IntPtr(pList.ToInt64() + 8 + i * size);
                    Networks[i] = (WLAN_AVAILABLE_NETWORK)Marshal.PtrToStructure(pItem, typeof(WLAN_AVAILABLE_NETWORK));
                }
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WLAN_CONNECTION_PARAMETERS
        {
            public WLAN_CONNECTION_MODE wlanConnectionMode;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string profile;

            public IntPtr dot11SsidPtr;
            public IntPtr desiredBssidListPtr;
            public DOT11_BSS_TYPE dot11BssType;
            public WLAN_CONNECTION_FLAGS flags;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WLAN_PHY_RADIO_STATE
        {
            public uint dwPhyIndex;
            public DOT11_RADIO_STATE dot11SoftwareRadioState;
            public DOT11_RADIO_STATE dot11HardwareRadioState;
        }

        /// <summary>
        /// WLAN_RADIO_STATE with the state of its first PHY.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WLAN_RADIO_STATE
        {
            public uint dwNumberOfPhys;
            public WLAN_PHY_RADIO_STATE PhyRadioState;
        }
    }
}
