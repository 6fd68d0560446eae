namespace WelbeLio.PubSub
{
    /// <summary>
    /// Message carrying a target, a command, its parameter and untyped data.
    /// </summary>
    public class CrossPluginCommandXME
    {
        public string EventTarget { get; set; }

        public string Command { get; set; }

        public string Parameter { get; set; }

        public object Data { get; set; }
    }
}
