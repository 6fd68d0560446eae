// Stand-in for the update agent's COM type library (VUAgentLib); only the members the suite calls.
namespace VUAgentLib
{
    public interface MiteVelObject
    {
        void SetUpdateSetting(int settingId, bool value);
    }
}
