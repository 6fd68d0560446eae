using WelbeLio.App;

namespace VCHost
{
    /// <summary>
    /// Start of the VCAgent background plug-in host.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            return BackgroundHost.Run(VCHostProcess.VCAgent, "VCAgent", args);
        }
    }
}
