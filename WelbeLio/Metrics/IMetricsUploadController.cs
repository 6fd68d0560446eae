namespace WelbeLio.Metrics
{
    /// <summary>
    /// Held by the tray for the lifetime of the process.
    /// </summary>
    public interface IMetricsUploadController
    {
    }
}
