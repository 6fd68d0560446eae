/*
 * Plain pair of a diagnostic tool name and its visibility flag.
 */
using AdvancedToolsAPI;
namespace AdvancedToolsBL
{
    public class HardwareDiagnosticTool
    {
        public HWDiagName name;
        public bool isVisible;
    }
}
