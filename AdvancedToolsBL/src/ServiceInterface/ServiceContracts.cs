/*
 * WCF contracts shared by the hosts and proxies here. They cover launching a program, an Iolo scan
 * with a one-way callback contract for progress, status and finish, Dalvetia finish and start
 * notices, and a tools-agent contract that reboots to PE, aborts a hardware test and detects SSDs.
 */
using System.ServiceModel;
using AdvancedToolsAPI;

namespace AdvancedToolsBL.ServiceInterface
{
    [ServiceContract]
    public interface IAdvancedToolsServiceContract
    {
        [OperationContract]
        bool LaunchProgramByVCAdmin(string command, string cmdLine, string startupPath, bool waitForWindow);
    }

    /// <summary>
    /// It has no ServiceContract attribute of its own; it acts as the duplex callback side through
    /// the CallbackContract on IIoloToolSeviceContract.
    /// </summary>
    public interface IIoloToolCallBack
    {
        [OperationContract(IsOneWay = true)]
        void OnProgressCallBack(int progress);
        [OperationContract(IsOneWay = true)]
        void OnStatusCallBack(string status);
        [OperationContract(IsOneWay = true)]
        void OnScanFinishCallBack(string result);
    }

    [ServiceContract(CallbackContract = typeof(IIoloToolCallBack))]
    public interface IIoloToolSeviceContract
    {
        [OperationContract]
        void StartScan(int item);
        [OperationContract]
        void StopScan();
    }

    [ServiceContract]
    public interface IDalvetiaFinishServiceContract
    {
        [OperationContract]
        void OnDalvetiaFinish(FinishStatus status, string reportFileNum);
    }

    [ServiceContract]
    public interface IDalvetiaServiceContract
    {
        /// <summary>
        /// One-way, so the caller returns without waiting for the diagnostic to run.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void StartDalvetiaHDDDiag(bool isShortTest);
    }

    [ServiceContract]
    public interface IToolsAgentServiceContract
    {
        [OperationContract]
        void RebootToPE();
        [OperationContract]
        bool AbortCurrentHWTest();
        [OperationContract]
        bool IS_SSD(uint index, ref bool bIsSSD);
    }
}
