/*
 * Registered as one shared module instance that, on its first Initialize, subscribes to two
 * cross-module channels: a query channel keyed "Solution.PowerShellBL", answered with the object
 * AnswerCrossPluginQuestions returns, and a command channel handled on the publishing thread.
 * Queries for fix, diagnostic or web actions resolve the matching executor from
 * AppCore.ApplicationService, initialize it, start the action asynchronously and return its
 * synchronization object, or null when the command is unknown or the data has the wrong type.
 * Commands either shut down the script manager or run a fix action again from a binary-serialized
 * payload.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Solution.PowerShellBL.Helper;
using Solution.PowerShellBL.Interfaces;
using Solution.ServiceCore.Actions;
using Solution.ServiceCore.Contracts;
using Solution.ServiceCore.Helpers;
using Solution.ServiceCore.Synchronization;
using Solution.Types.CommandXME;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.Logger;
using WelbeLio.App;
using WelbeLio.PubSub;
using WelbeLio.Plugins;

namespace Solution.PowerShellBL
{
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ModuleInit : IModuleInit
    {
        private readonly LoggerEx _logger = LoggerEx.Instance;

        /// <summary>
        /// The load message is logged on every call, but the IsInitialized guard means the
        /// subscriptions are made only once.
        /// </summary>
        public void Initialize()
        {
            if (_logger != null)
                _logger.Debug(">>Solution.PowerShellBL is loaded.<<");

            if (!IsInitialized)
            {
                this.IsInitialized = true;

                CrossModuleCommunication<CrossPluginActionCommandXME>.SubscribeForQuery("Solution.PowerShellBL",
                                                              new Func<CrossPluginActionCommandXME, object>(
                                                                  AnswerCrossPluginQuestions));
                CrossModuleCommunication<CrossPluginCommandXME>.Subscribe(HandleCrossPluginCommands, DispatchThread.PublishingThread);
            }
        }

        public void ConfigureLocalization()
        {
        }

        public bool IsInitialized { get; set; }

        /// <summary>
        /// Command names are matched exactly and case-sensitively. Each branch initializes its
        /// executor before checking Data, so the executor is initialized even when Data is missing
        /// or of the wrong type; such queries, like unknown commands, end with null.
        /// </summary>
        protected object AnswerCrossPluginQuestions(CrossPluginActionCommandXME command)
        {
            switch (command.Command)
            {
                case "FixScriptExecution":
                    return ExecuteFixActionScript(command.Data as FixAction);
                case "DiagnosticScriptExecution":
                    {
                        var diagScriptMgr = AppCore.ApplicationService.GetInstanceOf<IKnowledgeDiagnosticActionExecution<DiagnosticActionKnowledge>>();
                        var diagAction = command.Data as DiagnosticAction;
                        diagScriptMgr.Initialize();

                        if (diagAction != null)
                        {
                            // Unlike fix and web actions, a diagnostic action is also passed the
                            // query's SyncObjectAction.
                            var sync2 = diagScriptMgr.ExecuteAsync(command.SyncObjectAction, diagAction, diagAction.Parameters);

                            if (_logger != null)
                            {
                                _logger.Debug("    Diag Action is Executed.<<");
                            }
                            return sync2;
                        }
                    }
                    // Reached only when Data is not a DiagnosticAction, so the query is answered
                    // with null.
                    break;
                case "WebAction":
                    {
                        var webMgr = AppCore.ApplicationService.GetInstanceOf<UrlManager>();
                        var fixAction = command.Data as FixAction;
                        webMgr.Initialize();

                        if (fixAction != null)
                        {
                            var sync3 = webMgr.ExecuteAsync(fixAction, fixAction.Parameters);
                            if (_logger != null)
                            {
                                _logger.Debug("    Web Action is Executed.<<");
                            }
                            return sync3;
                        }
                    }
                    break;
            }

            return null;
        }

        /// <summary>
        /// Data arrives through an as-cast, so a null fixAction here means Data was absent or not a
        /// FixAction, and the result is then null.
        /// </summary>
        private ActionSynchronizationObject<FixActionKnowledge> ExecuteFixActionScript(FixAction fixAction)
        {
            var scriptMgr = AppCore.ApplicationService.GetInstanceOf<Scripts.FixScriptExecution>();
            scriptMgr.Initialize();

            if (fixAction != null)
            {
                var sync = scriptMgr.ExecuteAsync(fixAction, fixAction.Parameters);
                if (_logger != null)
                {
                    _logger.Debug("    Fix Action is Executed.<<");
                }
                return sync;
            }
            return null;
        }

        /// <summary>
        /// Any command other than the two named here is ignored.
        /// </summary>
        private void HandleCrossPluginCommands(CrossPluginCommandXME command)
        {
            switch (command.Command)
            {
                case "shutdownapp":
                    {
                        var scriptManager = AppCore.ApplicationService.GetInstanceOf<IScriptManager>();
                        scriptManager.Shutdown();
                    }
                    break;
                case "ExecuteFixActionCommand":
                    {
                        // The as-cast gives null both for absent Data and for Data of another
                        // type; the else branch logs which type it was.
                        var data = command.Data as byte[];

                        // extra protection because the helper creates a payload without data sometimes
                        if (data != null)
                        {
                            // deserialize data to execute the fix action again
                            _logger.Trace("   Deserializing byte array");
                            var formatter = new BinaryFormatter();
                            // The binder decides how type names in the stream are resolved to
                            // types during Deserialize.
                            formatter.Binder = new PayloadBinder();
                            var memory = new MemoryStream(data);

                            var payloadObject = formatter.Deserialize(memory);

                            _logger.Trace("   Casting to ScriptExecutionPayload");
                            // A deserialized object that is not a ScriptExecutionPayload becomes
                            // null here and is still passed on to
                            // FixActionExecutionHelper.Execute.
                            var payload = payloadObject as ScriptExecutionPayload;

                            _logger.Trace("   Executing fix action based on payload data");
                            FixActionExecutionHelper.Execute(payload);
                        }
                        else
                        {
                            _logger.Error("   Data is not byte array but is {0}", command.Data != null ? command.Data.GetType() : null);
                        }
                    }
                    break;
            }
        }
    }
}
