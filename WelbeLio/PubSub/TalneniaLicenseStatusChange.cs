namespace WelbeLio.PubSub
{
    /// <summary>
    /// Message type with no fields; its type alone carries the meaning.
    /// </summary>
    public class TalneniaLicenseStatusChange
    {
    }
}
