/*
 * Each call creates a new PerformanceMonitor and forwards the timestamp to it; PerformanceHost
 * binds this implementation to the contract for agent-side hosting.
 */
using System;
using WelbeLio.WcfHelper;

namespace PerformanceMonitorBL.WCF
{
    public class Performance : IPerfMonitorServiceContract
    {
        public void CollectSinglePerfLogs(DateTime currentDateTime)
        {
            PerformanceMonitor perfMonitor = new PerformanceMonitor();
            perfMonitor.CollectSinglePerfLogs(currentDateTime);
        }
    }

    public class PerformanceHost : AgentWcfHost<Performance, IPerfMonitorServiceContract>
    {
    }
}
