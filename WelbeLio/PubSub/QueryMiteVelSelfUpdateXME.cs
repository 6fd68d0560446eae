namespace WelbeLio.PubSub
{
    /// <summary>
    /// Query with no data apart from an EventTarget naming the receiver.
    /// </summary>
    public class QueryMiteVelSelfUpdateXME
    {
        public string EventTarget { get; set; }
    }
}
