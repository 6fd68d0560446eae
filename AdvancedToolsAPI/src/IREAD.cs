/*
 * Contract to check for and launch READ, with a finish event.
 */
namespace AdvancedToolsAPI
{
    public delegate void READFinishedEventHandler();
    public interface IREAD
    {
        void LaunchREAD();
        bool IsREADAvail();

        event READFinishedEventHandler READFinishEvent;
    }
}
