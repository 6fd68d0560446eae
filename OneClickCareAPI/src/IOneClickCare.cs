using System;
using OneClickCareAPI.CrossProcessCommunication;
using System.Collections.ObjectModel;

namespace OneClickCareAPI
{
    /// <summary>
    /// IOneClickCareEngine
    /// </summary>
    public interface IOneClickCare
    {
        /// <summary>
        /// Fix All Retry event
        /// </summary>
        event CheckRetryEventHandler FixAllCheckRetry;

        /// <summary>
        /// Begin One Click Care
        /// </summary>
        /// <param name="type">Fix Type</param>
        /// <param name="check">Check Type</param>
        /// <returns>Whether there is space enough</returns>
        bool BeginOneClickCare(FixType type = FixType.All, CheckType check = CheckType.Auto);

        /// <summary>
        /// Get the OCC Report Branch
        /// </summary>
        /// <returns>Performance Branch</returns>
        OCCReport GetOCCReport(ObservableCollection<OCCItem> performanceChecks, ObservableCollection<OCCItem> systemSettingsChecks, ObservableCollection<OCCItem> securityChecks);

        /// <summary>
        /// Begin Fix All
        /// </summary>
        void BeginFixAll(FixType type = FixType.All);

        /// <summary>
        /// Begin system tuneup
        /// </summary>
        void BeginSystemTuneup(int Options, string publisher);

        /// <summary>
        /// Export the report to HTML
        /// </summary>
        /// <returns>Operation results</returns>
        bool ExportReportToHTML(int occReport, string fileName);

        /// <summary>
        /// Delete the OCC report.
        /// </summary>
        /// <returns>Operation results</returns>
        bool DeleteOCCReport(int occReport);

        /// <summary>
        /// View the OCC report
        /// </summary>
        /// <param name="occReport">OCC Report</param>
        bool ViewOCCReport(int occReport, string fileName);

        /// <summary>
        /// Re-Run check
        /// </summary>
        /// <param name="taskId">Check Task Id</param>
        void BeginFixCheck(string HelpTopic, string taskId, string cmdAppName, string cmdParameter);

        /// <summary>
        /// Re-Run Specific Check
        /// </summary>
        /// <param name="taskId">Check Task Id</param>
        void CheckNext(string HelpTopic, string taskId);

        /// <summary>
        /// Mark this item as clicked
        /// </summary>
        /// <param name="title">Check Task Id</param>
        void MarkFixItemAsClicked(string title);

        /// <summary>
        /// Check launch applications
        /// </summary>
        /// <param name="appName">Launch application name</param>
        /// <param name="appArgs">Launch application arguments</param>
        void CheckLaunchApplication(string appName, string appArgs);

        /// <summary>
        /// Undo Cleaning
        /// </summary>
        void UndoCleaning(int cleanIndex);

        /// <summary>
        /// Fix the AIO issue.
        /// </summary>
        /// <param name="testItem">The item with ID to run test.</param>
        /// <returns>The operation result.</returns>
        int FixAIssue(int testItem);

        /// <summary>
        /// Get the BL performance date
        /// </summary>
        /// <returns>Return the BL perf date.</returns>
        DateTime GetLastPerformanceDate();

        /// <summary>
        /// MarkItemAsClicked
        /// </summary>
        /// <param name="sortIndex">sort index of the item</param>
        void MarkItemAsClicked(string sortIndex);

        /// <summary>
        /// Check if Battery Run time log data exists or not
        /// </summary>
        bool IsBattLogDataExist();
    }
}
