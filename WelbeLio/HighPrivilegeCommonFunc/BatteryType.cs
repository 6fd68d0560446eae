namespace WelbeLio.HighPrivilegeCommonFunc
{
    /// <summary>
    /// Which battery a health value belongs to.
    /// </summary>
    public enum BatteryType
    {
        Internal,
        External,
        INTERNAL = Internal,
        EXTERNAL = External
    }
}
