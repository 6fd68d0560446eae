namespace WelbeLio.PubSub
{
    /// <summary>
    /// Query message holding only the target name in EventTarget.
    /// </summary>
    public class QueryMiteVelSettingXME
    {
        public string EventTarget { get; set; }
    }
}
