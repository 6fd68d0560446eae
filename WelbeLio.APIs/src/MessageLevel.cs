namespace WelbeLio.APIs
{
    /// <summary>
    /// Importance of a message, lowest first; INFO and IMPORTANT are the update service's names
    /// of Medium and High.
    /// </summary>
    public enum MessageLevel
    {
        Low = 0,
        Medium = 1,
        INFO = Medium,
        High = 2,
        IMPORTANT = High
    }
}
