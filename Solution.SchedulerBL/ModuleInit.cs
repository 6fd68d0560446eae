/*
 * Builds one InferenceEngine, and only in the VCService host. It seeds the engine with the
 * knowledge store for the user's language and the saved user context, hands it to a
 * SymptomsWatcher, and subscribes so that a shutdownapp command stops the watcher.
 */
using System;
using System.ComponentModel.Composition;
using Solution.InferenceEngineCore.InferenceEngine;
using Solution.ServiceCore.Helpers;
using Solution.ServiceCore.Watchers;
using Solution.Types.Logger;
using WelbeLio.App;
using WelbeLio.Plugins;
using WelbeLio.PubSub;

namespace Solution.SchedulerBL
{
    /// <summary>
    /// In the service host: loads the knowledge store and the user context into the inference
    /// engine and feeds it every symptom file dropped in the Symptoms folder.
    /// </summary>
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ModuleInit : IModuleInit
    {
        private readonly LoggerEx _logger = LoggerEx.Instance;
        private SymptomsWatcher _symptomsWatcher;

        public bool IsInitialized { get; private set; }

        public InferenceEngine Engine { get; private set; }

        public void ConfigureLocalization()
        {
        }

        public void Initialize()
        {
            // In other host processes this returns without setting IsInitialized. IsInitialized is
            // set before the try, so a start that throws is not attempted again on a later call.
            if (IsInitialized || AppCore.HostProcess != VCHostProcess.VCService)
                return;
            IsInitialized = true;

            try
            {
                Engine = new InferenceEngine();
                // The user context file is initialized before the language and the stored context
                // are read from it.
                UserContextHelper.InitializeFile();
                Engine.InitializeWithContextTtl(KnowledgeStoreFileHelper.ReadContent(UserContextHelper.Language),
                    UserContextFileHelper.ReadContext());

                // If any earlier step throws, the watcher is never created and the subscription is
                // never made, but Engine may already be set.
                _symptomsWatcher = new SymptomsWatcher(Engine);
                _symptomsWatcher.Start();
                CrossModuleCommunication<CrossPluginCommandXME>.Subscribe(OnCrossPluginCommand, DispatchThread.PublishingThread);
            }
            catch (Exception ex)
            {
                _logger.ErrorException("Solution.SchedulerBL failed to start the inference engine", ex);
            }
        }

        private void OnCrossPluginCommand(CrossPluginCommandXME command)
        {
            // The null check covers a start that failed before the watcher was created.
            if (command.Command == "shutdownapp" && _symptomsWatcher != null)
            {
                _symptomsWatcher.Shutdown();
            }
        }
    }
}
