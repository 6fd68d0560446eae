using System;
using System.Windows.Threading;
using WelbeLio.App;
using WelbeLio.PubSub;

namespace WelbeLio.CrossProcessCommunication
{
    /// <summary>
    /// Hands the command line another instance forwarded to the plug-ins of this process, on the
    /// UI thread like the command line of the first start.
    /// </summary>
    public class CrossProcessCommunication : ICrossProcessCommunicationContract
    {
        public void SendCommand(string[] commandLineParameters)
        {
            Action<CommandLineParametersXME> publish = CrossModuleCommunication<CommandLineParametersXME>.Publish;
            var xme = new CommandLineParametersXME { CommandLineParameters = commandLineParameters };
            if (AppCore.UIDispatcher == null)
            {
                publish(xme);
            }
            else
            {
                AppCore.UIDispatcher.BeginInvoke(DispatcherPriority.Normal, publish, xme);
            }
        }
    }
}
