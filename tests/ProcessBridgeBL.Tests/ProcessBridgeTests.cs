/*
 * This test checks that a command crosses from one process to another. It starts this assembly as
 * a child that hosts the bridge as VCShell, then composes the bridge in the test process as
 * VCSystemTray. It publishes a CrossProcessCommandXME addressed to VCShell and expects the child
 * to print the fields of the CrossPluginCommandXME it receives. Parallel runs are off for the
 * assembly.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using WelbeLio.App;
using WelbeLio.PubSub.ProcessBridge;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProcessBridgeBL.Tests
{
    public class ProcessBridgeTests
    {
        private static Process StartTarget()
        {
            // Like the tray launcher in the notification tests, the assembly is run through mono
            // under Mono and directly otherwise.
            string exe = new Uri(typeof(TargetProcess).Assembly.CodeBase).LocalPath;
            bool mono = Type.GetType("Mono.Runtime") != null;
            ProcessStartInfo start = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\"" : string.Empty)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            return Process.Start(start);
        }

        private static string ReadLine(Process process, int timeoutMs)
        {
            Task<string> line = process.StandardOutput.ReadLineAsync();
            return line.Wait(timeoutMs) ? line.Result : null;
        }

        [Fact]
        public void CommandPublishedInTrayArrivesAsPluginCommandInShellProcess()
        {
            using (Process shell = StartTarget())
            {
                BridgeHarness tray = new BridgeHarness(VCHostProcess.VCSystemTray);
                try
                {
                    // The tray is composed only after the child reports "ready", so the shell's
                    // bridge is listening before anything is published.
                    Assert.Equal("ready", ReadLine(shell, 60000));
                    tray.Run();

                    // As the tray's internet-state broadcast publishes it.
                    CrossModuleCommunication<CrossProcessCommandXME>.Publish(new CrossProcessCommandXME
                    {
                        Data = null,
                        Command = "InternetConnectionState",
                        Parameter = "connected",
                        EventTarget = "Network",
                        TargetProcess = VCHostProcess.VCShell
                    });

                    // The line follows the child's "Command|Parameter|EventTarget" format; Data
                    // and TargetProcess are not printed.
                    Assert.Equal("InternetConnectionState|connected|Network", ReadLine(shell, 60000));
                }
                finally
                {
                    tray.Shutdown();
                    // Closing the child's input ends its ReadToEnd, after which it shuts its
                    // harness down. The child is killed if it has not exited within ten seconds.
                    shell.StandardInput.Close();
                    if (!shell.WaitForExit(10000))
                    {
                        shell.Kill();
                    }
                }
            }
        }
    }
}
