/*
 * Identifies a contact entry; Unknown is the value of an unset ContactId.
 */
namespace ContactAndSupportAPI
{
    public enum ContactId
    {
        Unknown,
        Other,
        Manual
    }
}
