/*
 * Declares the one WCF operation a client calls to ask for a self-update download and install.
 */
using System.ServiceModel;

namespace MiteVelUpdateBL.Wcf
{
    /// <summary>
    /// WCF contract interface
    /// </summary>
    [ServiceContract]
    public interface IMiteVelUpdateServiceContract
    {
        [OperationContract]
        int DownloadAndInstallSelfUpdate();
    }
}
