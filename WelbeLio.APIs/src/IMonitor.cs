namespace WelbeLio.APIs
{
    /// <summary>
    /// Builds the performance report, collects the weekly performance metrics and switches the
    /// data collectors on or off.
    /// </summary>
    public interface IMonitor
    {
    }
}
