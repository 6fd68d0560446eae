/*
 * Translates the engine library's operation and tool enums into the suite's own values, falling
 * back to a fixed value for anything not matched.
 */
using PELVOVANIntegrations.Tools;

namespace JalreZa
{
    /// <summary>
    /// Maps the second engine library's enum values onto the suite's ToolTypes and ToolOperations.
    /// </summary>
    public class TalneniaConverters
    {
        public static ToolOperations ConvertToVcOperation(talneniaToolsTypeLib.Operations operation)
        {
            switch (operation)
            {
                case talneniaToolsTypeLib.Operations.Analyze:
                    return ToolOperations.Analyze;
                case talneniaToolsTypeLib.Operations.Fix:
                    return ToolOperations.Fix;
                case talneniaToolsTypeLib.Operations.Clean:
                    return ToolOperations.Clean;
                // Operations other than Analyze, Fix and Clean become Unknown.
                default:
                    return ToolOperations.Unknown;
            }
        }

        public static ToolTypes ConvertToVcTool(talneniaToolsTypeLib.Tools id)
        {
            switch (id)
            {
                case talneniaToolsTypeLib.Tools.ProgramAccelerator:
                    return ToolTypes.ProgramAccellerator;
                // Every tool id other than ProgramAccelerator becomes Detections rather than an
                // unknown value.
                default:
                    return ToolTypes.Detections;
            }
        }
    }
}
