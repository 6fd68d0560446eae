namespace WelbeLio.PubSub
{
    /// <summary>
    /// Message carrying just a target name, stored in EventTarget.
    /// </summary>
    public class UIEvent
    {
        public string EventTarget { get; set; }
    }
}
