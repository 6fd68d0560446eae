/*
 * One-way callbacks of INetworkOptimizer for progress, tool start and end, and completion. Unlike
 * the memory and program callbacks, optimize completion carries no value and analyze completion
 * only a bool.
 */
using System.ServiceModel;

namespace PELVOVANIntegrations.Tools
{
    public interface INetworkOptimizerCallBack
    {
        [OperationContract(IsOneWay = true)]
        void OnProgress(ToolOperations operation, int percent, int overallPercent, string message, bool isIndeterminate);

        [OperationContract(IsOneWay = true)]
        void OnToolStart(ToolTypes tool, ToolOperations operation);

        [OperationContract(IsOneWay = true)]
        void OnToolEnd(ToolTypes tool, ToolOperations operation);

        [OperationContract(IsOneWay = true)]
        void OnOptimizeComplete();

        [OperationContract(IsOneWay = true)]
        void OnAnalyzeComplete(bool result);
    }
}
