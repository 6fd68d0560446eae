/*
 * An empty interface with no members.
 */
namespace PELVOVANIntegrations.Tools
{
    public interface ICommonTool
    {
    }
}
