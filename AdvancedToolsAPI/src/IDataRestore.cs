/*
 * Contract to check for and launch data restore, with a close event.
 */
namespace AdvancedToolsAPI
{
    public delegate void DataRestoreCloseEventHandler();
    public interface IDataRestore
    {
        bool IsDataRestoreAvail();
        bool LaunchDataRestore();

        event DataRestoreCloseEventHandler CloseEvent;
    }
}
