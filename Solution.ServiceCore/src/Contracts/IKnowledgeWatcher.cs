/*
 * Contract for a watcher with start, stop and shutdown operations.
 */
namespace Solution.ServiceCore.Contracts
{
    public interface IKnowledgeWatcher
    {
        void Stop();

        void Start();

        void Shutdown();
    }
}
