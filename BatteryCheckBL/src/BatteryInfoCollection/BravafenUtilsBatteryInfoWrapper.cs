using System.Runtime.InteropServices;

namespace BatteryInfoCollection
{
    public class BravafenUtilsBatteryInfoWrapper
    {
        /// <summary>
        /// The battery protection record the driver reports.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct BatteryInfomation
        {
            /// <summary>
            /// Field order and types must match the native record. Each bool marshals as a 4-byte
            /// value by default.
            /// </summary>
            public bool bIsDegradationProtection;
            public bool bIsFuseMeltdown;
            public bool bIsHighTempProtection;
            public bool bIsLowTempProtection;
            public bool bIsOverCurrentProtection;
            public bool bIsOverDischargeProtection;
            public bool bIsPermanentBreakout;
            public bool bIsPrecharge;
            public bool bIsVoltageProtection;
            public int iCellVoltageUnbalanced;
            public bool fAvoidDegradationByHighTemp;
            public bool fAvoidDegradationByOverDischarge;
            public bool fAvoidDegradationByFullcharge;
            public int iCumulativeHours;
            public int iCycleCount;
            public int iOverChargeCurrentProtect;
            public int iOverVoltageProtect;
            /// <summary>
            /// Marshalled as a fixed inline buffer of 64 characters, which must match the native
            /// record's size.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string barcode;
        }
    }
}
