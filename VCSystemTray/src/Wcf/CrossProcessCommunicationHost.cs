/*
 * Binds the generic ProcessWCFHost base to the CrossProcessCommunication service and its contract,
 * with no members of its own.
 */
using System.ServiceModel;
using WelbeLio;
using WelbeLio.CrossProcessCommunication;
using WelbeLio.WcfHelper;

namespace VCSystemTray.Wcf
{
    class CrossProcessCommunicationHost : ProcessWCFHost<CrossProcessCommunication, ICrossProcessCommunicationContract>
    {
    }
}
