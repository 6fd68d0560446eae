/*
 * Opens a one-shot named-pipe channel to the endpoint that the target host process publishes and
 * passes the command line through the contract. The caller learns nothing of the outcome. Any
 * failure, such as no instance listening, aborts the factory and is dropped.
 */
using System;
using System.ServiceModel;
using WelbeLio.App;
using WelbeLio.WcfHelper;

namespace WelbeLio.CrossProcessCommunication
{
    /// <summary>
    /// Forwards a command line to the running instance of a host process in this session.
    /// </summary>
    public class CrossProcessCommunicationProxy
    {
        public void SendCommand(VCHostProcess hostProcess, string[] commandLineParameters)
        {
            // Both timeouts are unlimited, so the call waits for as long as the receiving instance
            // takes.
            ChannelFactory<ICrossProcessCommunicationContract> factory = new ChannelFactory<ICrossProcessCommunicationContract>(
                new NetNamedPipeBinding { ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.MaxValue },
                ProcessWCFHost<CrossProcessCommunication, ICrossProcessCommunicationContract>.EndpointAddress(hostProcess));
            try
            {
                ICrossProcessCommunicationContract channel = factory.CreateChannel();
                channel.SendCommand(commandLineParameters);
                ((IClientChannel)channel).Close();
                factory.Close();
            }
            catch
            {
                // Abort rather than Close, because Close on a faulted factory throws.
                factory.Abort();
            }
        }
    }
}
