using WelbeLio.App;
using WelbeLio.PubSub;

namespace WelbeLio.CrossProcessCommunication
{
    /// <summary>
    /// Hands the command line another instance forwarded to the plug-ins of this process.
    /// </summary>
    public class CrossProcessCommunication : ICrossProcessCommunicationContract
    {
        public void SendCommand(string[] commandLineParameters)
        {
            CrossModuleCommunication<CommandLineParametersXME>.Publish(new CommandLineParametersXME { CommandLineParameters = commandLineParameters });
        }
    }
}
