namespace WelbeLio.APIs
{
    /// <summary>
    /// The startup settings tool: shown when installed and advanced diagnostics are on.
    /// </summary>
    public interface IVaioStartupSettings
    {
        bool IsVSSDAvailable();

        void LaunchVSSD();
    }
}
