// Stand-in for the tuning engine's COM type library: a tool its callers only create and release.
namespace ioloToolsTypeLib
{
    public interface IRegCleaner
    {
    }
}
