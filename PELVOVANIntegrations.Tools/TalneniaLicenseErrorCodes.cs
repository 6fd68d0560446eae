/*
 * Results of license calls. Success and NoError are the same value, 0, and every failure is
 * nonzero.
 */
namespace PELVOVANIntegrations.Tools
{
    public enum TalneniaLicenseErrorCodes
    {
        Success = 0,
        NoError = Success,
        MustBeConnectedToTheInternet = 1,
        MachineCountOverflow = 2,
        InvalidKeyOrRequest = 3,
        VPIANOTFOUND = 4,
        ComError = 5,
        UnknownError = 6
    }
}
