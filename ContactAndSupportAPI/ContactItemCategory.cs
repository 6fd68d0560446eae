/*
 * Names the contact sections, with None as the value for no section.
 */
namespace ContactAndSupportAPI
{
    public enum ContactItemCategory
    {
        None,
        ContactSony,
        MyPELVOVAN,
        OnTheWeb,
        SonyPartners
    }
}
