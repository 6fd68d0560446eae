/*
 * Exposes diagnostic actions under the IKnowledgeDiagnosticActionExecution contract, with a new
 * instance for each import, and passes each request straight to the inherited script manager.
 */
using System.ComponentModel.Composition;
using Solution.ServiceCore.Actions;
using Solution.ServiceCore.Contracts;
using Solution.ServiceCore.Synchronization;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.Logger;
using System;

namespace Solution.PowerShellBL.Scripts
{
    /// <summary>
    /// To give to the client ability to launch diagnostic actions.
    /// </summary>
    [Export(typeof(IKnowledgeDiagnosticActionExecution<DiagnosticActionKnowledge>))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DiagnosticScriptExecution : BaseScriptExecution, IKnowledgeDiagnosticActionExecution<DiagnosticActionKnowledge>
    {
        private readonly LoggerEx _logger = LoggerEx.Instance;

        /// <summary>
        /// Returns the script manager's synchronization object unchanged; nothing is awaited here.
        /// </summary>
        public ActionSynchronizationObject<DiagnosticActionKnowledge> ExecuteAsync(KnowledgeAction<DiagnosticActionKnowledge> action, params string[] parameters)
        {
            var sync= ScriptManager.ExecuteAsync(action, parameters);

            return sync;
        }


        /// <summary>
        /// Works like the other overload, but also hands the callback to the script manager, which
        /// decides when to invoke it with the synchronization object.
        /// </summary>
        public ActionSynchronizationObject<DiagnosticActionKnowledge> ExecuteAsync(Action<BaseSynchronizationObject> SyncObjectAction, KnowledgeAction<DiagnosticActionKnowledge> action, params string[] parameters)
        {
            var sync = ScriptManager.ExecuteAsync(SyncObjectAction, action, parameters);

            return sync;
        }
    }

    /// <summary>
    /// Implements the interface for synchronization object that communicates with the engine
    /// about diagnostic actions.
    /// </summary>
    public class DiagnosticSynchronizationObject :
        BaseScriptSynchronizationObject<DiagnosticActionKnowledge>
    {
        /// <summary>
        /// Fixes the knowledge type to DiagnosticActionKnowledge and adds no behaviour of its own.
        /// </summary>
        public DiagnosticSynchronizationObject(KnowledgeAction<DiagnosticActionKnowledge> action)
            : base(action)
        { }
    } 
}
