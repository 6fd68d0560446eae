namespace WelbeLio.APIs
{
    /// <summary>
    /// Uploads the metrics file when the weekly upload is due.
    /// </summary>
    public interface IMetricsSaveUpload
    {
    }
}
