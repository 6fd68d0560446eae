namespace WelbeLio.PubSub
{
    /// <summary>
    /// Empty message type; publishing an instance is itself the whole signal.
    /// </summary>
    public class RotateScreenXME
    {
    }
}
