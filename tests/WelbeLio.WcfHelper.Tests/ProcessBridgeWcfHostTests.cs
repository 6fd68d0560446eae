/*
 * Starts the BridgeChild executable as a separate process and waits for it to print "ready". It
 * then calls two services that process hosts over net.tcp: a duplex ping whose Pong callback comes
 * back to this class, and a plain echo. The assertions check that both answers come from the
 * child's process id and not this one. In the finally block the child's standard input is closed,
 * and the child is killed if it has not exited within ten seconds.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using WelbeLio.App;
using Xunit;

namespace WelbeLio.WcfHelper.Tests
{
    /// <summary>
    /// With no synchronization context, Pong runs on a WCF thread instead of queuing behind the
    /// test thread, which stays blocked inside Ping until the call returns.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    public class ProcessBridgeWcfHostTests : IPingCallback
    {
        /// <summary>
        /// Set by the Pong callback and checked after Ping returns.
        /// </summary>
        private string _pong;

        void IPingCallback.Pong(string text)
        {
            _pong = text;
        }

        [Fact]
        public void TrayHostsAnswerProxiesOfAnotherProcessOverNetTcp()
        {
            // CodeBase is a file URI; LocalPath turns it into a file-system path.
            string exe = new Uri(typeof(BridgeChild).Assembly.CodeBase).LocalPath;
            // Under Mono the assembly runs through the mono launcher, with its path quoted so
            // spaces survive.
            bool mono = Type.GetType("Mono.Runtime") != null;
            ProcessStartInfo start = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\"" : string.Empty)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (Process child = Process.Start(start))
            {
                try
                {
                    // Blocks until the child writes its first line, so its endpoints are open
                    // before any call is made.
                    Assert.Equal("ready", child.StandardOutput.ReadLine());

                    // Bindings as the callers' proxies build them (053, 041); Mono's duplex
                    // channel cannot wait TimeSpan.MaxValue, so the duplex call waits a minute.
                    DuplexChannelFactory<IPingContract> pingFactory = new DuplexChannelFactory<IPingContract>(new InstanceContext(this),
                        new NetTcpBinding { ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.FromMinutes(1) },
                        ProcessBridgeWcfHost<PingService, IPingContract>.EndpointAddress(VCHostProcess.SystemTrayApp));
                    ChannelFactory<IEchoContract> echoFactory = new ChannelFactory<IEchoContract>(
                        new NetTcpBinding { ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.FromMilliseconds(int.MaxValue) },
                        ProcessBridgeWcfHost<EchoService, IEchoContract>.EndpointAddress(VCHostProcess.SystemTray));

                    int pid = pingFactory.CreateChannel().Ping(VCHostProcess.TASK_TRAY);
                    string echo = echoFactory.CreateChannel().Echo("echo");
                    pingFactory.Close();
                    echoFactory.Close();

                    // The pid comes from the serving process, so it must be the child's and differ
                    // from this one.
                    Assert.Equal(child.Id, pid);
                    Assert.NotEqual(Process.GetCurrentProcess().Id, pid);
                    Assert.Equal("local", _pong);
                    // The echo reply is the sent text followed by the child's process id.
                    Assert.Equal("echo " + child.Id, echo);
                }
                finally
                {
                    child.StandardInput.Close();
                    if (!child.WaitForExit(10000))
                    {
                        child.Kill();
                    }
                }
            }
        }
    }
}
