/*
 * Service contract for analysing and optimising one kind of network connection, chosen by
 * NetworkConnectionTypes, with string options. All three operations are one-way, and results
 * return through INetworkOptimizerCallBack.
 */
using System.Collections.Specialized;
using System.ServiceModel;

namespace PELVOVANIntegrations.Tools
{
    [ServiceContract(CallbackContract = typeof(INetworkOptimizerCallBack))]
    public interface INetworkOptimizer
    {
        INetworkOptimizerCallBack LocalCallback { get; set; }

        [OperationContract(IsOneWay = true)]
        void StartAnalyze(NetworkConnectionTypes type, StringDictionary options);

        [OperationContract(IsOneWay = true)]
        void StartOptimize(NetworkConnectionTypes type, StringDictionary options);

        [OperationContract(IsOneWay = true)]
        void Cancel();
    }
}
