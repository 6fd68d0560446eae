/*
 * Keeps three RDF graphs (user context, solution knowledge and inferences) and gives reasoner
 * subclasses ways to load, assert, retract and query them. UpdateContext is the main write path.
 * It parses incoming Turtle into a scratch graph, logs diagnostic, dismissal and solution metrics
 * by comparing that graph with the current context, retracts either whole subjects or
 * subject-predicate pairs, and then asserts copies of the new triples. Schedule, dismissal,
 * alerted-problem and component lookups read back from the user context. Inference assertions pass
 * through a language filter driven by LanguageString, and UpdateContextInfo sets that value along
 * with country and region, so it should run before filtered assertions or regional checks.
 */
#region Imports
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using Solution.InferenceEngineCore.Graphs;
using Solution.InferenceEngineCore.Helpers;
using Solution.ServiceCore.Helpers;
using Solution.ServiceCore.LogEntries;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.Logger;
using WelbeLio.APIs;
using static WelbeLio.App.AppCore;
using WelbeLio.WcfLocalization;
using VDS.RDF;
using VDS.RDF.Nodes;
using VDS.RDF.Parsing;
using VDS.RDF.Writing;
using DiagnosticActionKnowledge = Solution.Types.InferenceEngine.KnowledgeClasses.DiagnosticActionKnowledge;
using ProblemKnowledge = Solution.Types.InferenceEngine.KnowledgeClasses.ProblemKnowledge;
using RdfConverter = Solution.InferenceEngineCore.Helpers.RdfConverter;
using Solution.Types.InferenceEngine;
#endregion

namespace Solution.InferenceEngineCore.Reasoners
{
    /// <summary>
    /// Shared graph handling, context updates, metrics logging and localization filtering for
    /// reasoners; subclasses supply inference and alert handling.
    /// </summary>
    public abstract class BaseReasoner : ISolutionReasoner
    {
        /// <summary>
        /// Several methods catch exceptions, log them through this logger and return a default
        /// value instead of rethrowing, so failures often show only in the log.
        /// </summary>
        private readonly LoggerEx _logger = LoggerEx.Instance;

        /// <summary>
        /// Full predicate URIs. IsLocalizedTriple compares a predicate node's string form against
        /// the Description, Title and ProgressText values, so those three must match the expanded
        /// URI exactly.
        /// </summary>
        protected const string DescriptionPredicateUriString = "http://sony.com/Terra/0.1/Description";
        protected const string TitlePredicateUriString = @"http://sony.com/Terra/0.1/Title";
        protected const string FixActionPredicateUriString = @"http://sony.com/Terra/0.1/FixAction";
        protected const string FixActionProgressText = "http://sony.com/Terra/0.1/ProgressText";
        protected const string SolutionPredicateUriString = "http://sony.com/Terra/0.1/Solution";

        /// <summary>
        /// Static, so changing KnowledgeStorePath affects every reasoner instance in the process.
        /// </summary>
        private static string _knowledgeStorePath = ConfigHelper.KnowledgeStoreFolder;
        /// <summary>
        /// Filled by MEF composition when this instance is composed; the metric calls in this class
        /// go through a static LogItem entry point instead of this field.
        /// </summary>
        [Import] public IMetricsLog _metricLog;

        /// <summary>
        /// Backing field for LanguageString; null means no language has been set yet.
        /// </summary>
        private string _languageString;

        /// <summary>
        /// AllowDefault lets composition leave this null when no export exists; UpdateContextInfo
        /// then fetches an instance from the application service on first need.
        /// </summary>
        [Import(typeof(ILocalizationVCAgentServiceContract), AllowRecomposition = true, AllowDefault = true)]
        private ILocalizationVCAgentServiceContract _localizationVCAgentService;

        /// <summary>
        /// Starting with empty graphs lets every query and assert method run before
        /// InitializeWithContextTtl without null checks.
        /// </summary>
        protected BaseReasoner()
        {
            UserContext = new UserContextGraph();
            SolutionKnowledge = new SolutionsGraph();
            Inferences = new InferencesGraph();
        }

        /// <summary>
        /// Subclasses decide how an alerted problem is recorded in the user context.
        /// </summary>
        public abstract void UpdateAlertedProblemEntryForUesrContext(AlertedProblemKnowledge alertedProblem);

        /// <summary>
        /// Initialized once from configuration and shared by all reasoners, because the backing
        /// field is static.
        /// </summary>
        public static string KnowledgeStorePath
        {
            get { return _knowledgeStorePath; }
            set { _knowledgeStorePath = value; }
        }

        /// <summary>
        /// Read-only and not cached; each read goes back to the configuration helper.
        /// </summary>
        public static string UserContextFilePath
        {
            get { return ConfigHelper.UserContextFullPath; }
        }

        /// <summary>
        /// Always starts from fresh graphs, so a blank or unparsable input leaves that graph empty
        /// instead of keeping earlier data.
        /// </summary>
        public void InitializeWithContextTtl(string knowledgeStoreTtl, string userContextTtl)
        {
            UserContext = new UserContextGraph();
            Inferences = new InferencesGraph();
            SolutionKnowledge = new SolutionsGraph();

            // Each load has its own try so a bad knowledge store does not stop the user context
            // from loading.
            try
            {
                // An empty knowledge store is logged at Error level, while an empty user context
                // below is only a Debug message. Both leave their graph empty.
                if (!string.IsNullOrWhiteSpace(knowledgeStoreTtl))
                {
                    SolutionKnowledge.LoadFromTurtleString(knowledgeStoreTtl);
                }
                else
                {
                    _logger.Error("InferenceEngine: Knowledge data is empty");
                }
            }
            catch (Exception ex)
            {
                // The exception message is appended with no separator, and the error is not
                // rethrown, so the caller cannot tell that the load failed.
                _logger.Debug("InferenceEngine: Load KnoeledgeStore Context has exception" + ex.Message);
            }

            try
            {
                if (!string.IsNullOrWhiteSpace(userContextTtl))
                {
                    UserContext.LoadFromTurtleString(userContextTtl);
                }
                else
                {
                    _logger.Debug("InferenceEngine: User Context data is empty");
                }
            }
            catch (Exception ex)
            {
                _logger.Debug("InferenceEngine: Load User Context has exception" + ex.Message);
            }
        }

