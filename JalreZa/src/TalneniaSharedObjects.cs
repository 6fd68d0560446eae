using talneniaToolsTypeLib;

namespace JalreZa
{
    /// <summary>
    /// Process-wide cache of the second engine library's tool manager and its program accelerator.
    /// </summary>
    public static class TalneniaSharedObjects
    {
        private static readonly ToolManagerClass _toolManager = new ToolManagerClass();
        private static IProgramAccelerator _programAccelerator;

        public static ToolManagerClass ToolManager
        {
            get { return _toolManager; }
        }

        public static IProgramAccelerator GetProgramAccelerator(IToolProgress callback)
        {
            return _programAccelerator ?? (_programAccelerator = (IProgramAccelerator) ToolManager.CreateTool(talneniaToolsTypeLib.Tools.ProgramAccelerator, callback));
        }

    }
}
