namespace WelbeLio.APIs
{
    /// <summary>
    /// How many seconds a toast stays up; Fixed (also Infinite, UntilUserActs) stays until the
    /// user closes it.
    /// </summary>
    public enum ToastDuration
    {
        Fixed = 0,
        Infinite = Fixed,
        UntilUserActs = Fixed,
        Medium = 7,
        Standard = Medium,
        Default = Medium,
        Long = 10
    }
}
