/*
 * WCF service contract for memory analysis and compaction. Its three operations are one-way, so
 * the caller gets no result or fault back; progress and outcomes come through
 * IMemoryOptimizerCallback.
 */
using System.Collections.Specialized;
using System.ServiceModel;

namespace PELVOVANIntegrations.Tools
{
    [ServiceContract(CallbackContract = typeof(IMemoryOptimizerCallback))]
    public interface IMemoryOptimizer
    {
        /// <summary>
        /// Has no OperationContract, so it is not a service operation.
        /// </summary>
        IMemoryOptimizerCallback LocalCallback { get; set; }

        [OperationContract(IsOneWay = true)]
        void StartAnalyze(StringDictionary options);

        [OperationContract(IsOneWay = true)]
        void StartCompaction(StringDictionary options);

        [OperationContract(IsOneWay = true)]
        void Cancel();
    }
}
