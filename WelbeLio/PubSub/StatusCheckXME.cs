namespace WelbeLio.PubSub
{
    /// <summary>
    /// Message with a single string field naming its target receiver.
    /// </summary>
    public class StatusCheckXME
    {
        public string EventTarget { get; set; }
    }
}
