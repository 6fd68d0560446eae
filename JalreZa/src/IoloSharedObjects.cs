/*
 * Keeps one process-wide tool manager COM object and, for each of seven tool kinds, at most one
 * tool created from it on first request. The Get methods create a tool on demand and cache it.
 * ReleaseTools frees and clears the tools so that later requests build new ones, while
 * ReleaseObjects also frees the manager, which cannot be rebuilt.
 */
using System.Runtime.InteropServices;
using ioloToolsTypeLib;

namespace JalreZa
{
    public static class IoloSharedObjects
    {
        /// <summary>
        /// Created when the class is first used and never replaced, so all licensing and tool calls
        /// share this one instance.
        /// </summary>
        private static readonly ToolManagerClass _toolManager = new ToolManagerClass();
        private static IMemCompact _memCompact;
        private static INetBooster _netBooster;
        private static IProgramAccelerator _programAccelerator;
        private static IPCCleanup _pcCleanup;
        private static IRegCleaner _regCleaner;
        private static IDiskDefrag _diskDefrag;
        private static IRegCompactor _regCompactor;

        public static ToolManagerClass ToolManager
        {
            get { return _toolManager; }
        }

        /// <summary>
        /// The callback only matters on the first call. Once a tool is cached, it is returned as is
        /// and any different callback passed later is ignored until ReleaseTools clears the cache.
        /// </summary>
        public static IMemCompact GetMemoryCompactor(IToolProgress callback)
        {
            // The cast requires CreateTool to return an object that implements the matching
            // interface; a mismatch throws InvalidCastException.
            return _memCompact ?? (_memCompact = (IMemCompact) ToolManager.CreateTool(ioloToolsTypeLib.Tools.MemoryCompactor, callback));
        }

        public static INetBooster GetNetBooster(IToolProgress callback)
        {
            return _netBooster ?? (_netBooster = (INetBooster) ToolManager.CreateTool(ioloToolsTypeLib.Tools.NetBooster, callback));
        }

        public static IProgramAccelerator GetProgramAccelerator(IToolProgress callback)
        {
            return _programAccelerator ?? (_programAccelerator = (IProgramAccelerator) ToolManager.CreateTool(ioloToolsTypeLib.Tools.ProgramAccelerator, callback));
        }

        public static IPCCleanup GetPCCleanupTool(IToolProgress callback)
        {
            return _pcCleanup ?? (_pcCleanup = (IPCCleanup) ToolManager.CreateTool(ioloToolsTypeLib.Tools.PCCleanup, callback));
        }

        public static IRegCleaner GetRegCleaner(IToolProgress callback)
        {
            return _regCleaner ?? (_regCleaner = (IRegCleaner) ToolManager.CreateTool(ioloToolsTypeLib.Tools.RegistryCleaner, callback));
        }

        public static IDiskDefrag GetDiskDefragTool(IToolProgress callback)
        {
            return _diskDefrag ?? (_diskDefrag = (IDiskDefrag) ToolManager.CreateTool(ioloToolsTypeLib.Tools.DiskDefragmenter, callback));
        }

        public static IRegCompactor GetRegCompactorTool(IToolProgress callback)
        {
            return _regCompactor ?? (_regCompactor = (IRegCompactor) ToolManager.CreateTool(ioloToolsTypeLib.Tools.RegistryOptimizer, callback));
        }

        /// <summary>
        /// Frees the tools first, then the manager that created them.
        /// </summary>
        public static void ReleaseObjects()
        {
            ReleaseTools();
            if (_toolManager != null)
            {
                Marshal.ReleaseComObject(_toolManager);
            }
        }

        /// <summary>
        /// Each cached tool is released and its field set to null, so the matching Get method
        /// creates a fresh tool next time. Null fields are skipped, so a second call in a row does
        /// nothing.
        /// </summary>
        public static void ReleaseTools()
        {
            if (_memCompact != null)
            {
                Marshal.ReleaseComObject(_memCompact);
                _memCompact = null;
            }

            if (_netBooster != null)
            {
                Marshal.ReleaseComObject(_netBooster);
                _netBooster = null;
            }

            if (_programAccelerator != null)
            {
                Marshal.ReleaseComObject(_programAccelerator);
                _programAccelerator = null;
            }

            if (_regCleaner != null)
            {
                Marshal.ReleaseComObject(_regCleaner);
                _regCleaner = null;
            }

            if (_regCompactor != null)
            {
                Marshal.ReleaseComObject(_regCompactor);
                _regCompactor = null;
            }

            if (_diskDefrag != null)
            {
                Marshal.ReleaseComObject(_diskDefrag);
                _diskDefrag = null;
            }

            if(_pcCleanup != null)
            {
                Marshal.ReleaseComObject(_pcCleanup);
                _pcCleanup = null;
            }
        }
    }
}
