/*
 * Reads battery data from the WMI ROOT\WMI battery classes and from Win32 power and SetupAPI
 * calls, and turns it into health grades, charge percentages and text lines. The public methods
 * first count battery interfaces with GetBatteryDriverNum or list WMI instance names with
 * GetBatteryInstanceName. They then call the private per-instance getters, each of which runs its
 * own WMI query and returns a string. The class keeps no state, so calls can come in any order.
 * Methods that touch WMI or Win32 catch their exceptions and return default values instead.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;
using WelbeLio;
using MiteVel.Utilities.KeyUtilities;
using HighPrivilegeCommonFunc = WelbeLio.HighPrivilegeCommonFunc;

namespace CommonPluginBL
{
    /// <summary>
    /// Class BatteryStatusFunction.
    /// Which is used to read battery status.
    /// </summary>
    public class BatteryStatusFunction
    {
        #region DLLImport and Struct define.
        /// <summary>
        /// Gets the System Power Status.
        /// </summary>
        /// <param name="stSystemPowerStatus">out type is SystemPowerStatus.<see cref="SystemPowerStatus"/></param>
        [DllImport("kernel32", EntryPoint = "GetSystemPowerStatus")]
        static extern void GetSystemPowerStatus(ref SystemPowerStatus stSystemPowerStatus);

        /// <summary>
        /// Gets the device information set for the specified class.
        /// </summary>
        [DllImport("Setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, IntPtr enumerator, IntPtr hwndParent, uint flags);

        /// <summary>
        /// Destroys a device information set.
        /// </summary>
        [DllImport("Setupapi.dll")]
        static extern bool SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);

        /// <summary>
        /// Enumerates the device interfaces of a device information set.
        /// </summary>
        [DllImport("Setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool SetupDiEnumDeviceInterfaces(IntPtr DeviceInfoSet, IntPtr DeviceInfo, ref Guid classGuid, uint MemberIndex, ref PSP_DEVICE_INTERFACE_DATA DeviceInterfaceData);

        /// <summary>
        /// SP_DEVICE_INTERFACE_DATA - defined in SetupDi.h
        /// </summary>
        struct PSP_DEVICE_INTERFACE_DATA
        {
            /// For backwards compatiblity
            public int cbSize;
            /// The class GUID for this interface
            public System.Guid InterfaceClassGuid;
            ///Any Flags for this class
            public int Flags;
            /// <summary>
            /// reserved for future use
            /// </summary>
            public IntPtr Reserved;
        }

        /// <summary>
        /// Structure SystemPowerStatus.
        /// contain some power status.
        /// </summary>
        struct SystemPowerStatus
        {
            /// <summary>
            /// The AC line status.
            /// </summary>
            public byte ACLineStatus;

            /// <summary>
            /// The battery flag.
            /// </summary>
            public byte BatteryFlag;

            /// <summary>
            /// The battery life percent.
            /// </summary>
            public byte BatteryLifePercent;

            /// <summary>
            /// The reserved1.
            /// </summary>
            public byte Reserved1;

            /// <summary>
            /// The battery life time.
            /// </summary>
            public ulong BatteryLifeTime;

            /// <summary>
            /// The battery life full time.
            /// </summary>
            public ulong BatteryFullLifeTime;
        }
        #endregion
        #region Definition of instance after Win10
        /// <summary>
        /// WMI namespace root WMI.
        /// </summary>
        private const string WMI_NAMESPACE_ROOT_WMI = @"ROOT\WMI";

        /// <summary>
        /// DESIGNED CAPACITY
        /// </summary>
        private const string DESIGNEDCAPACITY = "DesignedCapacity";

        /// <summary>
        /// FULLCHARGED CAPACITY
        /// </summary>
        private const string FULLCHARGEDCAPACITY = "FullChargedCapacity";

        /// <summary>
        /// DESIGNEVOLTAGE
        /// </summary>
        private const string DESIGNEVOLTAGE = "Voltage";

        /// <summary>
        /// DEVICENAME
        /// </summary>
        private const string DEVICENAME = "DeviceName";

        /// <summary>
        /// WQL query designed capacity.
        /// </summary>
        private const string WQL_QUERY_DESIGNEDCAPACITY = "SELECT * FROM BatteryStaticData";

        /// <summary>
        /// WQL query fully-charged capacity.
        /// </summary>
        private const string WQL_QUERY_FULLCHARGEDCAPACITY = "SELECT * FROM BatteryFullChargedCapacity";

        /// <summary>
        /// WQL Query designve voltage
        /// </summary>
        private const string WQL_QUERY_DESIGNEVOLTAGE = "SELECT * FROM BatteryStatus";

        /// <summary>
        /// WQL Query devicename
        /// </summary>
        private const string WQL_QUERY_DEVICENAME = "SELECT * FROM BatteryStaticData";

        /// <summary>
        /// WQL Query current charge
        /// </summary>
        private const string WQL_QUERY_CURRENTCHARGE = "SELECT * FROM BatteryStatus";

        /// <summary>
        /// WQL Query full charge
        /// </summary>
        private const string WQL_QUERY_FULLCHARGE = "SELECT * FROM BatteryFullChargedCapacity";

        /// <summary>
        /// Battery status.
        /// </summary>
        private const double BATTERY_HEALTH_STATUS_EXECLLENT = 0.81;
        /// <summary>
        /// Lower bounds on the health ratio, full-charged over designed capacity, used by
        /// GetBatteryHealthByInstanceName: at least 0.81 is EXECLLENT, at least 0.51 GOOD, at least
        /// 0.31 POOR, and anything lower END_OF_LIFE.
        /// </summary>
        private const double BATTERY_HEALTH_STATUS_GOOD = 0.51;
        private const double BATTERY_HEALTH_STATUS_POOR = 0.31;
        /// <summary>
        /// for Internal battery instance name
        /// </summary>
        private const string INTERNALBATTERY_INSTANCENAME = @"ACPI\PNP0C0A\1_0";

        /// <summary>
        /// for External battery instance name
        /// </summary>
        private const string EXTERNALBATTERY_INSTANCENAME = @"ACPI\PNP0C0A\2_0";

        /// <summary>
        /// GUID_DEVICE_BATTERY
        /// </summary>
        private const string GUID_DEVICE_BATTERY = "72631e54-78a4-11d0-bcf7-00aa00b7b32a";

        /// <summary>
        /// SetupDiGetClassDevs flags: list only devices present now, and treat the GUID as a device
        /// interface class so SetupDiEnumDeviceInterfaces can walk the set.
        /// </summary>
        private const int DIGCF_PRESENT = 0x00000002;
        private const int DIGCF_DEVICEINTERFACE = 0x00000010;
        /// <summary>
        /// Win32 error code read after SetupDiEnumDeviceInterfaces fails; in GetBatteryDriverNum it
        /// marks the end of the interface list.
        /// </summary>
        private const int ERROR_NO_MORE_ITEMS = 259;
        #endregion

        /// <summary>
        /// Get Property Value.
        /// </summary>
        /// <param name="instanceName">Instance Name</param>
        /// <returns>value.</returns>
        private string GetDesignedCapacity(string instanceName)
        {
            // Stays "1" when no record matches, the query fails or a property read throws. With
            // both capacities at this fallback the health ratio is 1 / 1 = 1, graded EXECLLENT.
            string retVal = "1";
            string designName = string.Empty;
            try
            {
                var managementScope = new ManagementScope(WMI_NAMESPACE_ROOT_WMI);
                var query = new ObjectQuery(WQL_QUERY_DESIGNEDCAPACITY);
                var managementObjectSearcher = new ManagementObjectSearcher(managementScope, query);
                var managementObjectCollection = managementObjectSearcher.Get();
                // With a non-empty instanceName the loop returns the first record whose
                // InstanceName matches exactly (case-sensitive). With an empty one it never
                // breaks, so the last record wins: two batteries reporting 50000 and 24000 yield
                // "24000".
                foreach (var info in managementObjectCollection)
                {
                    if (!string.IsNullOrEmpty(instanceName))
                    {
                        // A record whose InstanceName is null throws on ToString here, and the
                        // catch then returns whatever retVal held, so later records are never
                        // read.
                        designName = info.Properties["InstanceName"].Value.ToString();
                        if (!designName.Equals(instanceName))
                        {
                            continue;
                        }
                        retVal = info.Properties[DESIGNEDCAPACITY].Value.ToString();
                        break;
                    }
                    else
                    {
                        retVal = info.Properties[DESIGNEDCAPACITY].Value.ToString();
                    }
                }
            }
            catch (Exception)
            {
            }
            return retVal;
        }
        /// <summary>
        /// Get Property Value.
        /// </summary>
        /// <param name="instanceName">Instance Name</param>
        /// <returns>value.</returns>
        private string GetFullChargedCapacity(string instanceName)
        {
            // Same lookup rules as GetDesignedCapacity, against BatteryFullChargedCapacity
            // records. If only this read fails, the fallback gives 1 / 50000 = 0.00002, which is
            // graded END_OF_LIFE.
            string retVal = "1";
            string fullName = string.Empty;
            try
            {
                var managementScope = new ManagementScope(WMI_NAMESPACE_ROOT_WMI);
                var query = new ObjectQuery(WQL_QUERY_FULLCHARGEDCAPACITY);
                var managementObjectSearcher = new ManagementObjectSearcher(managementScope, query);
                var managementObjectCollection = managementObjectSearcher.Get();

                foreach (var info in managementObjectCollection)
                {
                    if (!string.IsNullOrEmpty(instanceName))
                    {
                        // Exact comparison with names from GetBatteryInstanceName, which reads the
                        // same InstanceName property from BatteryStaticData.
                        fullName = info.Properties["InstanceName"].Value.ToString();
                        if (!fullName.Equals(instanceName))
                        {
                            continue;
                        }
                        retVal = info.Properties[FULLCHARGEDCAPACITY].Value.ToString();
                        break;
                    }
                    else
                    {
                        retVal = info.Properties[FULLCHARGEDCAPACITY].Value.ToString();
                    }
                }
            }
            catch (Exception)
            {
            }
            return retVal;
        }

        /// <summary>
        /// Calculate BatteryHealth.
        /// </summary>
        /// <param name="instanceName">Instance Name</param>
        /// <returns>value.</returns>
        private HighPrivilegeCommonFunc.BatterHealthStatusEnum GetBatteryHealthByInstanceName(string instanceName)
        {
            // BIG_NORMAL is only a starting value: every branch of the try and the catch
            // overwrites it, so this method never returns it.
            HighPrivilegeCommonFunc.BatterHealthStatusEnum retVal = HighPrivilegeCommonFunc.BatterHealthStatusEnum.BIG_NORMAL;
            double batteryHealth = 0;

            try
            {
                batteryHealth = Convert.ToDouble(GetFullChargedCapacity(instanceName)) / Convert.ToDouble(GetDesignedCapacity(instanceName));
                //In some models of PELVOVAN, first time calibrate Battery, Fully-charged capacity is a little bit > Designed Capacity.
                if (double.IsInfinity(batteryHealth))
                {
                    // A designed capacity of 0 with any non-zero full charge divides to infinity
                    // and is graded END_OF_LIFE.
                    retVal = HighPrivilegeCommonFunc.BatterHealthStatusEnum.END_OF_LIFE;
                }
                else if (batteryHealth > 1)
                {
                    // Any excess over 1 counts, however small: 50100 / 50000 = 1.002 is reported
                    // as EXECLLENT.
                    retVal = HighPrivilegeCommonFunc.BatterHealthStatusEnum.EXECLLENT;
                }
                else if (batteryHealth >= BATTERY_HEALTH_STATUS_EXECLLENT)
                {
                    // A ratio of exactly 1, such as both reads falling back to "1", misses the > 1
                    // branch and lands here.
                    retVal = HighPrivilegeCommonFunc.BatterHealthStatusEnum.EXECLLENT;
                }
                else if (batteryHealth >= BATTERY_HEALTH_STATUS_GOOD)
                {
                    retVal = HighPrivilegeCommonFunc.BatterHealthStatusEnum.GOOD;
                }
                else if (batteryHealth >= BATTERY_HEALTH_STATUS_POOR)
                {
                    retVal = HighPrivilegeCommonFunc.BatterHealthStatusEnum.POOR;
                }
                else
                {
                    // Also reached for NaN, when both capacities are 0, since every >= comparison
                    // with NaN is false. Example: 12000 / 50000 = 0.24 also lands here.
                    retVal = HighPrivilegeCommonFunc.BatterHealthStatusEnum.END_OF_LIFE;
                }
            }
            catch (Exception)
            {
                //blank value.
                retVal = HighPrivilegeCommonFunc.BatterHealthStatusEnum.END_OF_LIFE;
            }

            return retVal;
        }

        /// <summary>
        /// Get and send Battery related information
        /// </summary>
        /// <returns>collect battery information.</returns>
        public List<string> GetAndSendBatteryInformation()
        {
            // Entries come in order: one BatteryCarefunctionSetting line, then four lines per WMI
            // instance (full charge, design capacity, device name, design voltage). The list is
            // only returned to the caller.
            List<string> retVal = new List<string>();
            List<string> batInstanceName = new List<string>();
            string batDeviceName = string.Empty;
            string sendBatInfo = "BatteryCarefunctionSetting:";

            // With no WMI battery instances the list stays empty, without even the Battery Care
            // line.
            batInstanceName = GetBatteryInstanceName();
            if (batInstanceName.Count > 0)
            {
                // "None" when Battery Care is unsupported; otherwise "Enable" or "Disable" from
                // bit 0 of the driver data read by IsEnableBCF.
                if (IsSupportBCF())
                {
                    if (IsEnableBCF() == true)
                    {
                        sendBatInfo += "Enable";
                    }
                    else
                    {
                        sendBatInfo += "Disable";
                    }
                }
                else
                {
                    sendBatInfo += "None";
                }
                retVal.Add(sendBatInfo);
                foreach (string deviceName in batInstanceName)
                {
                    // Units are appended to whatever the getter returned, so a failed read shows
                    // as "FullChargeCapacity:1mWh" or "DesignVoltage:0mV" rather than as an empty
                    // value.
                    string strFullChargeCapacity = "FullChargeCapacity:";
                    strFullChargeCapacity += GetFullChargedCapacity(deviceName);
                    strFullChargeCapacity += "mWh";
                    retVal.Add(strFullChargeCapacity);
                    string strDesignCapacity = "DesignCapacity:";
                    strDesignCapacity += GetDesignedCapacity(deviceName);
                    strDesignCapacity += "mWh";
                    retVal.Add(strDesignCapacity);
                    string strDeviceName = "DeviceName:";
                    strDeviceName += GetDeviceName(deviceName);
                    retVal.Add(strDeviceName);
                    string strDesignVoltage = "DesignVoltage:";
                    strDesignVoltage += GetDesignVoltage(deviceName);
                    strDesignVoltage += "mV";
                    retVal.Add(strDesignVoltage);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Get Property Value.
        /// </summary>
        /// <param name="instanceName">Instance Name</param>
        /// <returns>value.</returns>
        private string GetDesignVoltage(string instanceName)
        {
            // Unlike the capacity getters, the fallback here is "0". The value comes from the
            // Voltage property of BatteryStatus records, with the same first-match or last-record
            // rule as GetDesignedCapacity.
            string retVal = "0";
            string designName = string.Empty;
            try
            {
                var managementScope = new ManagementScope(WMI_NAMESPACE_ROOT_WMI);
                var query = new ObjectQuery(WQL_QUERY_DESIGNEVOLTAGE);
                var managementObjectSearcher = new ManagementObjectSearcher(managementScope, query);
                var managementObjectCollection = managementObjectSearcher.Get();
                foreach (var info in managementObjectCollection)
                {
                    if (!string.IsNullOrEmpty(instanceName))
                    {
                        designName = info.Properties["InstanceName"].Value.ToString();
                        if (!designName.Equals(instanceName))
                        {
                            continue;
                        }
                        retVal = info.Properties[DESIGNEVOLTAGE].Value.ToString();
                        break;
                    }
                    else
                    {
                        retVal = info.Properties[DESIGNEVOLTAGE].Value.ToString();
                    }
                }
            }
            catch (Exception)
            {
            }
            return retVal;
        }
        /// <summary>
        /// Get Property Value.
        /// </summary>
        /// <param name="instanceName">Instance Name</param>
        /// <returns>value.</returns>
        private string GetDeviceName(string instanceName)
        {
            // Reads DeviceName from BatteryStaticData, the class GetBatteryInstanceName also
            // lists. Falls back to "0" when nothing matches or a read throws.
            string retVal = "0";
            string designName = string.Empty;
            try
            {
                var managementScope = new ManagementScope(WMI_NAMESPACE_ROOT_WMI);
                var query = new ObjectQuery(WQL_QUERY_DEVICENAME);
                var managementObjectSearcher = new ManagementObjectSearcher(managementScope, query);
                var managementObjectCollection = managementObjectSearcher.Get();
                foreach (var info in managementObjectCollection)
                {
                    if (!string.IsNullOrEmpty(instanceName))
                    {
                        designName = info.Properties["InstanceName"].Value.ToString();
                        if (!designName.Equals(instanceName))
                        {
                            continue;
                        }
                        retVal = info.Properties[DEVICENAME].Value.ToString();
                        break;
                    }
                    else
                    {
                        retVal = info.Properties[DEVICENAME].Value.ToString();
                    }
                }
            }
            catch (Exception)
            {
            }
            return retVal;
        }

        /// <summary>
        /// battery remain 
        /// </summary>
        /// <returns>battery remain </returns>
        private Double GetBatteryRemainingChargeByInstanceName(string instanceName)
        {
            // Returns 0 when the full charge reads as 0 or any conversion throws; otherwise
            // returns remaining capacity as a percentage of full-charged capacity.
            double retVal = 0;
            try
            {
                // GetFullCharge runs its WMI query twice, once for this zero check and once for
                // the division below. Its "1" fallback passes the check, so remaining capacity is
                // divided by 1: 30000 / 1 * 100 = 3000000, then capped at 100.
                if (0 != Convert.ToDouble(GetFullCharge(instanceName)))
                {
                    retVal = Convert.ToDouble(GetCurrentCharge(instanceName)) / Convert.ToDouble(GetFullCharge(instanceName));
                    // Example: 39700 / 50000 * 100 = 79.4, snapped to 80 by the next check; 52000
                    // / 50000 * 100 = 104, capped at 100.
                    retVal *= 100;
                    //fix PELVOVAN-15409
                    if (retVal > 79 && retVal < 81)
                    {
                        // Only the open range between 79 and 81 is snapped; exactly 79 or 81
                        // passes through unchanged.
                        retVal = 80;
                    }
                    else if (retVal > 100)
                    {
                        retVal = 100;
                    }
                }
            }
            catch (Exception)
            {
                retVal = 0;
            }
            return retVal;
        }

        /// <summary>
        /// current charge.
        /// </summary>
        /// <returns>current charge.</returns>
        private string GetCurrentCharge(string instanceName)
        {
            // Reads RemainingCapacity from BatteryStatus records, using the same first-match or
            // last-record rule as the other getters, with a fallback of "1".
            string retVal = "1";
            string strCurrentChargeName = string.Empty;
            try
            {
                var managementScope = new ManagementScope(WMI_NAMESPACE_ROOT_WMI);
                var query = new ObjectQuery(WQL_QUERY_CURRENTCHARGE);
                var managementObjectSearcher = new ManagementObjectSearcher(managementScope, query);
                var managementObjectCollection = managementObjectSearcher.Get();
                foreach (var info in managementObjectCollection)
                {
                    if (!string.IsNullOrEmpty(instanceName))
                    {
                        strCurrentChargeName = info.Properties["InstanceName"].Value.ToString();
                        if (!strCurrentChargeName.Equals(instanceName))
                        {
                            continue;
                        }
                        retVal = info.Properties["RemainingCapacity"].Value.ToString();
                        break;
                    }
                    else
                    {
                        retVal = info.Properties["RemainingCapacity"].Value.ToString();
                    }
                }

            }
            catch (Exception)
            {
            }

            return retVal;
        }

        /// <summary>
        /// full charge.
        /// </summary>
        /// <returns>full charge.</returns>
        private string GetFullCharge(string instanceName)
        {
            // Queries the same class and property as GetFullChargedCapacity, with the same "1"
            // fallback.
            string retVal = "1";
            string strFullChargeName = string.Empty;
            try
            {
                var managementScope = new ManagementScope(WMI_NAMESPACE_ROOT_WMI);
                var query = new ObjectQuery(WQL_QUERY_FULLCHARGE);
                var managementObjectSearcher = new ManagementObjectSearcher(managementScope, query);
                var managementObjectCollection = managementObjectSearcher.Get();
                foreach (var info in managementObjectCollection)
                {
                    if (!string.IsNullOrEmpty(instanceName))
                    {
                        strFullChargeName = info.Properties["InstanceName"].Value.ToString();
                        if (!strFullChargeName.Equals(instanceName))
                        {
                            continue;
                        }
                        retVal = info.Properties[FULLCHARGEDCAPACITY].Value.ToString();
                        break;
                    }
                    else
                    {
                        retVal = info.Properties[FULLCHARGEDCAPACITY].Value.ToString();
                    }

                }

            }
            catch (Exception)
            {
            }

            return retVal;
        }

        /// <summary>
        /// Verify if a computer has a battery.
        /// </summary>
        /// <returns>True if a battery exists.</returns>
        public bool IsBatteryExist()
        {
            bool retVal = false;

            SystemPowerStatus systemPowerStatus = new SystemPowerStatus();

            try
            {
                GetSystemPowerStatus(ref systemPowerStatus);
                // Bit 128 of BatteryFlag is the Win32 no-system-battery flag. A BatteryFlag of 255
                // (unknown status) also has that bit set and so reports no battery. An exception
                // from the call leaves the result false.
                if (128 != (128 & systemPowerStatus.BatteryFlag))
                {
                    retVal = true;
                }
            }
            catch (Exception)
            {
            }

            return retVal;
        }
        /// <summary>
        /// judge device supports Battery Care function
        /// </summary>
        /// <returns>machine type info of Battery Care.</returns>
        public bool IsSupportBCF()
        {
            // The result depends only on the bool returned by SuIsSupportedFunction.
            bool retVal = false;
            BravafenUtilsWrapper.MachineType mType = 0;
            BravafenUtilsWrapper sw = BravafenUtilsWrapper.Instance;
            if (sw.SuIsSupportedFunction(ref mType))
            {
                retVal = true;
            }
            return retVal;
        }
        /// <summary>
        /// judge Battery Care function is enable or disable
        /// </summary>
        /// <returns>true or false, true is enable, false is disable.</returns>
        public bool IsEnableBCF()
        {
            // Only bit 0 of the driver data matters: 0x03 counts as enabled and 0x02 as disabled.
            // A failed SuCallDriver call also reports disabled.
            uint ucData = 0;
            bool retVal = false;
            BravafenUtilsWrapper sw = BravafenUtilsWrapper.Instance;
            if (sw.SuCallDriver(ref ucData))
            {
                if (1 == (ucData & 0x01))
                {
                    retVal = true;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Gets the battery health.
        /// </summary>
        /// <returns>Dictionary collection,key is BatteryInstanceName, value is owner enum value.</returns>
        public Dictionary<HighPrivilegeCommonFunc.BatteryType, HighPrivilegeCommonFunc.BatterHealthStatusEnum> GetBatteryHealth()
        {
            // GetBatteryDriverNum's bool result is not checked here, so on its failure driverNum
            // stays 0 and an empty dictionary is returned.
            int driverNum = 0;
            string instanceName = string.Empty;
            HighPrivilegeCommonFunc.BatteryType batteryType = HighPrivilegeCommonFunc.BatteryType.INTERNAL;
            HighPrivilegeCommonFunc.BatterHealthStatusEnum healthStatus = HighPrivilegeCommonFunc.BatterHealthStatusEnum.BIG_NORMAL;
            List<string> batteryInstanceName = new List<string>();
            Dictionary<HighPrivilegeCommonFunc.BatteryType, HighPrivilegeCommonFunc.BatterHealthStatusEnum> retVal = new Dictionary<HighPrivilegeCommonFunc.BatteryType, HighPrivilegeCommonFunc.BatterHealthStatusEnum>();

            GetBatteryDriverNum(ref driverNum);

            if (driverNum == 1)
            {
                // A single battery is graded with an empty instance name, so each capacity getter
                // takes the last WMI record. The result is always keyed INTERNAL, the initial
                // batteryType.
                healthStatus = GetBatteryHealthByInstanceName(instanceName);
                if (!retVal.ContainsKey(batteryType))
                {
                    retVal.Add(batteryType, healthStatus);
                }
            }
            else if (driverNum > 1)
            {
                batteryInstanceName = GetBatteryInstanceName();
                if (batteryInstanceName.Count > 0)
                {
                    foreach (string instanceId in batteryInstanceName)
                    {
                        // An id that matches neither constant keeps instanceName and batteryType
                        // from the previous pass (initially empty and INTERNAL).
                        if (INTERNALBATTERY_INSTANCENAME == instanceId)
                        {
                            instanceName = instanceId;
                            batteryType = HighPrivilegeCommonFunc.BatteryType.INTERNAL;
                        }
                        else if (EXTERNALBATTERY_INSTANCENAME == instanceId)
                        {
                            instanceName = instanceId;
                            batteryType = HighPrivilegeCommonFunc.BatteryType.EXTERNAL;
                        }
                        healthStatus = GetBatteryHealthByInstanceName(instanceName);
                        // ContainsKey keeps the first grade stored for each type, so a later
                        // instance mapped to the same type is computed but not stored.
                        if (!retVal.ContainsKey(batteryType))
                        {
                            retVal.Add(batteryType, healthStatus);
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Gets the estimated charge remaining.
        /// </summary>
        /// <returns>Dictionary collection, key is BatteryInstanceName, value is remaining charge value.</returns>
        public Dictionary<HighPrivilegeCommonFunc.BatteryType, Double> GetEstimatedChargeRemaining()
        {
            Dictionary<HighPrivilegeCommonFunc.BatteryType, Double> retVal = new Dictionary<HighPrivilegeCommonFunc.BatteryType, Double>();

            int driverNum = 0;
            string instanceName = string.Empty;
            HighPrivilegeCommonFunc.BatteryType batteryType = HighPrivilegeCommonFunc.BatteryType.INTERNAL;
            double batteryRemainingCharge = 0;
            List<string> batteryInstanceName = new List<string>();

            GetBatteryDriverNum(ref driverNum);
            // Unlike GetBatteryHealth, the single-battery case passes the first WMI instance name
            // instead of an empty one, and stores the charge under INTERNAL.
            if (driverNum == 1)
            {
                batteryInstanceName = GetBatteryInstanceName();
                if (batteryInstanceName.Count > 0)
                {
                    instanceName = batteryInstanceName[0];
                    batteryRemainingCharge = GetBatteryRemainingChargeByInstanceName(instanceName);
                    if (!retVal.ContainsKey(batteryType))
                    {
                        retVal.Add(batteryType, batteryRemainingCharge);
                    }
                }
            }
            else if (driverNum > 1)
            {
                batteryInstanceName = GetBatteryInstanceName();
                if (batteryInstanceName.Count > 0)
                {
                    foreach (string instanceId in batteryInstanceName)
                    {
                        // Same id-to-type mapping, carry-over of the previous pass and first-wins
                        // rule as GetBatteryHealth.
                        if (INTERNALBATTERY_INSTANCENAME == instanceId)
                        {
                            instanceName = instanceId;
                            batteryType = HighPrivilegeCommonFunc.BatteryType.INTERNAL;
                        }
                        else if (EXTERNALBATTERY_INSTANCENAME == instanceId)
                        {
                            instanceName = instanceId;
                            batteryType = HighPrivilegeCommonFunc.BatteryType.EXTERNAL;
                        }
                        batteryRemainingCharge = GetBatteryRemainingChargeByInstanceName(instanceName);
                        if (!retVal.ContainsKey(batteryType))
                        {
                            retVal.Add(batteryType, batteryRemainingCharge);
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Get Battery instance names.
        /// use WMI reading
        /// </summary>
        /// <returns>list of battery instance names</returns>
        public List<string> GetBatteryInstanceName()
        {
            string instanceName = string.Empty;
            List<string> retVal = new List<string>();
            try
            {
                var managementScope = new ManagementScope(WMI_NAMESPACE_ROOT_WMI);
                // BatteryStaticData is enumerated through the designed-capacity query string,
                // which selects the same class as the device-name query.
                var query = new ObjectQuery(WQL_QUERY_DESIGNEDCAPACITY);
                var managementObjectSearcher = new ManagementObjectSearcher(managementScope, query);
                var managementObjectCollection = managementObjectSearcher.Get();
                foreach (var info in managementObjectCollection)
                {
                    instanceName = info.Properties["InstanceName"].Value.ToString();
                    // Empty names are skipped. A null InstanceName throws on ToString, and the
                    // catch then returns only the names gathered before it, in WMI enumeration
                    // order.
                    if (!string.IsNullOrEmpty(instanceName))
                    {
                        retVal.Add(instanceName);
                    }
                }
            }
            catch (Exception)
            {
            }
            return retVal;
        }

        /// <summary>
        /// Get Battery driverNum.
        /// use Win32 API reading
        /// </summary>
        /// <param name="batteryDriverNum">driverNum</param>
        /// <returns>get result</returns>
        public bool GetBatteryDriverNum(ref int batteryDriverNum)
        {
            // Counts present battery interfaces through SetupAPI. batteryDriverNum is written only
            // on the path that opens the device set and finishes enumeration; otherwise the caller
            // keeps its own initial value and receives false.
            bool retVal = true;
            try
            {
                IntPtr hdevinfo = System.IntPtr.Zero;
                Guid pclassGuid = new Guid(GUID_DEVICE_BATTERY);
                hdevinfo = SetupDiGetClassDevs(ref pclassGuid, System.IntPtr.Zero, System.IntPtr.Zero, DIGCF_PRESENT | DIGCF_DEVICEINTERFACE);
                if (hdevinfo == System.IntPtr.Zero)
                {
                    retVal = false;
                }
                else
                {
                    int driverNum = 0;
                    // At most 10 member indices are tried, so the count never exceeds 10.
                    for (uint i = 0; i < 10; i++)
                    {
                        PSP_DEVICE_INTERFACE_DATA deviceInterfaceData = new PSP_DEVICE_INTERFACE_DATA();
                        deviceInterfaceData.InterfaceClassGuid = new Guid();
                        // cbSize must be set to the marshalled struct size before each call, or
                        // SetupDiEnumDeviceInterfaces rejects the buffer.
                        deviceInterfaceData.cbSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(PSP_DEVICE_INTERFACE_DATA));
                        if (!SetupDiEnumDeviceInterfaces(hdevinfo, System.IntPtr.Zero, ref pclassGuid, i, ref deviceInterfaceData))
                        {
                            // ERROR_NO_MORE_ITEMS ends the scan. Any other failure skips that
                            // index without counting it and tries the next one, still within the
                            // 10-index limit.
                            if (System.Runtime.InteropServices.Marshal.GetLastWin32Error() == ERROR_NO_MORE_ITEMS)
                            {
                                break;
                            }
                            else
                            {
                                continue;
                            }
                        }
                        driverNum++;
                    }
                    // Only successful enumerations are counted, so skipped indices lower the
                    // total.
                    batteryDriverNum = driverNum;
                }
                // Frees the device information set opened above once counting is done.
                if (hdevinfo != System.IntPtr.Zero)
                {
                    SetupDiDestroyDeviceInfoList(hdevinfo);
                }
            }
            catch (Exception)
            {
                retVal = false;
            }
            return retVal;
        }
    }
}
