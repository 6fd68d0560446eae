/*
 * Calls the schedule service makes to its client; they are one-way, so the service does not wait
 * for them.
 */
using System.ServiceModel;
using Solution.ServiceCore.Wcf;

namespace Solution.ServiceCore.ServiceInterface
{
    public interface IScheduleInfoCallback
    {
        [OperationContract(IsOneWay = true)]
        void UpdateScheduleData(ScheduleDataPacket data);

        [OperationContract(IsOneWay = true)]
        void ClearScheduleData();
    }
}
