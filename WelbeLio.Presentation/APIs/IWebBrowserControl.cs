namespace WelbeLio.APIs
{
    /// <summary>
    /// A page that hosts the shell's embedded browser.
    /// </summary>
    public interface IWebBrowserControl
    {
    }
}
