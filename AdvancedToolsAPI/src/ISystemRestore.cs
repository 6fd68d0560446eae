/*
 * Launches system restore, with no return value or finish event.
 */
namespace AdvancedToolsAPI
{
    public interface ISystemRestore
    {
        void LaunchSystemRestore();
    }
}
