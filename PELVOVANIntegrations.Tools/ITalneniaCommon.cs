/*
 * Service contract for license status and activation. RefreshLicenseStatus returns an error code
 * and passes the status, remaining days, email and key back through out parameters, with
 * canConnectToInternet false unless given.
 */
using System.ServiceModel;

namespace PELVOVANIntegrations.Tools
{
    [ServiceContract]
    public interface ITalneniaCommon
    {
        [OperationContract]
        TalneniaLicenseErrorCodes RefreshLicenseStatus(out TalneniaLicenseStatus status, out int daysRemaining, out string email, out string key, bool canConnectToInternet = false);

        [OperationContract]
        TalneniaLicenseErrorCodes ActivateLicense(string key, string email);

        [OperationContract]
        void DisplayUpsellOrLicenseMaintenancePage(TalneniaLicenseStatus reason, TalneniaLicenseSource source, string UICulture);

        [OperationContract]
        void ReleaseIoloObjects();

        /// <summary>
        /// These properties carry no OperationContract, so they are not service operations.
        /// </summary>
        bool CanTalneniaRun { get; }

        bool UACAccepted { get; }

        bool ShowUpsell { get; }

        TalneniaLicenseStatus IoloStatus { get; set; }

        TalneniaLicenseStatus TalneniaStatus { get; set; }
    }
}
