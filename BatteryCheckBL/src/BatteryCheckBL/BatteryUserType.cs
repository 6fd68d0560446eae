namespace BatteryCheckBL
{
    /// <summary>
    /// Whether the user mostly runs on AC power or on battery.
    /// </summary>
    public enum BatteryUserType
    {
        MobileModeUser,
        ACModeUser
    }
}
