using System;
using WelbeLio.App;
using WelbeLio.PubSub;

namespace ProcessBridgeBL.Tests
{
    /// <summary>
    /// The shell side of the test: hosts ProcessBridgeBL as VCShell and writes every
    /// CrossPluginCommandXME it receives; ends when its input closes.
    /// </summary>
    public static class TargetProcess
    {
        public static void Main(string[] args)
        {
            CrossModuleCommunication<CrossPluginCommandXME>.Subscribe(xme =>
                Console.WriteLine("{0}|{1}|{2}", xme.Command, xme.Parameter, xme.EventTarget));
            BridgeHarness harness = new BridgeHarness(VCHostProcess.VCShell);
            harness.Run();
            Console.WriteLine("ready");
            Console.In.ReadToEnd();
            harness.Shutdown();
        }
    }
}
