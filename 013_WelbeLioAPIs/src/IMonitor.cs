using System;

namespace WelbeLio.APIs
{
    /// <summary>
    /// Builds the performance report, collects the weekly performance metrics and switches the
    /// data collectors on or off.
    /// </summary>
    public interface IMonitor
    {
        object ConstructReport(bool constructForMetrics = false);

        void CollectSinglePerfLogs(DateTime currentDateTime);

        bool ToggleCollector(bool onOrOff);
    }
}
