/*
 * WCF contract through which one instance forwards its command-line arguments to a running
 * instance.
 */
using System.ServiceModel;

namespace WelbeLio.CrossProcessCommunication
{
    [ServiceContract]
    public interface ICrossProcessCommunicationContract
    {
        [OperationContract]
        void SendCommand(string[] commandLineParameters);
    }
}
