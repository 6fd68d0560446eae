/*
 * Reboots into BIOS and reports whether that option is shown.
 */
namespace AdvancedToolsAPI
{
    public interface IRebootToBios
    {
        void RebootToBios();
        bool IsRebootToBiosVisable();
    }
}
