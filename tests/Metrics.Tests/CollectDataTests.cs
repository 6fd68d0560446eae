/*
 * Feeds the collect-data module a TimeRemain.xml holding two power sessions, triggers its
 * -uploaddata command, and checks both the AwakeTime metrics it logs and that it deletes the file
 * afterwards. The local time zone is moved to Asia/Tokyo for the run and restored in finally, so
 * the end-of-session time is checked away from UTC.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using CollectPOTDataBL;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.App;
using WelbeLio.PubSub;
using Xunit;

namespace Metrics.Tests
{
    public class CollectDataTests
    {
        [Fact]
        public void UploadDataLogsEverySessionOfTimeRemainAndDeletesIt()
        {
            var log = new CapturedLog();
            Services.Install(log);
            AppCore.HostProcess = VCHostProcess.Service;
            string file = Path.Combine(VCPathManager.VCProgramDataPath, "TimeRemain.xml");
            File.WriteAllText(file,
                "<TimeNode version=\"1.0\"><TimeInfo>" +
                Session("2026/01/02 08:00:00", "2:00:00") +
                Session("2026/01/01 08:00:00", "1:30:00") +
                "</TimeInfo></TimeNode>");

            // Away from UTC, the last session still ends now on the same local clock it began on.
            string zone = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            // TimeZoneInfo caches the local zone, so clearing the cache makes the new TZ take
            // effect at once; the same is done after restoring it.
            TimeZoneInfo.ClearCachedData();
            try
            {
                new CollectDataModuleInit().Initialize();
                CrossModuleCommunication<CommandLineParametersXME>.Publish(
                    new CommandLineParametersXME { CommandLineParameters = new[] { "-uploaddata" } });
                // The upload runs asynchronously, so this polls up to 100 times at 50 ms, about 5
                // seconds, for the module to delete the file.
                for (int i = 0; i < 100 && File.Exists(file); i++)
                    Thread.Sleep(50);
                // The last AwakeTime entry must end no more than one minute, in ticks, before now.
                Assert.InRange(DateTime.Now.Ticks - log.Items.Last(e => e.Action == "AwakeTime").EndTicks.Value, 0, TimeSpan.TicksPerMinute);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }

            Assert.False(File.Exists(file));
            var awake = log.Items.Where(e => e.Action == "AwakeTime").ToList();
            // Values are seconds, ordered oldest first although the file lists the newer session
            // first: the older session's 1:30:00 gives 5400 and the newer one's 2:00:00 gives
            // 7200.
            Assert.Equal(new int?[] { 5400, 7200 }, awake.Select(e => e.Value).ToArray());
            Assert.True(awake[0].EndTicks <= awake[1].StartTicks);
            Assert.Equal("VAIO Care", awake[0].ApplicationID);
            Assert.Equal(12, log.Items.Count);
        }

        /// <summary>
        /// Builds one TimeLength element; only the start-up date and awake time vary, while the
        /// sleep, standby and power-off times are fixed.
        /// </summary>
        private static string Session(string startUp, string awake)
        {
            return "<TimeLength StartUpDate=\"" + startUp + "\"><PowerOnTime AwakeTime=\"" + awake +
                "\" SleepTime=\"0:10:00\" ConnectedStandBy=\"0:00:00\" TotalLength=\"2:10:00\" />" +
                "<PowerOffTime FastStartUpTime=\"0:00:20\" HibernateTime=\"0:00:00\" /></TimeLength>";
        }
    }
}
