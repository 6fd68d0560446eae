/*
 * Runs a fix action's PowerShell script and reports back to another process when it finishes.
 * Execute resolves a FixScriptExecution, starts the action asynchronously, stores the fix
 * knowledge and problem on the returned synchronization object, and subscribes to its Completed
 * event. When the event fires, FixActionExecutionCompleted detaches itself and decides whether the
 * solution counts as not run. It then publishes a FixActionScriptExecutionCompleted command to the
 * MiteVelProcess target. For a solution that ran, it first writes a Turtle report to the symptoms
 * folder and sends the knowledge and problem serialized with BinaryFormatter; otherwise the
 * command carries no data.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Solution.ServiceCore.Actions;
using Solution.ServiceCore.Helpers;
using Solution.ServiceCore.Synchronization;
using Solution.Types.CommandXME;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.Logger;
using WelbeLio.App;
using WelbeLio.PubSub.ProcessBridge;

namespace Solution.PowerShellBL.Helper
{
    public class FixActionExecutionHelper
    {
        /// <summary>
        /// Returns as soon as the script has been launched; completion is handled later in
        /// FixActionExecutionCompleted. A null payload is only logged.
        /// </summary>
        public static void Execute(ScriptExecutionPayload payload)
        {
            var logger = LoggerEx.Instance;
            logger.Trace(">> FixActionExecutionHelper.Execute()");

            if (payload != null)
            {
                logger.Trace("   Executing payload");
                var scriptMgr = AppCore.ApplicationService.GetInstanceOf<Scripts.FixScriptExecution>();
                // Initialize forwards to the imported script manager, so it has to run before
                // ExecuteAsync.
                scriptMgr.Initialize();
                var action = new FixAction(payload.FixAction);
                var sync = scriptMgr.ExecuteAsync(action, action.Parameters);
                // Knowledge and Tag carry the fix action and problem to the completion handler,
                // which reads them back to build the report and the outgoing payload; Tag must
                // hold a ProblemKnowledge for the casts there.
                sync.Knowledge = payload.FixAction;
                sync.Tag = payload.Problem;

                logger.Trace("   Subscribing to execution completed event");
                sync.Completed += FixActionExecutionCompleted;
            }
            else
            {
                logger.Debug("   Payload was empty - nothing to do.");
            }

            logger.Trace("<< FixActionExecutionHelper.Execute()");
        }


        /// <summary>
        /// Handles every fix execution started by Execute. The handler removes itself first, so a
        /// second raise of Completed on the same object does not publish again.
        /// </summary>
        private static void FixActionExecutionCompleted(BaseSynchronizationObject baseSynchronizationObject)
        {
            var logger = LoggerEx.Instance;
            logger.Debug(">> FixActionExecutionHelper.FixActionExectutionCompleted()");

            // always unsubscribe if they don't need to handle it
            baseSynchronizationObject.Completed -= FixActionExecutionCompleted;

            // Any other synchronization type only logs an error, and nothing is published.
            var sync = baseSynchronizationObject as ActionSynchronizationObject<FixActionKnowledge>;

            if (sync != null)
            {
                var command = new CrossProcessCommandXME();

                // If a solution isn't run, send a specific completion action notice 
                var solutionNotRun = false;
                // DidNotRun true with a null or empty Url makes solutionNotRun true, and only the
                // bare notice is sent. DidNotRun true with a non-empty Url resets it to false, so
                // the URL action is reported like a run script. DidNotRun false also leaves it
                // false.
                if (sync.DidNotRun)
                {
                    solutionNotRun = true;
                    if (sync.Knowledge != null && !string.IsNullOrEmpty(sync.Knowledge.Url))
                    {
                        solutionNotRun = false;
                    }
                }

                if (solutionNotRun)
                {
                    logger.Trace("   The solution did not run");

                    try
                    {
                        logger.Debug("   Starting payload creation");

                        command.Command = "FixActionScriptExecutionCompleted";
                        command.TargetProcess = VCHostProcess.MiteVelProcess;
                        // The not-run notice carries no payload bytes; only the command name and
                        // target identify it.
                        command.Data = null;

                        logger.Debug("   Sending Completed signal for PowerShell execution");
                        CrossModuleCommunication<CrossProcessCommandXME>.Publish(command);
                    }
                    catch (Exception ex)
                    {
                        // Failures are logged and swallowed, so this handler does not rethrow them
                        // to whoever raised Completed.
                        logger.ErrorException("   Failed to create payload for transmission", ex);
                        logger.Error("   {0}", ex.Message);
                    }
                }
                else
                {
                    logger.Trace("   Writing fix action report");
                    // The report is written outside the try block, so an exception while writing
                    // it leaves this handler before any command is published.
                    WriteFixActionReport(sync, logger);

                    // populate the data
                    try
                    {
                        logger.Debug("   Starting payload creation");
                        var payload = new ScriptExecutionPayload
                        {
                            FixAction = sync.Knowledge,
                            Problem = (ProblemKnowledge) sync.Tag
                        };
                        // BinaryFormatter turns the knowledge and problem into bytes for the
                        // command's Data. Both types must be serializable, or Serialize throws and
                        // only the error is logged.
                        var memoryStream = new MemoryStream();
                        var formatter = new BinaryFormatter();
                        formatter.Serialize(memoryStream, payload);

                        command.Command = "FixActionScriptExecutionCompleted";
                        command.TargetProcess = VCHostProcess.MiteVelProcess;
                        command.Data = memoryStream.ToArray();

                        logger.Debug("   Sending Completed signal for PowerShell execution");
                        CrossModuleCommunication<CrossProcessCommandXME>.Publish(command);
                    }
                    catch (Exception ex)
                    {
                        logger.ErrorException("   Failed to create payload for transmission", ex);
                        logger.Error("   {0}", ex.Message);
                    }
                }
            }
            else
            {
                logger.Error("   Synchronization object is not of the expected ActionSynchronizationObject type.");
            }

            logger.Debug("<< FixActionExecutionHelper.FixActionExectutionCompleted()");
        }

        /// <summary>
        /// Builds a SolutionReport Turtle entry listing the solution id, the problem id, any
        /// exceptions, a timestamp and each result, then writes it to the symptoms folder.
        /// Knowledge must be non-null and Tag a ProblemKnowledge, because both Ids are read without
        /// checks.
        /// </summary>
        private static void WriteFixActionReport(ActionSynchronizationObject<FixActionKnowledge> sync,
                                                    LoggerEx logger)
        {
            logger.Trace(">> FixActionExecutionHelper.WriteFixActionReport()");

            var action = sync.Knowledge;
            var problem = (ProblemKnowledge)sync.Tag;

            // The name embeds local time as two-digit month and day, four-digit year, an
            // underscore, then 24-hour hours, minutes and seconds.
            var filename = string.Format("solutionReport_{0:MMddyyyy_HHmmss}.ttl", DateTime.Now);
            var path = Path.Combine(ConfigHelper.SymptomsFolder, filename);

            var builder = new TurtleBuilder();
            builder.BeginEntry(TurtleEntry.SolutionReport);
            builder.AddComponent(TurtleComponent.Solution, action.Id, false);
            builder.AddComponent(TurtleComponent.Problem, problem.Id, false);

            // hasException
            if (sync.Exceptions != null)
            {
                builder.AddExceptions(sync.Exceptions);
            }
            builder.AddTimeStamp();
            if (sync.Results != null)
            {
                int seq = 0;
                // Results must be an object array, as RetrieveResults fills it. Entries are
                // numbered in output order, so three outputs get sequence numbers 0, 1 and 2.
                foreach (var result in (object[])sync.Results)
                {
                    builder.AddResult(seq++, result);
                }
            }

            builder.EndEntry();

            logger.Trace("   Saving out fix action report {0}", path);
            SymptomFolderFileHelper.WriteFileToSymptomsFolder(path, builder.ToString());

            logger.Trace("<< FixActionExecutionHelper.WriteFixActionReport()");
        }
    }
}
