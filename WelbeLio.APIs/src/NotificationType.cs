namespace WelbeLio.APIs
{
    /// <summary>
    /// Kind of a notification; Ordinary and Info are other names of Normal and Information.
    /// </summary>
    public enum NotificationType
    {
        Normal = 0,
        Ordinary = Normal,
        Information = 1,
        Info = Information,
        Warning = 2,
        Alert = Warning,
        Error = 3,
        Shield = 4,
        Help = 5,
        Critical = 6,
        NonStop = 7
    }
}
