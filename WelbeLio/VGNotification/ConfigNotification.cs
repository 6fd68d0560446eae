namespace WelbeLio.VGNotification
{
    /// <summary>
    /// One notification as handed to the gate: text, launch action, priority, event id,
    /// description and icon.
    /// </summary>
    public struct ConfigNotification
    {
        public string Message;
        public string Action;
        public int Priority;
        public int EventId;
        public string Description;
        public string IconPath;
    }
}
