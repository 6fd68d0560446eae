namespace WelbeLio.APIs
{
    /// <summary>
    /// A page that hosts the shell's embedded browser, set to the address it shows.
    /// </summary>
    public interface IWebBrowserControl
    {
        string URL { get; set; }
    }
}
