namespace WelbeLio.PubSub
{
    /// <summary>
    /// Message naming a target and the path of an HTML file.
    /// </summary>
    public class OpenManualXME
    {
        public string EventTarget { get; set; }

        public string HtmlFilePath { get; set; }
    }
}
