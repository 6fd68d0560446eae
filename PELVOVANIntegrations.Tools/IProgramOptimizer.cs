/*
 * Service contract for analysing and optimising a drive given by its letter. The start calls are
 * request-reply and return a bool, so the caller waits for the service's answer; Cancel is
 * one-way.
 */
using System.Collections.Specialized;
using System.ServiceModel;

namespace PELVOVANIntegrations.Tools
{
    [ServiceContract(CallbackContract = typeof(IProgramOptimizerCallBack))]
    public interface IProgramOptimizer
    {
        IProgramOptimizerCallBack LocalCallback { get; set; }

        [OperationContract]
        bool StartAnalyze(char drive, StringDictionary options);

        [OperationContract]
        bool StartOptimize(char drive, StringDictionary options);

        [OperationContract(IsOneWay = true)]
        void Cancel();

        /// <summary>
        /// IsAnalyzing, IsOptimizing and GetCurrentDrive let a caller poll the running state.
        /// </summary>
        [OperationContract]
        bool IsAnalyzing();

        [OperationContract]
        bool IsOptimizing();

        [OperationContract]
        string GetCurrentDrive();
    }
}
