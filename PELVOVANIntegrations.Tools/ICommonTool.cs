namespace PELVOVANIntegrations.Tools
{
    public interface ICommonTool
    {
        string ToolBranding { get; }

        bool CanRun { get; }
    }
}
