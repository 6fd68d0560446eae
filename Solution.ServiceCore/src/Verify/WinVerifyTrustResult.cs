/*
 * Names the trust check's return codes; zero, success, is the only one named.
 */
namespace Solution.ServiceCore.Verify
{
    internal enum WinVerifyTrustResult : uint
    {
        Success = 0
    }
}
