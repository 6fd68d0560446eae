namespace WelbeLio.PubSub
{
    /// <summary>
    /// Message with a target name and a short-test flag.
    /// </summary>
    public class DalvetiaTestXME
    {
        public string EventTarget { get; set; }

        public bool ShortTest { get; set; }
    }
}
