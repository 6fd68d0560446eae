using System.Management.Automation;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace Solution.PowerShellBL.Scripts
{
    public partial class BaseScriptSynchronizationObject<T> where T : ActionKnowledge
    {
        /// <summary>
        /// Running raises Started; a finished invocation collects the output and errors and raises
        /// Completed.
        /// </summary>
        private void PowerShellInvocationStateChanged(object sender, PSInvocationStateChangedEventArgs e)
        {
            // States other than Running and the three end states, such as Stopping, are ignored.
            switch (e.InvocationStateInfo.State)
            {
                case PSInvocationState.Running:
                    RaiseStarted();
                    break;
                case PSInvocationState.Completed:
                case PSInvocationState.Failed:
                case PSInvocationState.Stopped:
                    // Unsubscribes before cleanup so that later events from this instance no
                    // longer reach the handler once it is disposed.
                    _powerShell.InvocationStateChanged -= PowerShellInvocationStateChanged;
                    RetrieveResults();
                    // Reason is passed for every end state; on a normal Completed it is usually
                    // null.
                    LogError(_powerShell.Streams.Error, e.InvocationStateInfo.Reason);
                    // Results and errors are read before Dispose because the streams belong to
                    // this instance, and Completed is raised only after cleanup.
                    _powerShell.Dispose();
                    RaiseCompleted();
                    break;
            }
        }
    }
}
