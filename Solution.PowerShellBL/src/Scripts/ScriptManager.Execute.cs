using System.IO;
using System.Management.Automation;
using System.Threading.Tasks;
using Solution.ServiceCore.Actions;
using Solution.ServiceCore.Synchronization;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace Solution.PowerShellBL.Scripts
{
    public partial class ScriptManager
    {
        /// <summary>
        /// Prepares and starts the action's script from the script folder on the runspace pool in
        /// the background. A script that cannot be read or fails its signature check does not run;
        /// its object completes with DidNotRun set.
        /// </summary>
        private ActionSynchronizationObject<T> Execute<T>(BaseScriptSynchronizationObject<T> synchObject,
            KnowledgeAction<T> action, string[] parameters) where T : ActionKnowledge
        {
            synchObject.Knowledge = action.Knowledge;
            string scriptFile = Path.Combine(_scriptFolder, action.Knowledge.ActionUri ?? string.Empty);

            Task.Run(() =>
            {
                var command = _scriptCommandHelper.CreateCommand(scriptFile, parameters);
                if (command == null)
                {
                    if (_logger != null)
                        _logger.Error("   Unable to create a command for {0}", scriptFile);
                    synchObject.DidNotRun = true;
                    synchObject.AddCustomException(string.Format("Unable to run {0}", action.Knowledge.ActionUri));
                    synchObject.RaiseCompleted();
                    return;
                }

                var powerShell = PowerShell.Create();
                powerShell.RunspacePool = _runspacePool;
                powerShell.Commands.AddCommand(command);
                synchObject.BeginLaunch(powerShell);
            });
            return synchObject;
        }
    }
}
