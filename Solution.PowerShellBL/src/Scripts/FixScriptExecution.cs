/*
 * Runs fix actions through the inherited script manager and defines the serializable
 * synchronization object for fix scripts.
 */
using System;
using System.ComponentModel.Composition;
using Solution.ServiceCore.Actions;
using Solution.ServiceCore.Contracts;
using Solution.ServiceCore.Synchronization;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace Solution.PowerShellBL.Scripts
{
    /// <summary>
    /// Exported without a contract type, so MEF registers it under FixScriptExecution itself, the
    /// type FixActionExecutionHelper.Execute requests. NonShared gives each request a new instance.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class FixScriptExecution : BaseScriptExecution, IKnowledgeActionExecution<FixActionKnowledge>
    {
        public ActionSynchronizationObject<FixActionKnowledge> ExecuteAsync(KnowledgeAction<FixActionKnowledge> action, params string[] parameters)
        {
            return ScriptManager.ExecuteAsync(action, parameters);
           
        }
    }

    /// <summary>
    /// Implements the interface for synchronization object that communicates with the engine
    /// about fix actions.
    /// </summary>
    [Serializable]
    public class FixSynchronizationObject : BaseScriptSynchronizationObject<FixActionKnowledge>
    {
        /// <summary>
        /// The class carries its own [Serializable] attribute because the attribute is not
        /// inherited from the base class; without it, instances could not be binary-serialized.
        /// </summary>
        public FixSynchronizationObject(KnowledgeAction<FixActionKnowledge> action)
            : base(action)
        { }
    } 
}
