/*
 * Runs as a separate process that hosts two WCF services through ProcessBridgeWcfHost. One service
 * echoes text, and the other calls back to its caller before returning. Both answers carry this
 * process's id, so a caller can tell which process replied.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using WelbeLio.App;
using WelbeLio.WcfHelper;

namespace WelbeLio.WcfHelper.Tests
{
    [ServiceContract(CallbackContract = typeof(IPingCallback))]
    public interface IPingContract
    {
        [OperationContract]
        int Ping(VCHostProcess target);
    }

    public interface IPingCallback
    {
        [OperationContract]
        void Pong(string text);
    }

    [ServiceContract]
    public interface IEchoContract
    {
        [OperationContract]
        string Echo(string text);
    }

    /// <summary>
    /// Reentrant concurrency lets Ping make a two-way call to the client's callback while its own
    /// call is still running. Under single concurrency that call would deadlock.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Reentrant)]
    public class PingService : IPingContract
    {
        public int Ping(VCHostProcess target)
        {
            // Pong reports "local" when the target equals the host process set in Main, and
            // "other" otherwise.
            OperationContext.Current.GetCallbackChannel<IPingCallback>().Pong(target == AppCore.HostProcess ? "local" : "other");
            return Process.GetCurrentProcess().Id;
        }
    }

    public class EchoService : IEchoContract
    {
        public string Echo(string text)
        {
            return text + " " + Process.GetCurrentProcess().Id;
        }
    }

    public class PingHost : ProcessBridgeWcfHost<PingService, IPingContract>
    {
    }

    public class EchoHost : ProcessBridgeWcfHost<EchoService, IEchoContract>
    {
    }

    /// <summary>
    /// The second process of the test: opens both hosts as the tray, says "ready", and ends when
    /// its input closes.
    /// </summary>
    public static class BridgeChild
    {
        public static void Main(string[] args)
        {
            // The host process is set before either host opens, so Ping compares against the tray.
            AppCore.HostProcess = VCHostProcess.VCSystemTray;
            PingHost ping = new PingHost();
            ping.Open();
            AppCore.WcfHosts.RegisterHost("Ping", ping);
            EchoHost echo = new EchoHost();
            echo.Open();
            AppCore.WcfHosts.RegisterHost("Echo", echo);
            Console.WriteLine("ready");
            // Reading input to its end blocks until the input is closed, which keeps both hosts
            // open.
            Console.In.ReadToEnd();
        }
    }
}
