namespace WelbeLio.PubSub
{
    /// <summary>
    /// Message that carries only a target name, set in EventTarget.
    /// </summary>
    public class LoadContactsInfoParametersXME
    {
        public string EventTarget { get; set; }
    }
}
