/*
 * Starts a fix action through the registered knowledge-action executor and, once the run
 * completes, appends a .ttl solution report for it. Execute wraps the knowledge in a FixAction and
 * stores the knowledge and problem on the returned synchronization object. It also hooks
 * WriteFixActionReport to Completed. That handler reads both values back and passes them to
 * SaveSolutionReport, which builds one entry and appends it to a timestamped file in the symptoms
 * folder.
 */
using Solution.ServiceCore.Actions;
using Solution.ServiceCore.Contracts;
using Solution.ServiceCore.Helpers;
using Solution.ServiceCore.Synchronization;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using System;
using System.ComponentModel.Composition;
using System.IO;
using TerraAPI.Factory;
using static WelbeLio.App.AppCore;

namespace TerraBL.Factory 
{
	[Export(typeof(IFixFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class FixFactory : IFixFactory
	{
        public FixFactory() { }

	    public ActionSynchronizationObject<FixActionKnowledge> Execute(FixActionKnowledge fixAction, ProblemKnowledge problem)
	    {
            // The executor comes from the application service locator; when none is registered,
            // Execute returns null and no action runs.
            var knowledgeAction = ApplicationService.GetInstanceOf<IKnowledgeActionExecution<FixActionKnowledge>>();
	        if (knowledgeAction != null)
	        {
                var action = new FixAction(fixAction);
                var sync = knowledgeAction.ExecuteAsync(action, null);
                sync.Knowledge = (FixActionKnowledge)fixAction;
                // Tag carries the problem so the completion handler can cast it back when writing
                // the report.
                sync.Tag = problem;
                sync.Completed += WriteFixActionReport;
                return sync;
	        }

	        return null;
	    }

        public void SaveSolutionReport(FixActionKnowledge knowledge, ProblemKnowledge problem, BaseSynchronizationObject sync)
        {
            var now = DateTime.Now;
            // The name holds month, day, four-digit year, then 24-hour time to the second, so two
            // reports saved within the same second share one file and are appended together.
            var timeStamp = string.Format("solutionReport_{0}.ttl", string.Format("{0:MMddyyyy_HHmmss}", now));
            var solutionFile = Path.Combine(ConfigHelper.SymptomsFolder, timeStamp);
            var solutionBuilder = new TurtleBuilder();
            solutionBuilder.BeginEntry(TurtleEntry.SolutionReport, null);
            solutionBuilder.AddComponent(TurtleComponent.Solution, knowledge.Id, false);
            solutionBuilder.AddComponent(TurtleComponent.Problem, problem.Id, false);

            if (sync.Exceptions != null)
            {
                solutionBuilder.AddExceptions(sync.Exceptions);
            }

            solutionBuilder.AddTimeStamp();
            
            // Results are numbered from zero in the order the synchronization object yields them.
            var i = 0;
            if (sync.Results != null)
            {
                foreach (var result in sync.Results)
                {
                    solutionBuilder.AddResult(i++, result);
                }
            }

            solutionBuilder.EndEntry();

            // Any exception from writing is swallowed, so that report is lost and the caller is
            // not told.
            try
            {
                File.AppendAllText(solutionFile, solutionBuilder.ToString());
            }
            catch { }
        }

        private void WriteFixActionReport(BaseSynchronizationObject sync)
        {
            // A synchronization object of any other type is ignored and stays subscribed.
            var fixActionSync = sync as ActionSynchronizationObject<FixActionKnowledge>;
            if (fixActionSync != null)
            {
                // Unsubscribing first means a later Completed raise on the same object writes no
                // second report.
                sync.Completed -= WriteFixActionReport;
                SaveSolutionReport(fixActionSync.Knowledge, (ProblemKnowledge) fixActionSync.Tag, sync);
            }
        }
    }
}
