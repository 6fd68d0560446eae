/*
 * Routes a fix action to one of two MEF-imported executors: the script manager when the knowledge
 * has an ActionUri, otherwise the URL manager when it has a Url. Each import of this part gets its
 * own instance, and Shutdown forwards to whichever managers were composed.
 */
using System.ComponentModel.Composition;
using Solution.PowerShellBL.Interfaces;
using Solution.ServiceCore.Actions;
using Solution.ServiceCore.Contracts;
using Solution.ServiceCore.Synchronization;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.Logger;

namespace Solution.PowerShellBL
{
    /// <summary>
    /// It handles the execution of knowledge fix actions
    /// </summary>
    [Export(typeof(IKnowledgeActionExecution<FixActionKnowledge>))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class KnowledgeActionExecutor : IKnowledgeActionExecution<FixActionKnowledge>
    {
        private readonly LoggerEx _logger = LoggerEx.Instance;

        [Import]
        private IScriptManager _scriptManager;
        [Import]
        private UrlManager _urlManager;

        public void Initialize()
        { }

        /// <summary>
        /// ActionUri is checked first, so knowledge with both an ActionUri and a Url goes to the
        /// script manager. With neither, the call logs and returns null, which callers have to
        /// handle.
        /// </summary>
        public ActionSynchronizationObject<FixActionKnowledge> ExecuteAsync(KnowledgeAction<FixActionKnowledge> action, params string[] parameters)
        {
            if (!string.IsNullOrEmpty(action.Knowledge.ActionUri)) {
                return _scriptManager.ExecuteAsync(action, parameters);
            }   
            if(!string.IsNullOrEmpty(action.Knowledge.Url)) {
                return _urlManager.ExecuteAsync(action, parameters);
            }
            if (_logger != null) 
            {
                _logger.Debug(" The fix action has neither uri nor url!");
            }
            return null;
        }

        /// <summary>
        /// Accepts every URI, including null, because the choice of executor happens in
        /// ExecuteAsync.
        /// </summary>
        public bool CanHandleActionUri(string actionUri)
        {
            return true;
        }

        public void Shutdown()
        {
            if (_scriptManager != null) 
            {
                _scriptManager.Shutdown();   
            }
            if (_urlManager != null) 
            {
                _urlManager.Shutdown();
            }
        }
    }
}
