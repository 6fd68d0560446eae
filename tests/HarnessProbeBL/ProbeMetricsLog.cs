// A metrics log for the host test: writes the Action of each entry it receives, a line each, to metrics.txt in the working folder.
using System.ComponentModel.Composition;
using System.IO;
using WelbeLio.APIs;

namespace HarnessProbeBL
{
    [Export(typeof(IMetricsLog))]
    public class ProbeMetricsLog : IMetricsLog
    {
        private static readonly object _sync = new object();

        public void LogItem(IMetricEntry metricEntry)
        {
            lock (_sync)
            {
                File.AppendAllText("metrics.txt", metricEntry.Action + " " + metricEntry.StartTicks + "\n");
            }
        }

        public void LogVCR(IMetricEntry metricEntry)
        {
        }

        public void UpdateMetricsFile()
        {
        }
    }
}
