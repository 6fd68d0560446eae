/*
 * Holds a rolling buffer of the most recent 100 pen pressure readings and queries the pen battery
 * mode through StylusPenWrapper. An available reading is stored in PenBatteryStatus and clears
 * detectPenBatteryFlg.
 */
using System;
using System.Collections.Generic;

namespace VCSystemTray.StylusPen
{
    /// <summary>
    /// Keeps the latest pen pressure values and asks the pen sensor for its battery mode until it
    /// reports one.
    /// </summary>
    public class DetectBatteryStatus
    {
        private const int MAX_PRESS_VALUES = 100;

        public static bool detectPenBatteryFlg = true;

        private static readonly List<UInt64> _penPressValues = new List<UInt64>();

        public static NTRIG_PEN_BATTERY_STATUS PenBatteryStatus { get; private set; }

        public static void SavePenPressValue(UInt64 pressValue)
        {
            lock (_penPressValues)
            {
                // At capacity the oldest value is removed first, so the list never exceeds 100
                // entries; the 101st value evicts the first.
                if (_penPressValues.Count == MAX_PRESS_VALUES)
                    _penPressValues.RemoveAt(0);
                _penPressValues.Add(pressValue);
            }
        }

        public void DetectPenBattryMode()
        {
            StylusPenWrapper wrapper = new StylusPenWrapper();
            try
            {
                // DeInintAPI runs only after a successful InitAPI, while FreeLibraries in the
                // finally block runs on every path, exceptions included.
                if (wrapper.InitAPI())
                {
                    NTRIG_PEN_BATTERY_STATUS status = NTRIG_PEN_BATTERY_STATUS.NOT_AVAILABLE;
                    // NOT_AVAILABLE counts as no answer, so the flag stays set and the status is
                    // left unchanged.
                    if (wrapper.GetPenBattryMode(ref status) == NTRIG_STATUS.SUCCESS && status != NTRIG_PEN_BATTERY_STATUS.NOT_AVAILABLE)
                    {
                        PenBatteryStatus = status;
                        detectPenBatteryFlg = false;
                    }
                    wrapper.DeInintAPI();
                }
            }
            finally
            {
                wrapper.FreeLibraries();
            }
        }
    }
}
