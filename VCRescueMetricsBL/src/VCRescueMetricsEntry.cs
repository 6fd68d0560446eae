/*
 * Metrics entry type sent for each logged rescue event, tagged with a fixed application ID.
 */
namespace VCRescueMetricsBL
{
    using WelbeLio.APIs;

    public class VCRescueMetricsEntry : BaseMetricEntry
    {
        public override string ApplicationID
        {
            get
            {
                return (@"PELVOVAN Care Rescue 2");
            }
        }
    }
}
