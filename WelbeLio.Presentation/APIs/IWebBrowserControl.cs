namespace WelbeLio.APIs
{
    /// <summary>
    /// A page that hosts the shell's embedded browser window and shows or hides it with the page.
    /// </summary>
    public interface IWebBrowserControl
    {
        void VisibleWindow();

        void HideWindow();
    }
}
