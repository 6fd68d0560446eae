// Stand-in for the second COM type library of the tuning engine: the tool manager. The engine is
// not here, so no tool can be created.
using System.Runtime.InteropServices;

namespace talneniaToolsTypeLib
{
    public class ToolManagerClass
    {
        private const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);

        public object CreateTool(Tools tool, IToolProgress progress)
        {
            throw new COMException("The tuning engine is not installed.", REGDB_E_CLASSNOTREG);
        }
    }
}
