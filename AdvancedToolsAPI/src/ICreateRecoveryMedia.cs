/*
 * Contract to check for CRM, launch it and signal when it finishes.
 */
namespace AdvancedToolsAPI
{
    public delegate void CRMFinishEventHandler();
    public interface ICreateRecoveryMedia
    {
        void LaunchCRM();
        bool IsCRMAvail();

        event CRMFinishEventHandler CRMFinishEvent;
    }
}
