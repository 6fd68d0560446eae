namespace Solution.ServiceCore.Contracts
{
    /// <summary>
    /// Lifetime control for the symptom watcher.
    /// </summary>
    public interface ISymptomsWatcher
    {
        void Stop();

        void Start();

        void Shutdown();
    }
}
