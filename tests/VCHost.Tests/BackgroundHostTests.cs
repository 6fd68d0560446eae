/*
 * Runs real host processes. One test copies the suite's bin folder into a temp work folder and
 * rewrites Features.xml so only the named plug-ins load. It then starts VCService with -uploaddata
 * and watches the files change. The other test runs BackgroundHost on a thread in this process and
 * stops it with a second /HaltAll call under the same name. SuiteBin comes from assembly metadata,
 * and processes start either directly or through the mono launcher when the tests run on Mono.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

namespace VCHost.Tests
{
    /// <summary>
    /// Starts a background host from the suite's bin folder the way its README command does.
    /// </summary>
    public class BackgroundHostTests
    {
        /// <summary>
        /// Single throws unless the test assembly carries exactly one metadata entry keyed
        /// SuiteBin.
        /// </summary>
        private static readonly string SuiteBin = typeof(BackgroundHostTests).Assembly
            .GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "SuiteBin").Value;

        /// <summary>
        /// A copy of the suite's bin folder whose Features.xml lists only the given plug-ins.
        /// </summary>
        private static string HostFolderWith(string folder, params string[] plugins)
        {
            foreach (string file in Directory.GetFiles(SuiteBin, "*", SearchOption.AllDirectories))
            {
                // Expects SuiteBin to end with a directory separator, so the remainder is relative
                // and Path.Combine puts it under the new folder.
                string target = Path.Combine(folder, file.Substring(SuiteBin.Length));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
            // Each name p becomes an enabled entry whose BL assembly is Plugins/pBL.dll;
            // HarnessProbe, for example, maps to Plugins/HarnessProbeBL.dll, the file copied in
            // below.
            File.WriteAllText(Path.Combine(folder, "LangRegion", "US", "en-US", "Features.xml"),
                "<Features>" + string.Concat(plugins.Select(p => "<Plugin Name=\"" + p + "\" Enabled=\"true\" BL=\"Plugins/" + p + "BL.dll\" />")) + "</Features>");
            return folder;
        }

        private static Process StartHost(string hostFolder, string host, string workingFolder, params string[] args)
        {
            // The Mono.Runtime type exists only under Mono, where the .exe is run by the mono
            // launcher with its quoted path as the first argument.
            bool mono = Type.GetType("Mono.Runtime") != null;
            string exe = Path.Combine(hostFolder, host + ".exe");
            // The arguments are joined with single spaces and not quoted, so each must be free of
            // spaces.
            var info = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + string.Join(" ", args))
            {
                UseShellExecute = false,
                WorkingDirectory = workingFolder
            };
            return Process.Start(info);
        }

        [Fact]
        public void ServiceHostHandsItsCommandLineToTheCollectDataModule()
        {
            // The module keeps its power sessions in TimeRemain.xml under the program-data folder;
            // that folder comes from Shell32 (Windows), so here the path is relative to the host's
            // working folder.
            string work = Path.Combine(Path.GetTempPath(), "vchost-" + Path.GetRandomFileName());
            Directory.CreateDirectory(work);
            string sessions = Path.Combine(work, "TimeRemain.xml");
            File.WriteAllText(sessions, "<CollectData><TimeInfo>" + Session("2026/12/02 08:00:00") + Session("2026/12/01 08:00:00") + "</TimeInfo></CollectData>");

            // The probe plug-in's metrics log writes each entry the host logs to metrics.txt.
            string hostFolder = HostFolderWith(Path.Combine(work, "bin"), "CollectPOTData", "HarnessProbe");
            // The probe assembly comes from the test's output folder and overwrites any copy taken
            // from SuiteBin.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HarnessProbeBL.dll"), Path.Combine(hostFolder, "Plugins", "HarnessProbeBL.dll"), true);

            using (Process host = StartHost(hostFolder, "VCService", work, "-uploaddata"))
            {
                try
                {
                    DateTime until = DateTime.Now.AddSeconds(30);
                    // Polls every 200 ms and stops when the sessions file is gone, 30 seconds have
                    // passed or the host has exited, whichever comes first.
                    while (File.Exists(sessions) && DateTime.Now < until && !host.HasExited)
                    {
                        Thread.Sleep(200);
                    }

                    Assert.False(host.HasExited, "a service host keeps running until halted");
                    Assert.False(File.Exists(sessions), "-uploaddata logs the sessions and deletes the file in the service host");
                    // Waits one more second after the file disappears so the entries logged after
                    // the delete can reach metrics.txt.
                    Thread.Sleep(1000);
                    string[] entries = File.ReadAllLines(Path.Combine(work, "metrics.txt"));
                    // Twelve lines, all different: every entry from the two sessions is logged and
                    // none is written twice.
                    Assert.Equal(12, entries.Length);
                    Assert.Equal(12, entries.Distinct().Count());
                }
                finally
                {
                    // The host is killed only if it is still running, so a failed assert does not
                    // leave a process behind.
                    if (!host.HasExited)
                    {
                        host.Kill();
                    }
                }
            }
        }

        private static string Session(string startUp)
        {
            return "<TimeLength StartUpDate=\"" + startUp + "\"><PowerOnTime AwakeTime=\"01:00:00\" SleepTime=\"00:10:00\" ConnectedStandBy=\"00:00:00\" TotalLength=\"01:10:00\" />"
                + "<PowerOffTime FastStartUpTime=\"00:01:00\" HibernateTime=\"00:00:00\" /></TimeLength>";
        }

        [Fact]
        public void HaltAllStopsARunningHost()
        {
            int code = -1;
            // BackgroundHost.Run blocks while its host runs, so it gets its own thread and its
            // exit code is captured for the end.
            var running = new Thread(() => code = BackgroundHost.Run(WelbeLio.App.VCHostProcess.VCAgent, "VCAgentHaltTest", new string[0]));
            running.Start();

            // Join returning false after two seconds shows the host is still running.
            Assert.False(running.Join(2000), "a host keeps running until halted");
            // A second Run under the same name with /HaltAll must return 0 at once and make the
            // first host stop, which then has ten seconds to exit with 0.
            Assert.Equal(0, BackgroundHost.Run(WelbeLio.App.VCHostProcess.VCAgent, "VCAgentHaltTest", new[] { "/HaltAll" }));
            Assert.True(running.Join(10000));
            Assert.Equal(0, code);
        }
    }
}
