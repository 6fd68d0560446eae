/*
 * Returns a SystemInfomation snapshot in a general form and a panel form.
 */
namespace WelbeLio.APIs
{
    public interface ISystemInfomation
    {
        SystemInfomation GetSystemInformation();

        SystemInfomation GetSystemInformationForPanel();
    }
}
