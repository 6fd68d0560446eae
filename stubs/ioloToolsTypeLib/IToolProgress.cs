// Stand-in for the tuning engine's COM type library: the progress sink a tool calls back.
namespace ioloToolsTypeLib
{
    public interface IToolProgress
    {
        bool GetCancel(Tools toolId, Operations operation);

        void OnToolBegin(Tools toolId, Operations operation);

        void OnToolEnd(Tools toolId, Operations operation);

        void OnToolProgress(Tools toolId, Operations operation, int overallPct, int currentTaskPct, string msg, bool indeterminate);
    }
}
