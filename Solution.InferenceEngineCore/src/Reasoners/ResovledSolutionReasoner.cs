/*
 * Records which diagnostics have been marked resolved and answers whether a given one has been,
 * keeping the data as RDF triples in a Turtle text that ResolvedSolutionHelper reads and writes.
 * Each public call first reloads that stored text into the in-memory SolutionContext graph.
 * SaveNoteToContext then adds a note entry and writes the whole graph back, while
 * IsSolutionHasbeenResolved searches the graph for a report carrying the id. The
 * _contextLoadFailed flag, set by each reload, stops a save from writing after a failed read.
 */
using System;
using System.Linq;

using Solution.InferenceEngineCore.Graphs;
using Solution.ServiceCore.Helpers;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using VDS.RDF;
using Solution.Types.Logger;

namespace Solution.InferenceEngineCore.Reasoners
{
    public class ResovledSolutionReasoner : BaseReasoner
    {
        private readonly LoggerEx _logger = LoggerEx.Instance;

        /// <summary>
        /// Reset on every reload and set only when reading or parsing the stored context throws;
        /// SaveNoteToContext checks it so a graph that could not be loaded is never written back
        /// over the stored content.
        /// </summary>
        private bool _contextLoadFailed;

        public ResovledSolutionReasoner()
        {
            SolutionContext = new ResolvedSolutionGraph();
        }

        ResolvedSolutionGraph SolutionContext { get; set; }

        public void SaveNoteToContext(string diagnosticId)
        {
            try
            {
                if (!string.IsNullOrEmpty(diagnosticId))
                {
                    // Loads the stored context before the new note is added, so the file written
                    // afterwards carries the earlier entries too.
                    InitializeWithContextTtl();
                    if (_contextLoadFailed)
                    {
                        return;
                    }

                    // For diagnosticId "D42" the note subject becomes "D42ResovledSolution".
                    var subject = string.Format("{0}ResovledSolution", diagnosticId);
                    var turtleBuilder = new TurtleBuilder();
                    turtleBuilder.BeginEntry(TurtleEntry.Note, subject);
                    turtleBuilder.AddComponent(TurtleComponent.HasDiagnosticsId, diagnosticId, true);
                    turtleBuilder.AddTimeStamp();
                    turtleBuilder.EndEntry();

                    // The note is parsed into its own graph, then each triple is copied with
                    // CopyTriple so its nodes belong to SolutionContext before being asserted
                    // there.
                    var newSolutionGraph = new ResolvedSolutionGraph();
                    newSolutionGraph.LoadFromTurtleString(turtleBuilder.ToString());
                    SolutionContext.Assert(newSolutionGraph.Triples.Select(t => t.CopyTriple(SolutionContext)));

                    // Serializes the entire SolutionContext, not just the new note.
                    SaveContentToFile();
                }
            }
            catch (Exception ex)
            {
                if ((_logger != null))
                {
                    _logger.Debug("ResovledSolutionReasoner SaveNoteToContext function has exception :" + ex.Message);
                }
            }

        }

        /// <summary>
        /// Returns false for a null or empty id without reading the file; a failed reload is only
        /// logged here and the search runs on whatever the graph already holds.
        /// </summary>
        public bool IsSolutionHasbeenResolved(string diagnosticId)
        {
            bool ret = false;

            if (!string.IsNullOrEmpty(diagnosticId))
            {
                InitializeWithContextTtl();

                var subjectNodes = GetSubjectNodesOfType(SolutionContext, "sc:SolutionReport");

                foreach (var node in subjectNodes)
                {
                    // Only the first diagnostics triple of each report is checked, compared to the
                    // id by exact, case-sensitive string equality.
                    var diagtriple = (from triple in SolutionContext.GetTriplesWithSubjectPredicate(node, SolutionContext.DiagnosticsNode)
                                      select triple).FirstOrDefault();

                    if((diagtriple != null) && (diagtriple.Object.ToString().Equals(diagnosticId)))
                    {
                        ret = true;
                        break;
                    }
                }
            }
            return ret;
        }

        private void SaveContentToFile()
        {
            var content = TerraGraph.SaveGraphAsTurtleString(SolutionContext);
            ResolvedSolutionHelper.WriteStringToFile(content);
        }

        private void InitializeWithContextTtl()
        {
            try
            {
                _contextLoadFailed = false;
                var contextTtl = ResolvedSolutionHelper.ReadFileToString();
                // Empty or whitespace-only content is logged but not treated as a failure, so a
                // later save still proceeds.
                if (!string.IsNullOrWhiteSpace(contextTtl))
                {
                    SolutionContext.LoadFromTurtleString(contextTtl);
                }
                else
                {
                    _logger.Debug("InferenceEngine: Resolved solution context data is empty");
                }
            }
            catch (Exception ex)
            {
                if ((_logger != null))
                {
                    _logger.Debug("ResovledSolutionReasoner InitializeWithContextTtl function has exception :" + ex.Message);
                }
                _contextLoadFailed = true;
            }
        }

        public override void UpdateAlertedProblemEntryForUesrContext(AlertedProblemKnowledge alertedProblem)
        {
            //no need to update userContext.
        }
    }
}
