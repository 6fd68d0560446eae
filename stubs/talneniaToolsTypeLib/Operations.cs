// Stand-in for the second COM type library of the tuning engine: the tool operations.
namespace talneniaToolsTypeLib
{
    public enum Operations
    {
        Analyze,
        Fix,
        Clean
    }
}
