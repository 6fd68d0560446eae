/*
 * Provides the shared Initialize, Shutdown and CanHandleActionUri behaviour for script executors
 * by forwarding each call to the MEF-imported script manager.
 */
using System.ComponentModel.Composition;
using Solution.PowerShellBL.Interfaces;
using Solution.ServiceCore.Actions;
using Solution.ServiceCore.Contracts;
using Solution.ServiceCore.Synchronization;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.Logger;
using System.Management.Automation;

namespace Solution.PowerShellBL.Scripts
{
    /// <summary>
    /// Abstract class that holds common members between scripts and fix scripts.
    /// </summary>
    public abstract class BaseScriptExecution
    {
        /// <summary>
        /// Set by MEF composition; calling any method before the part is composed throws
        /// NullReferenceException.
        /// </summary>
        [Import]
        protected IScriptManager ScriptManager;

        public void Initialize()
        {
            ScriptManager.Initialize();
        }

        public void Shutdown()
        {
            ScriptManager.Shutdown();
        }

        public bool CanHandleActionUri(string actionUri)
        {
            return ScriptManager.CanHandleActionUri(actionUri);
        }
    } 
}
