/*
 * Contact entries grouped into four sections, each an array that stays null until assigned.
 */
namespace ContactAndSupportAPI
{
    public class ContactInformation
    {
        public Contact[] ContactSony { get; set; }

        public Contact[] MyPELVOVAN { get; set; }

        public Contact[] OnTheWeb { get; set; }

        public Contact[] SonyPartners { get; set; }
    }
}
