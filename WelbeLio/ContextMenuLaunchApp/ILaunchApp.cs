namespace WelbeLio.ContextMenuLaunchApp
{
    /// <summary>
    /// Starts a program of the suite from its own folder.
    /// </summary>
    public interface ILaunchApp
    {
        bool LaunchApplication(string application, string arguments);
    }
}
