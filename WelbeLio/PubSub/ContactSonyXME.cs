namespace WelbeLio.PubSub
{
    /// <summary>
    /// Message carrying only EventTarget, the name of its intended receiver.
    /// </summary>
    public class ContactSonyXME
    {
        public string EventTarget { get; set; }
    }
}
