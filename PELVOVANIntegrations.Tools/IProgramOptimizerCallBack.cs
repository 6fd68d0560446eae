/*
 * One-way callbacks of IProgramOptimizer. Besides progress, tool start and end, and the string
 * results, it has two image callbacks per volume.
 */
using System.ServiceModel;

namespace PELVOVANIntegrations.Tools
{
    public interface IProgramOptimizerCallBack
    {
        [OperationContract(IsOneWay = true)]
        void OnProgress(ToolOperations operation, int percent, int overallPercent, string message, bool isIndeterminate);

        [OperationContract(IsOneWay = true)]
        void OnOptimizeComplete(string result);

        [OperationContract(IsOneWay = true)]
        void OnAnalyzeComplete(string result);

        [OperationContract(IsOneWay = true)]
        void OnToolStart(ToolTypes tool, ToolOperations operation);

        [OperationContract(IsOneWay = true)]
        void OnToolEnd(ToolTypes tool, ToolOperations operation);

        /// <summary>
        /// The volume is a byte, so it ranges from 0 to 255; the bitmap bytes arrive with each
        /// change, and OnImageComplete later sends a string.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OnImageChanged(byte volume, byte[] bitmap);

        [OperationContract(IsOneWay = true)]
        void OnImageComplete(byte volume, string data);
    }
}
