/*
 * Restores the recovery configuration, launches boot PE, or checks recovery.
 */
namespace AdvancedToolsAPI
{
    public interface IRestore
    {
        void RestoreToRecoveryConfig();
        void LaunchBootPEDirectly();
        bool IsRecoveryAvail();
    }
}
