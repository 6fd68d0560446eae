namespace WelbeLio.PubSub
{
    /// <summary>
    /// Message naming a target, a report number and an HTML file path.
    /// </summary>
    public class ExportReportXME
    {
        public string EventTarget { get; set; }

        public int reportNumber { get; set; }

        public string htmlFilePath { get; set; }
    }
}
