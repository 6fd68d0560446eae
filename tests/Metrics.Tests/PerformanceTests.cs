/*
 * Drives the performance monitor against generated boot and shutdown events, then checks the
 * metric entries and the stored collection date. Events reach the monitor through a shell script
 * named wevtutil placed first on PATH, which prints a prepared XML file chosen by the event ID in
 * its arguments. PATH, the registry values and the temporary folder are put back in finally
 * blocks. Feature checks always answer false, and entries are captured in a CapturedLog.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using MiteVel.Utilities.VCUtilities;
using PerformanceMonitorBL;
using WelbeLio.APIs;
using WelbeLio.App;
using Xunit;

namespace Metrics.Tests
{
    public class PerformanceTests
    {
        private class Features : IConfigurationMgr
        {
            public bool IsFeatureAvailable(string configName) { return false; }
        }

        [Fact]
        public void WeeklyPerformanceMetricsAverageTheBootAndShutdownEvents()
        {
            var log = new CapturedLog();
            Services.Install(log, new Features());
            AppCore.HostProcess = VCHostProcess.VCAgent;
            DateTime now = DateTime.Now;
            // A last collection ten days back places every generated event, two to four days old,
            // after it.
            VCCommonFunc.SetRegistryValue("PerfDataLastCollected", now.AddDays(-10).ToString("yyyy/MM/dd"));
            // Expected: the 900000 ms boot is counted once under StartupTimeCutoff and left out of
            // the average. Startup then averages (20000 + 30000) / 2 = 25000 ms, asserted as 25,
            // and the single 8000 ms shutdown gives 8.
            string bin = FakeEventLog(
                Event(now.AddDays(-2), 20000, 5) + Event(now.AddDays(-3), 30000, 5) + Event(now.AddDays(-4), 900000, 5),
                Event(now.AddDays(-2), 8000, 3));
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                new PerformanceMonitor().CollectSinglePerfLogs(now);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                VCCommonFunc.DeleteRegistryValue("PerfDataLastCollected");
                VCCommonFunc.DeleteRegistryValue("FirstBoot");
                Directory.Delete(bin, true);
            }

            IMetricEntry startup = log.Items.Single(e => e.Action == "StartupTime");
            Assert.Equal(25, startup.Value);
            Assert.Equal(AggregationType.Average, startup.AggregationType);
            Assert.Equal(8, log.Items.Single(e => e.Action == "ShutdownTime").Value);
            Assert.Equal(1, log.Items.Single(e => e.Result == "StartupTimeCutoff").Value);
        }

        // With no stored date a run saves its own; the part is shared, so a later run saves the later date.
        [Fact]
        public void RunWithoutAStoredDateSavesItsOwnDate()
        {
            Services.Install(new CapturedLog(), new Features());
            AppCore.HostProcess = VCHostProcess.VCAgent;
            DateTime now = DateTime.Now;
            var monitor = new PerformanceMonitor();
            string lastCollected;
            try
            {
                // Clearing the value before each run makes both runs start with no stored date.
                VCCommonFunc.DeleteRegistryValue("PerfDataLastCollected");
                monitor.CollectSinglePerfLogs(now);
                VCCommonFunc.DeleteRegistryValue("PerfDataLastCollected");
                monitor.CollectSinglePerfLogs(now.AddDays(8));
                lastCollected = VCCommonFunc.GetRegistryValue("PerfDataLastCollected");
            }
            finally
            {
                VCCommonFunc.DeleteRegistryValue("PerfDataLastCollected");
            }

            // The saved date is compared in the invariant culture's yyyy/MM/dd form.
            Assert.Equal(now.AddDays(8).ToString("yyyy/MM/dd", CultureInfo.InvariantCulture), lastCollected);
        }

        private static string Event(DateTime when, int milliseconds, int index)
        {
            // Emits index Data elements, with the one at position 1 holding the time plus a Z
            // suffix and the rest holding 0. The duration therefore becomes the Data element at
            // position index: startups use 5 and shutdowns use 3.
            string data = string.Concat(Enumerable.Range(0, index).Select(i =>
                i == 1 ? "<Data>" + when.ToString("yyyy-MM-ddTHH:mm:ss") + "Z</Data>" : "<Data>0</Data>"));
            return "<Event><System/><EventData>" + data + "<Data>" + milliseconds + "</Data></EventData></Event>";
        }

        private static string FakeEventLog(string startups, string shutdowns)
        {
            string bin = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(bin);
            File.WriteAllText(Path.Combine(bin, "startups.xml"), startups);
            File.WriteAllText(Path.Combine(bin, "shutdowns.xml"), shutdowns);
            string script = Path.Combine(bin, "wevtutil");
            // The script matches its whole argument string: EventID=100 prints the startups,
            // EventID=200 prints the shutdowns, and anything else prints nothing.
            File.WriteAllText(script, "#!/bin/sh\ncase \"$*\" in\n*EventID=100*) cat " + bin + "/startups.xml;;\n*EventID=200*) cat " + bin + "/shutdowns.xml;;\nesac\n");
            // The script must be executable to run when found on PATH; waiting ensures the mode is
            // set before the test goes on.
            Process.Start("chmod", "+x " + script).WaitForExit();
            return bin;
        }
    }
}
