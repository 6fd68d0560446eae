/*
 * Operation kinds named in tool callbacks; Unknown is 0, the default value.
 */
namespace PELVOVANIntegrations.Tools
{
    public enum ToolOperations
    {
        Unknown,
        Analyze,
        Fix,
        Clean
    }
}
