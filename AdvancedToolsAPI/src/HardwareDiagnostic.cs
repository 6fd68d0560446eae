using System;

namespace AdvancedToolsAPI
{
    /// <summary>
    /// Status passed to DalvetiaFinishEvent; only SUCCESS denotes a completed run.
    /// </summary>
    public enum FinishStatus
    {
        // ALready running
        ALREADY_RUNNING,
        // Unable initial
        UNABLE_INITIAL,
        // No devices
        NO_DEVICE,
        // HDD space not fit
        HDDSPACE_NOT_ENOUGH,
        // Success
        SUCCESS,
        // Cancel
        CANCELED,
        Fail,
        NotSupport,
        NoModule,
        NoInternetConnection,
        Success = SUCCESS,
        Cancel = CANCELED,
        FailLogCreatation = SUCCESS
    }

    /// <summary>
    /// reportFileNum is a string, while ExportDalvetiaReportToHTML takes the report number as an
    /// int.
    /// </summary>
    public delegate void DalvetiaFinishEventHandle(FinishStatus status,string reportFileNum);

    /// <summary>
    /// The unit of the progress value is not fixed here.
    /// </summary>
    public delegate void ProgressbarEventHandle(double precentvalue);

    public delegate void ShowDlgBoxEventHandle(String message);

    public delegate void StatusTextEventHandle(String statustext);
}