        /// <summary>
        /// The public setters let callers swap a whole graph. Methods here read the property each
        /// time, so a swap takes effect on the next call.
        /// </summary>
        public InferencesGraph Inferences { get; set; }
        public UserContextGraph UserContext { get; set; }
        public SolutionsGraph SolutionKnowledge { get; set; }


        public string LanguageString
        {
            get
            {
                // Falls back to "en" when no language was set; setting null restores that fallback
                // on the next read.
                if (_languageString == null)
                {
                    _languageString = "en";
                }
                return _languageString;
            }
            set { _languageString = value; }
        }

        /// <summary>
        /// ConsolidateProblemWithRegionalSolutions calls Equals on RegionString, so it needs a
        /// non-null value by then. UpdateContextInfo sets it, possibly to an empty string when the
        /// component has no region.
        /// </summary>
        public string RegionString { get; set; }
        public string CountryString { get; set; }
        /// <summary>
        /// These parser and writer instances are reused across calls on one reasoner; every Turtle
        /// load in this class parses through TurtleParser.
        /// </summary>
        protected VDS.RDF.Writing.CompressingTurtleWriter CompressedTurtleWriter = new CompressingTurtleWriter();
        protected SparqlQueryParser Parser = new SparqlQueryParser();
        protected TurtleParser TurtleParser = new TurtleParser();

        #region Graph loading functions

