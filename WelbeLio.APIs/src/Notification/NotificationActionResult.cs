namespace WelbeLio.APIs.Notification
{
    /// <summary>
    /// The button the user chose in an action notification.
    /// </summary>
    public class NotificationActionResult
    {
        public string Result { get; set; }

        public bool NotShowAgain { get; set; }
    }
}
