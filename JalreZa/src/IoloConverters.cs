/*
 * Translates the tool library's tool and operation enums into the ToolTypes and ToolOperations
 * values that the integration's callbacks report. Each method is a pure switch with a fixed
 * fallback for values it does not list.
 */
using ioloToolsTypeLib;
using PELVOVANIntegrations.Tools;

namespace JalreZa
{
#region Converters

    public class IoloConverters
    {
        /// <summary>
        /// Unlisted operations map to Unknown, whereas ConvertToVcToolOperation falls back to
        /// Analyze.
        /// </summary>
        public static ToolOperations ConvertToVcOperation(Operations operation)
        {
            switch (operation)
            {
                case Operations.Analyze:
                    return ToolOperations.Analyze;
                case Operations.Fix:
                    return ToolOperations.Fix;
                case Operations.Clean:
                    return ToolOperations.Clean;
                default:
                    return ToolOperations.Unknown;
            }
        }

        /// <summary>
        /// The pairs are fixed as written and are not matched by name. For example, MemoryCompactor
        /// yields MemoryOptimizer and NetBooster yields TimerIcon. Unlisted ids end up as
        /// Detections, the same result DiskDefragmenter gets.
        /// </summary>
        public static ToolTypes ConvertToVcTool(ioloToolsTypeLib.Tools id)
        {
            ToolTypes obj = ToolTypes.Detections;

            switch (id)
            {
                case ioloToolsTypeLib.Tools.ProgramAccelerator:
                    obj = ToolTypes.ProgramAccellerator;
                    break;
                case ioloToolsTypeLib.Tools.DiskDefragmenter:
                    obj = ToolTypes.Detections;
                    break;
                case ioloToolsTypeLib.Tools.MemoryCompactor:
                    obj = ToolTypes.MemoryOptimizer;
                    break;
                case ioloToolsTypeLib.Tools.PCCleanup:
                    obj = ToolTypes.HardDriveOptimizer;
                    break;
                case ioloToolsTypeLib.Tools.RegistryCleaner:
                    obj = ToolTypes.Cleanup;
                    break;
                case ioloToolsTypeLib.Tools.RegistryOptimizer:
                    obj = ToolTypes.NetworkOptimizer;
                    break;
                case ioloToolsTypeLib.Tools.NetBooster:
                    obj = ToolTypes.TimerIcon;
                    break;
                default:
                    break;
            }

            return obj;
        }

        /// <summary>
        /// Gives the same results as ConvertToVcOperation for the three listed values, but any
        /// other value returns Analyze instead of Unknown.
        /// </summary>
        public static ToolOperations ConvertToVcToolOperation(ioloToolsTypeLib.Operations id)
        {
            ToolOperations obj = ToolOperations.Analyze;
            switch (id)
            {
                case ioloToolsTypeLib.Operations.Analyze:
                    obj = ToolOperations.Analyze;
                    break;
                case ioloToolsTypeLib.Operations.Fix:
                    obj = ToolOperations.Fix;
                    break;
                case ioloToolsTypeLib.Operations.Clean:
                    obj = ToolOperations.Clean;
                    break;
            }
            return obj;
        }
    }
    #endregion
}
