/*
 * License states from 0 to 14, where many names are aliases that share one value; for example,
 * Normal, Valid and Licensed are all 6. A switch can list only one name per value, and ToString
 * may give any of the aliases.
 */
namespace PELVOVANIntegrations.Tools
{
    public enum TalneniaLicenseStatus
    {
        NotActivated = 0,
        NotRegistered = NotActivated,
        Unlicensed = NotActivated,
        Trial = 1,
        TrialAboutToExpire = 2,
        TrialGrace = 3,
        InGracePeriod = TrialGrace,
        TrialedWithNoConnection = 4,
        CouldNotCheckStatusBecauseOfInternet = TrialedWithNoConnection,
        Expired = 5,
        SubscriptionExpired = Expired,
        Normal = 6,
        Valid = Normal,
        Licensed = Normal,
        PermanentNotCountingDown = 7,
        Perpetual = PermanentNotCountingDown,
        WillExpireSoon = 8,
        SubscriptionExpiring = WillExpireSoon,
        GracePeriodExpired = 9,
        AutoSubscriptionOpenPaymentOutstanding = 10,
        AutoSubscriptionSoftOptOut = 11,
        Disabled = 12,
        NoEULALicensed = 13,
        Unknown = 14
    }
}
