namespace WelbeLio.PubSub
{
    /// <summary>
    /// Message with one field, EventTarget, naming who should act on it.
    /// </summary>
    public class RefreshMessageXME
    {
        public string EventTarget { get; set; }
    }
}
