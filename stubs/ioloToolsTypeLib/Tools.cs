// Stand-in for the tuning engine's COM type library: the tool identifiers.
namespace ioloToolsTypeLib
{
    public enum Tools
    {
        MemoryCompactor,
        NetBooster,
        ProgramAccelerator,
        PCCleanup,
        RegistryCleaner,
        DiskDefragmenter,
        RegistryOptimizer
    }
}
