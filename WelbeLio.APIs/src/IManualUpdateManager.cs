/*
 * Two yes-or-no queries: preinstall state and whether a manual version exists.
 */
namespace WelbeLio.APIs
{
    public interface IManualUpdateManager
    {
        bool IsPreinstall();

        bool IsManualVersionExist();
    }
}
