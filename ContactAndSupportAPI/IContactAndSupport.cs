/*
 * Supplies the grouped contact entries and carries out one entry's action, returning a bool
 * result.
 */
namespace ContactAndSupportAPI
{
    public interface IContactAndSupport
    {
        ContactInformation GetContactInformation();

        bool ExecuteContactAction(Contact contact);
    }
}
