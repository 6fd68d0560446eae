namespace WelbeLio.Logger
{
    /// <summary>
    /// Log priority, from None up to Critical. Minimum is another name of Lowest, Normal of Medium.
    /// </summary>
    public enum Priority
    {
        None = 0,
        Lowest = 1,
        Minimum = Lowest,
        Low = 2,
        Medium = 3,
        Normal = Medium,
        High = 4,
        Critical = 5
    }
}
