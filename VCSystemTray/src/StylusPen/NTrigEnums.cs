/*
 * Declares the result, calibration, pen battery and pen button mode enumerations used with the
 * N-trig sensor wrapper.
 */
namespace VCSystemTray.StylusPen
{
    /// <summary>
    /// Result codes of NTrigSensorAPI.dll.
    /// </summary>
    public enum NTRIG_STATUS
    {
        SUCCESS = 0,
        GENERIC_ERROR = 1
    }

    public enum NTRIG_CALIBRATION_STATUS
    {
        CALIBRATION_STATUS_UNDEFINED = 0
    }

    public enum NTRIG_PEN_BATTERY_STATUS
    {
        NOT_AVAILABLE = 0
    }

    public enum NTRIG_PEN_BUTTON_MODE
    {
    }
}
