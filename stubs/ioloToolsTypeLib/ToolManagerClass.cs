// Stand-in for the tuning engine's COM type library: the tool manager. The engine is not here, so
// no tool can be created, and the licence always answers unlicensed.
using System.Runtime.InteropServices;

namespace ioloToolsTypeLib
{
    public class ToolManagerClass
    {
        private const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);
        private const int NoError = 0;
        private const int NotRegistered = 0;
        private const int InvalidKeyOrRequest = 3;

        public object CreateTool(Tools tool, IToolProgress progress)
        {
            throw new COMException("The tuning engine is not installed.", REGDB_E_CLASSNOTREG);
        }

        public int GetLicenseStatus(out int status, out int daysRemaining, bool canConnectToInternet)
        {
            status = NotRegistered;
            daysRemaining = 0;
            return NoError;
        }

        public void GetRegistrationInfo(out string email, out string key)
        {
            email = string.Empty;
            key = string.Empty;
        }

        public void ActivateLicense(string key, string email, out int errorCode)
        {
            errorCode = InvalidKeyOrRequest;
        }

        public void DisplayUpsell(int reason, string uiCulture, int source)
        {
        }
    }
}
