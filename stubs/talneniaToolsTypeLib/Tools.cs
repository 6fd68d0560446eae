// Stand-in for the second COM type library of the tuning engine: the tool identifiers.
namespace talneniaToolsTypeLib
{
    public enum Tools
    {
        ProgramAccelerator
    }
}
