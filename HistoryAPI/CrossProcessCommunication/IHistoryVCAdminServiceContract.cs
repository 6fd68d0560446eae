/*
 * A service contract with one operation that returns the rescue list as a string.
 */
using System.ServiceModel;

namespace HistoryAPI.CrossProcessCommunication
{
    [ServiceContract]
    public interface IHistoryVCAdminServiceContract
    {
        [OperationContract]
        string GetRescueList();
    }
}
