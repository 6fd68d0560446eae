/*
 * Upload controller with no members and no state.
 */
namespace WelbeLio.Metrics
{
    public class MetricsUploadController : IMetricsUploadController
    {
    }
}
