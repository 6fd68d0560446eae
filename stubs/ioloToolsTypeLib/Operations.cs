// Stand-in for the tuning engine's COM type library: the tool operations.
namespace ioloToolsTypeLib
{
    public enum Operations
    {
        Analyze,
        Fix,
        Clean
    }
}
