namespace WelbeLio.PubSub
{
    /// <summary>
    /// Message naming a target, a report number and two HTML file paths.
    /// </summary>
    public class ViewReportXME
    {
        public string EventTarget { get; set; }

        public int reportNumber { get; set; }

        public string htmlFilePath { get; set; }

        public string htmlFilePathForVC { get; set; }
    }
}
