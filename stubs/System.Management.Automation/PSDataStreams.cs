// Stand-in for System.Management.Automation.PSDataStreams: the error stream of an invocation.
namespace System.Management.Automation
{
    public sealed class PSDataStreams
    {
        public PSDataStreams()
        {
            Error = new PSDataCollection<ErrorRecord>();
        }

        public PSDataCollection<ErrorRecord> Error { get; set; }
    }
}
