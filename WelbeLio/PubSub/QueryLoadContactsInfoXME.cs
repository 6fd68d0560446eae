namespace WelbeLio.PubSub
{
    /// <summary>
    /// Message whose only content is the EventTarget naming its receiver.
    /// </summary>
    public class QueryLoadContactsInfoXME
    {
        public string EventTarget { get; set; }
    }
}
