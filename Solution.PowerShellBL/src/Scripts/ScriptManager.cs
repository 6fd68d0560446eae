/*
 * Runs diagnostic and fix actions as PowerShell scripts through one runspace pool, which the
 * shared MEF instance opens in its constructor. Each ExecuteAsync overload wraps the action in a
 * matching synchronization object and passes it, with the action and parameters, to Execute,
 * returning that result. CanHandleActionUri accepts a URI only when it names an existing .ps1 file
 * under the configured scripts folder. Shutdown closes and disposes the pool only while it is
 * open.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Solution.PowerShellBL.Interfaces;
using Solution.ServiceCore.Actions;
using Solution.ServiceCore.Contracts;
using Solution.ServiceCore.Helpers;
using Solution.ServiceCore.Synchronization;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.Logger;

namespace Solution.PowerShellBL.Scripts
{
    [Export(typeof(IScriptManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class ScriptManager : IScriptManager
    {
        /// <summary>
        /// Static, so one lock is shared by every instance and two threads cannot both close the
        /// same pool in Shutdown.
        /// </summary>
        private static readonly Object LockObject = new object();
        private readonly LoggerEx _logger = LoggerEx.Instance;
        /// <summary>
        /// Opened once in the constructor and released only by Shutdown.
        /// </summary>
        private readonly RunspacePool _runspacePool;
        /// <summary>
        /// MEF sets this after construction, so it is still null inside the constructor.
        /// </summary>
        [Import]
        private IScriptCommandHelper _scriptCommandHelper;
        /// <summary>
        /// Read once at construction, so a later change to the configured folder is not seen.
        /// </summary>
        private readonly string _scriptFolder;

        public ScriptManager()
        {
            _runspacePool = RunspaceFactory.CreateRunspacePool();
            _runspacePool.Open();
            _scriptFolder = ConfigHelper.ScriptsFolder;
        }
               
        #region IActionExecution Members
              

        public ActionSynchronizationObject<DiagnosticActionKnowledge> ExecuteAsync(
            KnowledgeAction<DiagnosticActionKnowledge> action, params string[] parameters)
        {
            if (_logger != null)
                _logger.Trace(">> ScriptManager.ExecuteAsync(Diagnostic Action: {0})", action.Knowledge.Title);
            
            // No callback and no FeedbackDetecting copy here, unlike the overload below.
            var synchObject = new DiagnosticSynchronizationObject(action);

            if (_logger != null)
                _logger.Trace("<< ScriptManager.ExecuteAsync(Diagnostic Action: {0})", action.Knowledge.Title);
            return Execute(synchObject, action, parameters);
        }
        
        public ActionSynchronizationObject<DiagnosticActionKnowledge> ExecuteAsync(
            Action<BaseSynchronizationObject> SyncObjectAction,
            KnowledgeAction<DiagnosticActionKnowledge> action, params string[] parameters)
        {
            if (_logger != null)
                _logger.Trace(">> ScriptManager.ExecuteAsync(Diagnostic Action: {0})", action.Knowledge.Title);
            
            // Copies the action's FeedbackDetecting flag onto the synchronization object before it
            // is handed to Execute.
            var synchObject = new DiagnosticSynchronizationObject(action) {FeedbackDetecting = action.FeedbackDetecting};
            // Subscribes before Execute starts, so a completion raised during Execute still
            // reaches the callback.
            synchObject.Completed += SyncObjectAction.Invoke;

            if (_logger != null)
                _logger.Trace("<< ScriptManager.ExecuteAsync(Diagnostic Action: {0})", action.Knowledge.Title);
            return Execute(synchObject, action, parameters);
        }

        public ActionSynchronizationObject<FixActionKnowledge> ExecuteAsync(KnowledgeAction<FixActionKnowledge> action,
                                                                            params string[] parameters)
        {
            if (_logger != null)
                _logger.Trace(">> ScriptManager.ExecuteAsync(Fix Action: {0})", action.Knowledge.Title);

            // Fix actions have no callback overload, so callers subscribe to Completed on the
            // returned object themselves.
            var synchObject = new FixSynchronizationObject(action);

            if (_logger != null)
                _logger.Trace("<< ScriptManager.ExecuteAsync(Fix Action: {0})", action.Knowledge.Title);
            return Execute(synchObject, action, parameters);
        }

        /// <summary>
        /// Virtual so a derived manager can widen or narrow which URIs it accepts.
        /// </summary>
        public virtual bool CanHandleActionUri(string actionUri)
        {
            if (_logger != null)
                _logger.Trace(">> ScriptManager.CanHandleActionUri()");
            
            try
            {
                // Rejected before Path.Combine, which throws on a null argument.
                if (string.IsNullOrWhiteSpace(actionUri))
                    return false;

                // A relative URI such as "net\check.ps1" resolves to
                // "<ScriptsFolder>\net\check.ps1"; Path.Combine returns a rooted URI unchanged.
                string fullPath = Path.Combine(_scriptFolder, actionUri);

                // The extension test is case-insensitive, so "Check.PS1" passes, and it runs
                // first, so a non-.ps1 URI never touches the disk.
                if (actionUri.ToLowerInvariant().EndsWith(".ps1") && File.Exists(fullPath))
                {
                    if (_logger != null)
                        _logger.Trace("   {0} can be handled", actionUri);
                    return true;
                }
                if (_logger != null)
                    _logger.Trace("   {0} is either missing or not a .ps1 file", actionUri);
                return false;
            }
            finally
            {
                // Runs on every early return and when Path.Combine throws on invalid path
                // characters.
                if (_logger != null)
                    _logger.Trace("<< ScriptManager.CanHandleActionUri()");
            }
        }

        public void Shutdown()
        {
            lock (LockObject)
            {
                if (_logger != null)
                    _logger.Trace(">> ScriptManager.Shutdown");
                // A pool that never opened or is already closed is left alone, so a repeated call
                // only writes trace lines.
                if (_runspacePool.RunspacePoolStateInfo.State == RunspacePoolState.Opened)
                {
                    if (_logger != null)
                        _logger.Debug("   Shutting down PowerShell runspaces");
                    _runspacePool.Close();
                    _runspacePool.Dispose();
                }
                if (_logger != null)
                    _logger.Trace("<< ScriptManager.Shutdown");
            }
        }

        #endregion

        /// <summary>
        /// Empty because the constructor already opens the pool.
        /// </summary>
        public void Initialize()
        {
        }
    }
}
