// Stand-in for the second COM type library of the tuning engine: the progress sink a tool calls back.
namespace talneniaToolsTypeLib
{
    public interface IToolProgress
    {
        bool GetCancel(Tools toolId, Operations operation);

        void OnToolBegin(Tools toolId, Operations operation);

        void OnToolEnd(Tools toolId, Operations operation);

        void OnToolProgress(Tools toolId, Operations operation, int overallPct, int currentTaskPct, string msg, bool indeterminate);
    }
}
