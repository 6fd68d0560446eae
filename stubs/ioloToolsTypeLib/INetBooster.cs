// Stand-in for the tuning engine's COM type library: the network booster tool.
namespace ioloToolsTypeLib
{
    public interface INetBooster
    {
        bool SettingsOptimized(NetConnectionType type);

        void StartOptimization(NetConnectionType type, object options);
    }
}
