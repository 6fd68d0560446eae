namespace WelbeLio.APIs
{
    /// <summary>
    /// The list a message belongs to; the name is also the node of Message.xml that holds it.
    /// </summary>
    public enum MessageType
    {
        TipsAndTricks = 0,
        ImportantInformation = 1
    }
}