        /// <summary>
        /// Parse errors are rethrown to the caller unchanged, and the reader is not closed when
        /// parsing throws.
        /// </summary>
        public Graph LoadFromTurtleString(string turtleString)
        {
            try
            {
                // The result is a standalone graph; nothing is merged into UserContext,
                // SolutionKnowledge or Inferences.
                var testUserAssertion = new Graph();
                var strr = new StringReader(turtleString);
                TurtleParser.Load(testUserAssertion, strr);
                strr.Close();
                return testUserAssertion;
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region Solution ID lookup

        /// <summary>
        /// Matches each solution's action name, upper-cased, against solutionNames, so the caller
        /// must pass upper-case names; e.g. action "Reboot" matches only "REBOOT".
        /// </summary>
        public List<string> GetSolutionIDs(string[] solutionNames)
        {
            var solutionIdList = new List<string>();

            try
            {
                // Solutions are the subjects typed as Solution in the knowledge graph; each is
                // checked independently.
                List<Triple> solutions =
                    SolutionKnowledge.GetTriplesWithPredicateObject(SolutionKnowledge.RdfTypeNode,
                                                                    SolutionKnowledge.SolutionNode).ToList();
                if (solutions != null)
                {
                    Triple triple;
                    string name;

                    foreach (Triple solutionTriple in solutions)
                    {
                        // Only the first action triple of a solution is considered, even if the
                        // solution has several.
                        triple = SolutionKnowledge.GetTriplesWithSubjectPredicate(solutionTriple.Subject,
                                                                                  SolutionKnowledge.ActionUriNode).
                            FirstOrDefault();
                        
                        if(triple != null)
                        {
                            // The cast throws if the action object is not a literal; the catch
                            // below then returns only the IDs gathered so far.
                            name = ((LiteralNode) triple.Object).Value;
                            
                            // A null solutionNames array makes Contains throw; the catch then logs
                            // the error and returns the list built so far.
                            if(!String.IsNullOrEmpty(name) && solutionNames.Contains(name.ToUpperInvariant()))
                            {
                                // IDs are returned in terse prefixed form, not as full URIs.
                                solutionIdList.Add(solutionTriple.Subject.ForceTerseNamespace());
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Debug("Failed to get solution IDs {0}", ex.Message);
            }
            return solutionIdList;
        }

        #endregion

        #region Graph utility functions

        /// <summary>
        /// The argument is treated as a file path; parse and IO errors propagate to the caller.
        /// </summary>
        protected Graph LoadGraphFromTurtleFile(string turtleFileName)
        {
            var fileGraph = new Graph();
            TurtleParser.Load(fileGraph, turtleFileName);
            return fileGraph;
        }

        /// <summary>
        /// Same parsing as LoadFromTurtleString but without the catch-and-rethrow wrapper; errors
        /// reach the caller directly.
        /// </summary>
        protected Graph LoadGraphFromTurtleString(string turtleString)
        {
            var strr = new StringReader(turtleString);
            var fileGraph = new Graph();
            TurtleParser.Load(fileGraph, strr);
            strr.Close();
            return fileGraph;
        }

        
        /// <summary>
        /// Retract removes only triples equal to the parsed ones. A context triple with the same
        /// subject and predicate but a different object stays.
        /// </summary>
        public virtual void RetractContext(string turtleStringAssertions)
        {
            Graph g = LoadGraphFromTurtleString(turtleStringAssertions);
            UserContext.Retract(g.Triples);
        }

       
        /// <summary>
        /// subjectId is resolved through UserContext.CreateUriNode. Triples where this node appears
        /// only as an object are left in place.
        /// </summary>
        public virtual void RetractContextWithSubjectId(string subjectId)
        {
            // Materialized with ToList so the loop below does not enumerate the graph while
            // removing from it.
            var triples = UserContext.GetTriplesWithSubject(UserContext.CreateUriNode(subjectId)).ToList();
            foreach (Triple triple in triples)
            {
                UserContext.Retract(triple);
            }
        }

       
        /// <summary>
        /// Removes every triple of each subject that points at objectId, not just the linking
        /// triples.
        /// </summary>
        public virtual void RetractContextWithObjectId(string objectId)
        {
            // The linking triples are gathered first. Each linking subject then loses all its
            // triples: for example, if s1 points at objectId and also has a name, both triples of
            // s1 go, while objectId's own triples remain.
            var triples = UserContext.GetTriplesWithObject(UserContext.CreateUriNode(objectId)).ToList();
            foreach (Triple triple in triples)
            {
                var childTriples = UserContext.GetTriplesWithSubject(triple.Subject).ToList();
                foreach (Triple childTriple in childTriples)
                {
                    UserContext.Retract(childTriple);
                }
            }
        }
        #endregion

        #region Schedule Functions

        /// <summary>
        /// Returns an empty list when UserContext is null or has no schedules.
        /// </summary>
        public List<ScheduleKnowledge> GetScheduleFromUserContext()
        {
            var result = new List<ScheduleKnowledge>();

            if (UserContext != null)
            {
                // A schedule is any subject with any predicate whose object is sc:Schedule, not
                // only an rdf:type link.
                List<Triple> scheduleTriples =
                    UserContext.GetTriplesWithObject(UserContext.CreateUriNode("sc:Schedule")).ToList();

                if (scheduleTriples != null)
                {
                    string id;
                    Triple timeStampTriple;
                    DateTime timestamp;
                    foreach (Triple scheduleHeadTriple in scheduleTriples)
                    {
                        // First() throws if a schedule has no sc:Diagnostic, and nothing here
                        // catches it.
                        id =
                            UserContext.GetTriplesWithSubjectPredicate(scheduleHeadTriple.Subject,
                                                                       UserContext.CreateUriNode("sc:Diagnostic"))
                                .First()
                                .Object.ToString();
                        // Shortens the full URI to the sc: prefix so IDs match the terse form used
                        // elsewhere.
                        if (id.StartsWith("http://sony.com/Terra/0.1/"))
                        {
                            id = id.Replace("http://sony.com/Terra/0.1/", "sc:");
                        }
                        timeStampTriple =
                            UserContext.GetTriplesWithSubjectPredicate(scheduleHeadTriple.Subject, UserContext.TimeStampNode).FirstOrDefault();
                        // A schedule without a timestamp is kept with RunOn = DateTime.MaxValue;
                        // only an unparsable timestamp drops the item.
                        timestamp = DateTime.MaxValue;
                        // The condition short-circuits, so TryParse runs only when a timestamp
                        // triple exists. No triple: RunOn stays MaxValue and the item is added. A
                        // triple holding unparsable text: the error is logged and the item is
                        // skipped.
                        if (timeStampTriple != null && !DateTime.TryParse(timeStampTriple.Object.AsValuedNode().AsString(), out timestamp))
                        {
                            _logger.Error("Unable to parse schedule date/time on item {0}", id);
                        }
                        else
                        {
                            // Id is the diagnostic in sc: form when its URI began with the
                            // expanded namespace, otherwise the node's string form.
                            result.Add(new ScheduleKnowledge {RunOn = timestamp, Id = id});
                        }
                    }
                }
            }
            return result;
        }

        #endregion

        /// <summary>
        /// Problem nodes are copied into SolutionKnowledge so they compare with nodes in the
        /// knowledge graph.
        /// </summary>
        protected virtual IEnumerable<INode> GetDismissedProblems()
        {
            // Dismissal records are subjects pointing at DismissKnowledge with any predicate; each
            // contributes only its first Problem object, and records without one are dropped.
            var dismissKnowledgeList = UserContext.GetTriplesWithObject(UserContext.DismissKnowledgeNode).Select(t => t.Subject).ToList();
            var dismissedProblems = dismissKnowledgeList.Select((dismissNode) =>
                                                                UserContext.GetTriplesWithSubjectPredicate(dismissNode,
                                                                                                           UserContext.ProblemNode).Select(n => n.Object).FirstOrDefault())
                                    .Where((problemNode) => problemNode != null).Select(node => node.CopyNode(SolutionKnowledge)).ToList();
            return dismissedProblems;
        }

        public List<string> GetDismissedProblemIdsFromUserContext()
        {
            // Same selection as GetDismissedProblems, but the problem nodes stay in UserContext
            // and are returned as terse ID strings.
            var dismissKnowledgeList = UserContext.GetTriplesWithObject(UserContext.DismissKnowledgeNode).Select(t => t.Subject).ToList();
            var dismissedProblemIds = dismissKnowledgeList.Select((n) => UserContext.GetTriplesWithSubjectPredicate(n, UserContext.ProblemNode).Select( o=> o.Object).FirstOrDefault())
                .Where(node => node != null).Select(s => s.ForceTerseNamespace()).ToList();
            return dismissedProblemIds;
        }

        /// <summary>
        /// Parses into a separate graph first so metrics can compare new values against the current
        /// context before it is overwritten.
        /// </summary>
        public bool UpdateContext(string turtleStringAssertions, bool replaceEntireSubject)
        {
            try
            {
                // A blank payload returns false before anything is parsed, logged or changed.
                if (string.IsNullOrWhiteSpace(turtleStringAssertions)) return false;
                _logger.Debug("UpdateContext:>>>>>>\n{0} Replace={1}\n<<<<<<<", LoggerEx.LoggingFilter.Best,
                             new object[] { turtleStringAssertions, replaceEntireSubject });
                var intermediate = new UserContextGraph();
                // If parsing throws, the catch returns false. Nothing has been retracted yet, so
                // UserContext is unchanged.
                intermediate.LoadFromTurtleString(turtleStringAssertions);

                // Metrics must run before the retract below, since they read the old result,
                // exception and first-detected time from UserContext.
                LogDiagnosticMetrics(intermediate);
                LogDismissalMetrics(intermediate);
                LogSolutionMetrics(intermediate);

                if (replaceEntireSubject)
                {
                    // Only subjects with an rdf:type in the new data are replaced. A subject sent
                    // without a type keeps its old triples, and the new ones are added beside
                    // them.
                    var subjects = intermediate.GetTriplesWithPredicate(intermediate.RdfTypeNode);
                    if (subjects != null)
                    {
                        foreach (var triple in subjects)
                        {
                            // Every subject that has an rdf:type in the new data loses all its
                            // existing triples, including predicates the new data omits.
                            RetractSubjectFromContext(triple.Subject);
                        }
                    }
                }
                else if(intermediate.Triples != null)
                {
                    // Per-predicate mode: every old value of each subject-predicate pair sent is
                    // dropped, so multi-valued predicates are replaced as a whole.
                    foreach (var triple in intermediate.Triples)
                    {
                        var tripleToReplace = UserContext.GetTriplesWithSubjectPredicate(triple.Subject, triple.Predicate);
                        // Passed as a lazy query over UserContext; the IEnumerable overload copies
                        // it to a list before retracting.
                        RetractContext(tripleToReplace);
                    }

                }
                // Copying binds the nodes to UserContext. The asserted set includes any
                // FirstDetectedTime triples that LogDiagnosticMetrics added to the intermediate
                // graph. For example, old sym1 has FirstDetectedTime T0, and new sym1 is typed
                // Symptom with Result true and TimeStamp T1. The whole-subject retract removes T0,
                // and this assert restores T0 next to T1.
                UserContext.Assert(intermediate.Triples.Select(t => t.CopyTriple(UserContext)));
            }
            catch (Exception ex)
            {
                if (_logger != null)
                {
                    _logger.Debug("UpdateContext has exception: " + ex.Message);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Symptoms reported as true keep the earliest detection time: an existing
        /// FirstDetectedTime is carried over, otherwise the new timestamp becomes it.
        /// </summary>
        private void LogDiagnosticMetrics(UserContextGraph uGraph)
        {
            // Works on symptoms typed in the incoming graph; the old values come from UserContext,
            // which has not been changed yet.
            var newSymptoms = uGraph.GetSubjectNodesByPredicateObject(uGraph.RdfTypeNode, uGraph.SymptomNode);
            foreach (var symptomSubjectNode in newSymptoms)
            {
                var uResultNode = uGraph.GetFirstObjectNodeBySubjectPredicate(symptomSubjectNode, uGraph.ResultNode);
                var oldResultNode = UserContext.GetFirstObjectNodeBySubjectPredicate(symptomSubjectNode,
                                                                                     UserContext.ResultNode);

                var uExceptionNode = uGraph.GetFirstObjectNodeBySubjectPredicate(symptomSubjectNode,
                                                                                     uGraph.ExceptionMessage0);
                var oldExceptionNode = UserContext.GetFirstObjectNodeBySubjectPredicate(symptomSubjectNode,
                                                                                     UserContext.ExceptionMessage0);

                // if current result is true save first detected time otherwise ignore
                if (uResultNode != null && uResultNode.AsValuedNode().AsBoolean())
                {
                    var firstDetectedTimeNode = UserContext.GetFirstObjectNodeBySubjectPredicate(symptomSubjectNode,
                                                                                                 UserContext.
                                                                                                     FirstDetectedTimeNode);
                    if (firstDetectedTimeNode != null)
                    {
                        // Asserted into the incoming graph so the later whole-subject replacement
                        // keeps the stored value instead of losing it.
                        uGraph.Assert(new Triple(symptomSubjectNode, uGraph.FirstDetectedTimeNode,
                                                 firstDetectedTimeNode.CopyNode(uGraph)));
                    }
                    else
                    {
                        var uSymptomTimeNode = uGraph.GetFirstObjectNodeBySubjectPredicate(symptomSubjectNode,
                            uGraph.TimeStampNode);
                        if (uSymptomTimeNode != null)
                        {
                            // The timestamp node already belongs to uGraph, so no copy is needed
                            // here.
                            uGraph.Assert(new Triple(symptomSubjectNode, uGraph.FirstDetectedTimeNode,
                                uSymptomTimeNode));

                        }
                        else
                        {
                            _logger.Error("Missing timestamp from symptomID = {0}",
                                                  symptomSubjectNode.ForceTerseNamespace());
                        }
                    }
                }
                
                //if both results are equal and exceptions are equal, don't log
                if (uResultNode == null || oldResultNode == null ||
                    !uResultNode.Equals(oldResultNode) || 
                    !((uExceptionNode == null && oldExceptionNode == null) ||
                    (uExceptionNode != null && oldExceptionNode != null &&
                    uExceptionNode.Equals(oldExceptionNode))))
                {
                    LogDiagnosticMetric(uGraph, symptomSubjectNode, uResultNode);
                }
            }
        }

        /// <summary>
        /// Writes an error metric when the symptom carries an exception, otherwise an executed
        /// metric with the true or false result.
        /// </summary>
        private void LogDiagnosticMetric(UserContextGraph uGraph, INode symptomSubjectNode, INode newResultValue)
        {
            // Obtain problem version by first finding the symptom that contains the subject as an object
            var sSymptomNode = SolutionKnowledge.GetFirstSubjectNodeByPredicateObject(
                SolutionKnowledge.SymptomNode, symptomSubjectNode);

            // Version 0 and ID "unknown" stand in when the symptom or its diagnostic is not in the
            // knowledge base.
            int problemVersion = 0;
            if (sSymptomNode != null)
            {
                // use it to get the containing Problem node
                problemVersion = SolutionKnowledge.GetProblemSetVersion(sSymptomNode);
            }

            // Obtain DiagnosticID 
            var diagnosticNode = SolutionKnowledge.GetFirstSubjectNodeByPredicateObject(
                SolutionKnowledge.GeneratesSymptomNode, symptomSubjectNode);
            string diagnosticID = "unknown";
            if (diagnosticNode != null)
            {
                diagnosticID = diagnosticNode.ForceTerseNamespace();
            }

            var uExceptionNode = uGraph.GetFirstObjectNodeBySubjectPredicate(symptomSubjectNode,
                                                                             uGraph.ExceptionMessage0);
            // Only the presence of an exception message is checked; when it is present, the result
            // value is not read at all.
            bool hasException = uExceptionNode != null;

            if(hasException)
            { 
                
                var entry = new DiagnosticError
                                {
                                    DiagnosticID = diagnosticID,
                                    ProblemSetVersion = problemVersion
                                };
                TerraIMetricEntry.LogItem(entry);
            }
            else
            {
                // A null newResultValue is reachable here when there is no exception; the caller
                // then logs the update failure.
                var status = newResultValue.AsValuedNode().AsBoolean()
                                 ? DetectedResultType.True
                                 : DetectedResultType.False;

                var entry = new DiagnosticExecuted
                                {
                                    DetectedResult = status,
                                    DiagnosticID = diagnosticID,
                                    ProblemSetVersion = problemVersion
                                };
                TerraIMetricEntry.LogItem(entry);
            }
        }

        private void LogSolutionMetrics(UserContextGraph uGraph)
        {
            // Iterates subjects typed SolutionReport in the incoming graph; a report with no
            // Solution object produces no metric and no log line.
            var users = uGraph.GetSubjectNodesByPredicateObject(uGraph.RdfTypeNode, uGraph.SolutionReportNode);
            foreach (var symptomSubjectNode in users)
            {
                var sSolutionNode = uGraph.GetFirstObjectNodeBySubjectPredicate(symptomSubjectNode, uGraph.SolutionNode);
                int problemVersion = 0;
                if (sSolutionNode != null)
                {
                    string sSolutionId = sSolutionNode.ForceTerseNamespace();
                    // The owning problem is the knowledge subject whose Solution predicate points
                    // at the reported solution.
                    var sProblemNode = SolutionKnowledge.GetFirstSubjectNodeByPredicateObject(
                        SolutionKnowledge.SolutionNode, sSolutionNode);
                    if (sProblemNode != null)
                    {
                        problemVersion = SolutionKnowledge.GetProblemSetVersion(sProblemNode);

                        var uExceptionNode = uGraph.GetFirstObjectNodeBySubjectPredicate(symptomSubjectNode, uGraph.ExceptionMessage0);
                        bool hasException = uExceptionNode != null;

                        // With an exception only an error metric is sent; otherwise an executed
                        // metric carries the symptom's stored detection time.
                        if (hasException)
                        {
                            var entry = new SolutionError
                            {
                                ProblemSetVersion = problemVersion,
                                SolutionID = sSolutionId,
                            };
                            TerraIMetricEntry.LogItem(entry);
                        }
                        else
                        {
                            var sSymptomNode = SolutionKnowledge.GetSymptomFromProblem(sProblemNode);
                            // Reads from UserContext before the update is asserted, so this is the
                            // previously stored detection time.
                            DateTime timeStamp = UserContext.GetFirstDetectedTime(sSymptomNode);
                            var entry = new SolutionExecuted
                            {
                                ProblemSetVersion = problemVersion,
                                SolutionID = sSolutionId,
                                DiagnosticDetectDate = timeStamp
                            };
                            TerraIMetricEntry.LogItem(entry);
                        }
                    }
                    else
                    {
                        _logger.Error("Unable to find Problem for Solution {0}", new object[] { sSolutionNode });
                    }
                }
            }
        }

        private void LogDismissalMetrics(UserContextGraph userContextAssertion)
        {
            // Dismissal subjects are those typed DismissKnowledge in the incoming graph.
            var users = userContextAssertion.GetSubjectNodesByPredicateObject(userContextAssertion.RdfTypeNode,
                                                                    userContextAssertion.DismissKnowledgeNode);

            foreach (var subjectNode in users)
            {
                var problemNode = userContextAssertion.GetFirstObjectNodeBySubjectPredicate(subjectNode, userContextAssertion.ProblemNode);

                if (problemNode != null)
                {
                    // A metric is logged for each dismissal with a problem, even when the symptom
                    // or detection time lookups below fail.
                    var problemVersion = SolutionKnowledge.GetProblemSetVersion(problemNode);
                    var patternNode = SolutionKnowledge.GetFirstObjectNodeBySubjectPredicate(problemNode,
                                                                                              SolutionKnowledge.
                                                                                                  SymptomNode);
                    // Stays DateTime.MaxValue if the symptom or its detection time is missing or
                    // fails to parse.
                    DateTime diagnosticDetectDate = DateTime.MaxValue;
                    if (patternNode != null)
                    {
                        // The detection time comes from UserContext, which still holds the
                        // previous state, because LogDiagnosticMetrics only wrote into the
                        // incoming graph.
                        var symptomNode = UserContext.GetFirstObjectNodeBySubjectPredicate(patternNode,
                                                                                           UserContext.
                                                                                               FirstDetectedTimeNode);
                        if (symptomNode != null)
                        {
                            var symptomNodeStr = symptomNode.AsValuedNode().AsString();
                            // TryParse assigns its out value even on failure, so an unparsable
                            // string leaves DateTime.MinValue here rather than the MaxValue set
                            // above.
                            DateTime.TryParse(symptomNodeStr, out diagnosticDetectDate);
                        }
                        else
                        {
                            _logger.Error("FirstDetectedTime missing for {0}", new object[] { problemNode.ForceTerseNamespace() });
                        }
                    }
                    else
                    {
                        _logger.Error("Missing Symptom for problem {0}", new object[] { problemNode.ForceTerseNamespace() });
                    }
                    var entry = new ProblemSetDismissed
                                    {
                                        ProblemSetID = problemNode.ForceTerseNamespace(),
                                        ProblemSetVersion = problemVersion,
                                        DiagnosticDetectDate = diagnosticDetectDate
                                    };
                    TerraIMetricEntry.LogItem(entry);
                }
                else
                {
                    _logger.Error("Missing problem associated with Dismissal subject {0}", new object[] { subjectNode.ForceTerseNamespace() });
                }
            }
        }

        
        public virtual void UpdateInferences(string newTurtleStringAssertions)
        {
            // The base only resets inferences; subclasses that override this do the actual
            // reasoning.
            Inferences = new InferencesGraph();
        }

        
        /// <summary>
        /// Unlike UpdateContext, nothing is retracted first, so a predicate can end up holding both
        /// old and new values. Parse errors propagate to the caller.
        /// </summary>
        public virtual void AssertContext(string turtleStringAssertions)
        {
            _logger.Debug("AssertContext:>>>>>>\n{0}\n<<<<<<<", LoggerEx.LoggingFilter.Best, new object[] { turtleStringAssertions });
            var userAssertion = LoadGraphFromTurtleString(turtleStringAssertions);
            var copyNodes = userAssertion.Triples.Select(t => t.CopyTriple(UserContext));
            UserContext.Assert(copyNodes);
        }

        /// <summary>
        /// Prefers language, country and region stored on the context's component; only a missing
        /// language falls back to the localization service.
        /// </summary>
        protected void UpdateContextInfo()
        {
            _logger.Info(">> Update Context Info");
             // Each read returns an empty string when no component or predicate exists. A
             // component that has a language but no region sets RegionString to "" and never
             // consults the service.
             LanguageString = GetPropertyFromComponent("sc:Language");
             CountryString = GetPropertyFromComponent("sc:Country");
             RegionString = GetPropertyFromComponent("sc:Region");

            
            // Country and region from the component are kept unless the service branch below
            // overwrites them.
            if (string.IsNullOrEmpty(LanguageString))
            {
                try
                {
                    if(_localizationVCAgentService == null)
                    {
                        // A lazy fetch for when composition supplied no export; the service stays
                        // cached in the field afterwards.
                        _localizationVCAgentService = ApplicationService.GetInstanceOf<ILocalizationVCAgentServiceContract>();
                    }

                    var cultureName = _localizationVCAgentService.GetCurrentCultureName();
                    if(!string.IsNullOrEmpty(cultureName))
                    {
                        // Set before CultureInfo is constructed. If the name is not a known
                        // culture, the constructor throws, the catch logs it, and LanguageString
                        // keeps the raw culture name.
                        LanguageString = cultureName;
                        // Chinese keeps its full culture name (for example "zh-TW") because the
                        // two-letter code cannot tell its scripts apart.
                        if (!LanguageString.StartsWith("zh"))
                        {
                            // For example "fr-CA" becomes "fr", while "zh-TW" stays whole and
                            // becomes "zh-tw" after lowercasing.
                            LanguageString = new CultureInfo(cultureName).TwoLetterISOLanguageName;
                        }
                        LanguageString = LanguageString.ToLowerInvariant();
                        RegionString = _localizationVCAgentService.GetCurrentRegion();

                        // Country is taken from the culture, so it can differ from the region the
                        // service reports.
                        CountryString = UserContextHelper.GetCountry(new CultureInfo(cultureName));
                    }
                }
                catch (Exception ex)
                {
                    _logger.ErrorException("Failed to get language from memory: " + ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Copied to a list first because retracting while enumerating the graph's own triples
        /// would change that collection.
        /// </summary>
        protected void RetractSubjectFromInference(INode subject)
        {
            var triples = Inferences.GetTriplesWithSubject(subject);

            //New the List to remove the Inference with lock
            var triplesCollection = triples.ToList();
            foreach (var triple in triplesCollection)
            {
                Inferences.Retract(triple);
            }
        }

        /// <summary>
        /// Used by whole-subject replacement in UpdateContext and by SetAlertedProblemIds; it
        /// removes every triple with this subject.
        /// </summary>
        protected void RetractSubjectFromContext(INode subject)
        {
            var triples = UserContext.GetTriplesWithSubject(subject);

            //New the List to remove the Context with lock
            var triplesCollection = triples.ToList();
            foreach (var triple in triplesCollection)
            {
                UserContext.Retract(triple);
            }
        }

        /// <summary>
        /// Copies triples into SolutionKnowledge with no language filtering, unlike AssertOnGraph.
        /// Parse errors propagate.
        /// </summary>
        public virtual void AssertSolutionKnowledge(string turtleStringAssertions)
        {
            var assertion = LoadGraphFromTurtleString(turtleStringAssertions);
            SolutionKnowledge.Assert(assertion.Triples.Select(t => t.CopyTriple(SolutionKnowledge)));
        }

        /// <summary>
        /// Only exact triple matches are removed from the knowledge graph.
        /// </summary>
        public virtual void RetractSolutionKnowledge(string turtleStringAssertions)
        {
            Graph g = LoadGraphFromTurtleString(turtleStringAssertions);
            SolutionKnowledge.Retract(g.Triples);
        }

        /// <summary>
        /// The base keeps no file-based loading; the path is ignored unless a subclass overrides
        /// this.
        /// </summary>
        public virtual void ReadSolutionKnowledge(string path)
        {
        }
       
        public virtual void RetractContext(IEnumerable<Triple> triplesToRemove)
        {
            // A null sequence is a no-op. The list copy protects against callers passing a live
            // query over UserContext, as UpdateContext does.
            if (triplesToRemove == null) return;

            var triples = triplesToRemove.ToList();
            foreach (var triple in triples)
            {
                RetractContext(triple);
            }
        }

       
        public virtual void RetractContext(Triple tripleToRemove)
        {
            UserContext.Retract(tripleToRemove);
        }

       
        public virtual void RetractInference(Triple tripleToRemove)
        {
            Inferences.Retract(tripleToRemove);
        }

       
        #region Graph translation function

        /// <summary>
        /// Static, so it uses its own writer rather than the instance field. The whole output is
        /// built in memory and returned as one string.
        /// </summary>
        public static string SaveGraphAsTurtleString(Graph g)
        {
            var ttlw = new CompressingTurtleWriter();
            var strw = new System.IO.StringWriter();
            ttlw.Save(g, strw);
            return strw.GetStringBuilder().ToString();
        }

        #endregion

        /// <summary>
        /// Reads a property from the first sc:Component only; returns an empty string when there is
        /// none or it lacks the predicate.
        /// </summary>
        public string GetPropertyFromComponent(string predicateStr)
        {
            string predicateString = "";
            // Only the first component found is read, so with several components the choice
            // depends on the graph's enumeration order.
            var componentNodeList = GetSubjectNodesOfType(UserContext, "sc:Component").ToList();

            if (componentNodeList.Any())
            {
                var componentTripleList =
                    UserContext.GetTriplesWithSubjectPredicate(componentNodeList.First(),
                                                               UserContext.CreateUriNode(predicateStr)).ToList();

                if (componentTripleList.Any())
                {
                    // Returns the object node's string form, whether it is a literal or a URI.
                    predicateString = componentTripleList.First().Object.ToString();
                }
            }
            else
            {
                _logger.Debug("No Component type node found to detect language");
            }
            return predicateString;
        }
        
        public IEnumerable<INode> GetSubjectNodesOfType(Graph g, string turtleTypeString)
        {
            // rdf:type is built from its full URI, while turtleTypeString is a prefixed name
            // resolved against g's namespaces.
            var triples = g.GetTriplesWithPredicateObject(
                g.CreateUriNode(
                    new Uri("http://www.w3.org/1999/02/22-rdf-syntax-ns#type")),
                g.CreateUriNode(turtleTypeString));

            // Returned as a list, so callers can retract triples of these subjects without
            // disturbing the enumeration.
            return triples.Select(triple => triple.Subject).ToList();
        }

        protected void AssertAsInference(Triple assertTriple)
        {
            // Every inference assertion passes through AssertOnGraph, so localized literals in
            // other languages never reach Inferences.
            AssertOnGraph(Inferences, assertTriple);
        }

        protected void AssertAsContext(Triple assertTriple)
        {
            AssertOnGraph(UserContext, assertTriple);
        }

        /// <summary>
        /// Title, description and progress-text literals are copied only when their language tag
        /// equals LanguageString; all other triples always pass.
        /// </summary>
        protected void AssertOnGraph(Graph graph, Triple assertTriple)
        {
            //Assert only localization language specific triples
            if (IsLocalizedTriple(assertTriple))
            {
                var assertTripleObject = assertTriple.Object as LiteralNode;
                // Tags are compared exactly, so "en-US" does not match "en".
                if (assertTripleObject.Language == LanguageString)
                {
                    graph.Assert(assertTriple.CopyTriple(graph));
                }
            }
            else
            {
                graph.Assert(assertTriple.CopyTriple(graph));
            }
        }

        public static bool IsLocalizedTriple(Triple triple)
        {
            // A URI node's string form is its full URI, which is what the constants hold.
            switch (triple.Predicate.ToString())
            {
                case DescriptionPredicateUriString:
                case TitlePredicateUriString:
                case FixActionProgressText:
                    return true;
            }
            return false;
        }

        #region "Collective Assertion"

        protected void AssertAsInference(IEnumerable<Triple> inferenceTriples)
        {
            // Each triple is filtered one at a time; rejected localized triples are skipped
            // without any log message.
            foreach (Triple inferenceTriple in inferenceTriples)
            {
                AssertAsInference(inferenceTriple);
            }
        }

        /// <summary>
        /// Returns true when the fix action has no region or lists the current region; otherwise
        /// drops the problem-to-solution inference and returns false.
        /// </summary>
        protected bool ConsolidateProblemWithRegionalSolutions(Triple problemTriple, INode fixActionSubjectNode)
        {
            IUriNode soleutionUriNode = SolutionKnowledge.CreateUriNode("sc:Solution");
            // Regions are read from the fix action's Region triples in the knowledge graph; a fix
            // action with no region counts as available everywhere.
            var regionProblemTriples = SolutionKnowledge.GetTriplesWithSubjectPredicate(
                fixActionSubjectNode, SolutionKnowledge.CreateUriNode("sc:Region"));
            if (!regionProblemTriples.Any())
            {
                return true;
            }
            
            // A case-sensitive comparison of RegionString with each region object's string form;
            // one match is enough to keep the solution.
            var matchRegionNodeTriples = regionProblemTriples.Where(
                t => (t.Subject.ToString() == fixActionSubjectNode.ToString()) && RegionString.Equals(t.Object.ToString(), StringComparison.InvariantCulture)).ToList() ;

            if ( matchRegionNodeTriples.Count == 0)
            {
                // SingleOrDefault throws if the problem links the same solution more than once.
                var storeProblemTriple = SolutionKnowledge.GetTriplesWithSubjectPredicate(problemTriple.Subject, soleutionUriNode).SingleOrDefault(f => (f.Object.ToString() == fixActionSubjectNode.ToString()));
                if (storeProblemTriple != null)
                {
                    // The triple is found in SolutionKnowledge but retracted from Inferences,
                    // which works because Retract matches triples by value, not by graph.
                    RetractInference(storeProblemTriple);
                }
                return false;
            }
            return true;
        }

        protected void AssertAsInference(INode subjectKnowledgeNode)
        {
            // RDF collection heads are skipped; every other triple about the node goes through the
            // language filter.
            if (!subjectKnowledgeNode.IsListRoot(SolutionKnowledge))
            {
                var triples = SolutionKnowledge.GetTriplesWithSubject(subjectKnowledgeNode);
                foreach (var triple in triples)
                {
                    AssertAsInference(triple);
                }
            }
            else
            {
                _logger.Debug("Why is this debug log message needed");
            }
        }

        protected void AssertContextSubjectAsInference(INode contextKnowledgeNode)
        {
            if (!contextKnowledgeNode.IsListRoot(SolutionKnowledge))
            {
                // Copies the user's own triples about the node into Inferences, so context facts
                // can appear among inference results.
                var triples = UserContext.GetTriplesWithSubject(contextKnowledgeNode);
                foreach (var triple in triples)
                {
                    AssertAsInference(triple);
                }
            }
            else
            {
                _logger.Debug("Why is this debug log message needed");
            }
        }

        protected bool UserHasSymptom(INode symptom)
        {
            // Any triple counts, so a symptom stored with a false result still returns true.
            var triples = UserContext.GetTriplesWithSubject(symptom);
            return (triples.Count() > 0);
        }

        #endregion

        #region Graph Queries

        protected IEnumerable<Triple> GetSubjectTriples(Graph g, INode subjectClassNode)
        {
            // The node is matched as a subject; no type lookup is done, despite the parameter
            // names in these wrappers.
            return g.GetTriplesWithSubject(subjectClassNode);
        }

        protected IEnumerable<Triple> GetUserSubjectTriples(INode subjectTypeNode)
        {
            return GetSubjectTriples(UserContext, subjectTypeNode);
        }

        protected IEnumerable<Triple> GetSolutionSubjectTriples(INode subjectTypeNode)
        {
            return GetSubjectTriples(SolutionKnowledge, subjectTypeNode);
        }

        protected IEnumerable<Triple> GetInferredSubjectTriples(INode subjectTypeNode)
        {
            return GetSubjectTriples(Inferences, subjectTypeNode);
        }

        #endregion

        #region Alerted Problem Id Management

        /// <summary>
        /// Removes all old alerted triples first so the stored set equals alertedList exactly; an
        /// empty list clears it.
        /// </summary>
        public void SetAlertedProblemIds(List<string> alertedList)
        {
            // A null alertedList throws in the Select below after this retract, so old IDs are
            // cleared and no new ones are stored.
            RetractSubjectFromContext(UserContext.AlertedNode);

            var contextTriples =
                alertedList.Select(a => new Triple(UserContext.AlertedNode, UserContext.ProblemIdPredicateNode, UserContext.CreateLiteralNode(a)));

            UserContext.Assert(contextTriples);
        }

        public List<string> GetAlertedProblemIds()
        {
            // Reads back what SetAlertedProblemIds wrote. The cast requires literal objects, and
            // the result order is not tied to the order the IDs were set in.
            return
                UserContext.GetTriplesWithSubjectPredicate(UserContext.AlertedNode,
                                                           UserContext.ProblemIdPredicateNode).Select(
                                                               t => ((LiteralNode) (t.Object)).Value).ToList();
        }

        #endregion

        #region Problems and Diagnostics

        public List<ProblemKnowledge> GetAllProblems()
        {
            // The conversion uses the current LanguageString, which falls back to "en" until
            // UpdateContextInfo or a caller sets it.
            return RdfConverter.ConvertFrom<ProblemKnowledge>(SolutionKnowledge, LanguageString);
        }

        public List<DiagnosticActionKnowledge> GetAllDiagnostics()
        {
            return RdfConverter.ConvertFrom<DiagnosticActionKnowledge>(SolutionKnowledge, LanguageString);
        }

        /// <summary>
        /// First() throws when the component lacks a country or language; the catch then returns
        /// the object with nothing filled in.
        /// </summary>
        public ComponentKnowledge GetComponentKnowledge()
        {
            var data = new ComponentKnowledge();
            try
            {
                // The component is the subject of the first triple whose object is the Component
                // node, with any predicate.
                var tripleComponentType = UserContext.GetTriplesWithObject(UserContext.ComponentNode).FirstOrDefault();
                if (tripleComponentType != null)
                {
                    var nodeComponentType = tripleComponentType.Subject;
                    var nodeCountry =
                        UserContext.GetTriplesWithSubjectPredicate(nodeComponentType, UserContext.CountryNode).
                            First().Object;
                    var nodeLanguage =
                        UserContext.GetTriplesWithSubjectPredicate(nodeComponentType, UserContext.LanguageNode).
                            First().Object;

                    // Both values are assigned only after both lookups succeed, so a missing
                    // language also leaves Country empty.
                    data.Language = nodeLanguage.ToString();
                    data.Country = nodeCountry.ToString();
                }
            }
            catch (Exception ex)
            {
                _logger.ErrorException(
                    "Exception occured in Solution.InferenceEngineCore.Reasoners.BaseReasoner.GetComponentKnowledge. Message" + ex.Message,
                    ex);
            }
            return data;
        }

        #endregion
    }
}
