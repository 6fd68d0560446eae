namespace WelbeLio.PubSub
{
    /// <summary>
    /// Message with a target, an Options bit set, and its publisher's name.
    /// </summary>
    public class SystemTuneupXME
    {
        public string EventTarget { get; set; }

        public int Options { get; set; }

        public string EventPublisher { get; set; }
    }
}
