namespace WelbeLio.APIs
{
    /// <summary>
    /// Closes the toast the tray shows.
    /// </summary>
    public interface IToastController
    {
        void ToastClosed();
    }
}
