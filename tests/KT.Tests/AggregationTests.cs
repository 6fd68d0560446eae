/*
 * Runs the weekly aggregation of four KT plug-ins on raw data dated a day of last week. Each test
 * writes input files and calls KTData.Aggregate with the plug-in loaded from its assembly. It then
 * reads the tab-separated output named after that week's Sunday and checks that the input is gone.
 * The data folders are emptied in the constructor and in Dispose, and the KTData collection shares
 * the display fixture with the program tests and keeps them from running in parallel.
 */
using System.IO;
using GalveVik.Utilities;
using Xunit;

namespace KT.Tests
{
    [Collection("KTData")]
    public class AggregationTests : System.IDisposable
    {
        public AggregationTests()
        {
            KTData.Clear();
        }

        public void Dispose()
        {
            KTData.Clear();
        }

        [Fact]
        public void ForegroundApps_BinWindowSizesPerExeAndSid()
        {
            string raw = KTData.WriteRaw(Path.Combine(KTData.Vaio, "VTData"), "FApp" + KTData.Stamp(KTData.Day) + ".dat",
                "time\texe\tsize\tsid", "1\ta.exe\t0.1\tS1", "2\ta.exe\t0.3\tS1", "3\ta.exe\t0.3\tS1", "4\tb.exe\t0.8\tS1", "5\tb.exe\t1.5\tS1");

            KTData.Aggregate(KTData.Plugin(typeof(VAIOKTFgrApp.FgrApp).Assembly));

            string[] lines = KTData.Lines(Path.Combine(KTData.Vaio, "KTData", "FAppAggr" + KTData.Stamp(KTData.Sunday) + ".dat1"));
            Assert.Equal(3, lines.Length);
            // a.exe has three rows: average (0.1+0.3+0.3)/3, bins 1 2 0 0 with 0.1 in the first
            // and both 0.3 in the second, and 180, three times 60.
            Assert.Equal("a.exe\tS1\t3\t" + ((0.1 + 0.3 + 0.3) / 3).ToString() + "\t1\t2\t0\t0\t180", lines[1]);
            // b.exe is counted once: the 1.5 row is left out, 0.8 falls in the fourth bin, and 60
            // is one times 60.
            Assert.Equal("b.exe\tS1\t1\t0.8\t0\t0\t0\t1\t60", lines[2]);
            Assert.False(File.Exists(raw));
        }

        [Fact]
        public void ProcessRanking_ReadsTheWeeklyProcessUsageAndRanksBusyOnes()
        {
            string source = Path.Combine(KTData.Pelvovan, "KTData", "ProAggr" + KTData.Stamp(KTData.Sunday) + ".dat");
            Directory.CreateDirectory(Path.GetDirectoryName(source));
            VKDataWrapper.WriteDataFile(source, string.Join("\r\n",
                "sid\tprocessName\tprocessVer\tprocessType\tfirstStartTime\ttotalTimeRun\tnumRuns\tcpuKernelSec\tcpuUserSec\tioBytesRead\tioBytesWrite\tioBytesOther\tpagefaults\tprocessDesc\tprocessCompany",
                "S1\ta.exe\t1\ta\t2024/01/01 10:00:00\t10\t2\t3\t4\t100\t50\t0\t7\tD\tC",
                "S1\tb.exe\t1\ta\t2024/01/01 10:00:00\t100\t1\t0\t0\t1\t1\t0\t7\tD\tC",
                // A SID with no disk I/O at all and little CPU is not busy.
                "S2\tc.exe\t1\ta\t2024/01/01 10:00:00\t10\t3\t1\t1\t0\t0\t0\t7\tD\tC"));

            KTData.Aggregate(KTData.Plugin(typeof(IxtaRo.SystemProAnlye).Assembly));

            string[] lines = KTData.Lines(Path.Combine(KTData.Pelvovan, "KTData", "FrqPro" + KTData.Stamp(KTData.Sunday) + ".dat1"));
            // Only a.exe is ranked, with its numRuns 2 as value, its totalTimeRun 10 as duration
            // and a trailing tab; b.exe, with one run and no CPU time, and c.exe are both left
            // out.
            Assert.Equal(new[] { "sid\tprocessId\tvalue\tduration", "S1\ta.exe\t2\t10\t" }, lines);
            Assert.False(File.Exists(source));
        }

        [Fact]
        public void ProcessUsage_AggregatesRunsIntoADailyThenAWeeklyFile()
        {
            string start = KTData.Day.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture);
            string raw = KTData.WriteRaw(Path.Combine(KTData.Pelvovan, "VTData"), "P" + KTData.Stamp(KTData.Day) + ".dat",
                "h",
                "x\tS1\ta.exe\t1\ta\t" + start + " 10:00:00\t1\t2\t100\t50\t0\t5\tD\tC\t10",
                "x\t\ta.exe\t1\ta\t" + start + " 10:00:00\t2\t3\t200\t100\t0\t6\tD\tC\t20",
                "x\t\ta.exe\t1\ta\t" + start + " 12:00:00\t1\t1\t10\t10\t0\t1\tD\tC\t5");

            KTData.Aggregate(KTData.Plugin(typeof(JaldeRo.SystemPro).Assembly));

            string weekly = Path.Combine(KTData.Pelvovan, "KTData", "ProAggr" + KTData.Stamp(KTData.Sunday));
            string[] lines = KTData.Lines(weekly + ".dat1");
            // Rows with the same start time count as one run: the second 10:00 row's values are
            // taken, not added to the first's, and the 12:00 row is added. That gives 20+5=25
            // time, 2 runs, 2+1 and 3+1 CPU, 200+10 and 100+10 bytes and 6+1 page faults, all
            // under S1 although two rows have no SID.
            Assert.Equal("S1\ta.exe\t1\ta\t" + start + " 10:00:00\t25\t2\t3\t4\t210\t110\t0\t7\tD\tC", lines[1]);
            string vk = string.Empty;
            VKDataWrapper.ReadDataFile(weekly + ".dat", ref vk);
            // The .dat file is the VK-encoded form of the .dat1 text.
            Assert.Equal(File.ReadAllText(weekly + ".dat1"), vk);
            Assert.False(File.Exists(raw));
            Assert.Empty(Directory.GetFiles(Path.Combine(KTData.Pelvovan, "KTData", "ProData")));
        }

        [Fact]
        public void CpuTemperature_CountsAveragesAndBinsTheWeeksReadings()
        {
            KTData.WriteRaw(Path.Combine(KTData.Pelvovan, "VTData"), "Them" + KTData.Stamp(KTData.Day) + ".dat",
                "time\ttemp", "1\t40", "2\t44", "3\t48", "4\t130");

            KTData.Aggregate(KTData.Plugin(typeof(NorroVio.VAIOKTCpuTempApp).Assembly));

            string[] lines = KTData.Lines(Path.Combine(KTData.Pelvovan, "KTData", "ThemAggr" + KTData.Stamp(KTData.Sunday) + ".dat1"));
            // The 130 reading is left out: count 3 and average (40+44+48)/3 = 44.
            Assert.Equal("3\t44\t4\t0\t0\t0\t0\t0\t2\t1\t0\t0\t0\t0\t0\t0\t0\t0\t0", lines[1]);
        }
    }
}
