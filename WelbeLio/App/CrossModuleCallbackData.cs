namespace WelbeLio.App
{
    /// <summary>
    /// One query subscriber's answer to an Ask.
    /// </summary>
    public class CrossModuleCallbackData
    {
        public object PluginReply { get; set; }
    }
}
