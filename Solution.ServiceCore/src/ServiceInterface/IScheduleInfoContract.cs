/*
 * A session-based contract where the client starts or stops synchronization and receives schedule
 * data through the one-way IScheduleInfoCallback.
 */
using System.ServiceModel;

namespace Solution.ServiceCore.ServiceInterface
{
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IScheduleInfoCallback))]
    public interface IScheduleInfoContract
    {
        [OperationContract(IsOneWay = true)]
        void StartSynchronization();

        [OperationContract(IsOneWay = true)]
        void StopSynchronization();
    }
}
