namespace WelbeLio.APIs
{
    /// <summary>
    /// The message center: message lists for the views, read state, delete, new-message check.
    /// </summary>
    public interface IMessageBusiness
    {
    }
}
