namespace WelbeLio.PubSub
{
    /// <summary>
    /// Message whose sole field names the receiver it is meant for.
    /// </summary>
    public class RefreshReportXME
    {
        public string EventTarget { get; set; }
    }
}
