// Stand-in for the tuning engine's COM type library: the memory compactor tool.
namespace ioloToolsTypeLib
{
    public interface IMemCompact
    {
        string StartAnalysis();

        string StartCompact(bool deep);
    }
}
