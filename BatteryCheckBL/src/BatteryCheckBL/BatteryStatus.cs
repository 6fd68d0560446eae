using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;

namespace BatteryCheckBL
{
    /// <summary>
    /// Battery presence, charge and Battery Care support, read from the power API, the ROOT\WMI
    /// battery classes and the driver library.
    /// </summary>
    public class BatteryStatus
    {
        private const string WMI_NAMESPACE_ROOT_WMI = @"ROOT\WMI";
        /// <summary>
        /// WMI instance name of the external battery. Every other instance counts as internal.
        /// </summary>
        private const string EXTERNALBATTERY_INSTANCENAME = @"ACPI\PNP0C0A\2_0";

        /// <summary>
        /// Layout must match the native SYSTEM_POWER_STATUS: four bytes followed by two 32-bit
        /// ints.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SystemPowerStatus
        {
            public byte ACLineStatus;
            public byte BatteryFlag;
            public byte BatteryLifePercent;
            public byte Reserved1;
            public int BatteryLifeTime;
            public int BatteryFullLifeTime;
        }

        [DllImport("kernel32.dll")]
        private static extern bool GetSystemPowerStatus(ref SystemPowerStatus systemPowerStatus);

        /// <summary>
        /// False when the power API reports "no system battery" (flag 128).
        /// </summary>
        public bool IsBatteryExist()
        {
            SystemPowerStatus status = new SystemPowerStatus();
            try
            {
                // A failed call also counts as no battery.
                return GetSystemPowerStatus(ref status) && (status.BatteryFlag & 128) != 128;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool IsSupportBCF()
        {
            // The machine type passed by ref is not used afterwards.
            BravafenUtilsWrapper.MachineType machineType = BravafenUtilsWrapper.MachineType.Unknown;
            return BravafenUtilsWrapper.Instance.SuIsSupportedFunction(ref machineType);
        }

        /// <summary>
        /// Bit 0 of the driver's Battery Care data; a failed call counts as disabled.
        /// </summary>
        public bool IsEnableBCF()
        {
            uint data = 0;
            return BravafenUtilsWrapper.Instance.SuCallDriver(ref data) && (data & 0x01) == 1;
        }

        /// <summary>
        /// The number of batteries WMI lists.
        /// </summary>
        public bool GetBatteryDriverNum(ref int batteryDriverNum)
        {
            try
            {
                // Counts BatteryStaticData instances. On a WMI failure it returns false and leaves
                // batteryDriverNum unchanged.
                batteryDriverNum = Query("SELECT InstanceName FROM BatteryStaticData").Count;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Remaining capacity as a percentage of the full-charge capacity, per battery.
        /// </summary>
        public Dictionary<BatteryType, double> GetEstimatedChargeRemaining()
        {
            Dictionary<BatteryType, double> result = new Dictionary<BatteryType, double>();
            try
            {
                Dictionary<string, double> remaining = ReadValues("SELECT InstanceName, RemainingCapacity FROM BatteryStatus", "RemainingCapacity");
                Dictionary<string, double> full = ReadValues("SELECT InstanceName, FullChargedCapacity FROM BatteryFullChargedCapacity", "FullChargedCapacity");
                foreach (KeyValuePair<string, double> pair in remaining)
                {
                    double fullCapacity;
                    // Batteries without a matching, positive full-charge capacity are skipped,
                    // which avoids a division by zero.
                    if (!full.TryGetValue(pair.Key, out fullCapacity) || fullCapacity <= 0)
                    {
                        continue;
                    }
                    BatteryType type = pair.Key == EXTERNALBATTERY_INSTANCENAME ? BatteryType.External : BatteryType.Internal;
                    // Only the first battery of each type is kept; any later internal battery is
                    // ignored.
                    if (!result.ContainsKey(type))
                    {
                        // Capped at 100 and rounded, e.g. 2005 of 4000 gives 50, and 4200 of 4000
                        // gives 100.
                        result.Add(type, Math.Round(Math.Min(100.0, pair.Value * 100.0 / fullCapacity)));
                    }
                }
            }
            catch (Exception)
            {
            }
            // A WMI or conversion error leaves the result empty.
            return result;
        }

        private static Dictionary<string, double> ReadValues(string query, string property)
        {
            Dictionary<string, double> values = new Dictionary<string, double>();
            foreach (ManagementBaseObject item in Query(query))
            {
                // For a duplicate instance name, the first value is kept.
                string name = Convert.ToString(item["InstanceName"]);
                if (!values.ContainsKey(name))
                {
                    values.Add(name, Convert.ToDouble(item[property]));
                }
            }
            return values;
        }

        private static List<ManagementBaseObject> Query(string query)
        {
            List<ManagementBaseObject> items = new List<ManagementBaseObject>();
            // Results are gathered into a list before the searcher is disposed.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(new ManagementScope(WMI_NAMESPACE_ROOT_WMI), new ObjectQuery(query)))
            {
                foreach (ManagementBaseObject item in searcher.Get())
                {
                    items.Add(item);
                }
            }
            return items;
        }
    }
}
