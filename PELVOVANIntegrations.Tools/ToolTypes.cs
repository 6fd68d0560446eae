/*
 * Tools named in the start and end callbacks; None is 0, the default value.
 */
namespace PELVOVANIntegrations.Tools
{
    public enum ToolTypes
    {
        None,
        Detections,
        ProgramAccellerator,
        MemoryOptimizer,
        HardDriveOptimizer,
        Cleanup,
        NetworkOptimizer,
        TimerIcon
    }
}
