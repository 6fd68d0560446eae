namespace WelbeLio.APIs
{
    /// <summary>
    /// The vendor updater as the update plug-in drives it. Status methods return 5 on success,
    /// 6 on failure, 7 without Internet, 8 when the server fails, 9 when the updater is busy,
    /// 17 when a download was cancelled.
    /// </summary>
    public interface ISelfUpdate
    {
        bool IsVU5Available();

        int GetSoftwareUpdateAvailableStatus(out bool bStatus);

        bool GetAvailableSelfUpdateAndFreeVUObject();

        int DownloadSoftwares();

        int InstallSoftwares(string path, string argument);

        void CancelVUAction();
    }
}
