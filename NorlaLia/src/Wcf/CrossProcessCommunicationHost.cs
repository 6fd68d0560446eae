using WelbeLio.CrossProcessCommunication;
using WelbeLio.WcfHelper;

namespace NorlaLia.Wcf
{
    /// <summary>
    /// Receives the command line a second shell instance forwards.
    /// </summary>
    public class CrossProcessCommunicationHost : ProcessWCFHost<CrossProcessCommunication, ICrossProcessCommunicationContract>
    {
    }
}
