/*
 * Group of a history entry; NotShow is another name for Other.
 */
namespace WelbeLio.APIs
{
    public enum SoftwareDataGroup
    {
        Deleted = 0,
        Other = 1,
        NotShow = Other
    }
}
