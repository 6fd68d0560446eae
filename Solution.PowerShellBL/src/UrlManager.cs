using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading.Tasks;
using Solution.ServiceCore.Actions;
using Solution.ServiceCore.Contracts;
using Solution.ServiceCore.Synchronization;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.Logger;

namespace Solution.PowerShellBL
{
    [Export(typeof (UrlManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class UrlManager : IKnowledgeActionExecution<FixActionKnowledge>
    {
        private readonly LoggerEx _logger = LoggerEx.Instance;

        public void Initialize()
        {
        }

        #region IActionExecution Members

        public ActionSynchronizationObject<FixActionKnowledge> ExecuteAsync(KnowledgeAction<FixActionKnowledge> action,
                                                                            params string[] parameters)
        {
            var syncObject = new SimpleSynchronizationObject(action);

            try
            {
                // A null Url makes ResourceExists throw; the catch below logs it, and completion
                // is still scheduled.
                if (ResourceExists(action.Knowledge.Url))
                {
                    _logger.Debug("Unable to locate ILaunchBrowser plugin.");
                }
                else
                {
                    _logger.Debug("URL \"{0}\" does not exist!", action.Knowledge.Url);
                }
            }
            catch (Exception ex)
            {
                _logger.ErrorException("Exception launching browser", ex);
            }

            //Add to ensure this method becomes an asynchrounous method
            Action task = () =>
                {
                    // Without the delay, Completed could fire before the caller has attached a
                    // handler to the returned object.
                    System.Threading.Thread.Sleep(150);
                    syncObject.RaiseCompleted();
                };
            // Runs on the thread pool; the returned Task is not kept, so nothing waits on it.
            Task.Factory.StartNew(task);

            return syncObject;
        }

        public bool CanHandleActionUri(string actionUri)
        {
            // A null actionUri throws here, whereas ScriptManager returns false for it.
            string url = actionUri.ToLowerInvariant();
            return url.StartsWith("file://") || url.StartsWith("http://");
        }

        public void Shutdown()
        {
        }

        #endregion

        private Boolean ResourceExists(string url)
        {
            if (url.ToLowerInvariant().StartsWith("file://"))
            {
                string filePath = url.Substring("file://".Length);
                return File.Exists(filePath);
            }
            return true;
        }
    }
}
