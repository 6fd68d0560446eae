/*
 * Contract to check for and launch VRC, with a finish event.
 */
namespace AdvancedToolsAPI
{
    public delegate void VRCFinishedEventHandler();
    public interface IVRC
    {
        void LaunchVRC();
        bool IsVRCAvail();

        event VRCFinishedEventHandler VRCFinishEvent;
    }
}
