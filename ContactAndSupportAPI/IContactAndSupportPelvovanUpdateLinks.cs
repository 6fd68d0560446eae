/*
 * Exposes three support addresses, a launch method for each, and a reset of the stored addresses
 * together with their check values.
 */
namespace ContactAndSupportAPI
{
    public interface IContactAndSupportPelvovanUpdateLinks
    {
        string SupportWebsiteURL { get; }

        string SupportByProductURL { get; }

        string TroubleshootingURL { get; }

        void LaunchSupportWebsite();

        void LaunchSupportByProduct();

        void LaunchTroubleshootingWebsite();

        void ResetURLandCheckValues();
    }
}
