namespace WelbeLio.BaseClasses
{
    /// <summary>
    /// The shell's page navigation. A plug-in view passes itself to NavigateTo; a task that takes
    /// over the screen saves the current page and panel size first and restores them afterwards.
    /// </summary>
    public interface INavigationManager
    {
        void NavigateTo(object plugin, object navigationParameter = null);

        void SaveCurrentPluginState();

        void RestorePluginState();

        void SetContentPanelSize(ShellState state);
    }
}
