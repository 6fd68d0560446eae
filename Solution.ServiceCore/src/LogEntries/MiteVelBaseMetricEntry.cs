/*
 * Base of metric entries that each decide their own validity. CreateTerraMetricEntry starts a
 * Terra-area, event-aggregated entry named after the runtime type.
 */
using WelbeLio.APIs;

namespace Solution.ServiceCore.LogEntries
{
    public abstract class MiteVelBaseMetricEntry
    {
        public abstract bool IsValid();

        protected static BaseMetricEntry CreateTerraMetricEntry(MiteVelBaseMetricEntry logEntry)
        {
            return new BaseMetricEntry
            {
                Area = "Terra",
                Action = logEntry.GetType().Name,
                AggregationType = AggregationType.EventTypeAggregation
            };
        }
    }
}
