namespace WelbeLio.APIs.Notification
{
    /// <summary>
    /// Which toast window a notification is shown in; Everyone and None are other names of Default.
    /// </summary>
    public enum NotifyType
    {
        Default = 0,
        Everyone = Default,
        None = Default,
        OnlyBalloon = 1,
        Error = 2,
        Terra = 3
    }
}
