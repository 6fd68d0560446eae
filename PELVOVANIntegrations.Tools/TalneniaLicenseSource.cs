/*
 * Where a license page request comes from, passed to DisplayUpsellOrLicenseMaintenancePage;
 * Undetermined is 0.
 */
namespace PELVOVANIntegrations.Tools
{
    public enum TalneniaLicenseSource
    {
        Undetermined = 0,
        App = 1,
        Integration = 2,
        MainWindow = 3,
        Memory = 4,
        VTR = 5,
        OCCPerformance = 6,
        OCCNetwork = 7,
        OCCProgram = 8
    }
}
