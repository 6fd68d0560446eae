namespace BatteryCheckBL
{
    /// <summary>
    /// External applies only to the one fixed external instance name; all others are Internal.
    /// </summary>
    public enum BatteryType
    {
        Internal,
        External
    }
}
