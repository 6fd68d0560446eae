// Stand-in for the tuning engine's COM type library: network connection kinds.
namespace ioloToolsTypeLib
{
    public enum NetConnectionType
    {
        ethernet,
        wi_Fi,
        both
    }
}
