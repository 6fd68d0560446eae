namespace WelbeLio.PubSub
{
    /// <summary>
    /// Message naming a target and, by number, the report to delete.
    /// </summary>
    public class DeleteReportXME
    {
        public string EventTarget { get; set; }

        public int reportNumber { get; set; }
    }
}
