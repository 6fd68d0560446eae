namespace WelbeLio.Logger
{
    /// <summary>
    /// Log category. Information and Warning are other names of Info and Warn.
    /// </summary>
    public enum Category
    {
        Debug = 0,
        Info = 1,
        Information = Info,
        Warn = 2,
        Warning = Warn,
        Exception = 3,
        Error = 4,
        Emergency = 5,
        User = 6,
        WCF = 7
    }
}
