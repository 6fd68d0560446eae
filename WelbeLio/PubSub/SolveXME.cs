namespace WelbeLio.PubSub
{
    /// <summary>
    /// Message that holds only the name of its target in EventTarget.
    /// </summary>
    public class SolveXME
    {
        public string EventTarget { get; set; }
    }
}
