/*
 * Defines the operation, result and schedule enums used by the API and, in a second namespace, the
 * WCF contracts for calls between processes. IOneClickCareServiceContract starts checks and fixes
 * and launches programs, while IOneClickCareVCContract pushes report, history, retry and UI
 * updates. ITaskAgentServiceContract launches programs, reports the next run time and toggles the
 * collector. IIoloToolServiceContract is duplex: scan, clean and rescue requests go out, and
 * progress, status and finish events come back through IIoloToolCallBack.
 */
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;


namespace OneClickCareAPI
{
    /// <summary>
    /// Enum for OCC operation type used for checking
    /// </summary>
    public enum OCCOperation
    {
        OneClickCare = 0,
        FixAll = 1,
        FixCheck = 2
    };

    /// <summary>
    /// Enum for the result of an operation
    /// </summary>
    public enum OperationResult
    {
        OK = 0,
        Aborted = 1,
        /// <summary>
        /// Error results are negative and success or abort are non-negative, so the sign alone
        /// separates failures.
        /// </summary>
        ErrorHardDriveSpace = -1,
        ErrorOther = -2
    };

    /// <summary>
    /// Enum for the time interval to schedule perform onlinetune
    /// </summary>
    public enum ScheduleInterval
    {
        Weekly = 0,
        /// <summary>
        /// Numbered implicitly, so BiWeekly is 1 and Monthly is 2, and reordering these members
        /// changes their values.
        /// </summary>
        BiWeekly,
        Monthly
    };
}

namespace OneClickCareAPI.CrossProcessCommunication
{
    /// <summary>
    /// Interface for OCC service contract
    /// </summary>
    [ServiceContract]
    public interface IOneClickCareServiceContract
    {
        [OperationContract]
        bool BeginOneClickCare(FixType type_fix, CheckType type_check);

        [OperationContract]
        void SetLanguageInformation(string langPathn, string currentCultureName);

        [OperationContract]
        int FixAIssue(int testItem);

        /// <summary>
        /// One-way, so the caller resumes once the message is sent and gets no completion or fault
        /// back from this call.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void BeginFixAll(FixType type);

        [OperationContract]
        bool LaunchProgramByVCAdmin(string command, string cmdLine, string startupPath, bool waitForWindow);
    }

    [ServiceContract]
    public interface IOneClickCareVCContract
    {
        [OperationContract]
        void ParseOCCReport(
            ObservableCollection<OCCItem> performanceChecks,
            ObservableCollection<OCCItem> systemsettingChecks,
            ObservableCollection<OCCItem> securityChecks);

        [OperationContract]
        void RefreshHistory(int saveResult);

        [OperationContract]
        void ShowRetryDialog(int testResult, CheckReportField reportField, bool lastCheck);

        [OperationContract]
        void NotifyPLUpdateUI(int checkResult, OCCOperation occOpration, FixType fixtype);

        [OperationContract]
        void UpdateRecord_Click(CheckReportField reportField, bool updateClickStatus, int sortOrder = -1);
    }

    [ServiceContract]
    public interface ITaskAgentServiceContract
    {
        [OperationContract]
        bool LaunchProgramByVCAgent(string command, string cmdLine, string startupPath, bool waitForWindow);

        [OperationContract]
        string GetNextRunTime();

        [OperationContract]
        bool ToggleCollector(bool OnOrOff);
    }
    /// <summary>
    /// Callback for OCC service contract
    /// </summary>
    public interface IOneClickCareCallBack
    {
        /// <summary>
        /// Has no ServiceContract attribute of its own, so WCF uses these operations only when some
        /// contract names this interface as its CallbackContract.
        /// </summary>
        [OperationContract]
        void UpdateFixAllResult(int result, OCCOperation op, FixType type);

        [OperationContract]
        void NotifyUpdateHistory(int saveRepResult);
    }

    /// <summary>
    /// The ToolCallBack interface for OCC to receive progress notification
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IIoloToolCallBack))]
    public interface IIoloToolServiceContract
    {
        /// <summary>
        /// Scan and clean requests are one-way, so their outcome can only reach the client through
        /// the callback's finish methods.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void StartScan(IoloToolOpt.IoloToolOptTypes item);

        [OperationContract(IsOneWay = true)]
        void StartClean(IoloToolOpt.IoloToolOptTypes item, string publisher);

        [OperationContract(IsOneWay = true)]
        void StopScan();

        [OperationContract(IsOneWay = true)]
        void StopClean();

        /// <summary>
        /// Returns nothing, yet the caller still waits for the reply; the callback contract
        /// declares GetRescueListCallBack, which takes a list as a string.
        /// </summary>
        [OperationContract()]
        void GetRescueList();

        [OperationContract()]
        void RescueItem(int ID);

        [OperationContract()]
        bool GetWinDefragStatus();

        [OperationContract()]
        bool IsWindowDfgRunning();

        [OperationContract()]
        void ToggleWinDefrag(bool turnOn);

    }

    /// <summary>
    /// The ToolCallBack contract which should be used by OCC
    /// </summary>
    public interface IIoloToolCallBack
    {
        /// <summary>
        /// All seven callbacks are one-way, so the service can send progress and results without
        /// waiting on the client.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OnProgressCallBack(int progress);

        [OperationContract(IsOneWay = true)]
        void OnToolStartCallBack(string tool, bool IsScan);

        [OperationContract(IsOneWay = true)]
        void OnStatusCallBack(string status);

        [OperationContract(IsOneWay = true)]
        void OnScanFinishCallBack(string result);

        [OperationContract(IsOneWay = true)]
        void OnCleanFinishCallBack(string result);

        [OperationContract(IsOneWay = true)]
        void GetRescueListCallBack(string list);

        [OperationContract(IsOneWay = true)]
        void OnRescueFinishCallBack(int ID);
    }
}
