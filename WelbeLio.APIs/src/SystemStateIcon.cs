namespace WelbeLio.APIs
{
    /// <summary>
    /// State shown by the tray icon; Blank and Healthy are other names of Normal.
    /// </summary>
    public enum SystemStateIcon
    {
        Normal = 0,
        Blank = Normal,
        Healthy = Normal,
        Battery = 1,
        Status = 2,
        System = 3,
        Tips = 4,
        Warning = 5,
        Updating = 6,
        ServiceRunning = 7
    }
}
