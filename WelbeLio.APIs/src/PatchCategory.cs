/*
 * Kinds of update package the HTTP updater can query for.
 */
namespace WelbeLio.APIs
{
    public enum PatchCategory
    {
        Option,
        SUPPORT_CONTACT
    }
}
