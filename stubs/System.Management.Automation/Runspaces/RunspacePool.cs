// Stand-in for the runspace pool types of System.Management.Automation.Runspaces.
namespace System.Management.Automation.Runspaces
{
    public enum RunspacePoolState
    {
        BeforeOpen,
        Opening,
        Opened,
        Closed,
        Closing,
        Broken
    }

    public sealed class RunspacePoolStateInfo
    {
        internal RunspacePoolStateInfo(RunspacePoolState state)
        {
            State = state;
        }

        public RunspacePoolState State { get; private set; }
    }

    public sealed class RunspacePool : IDisposable
    {
        internal RunspacePool()
        {
            RunspacePoolStateInfo = new RunspacePoolStateInfo(RunspacePoolState.BeforeOpen);
        }

        public RunspacePoolStateInfo RunspacePoolStateInfo { get; private set; }

        /// <summary>
        /// Open and Close only set the state; no runspaces are made, unlike PowerShell.
        /// </summary>
        public void Open()
        {
            RunspacePoolStateInfo = new RunspacePoolStateInfo(RunspacePoolState.Opened);
        }

        public void Close()
        {
            RunspacePoolStateInfo = new RunspacePoolStateInfo(RunspacePoolState.Closed);
        }

        public void Dispose()
        {
            Close();
        }
    }

    public static class RunspaceFactory
    {
        public static RunspacePool CreateRunspacePool()
        {
            return new RunspacePool();
        }
    }
}
