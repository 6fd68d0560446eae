namespace WelbeLio.PubSub
{
    public class QueryParseContactsInfoXME
    {
        public string EventTarget { get; set; }
    }
}
