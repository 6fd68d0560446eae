namespace WelbeLio.Configuration
{
    /// <summary>
    /// The shell's navigation between settings pages, handed to a settings page.
    /// </summary>
    public interface IConfigNavigationManager
    {
    }
}
