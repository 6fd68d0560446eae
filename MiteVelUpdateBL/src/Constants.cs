/*
 * Groups the integer result codes that the self-update status check is compared against, and the
 * string names the update module uses. The codes are plain distinct values, so callers only test
 * them for equality.
 */
namespace MiteVelUpdateBL
{
    /// <summary>
    /// Constants of the update module.
    /// </summary>
    internal class Constants
    {
        public const int RETURN_OK = 5;
        public const int RETURN_FAIL = 6;
        public const int RETURN_INTERNETNOTAVAILABLE = 7;
        public const int RETURN_ACCESSINTERNETTIMEOUT = 8;
        public const int RETURN_VAIOUPDATEBUSY = 9;
        public const int RETURN_SELFPATCHUPDATING = 16;
        public const int RETURN_CANCELDOWNLOAD = 17;

        public const string PROMPT_RESTART_SHUTDOWN_AFTERUPDATE = "RestartOrShutDownPrompt";
        public const string VC_CHECKING_SELF_UPDATE = "CheckingUpdateStateEvent";
        public const string PLUGIN_NAME = "MiteVelUpdateBL";
        public const string REGISTRY_SONY_KEY = "SOFTWARE\\Sony Corporation";
    }
}
