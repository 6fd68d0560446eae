namespace WelbeLio.APIs
{
    /// <summary>
    /// Controls the toast the tray shows: close it, hold it while hovered, restart its timer.
    /// </summary>
    public interface IToastController
    {
        void ToastClosed();

        void StopToastAnimation();

        void RestartToastAnimation();
    }
}
