using System.ServiceModel;

namespace MiteVelUpdateBL.VCWcf
{
    /// <summary>
    /// This is the contract interface for the callback
    /// </summary>
    [ServiceContract]
    public interface IUpdateEventContract
    {
        /// <summary>
        /// Notification for update complete
        /// </summary>
        [OperationContract]
        void NotifyUpdateCompleteEvent();
    }
}
