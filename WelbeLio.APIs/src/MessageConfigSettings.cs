namespace WelbeLio.APIs
{
    /// <summary>
    /// When the user is told about new messages.
    /// </summary>
    public class MessageConfigSettings
    {
        public bool NotifyNewInfoAtRegularIntervals { get; set; }

        public bool NotifyOnlyHighPriorityInformation { get; set; }
    }
}
