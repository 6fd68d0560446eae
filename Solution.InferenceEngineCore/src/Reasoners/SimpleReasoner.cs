/*
 * Runs one pass of rule-based inference over RDF graphs. UpdateInferences first revises answered
 * feedback, records knowledge-set version changes and prunes stale symptoms and dismissals from
 * the user context. It then replaces the Inferences graph with an empty one and fills it step by
 * step. Each Infer step reads the user context, the solution knowledge and often what earlier
 * steps asserted: solutions come from inferred problems, request-feedback entries from
 * missing-feedback entries, and alert handling compares against inferred problems. Feedback topics
 * move through answers such as unknown, yes, no, ignore and the detected variants, with schedule
 * entries written back as Turtle.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Solution.InferenceEngineCore.Graphs;
using Solution.InferenceEngineCore.Helpers;
using Solution.ServiceCore;
using Solution.ServiceCore.Helpers;
using Solution.ServiceCore.LogEntries;
using Solution.Types.InferenceEngine.Enums;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.Logger;
using Solution.Types.Time;
using WelbeLio.APIs;
using VDS.RDF;
using VDS.RDF.Nodes;

namespace Solution.InferenceEngineCore.Reasoners
{
    /// <summary>
    /// Reasoner that keeps no state of its own apart from the logger. UserContext,
    /// SolutionKnowledge, Inferences, LanguageString and the assert/retract helpers it uses are not
    /// declared here, so they come from BaseReasoner.
    /// </summary>
    public class SimpleReasoner : BaseReasoner
    {
        /// <summary>
        /// Shared logger. Each inference step writes an Info marker through it, and graph dumps go
        /// through the INFERENCE_TRACE filter.
        /// </summary>
        private readonly LoggerEx _logger = LoggerEx.Instance;

        public SimpleReasoner()
        {
        }

        /// <summary>
        /// The new assertions are only written to the trace log. The pass works from the graphs'
        /// current content, so whatever should be reasoned over has to be in UserContext before
        /// this runs.
        /// </summary>
        public override void UpdateInferences(string newTurtleStringAssertions)
        {
            // The Turtle dump is built as an argument before Debug is entered, so the whole user
            // context is serialized on every call, whatever the log filter.
            _logger.Debug("UserContext Pre:>>>>>>\n{0}\n<<<<<<", LoggerEx.LoggingFilter.INFERENCE_TRACE, SaveGraphAsTurtleString(this.UserContext));
            _logger.Debug("UpdateInferences: with new assertion >>>>>>>\n{0}\n<<<<<<", LoggerEx.LoggingFilter.INFERENCE_TRACE, newTurtleStringAssertions);

            // Cleanup runs before the reset because it edits the user context: revised answers,
            // the stored knowledge version, and retracted symptoms and dismissals. Every inference
            // step below reads that cleaned state.
            ReviseUpdatedFeedbacks();
            DetectSolutionKnowledgeChanges();
            CleanupContext();

            _logger.Info(">> Reset inference graph");
            // Inferences starts empty on every call. Nothing inferred in an earlier pass survives
            // unless it was written into the user context.
            Inferences = new InferencesGraph();

            // Order matters here. InferSolutions reads problems that InferProblems asserted into
            // Inferences. InferRequestFeedback reads MissingFeedback entries made by
            // InferMissingFeedback. InferAlertedProblem compares alerts against the inferred
            // problems, so it has to stay after InferProblems.
            UpdateContextInfo();
            InferDiagnosticActions();
            InferSymptoms();
            InferProblems();
            InferSolutions();
            InferAgent();
            InferSolutionResult();
            InferProblemsResolved();
            InferMissingFeedback();
            InferRequestFeedback();
            InferAlertedProblem();
          
            _logger.Debug("UserContext Post:>>>>>>\n{0}\n<<<<<<", LoggerEx.LoggingFilter.INFERENCE_TRACE, SaveGraphAsTurtleString(this.UserContext));
        }

        /// <summary>The update alerted problem entry for uesr context.</summary>
        /// <param name="alertedProblem">The alerted problem.</param>
        public override void UpdateAlertedProblemEntryForUesrContext(AlertedProblemKnowledge alertedProblem)
        {
            // A null alert is ignored without logging.
            if (alertedProblem == null)
            {
                return;
            }

            _logger.Info(">> Update Alerted Problem Entry For UesrContext");

            // Builds one Turtle entry keyed by the alert's Id. It carries the diagnostic, the
            // problem, a timestamp and a next-alert time, and is handed to UpdateContext with
            // false as its second argument.
            TurtleBuilder tb = new TurtleBuilder();
            tb.BeginAlertedProblemEntry(alertedProblem.Id);
            tb.AddComponent(TurtleComponent.Diagnostic, alertedProblem.Diagnostic);
            tb.AddComponent(TurtleComponent.Problem, alertedProblem.Problem);
            if (!string.IsNullOrEmpty(alertedProblem.TimeStamp))
            {
                try
                {
                    // The parsed wall-clock fields are copied into a new DateTime marked Utc, with
                    // no offset conversion. For example, text that parses to 10:30 local time
                    // becomes 10:30 UTC.
                    DateTime time = DateTime.Parse(alertedProblem.TimeStamp);
                    DateTime utcTime = new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second, time.Millisecond, DateTimeKind.Utc);

                    tb.AddTimeStamp(utcTime);
                }
                catch
                {
                    // Any parse failure stamps the entry with the current UTC time instead of
                    // giving up.
                    tb.AddTimeStamp(DateTime.Now.ToUniversalTime());
                }
            }
            else
            {
                // An empty or null TimeStamp is also stamped with the current UTC time, so every
                // entry has a timestamp.
                tb.AddTimeStamp(DateTime.Now.ToUniversalTime());
            }

            // NextAlertOn follows the same rule: parsed fields are re-marked as UTC, and a missing
            // or unparsable value makes the next alert due at once.
            if (!string.IsNullOrEmpty(alertedProblem.NextAlertOn))
            {
                try
                {
                    DateTime time = DateTime.Parse(alertedProblem.NextAlertOn);
                    DateTime utcTime = new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second, time.Millisecond, DateTimeKind.Utc);

                    tb.AddTimeComponent(TurtleComponent.NextAlertOn, utcTime);
                }
                catch
                {
                    tb.AddTimeComponent(TurtleComponent.NextAlertOn, DateTime.Now.ToUniversalTime());
                }
            }
            else
            {
                tb.AddTimeComponent(TurtleComponent.NextAlertOn, DateTime.Now.ToUniversalTime());
            }

            // The entry is closed before its text is read. The finished Turtle string is passed to
            // UpdateContext for the user context.
            tb.EndEntry();
            UpdateContext(tb.ToString(), false);
        }

        /// <summary>
        /// Compares the version stored in the solution knowledge with the version last recorded in
        /// the user context. On a mismatch it logs a metric for the whole set, plus one for each
        /// problem set updated after the old version. It then stores the new version so the metrics
        /// are not emitted again next pass.
        /// </summary>
        private void DetectSolutionKnowledgeChanges()
        {
            var latestVersion = this.SolutionKnowledge.GetVersion();

            int previousVersion = this.UserContext.GetVersion();

            if (latestVersion != previousVersion)
            {
                TerraIMetricEntry.LogItem(new KnowledgeSetDownloaded { KnowledgeSetVersion = latestVersion });

                // Example: with the old version 4 and the new version 6, subjects whose
                // UpdatedInVersion is 5 or 6 are reported and those at 4 or below are not. The
                // query is lazy and runs during the loop below.
                var subjects = this.SolutionKnowledge.GetTriplesWithPredicate(SolutionKnowledge.UpdatedInVersion)
                            .Where(t => t.Object.AsValuedNode().AsInteger() > previousVersion)
                            .Select(t => t.Subject);

                foreach (var subject in subjects)
                {
                    TerraIMetricEntry.LogItem(new ProblemSetDownloaded
                    {
                        ProblemSetID = subject.ForceTerseNamespace(),
                        ProblemSetVersion = this.SolutionKnowledge.GetProblemSetVersion(subject)
                    });
                }

                // Writing the latest version last ends the mismatch, so the next pass with
                // unchanged knowledge logs nothing.
                this.UserContext.UpdateObjectForSubjectPredicate(this.UserContext.SolutionKnowledgeNode, this.UserContext.VersionNode, new LongNode(latestVersion));
            }
        }

        /// <summary>
        /// Picks the single most recent sc:SolutionReport in the user context by its TimeStamp. It
        /// copies that report into Inferences and may schedule follow-up diagnostics. Reports
        /// without a timestamp are skipped; if none remain, both follow-up calls receive null and
        /// return at once.
        /// </summary>
        private void InferSolutionResult()
        {
            _logger.Info(">> Infer Solution Result");

            IEnumerable<INode> solutionReportNodes = GetSubjectNodesOfType(this.UserContext, "sc:SolutionReport");

            String shortestTimeClockString = null;
            Triple mostRecentTimeStampTriple = null;

            DateTime compareTime = DateTime.MinValue;
            DateTime shortestTime = DateTime.MinValue;
            foreach (INode solutionReportNode in solutionReportNodes)
            {
                Triple timeStampTriple = this.UserContext.GetTriplesWithSubjectPredicate(solutionReportNode, this.UserContext.TimeStampNode).FirstOrDefault();
                if (timeStampTriple == null)
                {
                    _logger.Debug("Unable to get Timestamp data from report element {0}.", solutionReportNode.ToString());
                    continue;
                }
                
                // The kept string is parsed again on each iteration to get the newest time chosen
                // so far, which the current report is compared against.
                if (shortestTimeClockString != null)
                {
                    var t = DateTime.Parse(shortestTimeClockString);
                    shortestTime = t.ToUniversalTime();
                }

                // A malformed timestamp makes DateTime.Parse throw. Nothing here or in
                // UpdateInferences catches it, so the exception leaves the pass.
                compareTime = DateTime.Parse(timeStampTriple.Object.ToString()).ToUniversalTime();

                // Only a strictly later time replaces the current choice, so on equal times the
                // first report met is kept. Example: reports at 09:00, 11:00 and 10:00 leave the
                // 11:00 triple selected.
                if (shortestTimeClockString == null || DateTime.Compare(compareTime, shortestTime) > 0)
                {
                    shortestTimeClockString = timeStampTriple.Object.ToString();
                    mostRecentTimeStampTriple = timeStampTriple;
                }
            }

            BringSolutionReportIntoInference(mostRecentTimeStampTriple);
            ScheduleInferredSolutionDiagnostic(mostRecentTimeStampTriple);
        }

        /// <summary>
        /// Adds a solution report's details into the UserContext so the results will be
        /// passed back to the agent.
        /// </summary>
        /// <param name="mostRecentTimeStampTriple">A triple pointed at the solution report's timestamp</param>
        private void BringSolutionReportIntoInference(Triple mostRecentTimeStampTriple)
        {
            // With no report selected, nothing is brought into the inferences.
            if (mostRecentTimeStampTriple == null)
            {
                return;
            }

            // The report subject is copied into the user context's node space so that the triples
            // built here use that graph's nodes.
            INode solutionReportSubject = mostRecentTimeStampTriple.Subject.CopyNode(this.UserContext);

            // The report's type and timestamp are asserted first, so the report appears in
            // Inferences even if it has no solution link and the method returns below.
            AssertAsInference(new Triple(solutionReportSubject, this.UserContext.RdfTypeNode, this.UserContext.SolutionReportNode));
            AssertAsInference(mostRecentTimeStampTriple);

            // Without an sc:Solution link on the report, the title and result text are skipped.
            Triple s = this.UserContext.GetTriplesWithSubjectPredicate(solutionReportSubject, this.UserContext.SolutionNode).FirstOrDefault();
            if (s == null)
            {
                return;
            }
            INode solutionNode = s.Object;
            AssertAsInference(s);

            // Title and result template are looked up in the solution knowledge for the current
            // LanguageString only. If no literal carries that exact language tag,
            // GetLocalizedObject returns null.
            string title = GetLocalizedObject(solutionNode, "sc:Title");
            AssertAsInference(new Triple(solutionNode.CopyNode(this.UserContext), this.UserContext.TitleNode, this.UserContext.CreateLiteralNode(title)));

            String resultTemplateString = GetLocalizedObject(solutionNode, "sc:ResultText");
            // Parameters are the report's sc:Result0, sc:Result1, … literals in index order, and
            // they fill {0}, {1}, … in the template.
            var parameters = GetTopicObjectArray(this.UserContext, solutionReportSubject, "sc:Result");

            if (resultTemplateString != null)
            {
                string resultText = resultTemplateString;
                // Example: the template "Freed {0} of {1}" with the parameters "3" and "5" gives
                // "Freed 3 of 5". If the template cites an index beyond the parameter count,
                // string.Format throws FormatException; the error is logged and the raw template
                // is kept as the text.
                try
                {
                    resultText = string.Format(resultTemplateString, parameters);
                }
                catch (Exception)
                {
                    _logger.Error("{1} result text format \"{0}\"does not match Result parameters of count {2}",
                        resultTemplateString, solutionReportSubject, parameters.Count());
                }

                // The result text is asserted only when a localized template exists.
                AssertAsInference(new Triple(solutionReportSubject, this.UserContext.ResultTextNode, this.UserContext.CreateLiteralNode(resultText)));
            }
        }

        /// <summary>
        /// Get the configured time and use that to schedule the diagnostic.
        /// </summary>
        /// <param name="solutionReport">The TimeStamp Triple.</param>
        private void ScheduleInferredSolutionDiagnostic(Triple solutionReport)
        {
            // Schedules, for a solution that enables inferred feedback, a run of every diagnostic
            // tied to the report's problem. The run time is the report time plus the solution's
            // configured delay.
            if (solutionReport == null)
            {
                return;
            }

            // The solution is read from the user context and returned as a solution-knowledge
            // node, because the lookups that follow query SolutionKnowledge.
            INode solutionNode = GetPredicateNodeFromSubjectNode(solutionReport.Subject, SolutionKnowledge.SolutionNode);
            if (solutionNode == null)
            {
                return;
            }

            // The flag is true when no InferredFeedbackEnabled value contains "true", including
            // when there is none; the method then returns. Scheduling therefore continues only for
            // solutions whose flag text contains "true".
            bool inferredDiagnosticEnabled = this.SolutionKnowledge.GetTriplesWithSubjectPredicate(solutionNode, this.SolutionKnowledge.InferredFeedbackEnabledNode).All(
                n => !n.Object.ToString().ToLowerInvariant().Contains("true"));
            if (inferredDiagnosticEnabled)
            {
                return;
            }

            // The report's sc:Problem is needed to find the diagnostics to schedule; without it
            // nothing is scheduled.
            INode problemNode = GetPredicateNodeFromSubjectNode(solutionReport.Subject, SolutionKnowledge.ProblemNode);
            if (problemNode == null)
            {
                return;
            }

            // A missing timestamp triple falls back to the current UTC time.
            DateTime reportTimestamp = GetTimestampForSubject(solutionReport.Subject);

            TimeSpan delayTimespan;
            // Both a delay value and a delay unit must be configured on the solution; otherwise
            // nothing is scheduled.
            if (!TryParseDelayFromKnowledge(solutionNode, SolutionKnowledge.InferredFeedbackDelayNode, SolutionKnowledge.InferredFeedbackDelayUnitNode, out delayTimespan))
            {
                return;
            }

            // Example: a report at 10:00 with a delay that resolves to 30 minutes schedules the
            // diagnostics for 10:30.
            DateTime runOn = reportTimestamp.Add(delayTimespan);

            // A diagnostic that generates two of the problem's symptoms appears twice in the list,
            // so its entry is written twice with the same subject.
            List<Triple> diagNodes = GetAllDiagnosticsThatGenerateSpecifiedProblem(problemNode);
            if (diagNodes.Any())
            {
                foreach (var diagNode in diagNodes)
                {
                    TurtleBuilder turtle = new TurtleBuilder();

                    // The entry subject is the diagnostic's local name, so scheduling the same
                    // diagnostic again reuses one subject. The time block uses the round-trip "o"
                    // format.
                    turtle.BeginEntry(TurtleEntry.ScheduleEntry, diagNode.Subject.GetValueWithoutNamespace());
                    turtle.AddComponent(TurtleComponent.Diagnostic, diagNode.Subject.ForceTerseNamespace());
                    turtle.AddComponent(TurtleComponent.Timeblock, runOn.ToString("o"), true);
                    turtle.AddTimeStamp(runOn);
                    turtle.EndEntry();

                    UpdateContext(turtle.ToString(), true);
                }
            }
        }

        /// <summary>
        /// Returns the first object for the subject and predicate in the user context, copied into
        /// the solution knowledge graph. It logs an error and returns null when there is none.
        /// </summary>
        private INode GetPredicateNodeFromSubjectNode(INode subject, INode predicate)
        {
            Triple t = this.UserContext.GetTriplesWithSubjectPredicate(subject, predicate).FirstOrDefault();
            if (t == null)
            {
                _logger.Error("Unable to find {1} node in: {0}", subject, predicate);
                return null;
            }

            return t.Object.CopyNode(this.SolutionKnowledge);
        }

        /// <summary>
        /// A report without a timestamp triple gets the current UTC time as its report time.
        /// </summary>
        private DateTime GetTimestampForSubject(INode subject)
        {
            Triple t = this.UserContext.GetTriplesWithSubjectPredicate(subject, this.UserContext.TimeStampNode).FirstOrDefault();
            DateTime reportTime = TestableTime.UtcNow;
            if (t != null)
            {
                if (!DateTime.TryParse(t.Object.ToString(), out reportTime))
                {
                    _logger.Error("Unable to parse timestamp from subject {0}. Value is '{1}'. Using DateTime.Now.", subject, t.Object.ToString());
                }
            }
            else
            {
                _logger.Error("Timestamp is missing from subject {0}. Value is null. Using DateTime.Now.", subject);
            }

            return reportTime;
        }

        /// <summary>
        /// Reads the first delay value and the first delay unit of subjectNode from the solution
        /// knowledge and turns them into a TimeSpan with ScheduleHelper. It returns false, leaving
        /// a zero TimeSpan, when either triple is missing.
        /// </summary>
        private bool TryParseDelayFromKnowledge(
            INode subjectNode,
            INode delayNode,
            INode delayUnitNode,
            out TimeSpan timespan)
        {
            timespan = new TimeSpan();
            Triple delayInSolutionKnowledge = this.SolutionKnowledge.GetTriplesWithSubjectPredicate(subjectNode, delayNode).FirstOrDefault();
            if (delayInSolutionKnowledge == null)
            {
                return false;
            }

            Triple delayUnitInSolutionKnowledge = this.SolutionKnowledge.GetTriplesWithSubjectPredicate(subjectNode, delayUnitNode).FirstOrDefault();
            if (delayUnitInSolutionKnowledge == null)
            {
                return false;
            }

            // The delay literal is read as a long through the valued-node view and narrowed to
            // int.
            var delay = (int)delayInSolutionKnowledge.Object.AsValuedNode().AsInteger();
            TimeUnit delayTimeUnit;
            // The parse result is not checked. An unrecognised unit name leaves the enum's default
            // value, and the method still returns true.
            Enum.TryParse(delayUnitInSolutionKnowledge.Object.ToString(), out delayTimeUnit);

            timespan = ScheduleHelper.CalculateTimespanDuration(delay, delayTimeUnit);

            return true;
        }

        /// <summary>
        /// Finds diagnostics linked to a problem through shared symptoms. Every triple whose object
        /// is the DiagnosticActionNode is paired with each of the problem's symptoms. A pair is
        /// kept when that triple's subject has a GeneratesSymptom value with the same string form
        /// as the symptom.
        /// </summary>
        private List<Triple> GetAllDiagnosticsThatGenerateSpecifiedProblem(INode problemNode)
        {
            IEnumerable<INode> generatesSymptomNodes = this.SolutionKnowledge.GetTriplesWithSubjectPredicate(problemNode, this.SolutionKnowledge.SymptomNode).ToList().Select(n => n.Object);

            List<Triple> diagnosticActionTriples = this.SolutionKnowledge.GetTriplesWithObject(this.SolutionKnowledge.DiagnosticActionNode).ToList();

            // Example: problem P lists symptoms S1 and S2, D1 generates S1 and D2 generates S3;
            // only D1's triple is returned. Cost grows as diagnostics times symptoms, with one
            // graph lookup per pair.
            return diagnosticActionTriples.SelectMany(d => generatesSymptomNodes, (d, s) => new { d, s })
                .Where(a => this.SolutionKnowledge.GetTriplesWithSubjectPredicate(a.d.Subject, this.SolutionKnowledge.GeneratesSymptomNode).Any(t => t.Object.ToString() == a.s.ToString()))
                .Select(a => a.d).ToList();
        }

        /// <summary>
        /// Collects the indexed literal values predicateRoot0, predicateRoot1, … of a subject and
        /// stops at the first index that has no triple.
        /// </summary>
        private Object[] GetTopicObjectArray(Graph g, INode solutionSubject, string predicateRoot)
        {
            List<Object> returnValues = new List<Object>();
            int i = 0;

            while (true)
            {
                // InvariantCulture keeps the index digits plain, so the predicate names are the
                // same under any culture.
                string objectPredicateString = predicateRoot + i.ToString(CultureInfo.InvariantCulture);

                List<Triple> objectTriples = g.GetTriplesWithSubjectPredicate(solutionSubject, g.CreateUriNode(objectPredicateString)).ToList();
                // Example: with sc:Result0 and sc:Result1 present and sc:Result2 absent, two
                // values are returned; an sc:Result3 after the gap is never read.
                if (!objectTriples.Any())
                {
                    break;
                }

                // Only the first value per index is used. The cast throws InvalidCastException if
                // that object is not a literal.
                returnValues.Add(((LiteralNode)objectTriples.First().Object).Value);

                if (objectTriples.Count() > 1)
                {
                    _logger.Debug("More than the 1 value expected found for subject={0}, predicate{1}", solutionSubject.ToString(), objectPredicateString);
                }

                i++;
            }

            return returnValues.ToArray();
        }

        /// <summary>
        /// Returns the first literal of solutionSubject under predicate p in the solution knowledge
        /// whose language tag equals LanguageString exactly. Otherwise it returns null: untagged
        /// literals and other languages are never used as a fallback.
        /// </summary>
        private string GetLocalizedObject(INode solutionSubject, string p)
        {
            var objectTriples = this.SolutionKnowledge.GetTriplesWithSubjectPredicate(solutionSubject, this.SolutionKnowledge.CreateUriNode(p))
                .Where(
                a => a.Object.NodeType == NodeType.Literal && ((LiteralNode)a.Object).Language == LanguageString).ToList();

            if (objectTriples.Any())
            {
                return ((LiteralNode)objectTriples.First().Object).Value;
            }

            return null;
        }

        /// <summary>
        /// Order matters. Positive feedback first removes older symptoms. Clear-dismissal requests
        /// then schedule diagnostics and drop dismissals. Last, the symptoms of problems that are
        /// still dismissed are retracted.
        /// </summary>
        private void CleanupContext()
        {
            _logger.Info(">> Cleanup context");

            RemoveSymptomsBasedOnFeedback();
            RemoveDismissalsBasedOnClearDismissal();
            RemoveSymptomsBasedOnDismissal();
        }

        /// <summary>Removes possible previously reported symptoms from the context,
        /// because a user reported a positive result for such a symptom.</summary>
        private void RemoveSymptomsBasedOnFeedback()
        {
            // For each sc:Feedback entry answered "yes", retracts the symptoms it refers to when
            // the answer is newer than the symptom's detection time.
            IEnumerable<INode> feedbackSubjects = GetSubjectNodesOfType(this.UserContext, "sc:Feedback");

            foreach (INode feedbackSubject in feedbackSubjects)
            {
                Triple timestampTriple = this.UserContext.GetTriplesWithSubjectPredicate(feedbackSubject, this.UserContext.TimeStampNode).FirstOrDefault();
                if (timestampTriple == null)
                {
                    _logger.Debug("Missing TimeStamp for subject {0}", feedbackSubject);
                    continue;
                }

                // The cast requires a literal timestamp, and DateTime.Parse throws on text it
                // cannot read.
                DateTime feedbackTime = DateTime.Parse(((LiteralNode)timestampTriple.Object).Value);
                
                Triple feedbackTriple = this.UserContext.GetTriplesWithSubjectPredicate(feedbackSubject, this.UserContext.FeedbackNode).FirstOrDefault();
                if (feedbackTriple == null)
                {
                    _logger.Debug("Missing Feedback for subject {0}", feedbackSubject);
                    continue;
                }


                // Only the exact text "yes" (ordinal, case-sensitive) retracts symptoms; "no",
                // "unknown" and other answers leave them.
                if (((LiteralNode) feedbackTriple.Object).Value == "yes")
                {
                    IEnumerable<Triple> symptomTriples = this.UserContext.GetTriplesWithSubjectPredicate(feedbackSubject,
                        this.UserContext.SymptomNode);

                    foreach (Triple symptomTriple in symptomTriples)
                    {
                        INode symptomSubject = symptomTriple.Object;

                        // The resolved name is used only in the log message below.
                        string symptomName = Tools.ResolveUri(symptomSubject.ToString(),
                            "http://sony.com/Terra/0.1/");

                        // If a symptom has several timestamps, they are ordered by the nodes'
                        // default comparison and the first after descending order is taken.
                        Triple symptomTimestampTriple = this.UserContext.GetTriplesWithSubjectPredicate(symptomSubject, this.UserContext.TimeStampNode)
                            .OrderByDescending(a => a.Object).FirstOrDefault();
                        if (symptomTimestampTriple != null)
                        {
                            DateTime symptomTime =
                                DateTime.Parse(((LiteralNode) symptomTimestampTriple.Object).Value);
                            // Example: feedback at 12:00 and a symptom stamped 11:00 means the
                            // symptom subject is retracted. A symptom stamped 12:30 or exactly
                            // 12:00 stays, since it was not detected before the answer.
                            if (DateTime.Compare(feedbackTime, symptomTime) > 0)
                            {
                                // found a symptom we can remove.
                                RetractSubjectFromContext(symptomSubject);
                            }
                        }
                        else
                        {
                            _logger.Debug("Missing TimeStamp for subject {0}", symptomName);
                            continue;
                        }

                    }
                }
            }
        }

        /// <summary>If a clear dismissal exists, remove past dismissals according to the value it holds,
        /// and run all diagnostics for the problems (if configured).</summary>
        private void RemoveDismissalsBasedOnClearDismissal()
        {
            // Nothing happens unless some triple has the ClearDismissal class as its object.
            var clearDismissalTriples = this.UserContext.GetTriplesWithObject(this.UserContext.ClearDismissalKnowledgeNode).ToArray();
            if (!clearDismissalTriples.Any())
            {
                return;
            }

            // Collects every problem named by the clear-dismissal requests. An empty result means
            // all dismissals are cleared.
            INode[] clearProblems = clearDismissalTriples.SelectMany(t => this.UserContext.GetTriplesWithSubjectPredicate(t.Subject, this.UserContext.ProblemNode)
                .Select(p => p.Object).ToArray()).ToArray();

            // Diagnostics are scheduled from the dismissals present before any are retracted
            // below. Every dismissed problem is scheduled, not only the ones being cleared.
            ScheduleProblemsForImmediateDiagnostics();

            // Because of the early return, clear-dismissal triples always exist here, so the
            // branch depends only on whether any problem was named. Example: a request with no
            // sc:Problem removes every dismissal subject; one naming problem P removes only
            // dismissals whose sc:Problem is P.
            if (clearDismissalTriples.Any() && !clearProblems.Any())
            {
                IEnumerable<Triple> dismissalTriples = this.UserContext.GetTriplesWithObject(this.UserContext.DismissKnowledgeNode);

                // Each dismissal's triples are gathered into arrays before Retract runs, so the
                // graph is not changed while its query results are being read.
                Triple[][] dismissals = dismissalTriples.Select(triple => this.UserContext.GetTriplesWithSubject(triple.Subject).ToArray()).ToArray();

                foreach (Triple[] d in dismissals)
                {
                    // Retracting every triple of the subject removes the whole dismissal, not just
                    // its type link.
                    this.UserContext.Retract(d);
                }
            }
            else
            {
                IEnumerable<Triple> dismissalTriples = this.UserContext.GetTriplesWithObject(this.UserContext.DismissKnowledgeNode);

                // One entry is kept per matching sc:Problem triple. A dismissal naming two cleared
                // problems is listed twice and its triples are retracted twice.
                Triple[] problemPerDismissal = dismissalTriples.SelectMany(t => this.UserContext.GetTriplesWithSubjectPredicate(t.Subject, this.UserContext.ProblemNode)
                    .Where(n => clearProblems.Contains(n.Object))).ToArray();

                Triple[][] dismissals = problemPerDismissal.Select(s => this.UserContext.GetTriplesWithSubject(s.Subject).ToArray()).ToArray();

                foreach (Triple[] d in dismissals)
                {
                    this.UserContext.Retract(d);
                }
            }

            // The clear-dismissal requests themselves are removed last, so each request acts only
            // once.
            Triple[] clearDismissals = clearDismissalTriples.SelectMany(c => this.UserContext.GetTriplesWithSubject(c.Subject)).ToArray();
            foreach (Triple t in clearDismissals)
            {
                this.UserContext.Retract(t);
            }
        }

        /// <summary>Create triples for each problem to run its diagnostic action immediately using
        /// the currently configured diagnostic schedule.</summary>
        private void ScheduleProblemsForImmediateDiagnostics()
        {
            // Walks each dismissal to its problem, then to that problem's symptoms in the solution
            // knowledge, then to every diagnostic generating those symptoms, and schedules each
            // for now. A diagnostic reached by several paths is scheduled once per path, always
            // under the same entry subject.
            IEnumerable<INode> userContextDismissalSubjects = this.UserContext.GetTriplesWithPredicateObject(
                this.UserContext.RdfTypeNode, this.UserContext.DismissKnowledgeNode).Select(t => t.Subject);

            foreach (INode dismissalSubject in userContextDismissalSubjects)
            {
                IEnumerable<INode> problems = this.UserContext.GetTriplesWithSubjectPredicate(dismissalSubject, this.UserContext.ProblemNode)
                    .Select(t => t.Object);

                foreach (INode problem in problems)
                {
                    IEnumerable<INode> symptoms = this.SolutionKnowledge.GetTriplesWithSubjectPredicate(problem, this.SolutionKnowledge.SymptomNode)
                        .Select(t => t.Object);

                    foreach (INode symptom in symptoms)
                    {
                        IEnumerable<INode> subjects = this.SolutionKnowledge.GetTriplesWithPredicateObject(this.SolutionKnowledge.GeneratesSymptomNode, symptom)
                            .Select(t => t.Subject);

                        foreach (INode subject in subjects)
                        {
                            ScheduleDiagnosticForImmediateRun(subject);
                        }
                    }
                }
            }
        }

        /// <summary>Get a diagnostic ready to be executed when it is next checked for due times.</summary>
        /// <param name="diagSubject">The diag subject.</param>
        private void ScheduleDiagnosticForImmediateRun(INode diagSubject)
        {
            // The current UTC time is used for both the time block and the timestamp, so the
            // diagnostic is due when schedules are next checked. The subject form matches the one
            // used when scheduling after a solution report.
            DateTime runDateTime = TestableTime.UtcNow;
            TurtleBuilder turtle = new TurtleBuilder();

            turtle.BeginEntry(TurtleEntry.ScheduleEntry, diagSubject.GetValueWithoutNamespace());
            turtle.AddComponent(TurtleComponent.Diagnostic, diagSubject.ForceTerseNamespace());
            turtle.AddComponent(TurtleComponent.Timeblock, runDateTime.ToString("o"), true);
            turtle.AddTimeStamp(runDateTime);
            turtle.EndEntry();

            UpdateContext(turtle.ToString(), true);
        }

        /// <summary>
        /// Retracts from the user context every symptom that the solution knowledge links to a
        /// currently dismissed problem, whatever its timestamp. Because it runs after
        /// clear-dismissal handling, only dismissals that survived clearing cause retraction.
        /// </summary>
        private void RemoveSymptomsBasedOnDismissal()
        {
            IEnumerable<INode> dismissedProblems = GetDismissedProblems();
            IEnumerable<INode> dismissedSymptoms = GetSymptomsForProblems(dismissedProblems);

            foreach (INode dismissedSymptom in dismissedSymptoms)
            {
                this.UserContext.RetractSubject(dismissedSymptom);
            }
        }

        /// <summary>
        /// Asserts as inferences the diagnostic actions of the user's single component. Actions
        /// tied to a dismissed problem, or failing DiagnosticLifecycleIsValid, are skipped.
        /// </summary>
        private void InferDiagnosticActions()
        {
            _logger.Info(">> Infer Diagnostic Actions");

            IEnumerable<INode> dismissedProblems = GetDismissedProblems();
            List<INode> dismissedDiagnostics = GetDiagnosticsForProblems(dismissedProblems);

            // If the user context declares no component, or more than one, no diagnostic actions
            // are inferred at all.
            List<Triple> componentTriples = this.UserContext.GetTriplesWithPredicateObject(this.UserContext.RdfTypeNode, this.UserContext.ComponentNode).ToList();

            // At this point, only 1 component will be supported so restrict inferences to just that component
            // this limit will be relaxed in the future
            if (componentTriples.Count() == 1)
            {
                // The component's actions are read from the solution knowledge using the
                // user-context component node as subject, so both graphs must name the component
                // with the same URI.
                INode componentSubject = componentTriples.First().Subject;
                IEnumerable<Triple> condedActions = this.SolutionKnowledge.GetTriplesWithSubjectPredicate(componentSubject, this.SolutionKnowledge.DiagnosticActionNode);
                if (condedActions == null)
                {
                    _logger.Debug("No diagnostics available for user component {0}.", componentSubject.ToString());
                    return;
                }

                foreach (Triple conded in condedActions)
                {
                    // The dismissed list holds diagnostic subjects found through shared symptoms,
                    // and Contains compares nodes by equality.
                    if (DiagnosticLifecycleIsValid(conded.Object) 
                        && !dismissedDiagnostics.Contains(conded.Object))
                    {
                        INode newSubject = conded.Object;
                        AssertAsInference(newSubject);
                    }
                }
            }
        }

        /// <summary>
        /// Flattens the diagnostics of every given problem into one list. A diagnostic shared by
        /// two problems appears twice, which does not change the Contains check that uses the list.
        /// </summary>
        private List<INode> GetDiagnosticsForProblems(IEnumerable<INode> problems)
        {
            List<INode> dignostics = new List<INode>();

            foreach (INode problem in problems)
            {
                dignostics.AddRange(GetAllDiagnosticsThatGenerateSpecifiedProblem(problem).Select(d => d.Subject));
            }

            return dignostics;
        }

        /// <summary>
        /// The symptom nodes are gathered into a list up front, so the caller can retract them from
        /// the user context while looping.
        /// </summary>
        private IEnumerable<INode> GetSymptomsForProblems(IEnumerable<INode> problems)
        {
            List<INode> symptoms = problems.SelectMany(p => this.SolutionKnowledge.GetTriplesWithSubjectPredicate(p, this.SolutionKnowledge.SymptomNode).Select(s => s.Object)).ToList();
            return symptoms;
        }

        /// <summary>
        /// Decides whether a diagnostic should be offered again. Diagnostics without the
        /// solution_detection lifecycle pass. Those with it fail if their solution is already
        /// resolved, their symptom was positive last time, user feedback about their symptom is
        /// pending, or a solution report already exists for their problem.
        /// </summary>
        private bool DiagnosticLifecycleIsValid(INode diagnosticNode)
        {
            IUriNode lifecycleNode = this.SolutionKnowledge.LifeCycleNode;
            IUriNode generatesSymptomNode = this.SolutionKnowledge.GeneratesSymptomNode;

            // get all triples associated with this diagnostic action node
            List<Triple> solutionDiagnosticTriples = this.SolutionKnowledge.GetTriplesWithSubject(diagnosticNode).ToList();

            // look for the lifecycle triple
            Triple lifecycleTriple = solutionDiagnosticTriples.SingleOrDefault(d => d.Predicate.Equals(lifecycleNode));
            // SingleOrDefault throws InvalidOperationException if the diagnostic has two lifecycle
            // triples. The whole object text must equal the enum member name.
            if (lifecycleTriple != null && lifecycleTriple.Object.ToString() == DiagnosticLifeCycle.solution_detection.ToString())
            {
                // If this diagnostic run produced a solution, we're done - diagnostic is no longer valid
                string diagnosticSubjectString = diagnosticNode.ToString().Replace("http://sony.com/Terra/0.1/", "sc:");
                ResovledSolutionReasoner reasoner = new ResovledSolutionReasoner();
                if (reasoner.IsSolutionHasbeenResolved(diagnosticSubjectString))
                {
                    return false;
                }

                // Check if the condition succeded in the last diagnostic run
                Triple generatesSymptomTriple = solutionDiagnosticTriples.SingleOrDefault(d => d.Predicate.Equals(generatesSymptomNode));
                // A diagnostic without GeneratesSymptom is invalid, and one with two such triples
                // makes SingleOrDefault throw.
                if (generatesSymptomTriple == null)
                {
                    _logger.Error("   GeneratesSymptom data missing for diagnostic {0}", diagnosticNode.ToString());
                    return false;
                }

                // Finds user-context triples with the generated symptom as subject and the Symptom
                // class as object, that is, whether the symptom was recorded in an earlier run.
                List<Triple> lastRunSymptomTriples = this.UserContext
                    .GetTriplesWithSubjectObject(generatesSymptomTriple.Object.CopyNode(this.UserContext), this.UserContext.SymptomNode)
                    .ToList();
                // If any result literal of such a symptom parses as true, the problem is still
                // active and the diagnostic is held back. bool.Parse throws on any text other than
                // true or false.
                if (lastRunSymptomTriples.Any())
                {
                    // We're good as long as those are not in positive state. A symptom might be ignored because we know that some
                    // other symptoms negated it (e.g. a "universally negative" being triggered)
                    if (lastRunSymptomTriples.Any(symptom => this.UserContext.GetTriplesWithSubjectPredicate(symptom.Subject, this.UserContext.ResultNode).Any(n => bool.Parse(((LiteralNode)n.Object).Value))))
                    {
                        return false;
                    }
                }

                // It is OK if no symptoms were triggered last time, but we need to check whether the diag has been run before....
                if (generatesSymptomTriple == null && !lastRunSymptomTriples.Any())
                {
                    return false;
                }

                // This solution requires symptom to be set before diag actions are run, so really only the last 
                // symptom statement checked counts.
                Triple symptomTriple = generatesSymptomTriple == null ? null : GetProblemForSymptom(generatesSymptomTriple);
                // The problem is the first solution-knowledge subject that lists this symptom;
                // without one the diagnostic is invalid.
                if (symptomTriple == null)
                {
                    _logger.Error("   Problem for Symptom {0} could not be found.", generatesSymptomTriple.Subject);
                    return false;
                }

                // Any sc:UserFeedback whose sc:Symptom text equals the generated symptom blocks
                // the diagnostic, whatever answer it holds.
                IEnumerable<INode> feedbackSubjects = GetSubjectNodesOfType(this.UserContext, "sc:UserFeedback");
                foreach (INode feedbackSubject in feedbackSubjects)
                {
                    // A UserFeedback without a Symptom cannot match and is skipped.
                    Triple triple = this.UserContext.GetTriplesWithSubjectPredicate(feedbackSubject, this.UserContext.SymptomNode).FirstOrDefault();
                    if (triple == null)
                    {
                        continue;
                    }

                    if (string.CompareOrdinal(triple.Object.ToString(), generatesSymptomTriple.Object.ToString()) == 0)
                    {
                        // A pending user feedback about this symptome, wait with outstanding new solution until this is dealt with
                        // or we can be overrun with solution reports (e.g. if user is slow to answer questions)
                        return false;
                    }
                }

                // Same logic as above - all other valid solution stuff should now be reported so don't keep repeating
                Triple generatesSymptomTriple2 = GetSolvedProblemReport(symptomTriple.Subject.CopyNode(this.UserContext));
                // A solution report whose sc:Problem is this problem also blocks the diagnostic,
                // so a solution already reported is not triggered again.
                if (generatesSymptomTriple2 != null)
                {
                    return false;
                }
            }

            // Reached by diagnostics without the solution_detection lifecycle, or by those that
            // passed every check above.
            return true;
        }

        /// <summary>
        /// Scans the triples whose object is the problem class. For each subject, it returns the
        /// first sc:Symptom triple whose object equals symptomId's object, so the returned triple's
        /// subject is the problem. It returns null when no problem lists the symptom.
        /// </summary>
        private Triple GetProblemForSymptom(Triple symptomId)
        {
            IUriNode symptomUriNode = this.SolutionKnowledge.SymptomNode;
            List<Triple> problemSymptomTriples = this.SolutionKnowledge.GetTriplesWithObject(this.SolutionKnowledge.ProblemNode).ToList();
            foreach (var problemSymptomTriple in problemSymptomTriples)
            {
                Triple symptomTriple = this.SolutionKnowledge.GetTriplesWithSubjectPredicate(problemSymptomTriple.Subject, symptomUriNode).FirstOrDefault(s => s.Object.Equals(symptomId.Object));
                if (symptomTriple != null)
                {
                    return symptomTriple;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first sc:Problem triple of any solution report that points at
        /// solvedProblemId, comparing nodes by equality, or null when no report does.
        /// </summary>
        private Triple GetSolvedProblemReport(INode solvedProblemId)
        {
            List<Triple> solutionReportTriples = this.UserContext.GetTriplesWithObject(this.UserContext.SolutionReportNode).ToList();
            foreach (Triple solutionReportTriple in solutionReportTriples)
            {
                Triple problemTriple = this.UserContext.GetTriplesWithSubjectPredicate(solutionReportTriple.Subject, this.UserContext.ProblemNode).FirstOrDefault(s => s.Object.Equals(solvedProblemId));
                if (problemTriple != null)
                {
                    return problemTriple;
                }
            }

            return null;
        }

        /// <summary>
        /// Every subject typed sc:Symptom in the user context is brought into Inferences. The type
        /// and class nodes come from the solution knowledge but are matched in the user context by
        /// value.
        /// </summary>
        private void InferSymptoms()
        {
            _logger.Info(">> Infer Symptoms");

            // For given map rdf:type sc:Symptom
            List<Triple> symptomNodeTriples = this.UserContext.GetTriplesWithPredicateObject(this.SolutionKnowledge.RdfTypeNode,
                                                                                       this.SolutionKnowledge.SymptomNode).ToList();
            foreach (Triple pt in symptomNodeTriples)
            {
                // map stream <sc:Symptom> rdf:type sc:Symptom
                // update other info in the inference graph
                AssertContextSubjectAsInference(pt.Subject);

                // infer new triples for assertion
                AssertAsInference(pt.Subject);
            }
        }

        /// <summary>Infer solution triples based on problems matching the inferred symptoms.
        /// For a given problem, the solutions are the existing FixActions. If there are none, the solutions
        /// are the next steps.
        /// </summary>
        private void InferProblems()
        {
            // For each recorded symptom whose first sc:Result is true, finds the
            // solution-knowledge subjects that cite it under sc:Symptom. The triples that
            // GetSolutionSubjectTriples returns for them are asserted into Inferences.
            _logger.Info(">> Infer Problems");

            //Select all the results of the symptoms that are relevant for searching based on object dependency and type conditions
            // make a lookup into the context to find sc:Symptom for which sc:Result is available and true
            // For each 
            // Get the sc:Symptom that matches thye URI in the map's sc:for
            try
            {
                // For each row in the symptoms (of Inference Engine) from here map triples with specearte symptoms and node
                List<Triple> peerSymptomInferenceStream =
                    this.UserContext.GetTriplesWithPredicateObject(this.SolutionKnowledge.RdfTypeNode, this.SolutionKnowledge.SymptomNode).ToList();

                // The list comes from ToList and is never null, so the loop only depends on how
                // many symptoms exist.
                if (peerSymptomInferenceStream != null)
                {
                    foreach (Triple pt in peerSymptomInferenceStream)
                    {
                        // A symptom without a result is logged and skipped. The cast below
                        // requires the result object to be a literal.
                        Triple resultTriple = this.UserContext.GetTriplesWithSubjectPredicate(pt.Subject, this.UserContext.ResultNode).FirstOrDefault();
                        if (resultTriple == null)
                        {
                            _logger.Error("Symptom {0} missing Result triple", pt.Object);
                            continue;
                        }
                        string resultStatusValue = ((LiteralNode)resultTriple.Object).Value;
                        bool resultStatusBool;
                        // Boolean.TryParse ignores case and surrounding whitespace, so "True"
                        // counts. Text such as "yes" is logged as invalid, and false results add
                        // nothing.
                        if (!Boolean.TryParse(resultStatusValue, out resultStatusBool))
                        {
                            _logger.Error("Invalid result value {0} for Symptom {1}", resultStatusValue, pt.Object);
                        }
                        //For the symptom matching the subject of pt pick all the conditions in the inference graph
                        else if (resultStatusBool)
                        {
                            // Each matching triple's subject is a solution-knowledge entity that
                            // lists this symptom under sc:Symptom. Its triples, as
                            // GetSolutionSubjectTriples returns them, become inferences.
                            List<Triple> conds =
                                this.SolutionKnowledge.GetTriplesWithPredicateObject(this.SolutionKnowledge.SymptomNode, pt.Subject).ToList();
                            foreach (Triple cond in conds)
                            {
                                List<Triple> newStream = GetSolutionSubjectTriples(cond.Subject).ToList();
                                foreach (Triple triple in newStream)
                                {
                                    AssertAsInference(triple);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception stops problem inference for the remaining symptoms but is logged
                // and swallowed. The later steps still run with whatever was asserted up to that
                // point.
                _logger.ErrorException("Exception in SimpleReasoner.InferProblems().\n" + e.StackTrace, e);
            }
        }

        /// <summary>Infer solutions triples based on FixActions and NextSteps of problems. Checks for UI Feedback
        /// before choosing the strongest solution.</summary>
        private void InferSolutions()
        {
            _logger.Info(">> Infer Solutions");

            // Problems are read from Inferences, not from the user context, so only problems
            // asserted by InferProblems this pass get solutions.
            IEnumerable<Triple> problemTriples = this.Inferences.GetTriplesWithPredicateObject(this.Inferences.RdfTypeNode, this.Inferences.ProblemNode);

            foreach (Triple d in problemTriples)
            {
                InferFixActionsAssertInferences(d);
            }
        }

        /// <summary>
        /// Asserts the solutions of the triple's subject and follows their sc:NextStep and nested
        /// sc:Solution links recursively. On the first call the subject is a problem; on recursion
        /// it is a solution or step node.
        /// </summary>
        private void InferFixActionsAssertInferences(Triple problemofFixActionTriple)
        {
            IUriNode solutionPredicateNode = this.SolutionKnowledge.SolutionNode;

            List<Triple> solutionMapTriples = this.SolutionKnowledge.GetTriplesWithSubjectPredicate(problemofFixActionTriple.Subject, solutionPredicateNode).ToList();

            // This is the fix for the problem matching the diagnostic action
            IUriNode symptomPredicateNode = this.SolutionKnowledge.SymptomNode;
            // If this subject's inferred symptoms already carry sc:Solution links in Inferences,
            // only solutions from that set are allowed; an empty set allows all.
            List<Triple> symptomTriples = this.Inferences.GetTriplesWithSubjectPredicate(problemofFixActionTriple.Subject, symptomPredicateNode).ToList();
            List<string> symptomSolutions = new List<string>();
            foreach (Triple symptomTriple in symptomTriples)
            {
                List<Triple> existingSolutions = this.Inferences.GetTriplesWithSubjectPredicate(symptomTriple.Object, solutionPredicateNode).ToList();
                if (existingSolutions != null && existingSolutions.Any())
                {
                    foreach (Triple existingSolutionTriple in existingSolutions)
                    {
                        string predicateString = existingSolutionTriple.Object.ForceTerseNamespace();
                        symptomSolutions.Add(predicateString);
                    }
                }
            }

            foreach (Triple solutionTriple in solutionMapTriples)
            {
                INode solutionSubjectToTest = solutionTriple.Object;

                // A solution given as an RDF list is skipped with a debug message.
                if (solutionSubjectToTest.IsListRoot(this.SolutionKnowledge))
                {
                    _logger.Debug("Solutions of List type not supported in Subject{0}", problemofFixActionTriple.Subject);
                    continue;
                }

                // if we are missing this "superior" solution, don't process stuff that is not intended to be the root anyway
                if (!ConsolidateProblemWithRegionalSolutions(problemofFixActionTriple, solutionSubjectToTest))
                {
                    // ConsolidateProblemWithRegionalSolutions can veto a solution for this
                    // problem, and a vetoed solution is skipped without a log entry.
                    continue;
                }

                // Comparison uses terse names. Example: with symptom solutions {sc:FixA}, and
                // sc:FixA and sc:FixB listed for the problem, only sc:FixA is processed.
                if (symptomSolutions.Count > 0 && !symptomSolutions.Contains(solutionSubjectToTest.ForceTerseNamespace()))
                {
                    continue;
                }

                List<Triple> solutionSubjectTriples = this.SolutionKnowledge.GetTriplesWithSubject(solutionSubjectToTest).ToList();
                // All triples of the chosen solution are asserted before its links are followed.
                AssertAsInference(solutionSubjectTriples);

                // Each next-step subject has all its triples asserted, and each triple is passed
                // back into this method. A cycle of NextStep or Solution links in the knowledge
                // would keep the recursion going without end.
                IEnumerable<Triple> nextSolutions = solutionSubjectTriples.WithPredicate(this.SolutionKnowledge.NextStepNode);
                if (nextSolutions != null)
                {
                    foreach (Triple nextStepTriple in nextSolutions)
                    {
                        INode solutionNode = nextStepTriple.Object;
                        IEnumerable<Triple> solutionTriples = this.SolutionKnowledge.GetTriplesWithSubject(solutionNode);
                        if (solutionTriples != null)
                        {
                            foreach (Triple nextSolutionTriple in solutionTriples)
                            {
                                AssertAsInference(nextSolutionTriple);
                                InferFixActionsAssertInferences(nextSolutionTriple);
                            }
                        }
                    }
                }

                // Nested sc:Solution links on a solution are followed the same way as next steps.
                IEnumerable<Triple> nextOptions = solutionSubjectTriples.WithPredicate(this.SolutionKnowledge.SolutionNode);
                if (nextOptions != null)
                {
                    foreach (Triple nextOptionTriple in nextOptions)
                    {
                        INode solutionNode = nextOptionTriple.Object;
                        IEnumerable<Triple> solutionTriples = this.SolutionKnowledge.GetTriplesWithSubject(solutionNode);
                        if (solutionTriples != null)
                        {
                            foreach (Triple nextSolutionTriple in solutionTriples)
                            {
                                AssertAsInference(nextSolutionTriple);
                                InferFixActionsAssertInferences(nextSolutionTriple);
                            }
                        }
                    }
                }

            }

            // A problem without solutions only produces a debug line and asserts nothing here.
            if (solutionMapTriples.Count == 0)
            {
                _logger.Debug("No FixAction found for Subject {0} ", problemofFixActionTriple.Subject);
            }
        }

        /// <summary>
        /// Asserts one type triple marking the local agent node as an agent. This is needed every
        /// pass because Inferences starts empty.
        /// </summary>
        private void InferAgent()
        {
            _logger.Info(">> Infer Agent");

            var agentNode = this.Inferences.LocalAgentNode;
            var valueNode = this.Inferences.AgentNode;

            AssertAsInference(new Triple(agentNode, this.Inferences.RdfTypeNode, valueNode));
        }

        /// <summary>
        /// Counts, over all sc:Feedback subjects, the sc:Feedback values whose text is exactly
        /// "yes", and asserts the total on the local agent as a decimal.
        /// </summary>
        private void InferProblemsResolved()
        {
            _logger.Info(">> Infer Problems Resolved");

            IEnumerable<INode> feedbackSubjects = GetSubjectNodesOfType(this.UserContext, "sc:Feedback");

            // Example: three reports answered yes, no and yes give 2. A report holding two "yes"
            // values adds 2 by itself, and zero reports give 0.
            var sum = feedbackSubjects
                .Select(feedbackReport => this.UserContext.GetTriplesWithSubjectPredicate(feedbackReport, this.UserContext.FeedbackNode))
                .Select(feedbackTriple => feedbackTriple.Count(triple => string.CompareOrdinal(triple.Object.ToString(), "yes") == 0)).Sum();

            var agentNode = this.Inferences.LocalAgentNode;
            AssertAsInference(new Triple(agentNode, this.Inferences.ProblemsResolvedNode, new DecimalNode(sum)));
        }

        /// <summary>The revise updated feedbacks.</summary>
        private void ReviseUpdatedFeedbacks()
        {
            // Processes sc:UpdatedFeedback entries, which carry a revised answer for an earlier
            // feedback. Entries missing a solution, problem or symptom link are skipped and left
            // in place.
            _logger.Info(">> Update Answered Feedbacks");
            
            IEnumerable<INode> updatedFeedbackReports = GetSubjectNodesOfType(this.UserContext, "sc:UpdatedFeedback");
            foreach (INode updatedFeedbackReport in updatedFeedbackReports)
            {
                // The feedback query is lazy and is only evaluated by the condition below.
                IEnumerable<Triple> feedbackTriples = this.UserContext.GetTriplesWithSubjectPredicate(updatedFeedbackReport, this.UserContext.FeedbackNode);
                if (IsFeedbackResponse(updatedFeedbackReport))
                {
                    continue;
                }

                // Check for responses that have been selected to remain in "missing feedback" state. 
                // As such they will be reinserted into the knowledge graph once the missing feedback process is run again.
                if (feedbackTriples.Any(triple => string.CompareOrdinal(triple.Object.ToString(), "unknown") == 0))
                {
                    // An "unknown" revision keeps the feedback pending. Only its AskForFeedbackOn
                    // time is refreshed, and with no result passed, no answer is written.
                    UpdateMissingFeedbackEntryForUesrContext(updatedFeedbackReport, null, null, null);
                }
                else
                {
                    // Any other answer is copied onto the matching sc:Feedback entry, and the
                    // missing-feedback inference derived from the same timestamp is removed.
                    UpdateContextFeedback(updatedFeedbackReport);
                    RemoveMissingFeedback(updatedFeedbackReport);
                }

                // Retract the UI - Feedback - UpdatedFeedback stuff we are done with.
                RemoveRequestFeedback(updatedFeedbackReport);
                // The request-feedback entry and the UpdatedFeedback subject are removed in either
                // case, so each revision is applied only once.
                RetractSubjectFromContext(updatedFeedbackReport);
            }
        }

        /// <summary>This method looks for MissingFeedbacks registered in the system. For each Missing Feedback
        /// entry it checks if a matching Feedback entry exits (it shouldn't). A Missing Feedback without a matching
        /// Feedback will be translated into an Inferred Feedback (either in the Inference graph only, or in the
        /// UserContext as well. If a matching FeedbackReport is detected when the method encounters a MissingFeedback,
        /// the Missing Feedback in the userConext will be updated with the result data.
        /// </summary>
        private void InferMissingFeedback()
        {
            // Fills Inferences with missing-feedback entries for open user feedback, and with
            // inferred-feedback entries whose answer can be derived from symptom results.
            _logger.Info(">> Infer Missing Feedback");

            // Inferred-feedback topics are created from solution reports first, so the
            // sc:InferredFeedback loop below already sees those added in this pass.
            InferInferredFeedbackFromSolutionReports();

            // Fully linked user feedback with no answer, or with "unknown", becomes a
            // MissingFeedback inference. Entries missing a solution, problem or symptom link are
            // skipped.
            IEnumerable<INode> feedbackReports = GetSubjectNodesOfType(this.UserContext, "sc:UserFeedback");
            foreach (INode feedbackReport in feedbackReports)
            {
                IEnumerable<Triple> feedbackTriples = this.UserContext.GetTriplesWithSubjectPredicate(feedbackReport, this.UserContext.FeedbackNode);
                if (IsFeedbackResponse(feedbackReport))
                {
                    continue;
                }

                // An empty answer set counts the same as "unknown". Count runs the query here, and
                // Any may run it again.
                bool feedbackTriplesIsEmpty = feedbackTriples.Count() == 0;
                if (feedbackTriplesIsEmpty || // empty result is same as unknown feedback
                    feedbackTriples.Any(triple => string.CompareOrdinal(triple.Object.ToString(), "unknown") == 0))
                {
                    CreateMissingFeedbackEntry(feedbackReport);
                }
            }

            // Inferred-feedback entries that are still open are resolved from symptom results
            // where possible, and are mirrored into Inferences when TryInferFeedback returns true.
            IEnumerable<INode> inferredFeedbackReports = GetSubjectNodesOfType(this.UserContext, "sc:InferredFeedback");
            foreach (INode inferredFeedbackReport in inferredFeedbackReports)
            {
                IEnumerable<Triple> feedbackTriples = this.UserContext.GetTriplesWithSubjectPredicate(inferredFeedbackReport, this.UserContext.FeedbackNode);
                if (IsFeedbackResponse(inferredFeedbackReport))
                {
                    continue;
                }

                bool feedbackTriplesIsEmpty = feedbackTriples.Count() == 0;
                if (feedbackTriplesIsEmpty || // empty result is same as unknown feedback
                    feedbackTriples.Any(triple => string.CompareOrdinal(triple.Object.ToString(), "unknown") == 0))
                {
                    if (TryInferFeedback(inferredFeedbackReport))
                    {
                        CreateInferredFeedbackFeedbackEntry(inferredFeedbackReport);
                    }
                }
            }
        }

        /// <summary>If a solution supports inferred feedback, this method checks if a symptom exists for the problem to create
        /// an inferred-feedback entry (like a user-feedback entry), that is based on inference and triggered by solution reports.</summary>
        private void InferInferredFeedbackFromSolutionReports()
        {
            // For each solution report: create an inferred-feedback topic when the solution
            // enables it and none exists yet; remove answered user feedback for the same solution;
            // then retract reports of that solution that no longer have pending feedback.
            List<Triple> solutionReportsTriples = this.UserContext.GetTriplesWithPredicateObject(this.UserContext.RdfTypeNode, this.UserContext.SolutionReportNode).ToList();
            foreach (var solutionReportTriple in solutionReportsTriples)
            {
                // The solution predicate node comes from the solution knowledge but is matched in
                // the user context by value.
                Triple solutionTriple = this.UserContext.GetTriplesWithSubjectPredicate(solutionReportTriple.Subject, this.SolutionKnowledge.SolutionNode).FirstOrDefault();
                if (solutionTriple == null)
                {
                    _logger.Error("Missing sc:Solution property for sc:SolutionReport id = {0}", solutionReportTriple.Subject.ForceTerseNamespace());
                    continue;
                }
                INode solutionNode = solutionTriple.Object;

                // Check whether the solution allows inferred feedback to be generated
                bool isInferredFeedbackEnabled = this.SolutionKnowledge.GetTriplesWithSubjectPredicate(solutionNode, this.SolutionKnowledge.InferredFeedbackEnabledNode).Any(t => t.Object.ToString().ToLower().Contains("true"));
                // Any InferredFeedbackEnabled value whose lower-cased text contains "true" enables
                // inferred feedback.
                if (isInferredFeedbackEnabled)
                {
                    // The topic id is derived from the report id by swapping the prefix, for
                    // example sc:SolutionReportID-X becomes sc:InferredFeedbackID-X. One report
                    // maps to one stable topic, and the existence check stops it being created
                    // twice.
                    string inferredReportSubjectString = solutionReportTriple.Subject.ForceTerseNamespace().Replace("sc:SolutionReportID", "sc:InferredFeedbackID");
                    IUriNode inferredReportSubjectNode = this.UserContext.CreateUriNode(inferredReportSubjectString);

                    bool alreadyExists = this.UserContext.GetTriplesWithSubjectObject(inferredReportSubjectNode, this.UserContext.InferredFeedbackNode).Any();
                    if (!alreadyExists)
                    {
                        // Without a report timestamp no topic is created, since every time value
                        // of the topic is built from it.
                        Triple tsTriple = this.UserContext.GetTriplesWithSubjectPredicate(solutionReportTriple.Subject, this.UserContext.TimeStampNode).FirstOrDefault();
                        if (tsTriple != null)
                        {
                            AddInferredFeedbackReportTopic(inferredReportSubjectNode, solutionNode, tsTriple.Object);
                        }
                    }
                }

                // User feedback with an id starting "sc:FeedbackID" that points at this solution
                // and holds a yes/no answer is removed, together with older reports of the same
                // type. The list is materialized first because the ForEach retracts from the same
                // graph.
                this.UserContext
                    .GetSubjectNodesByPredicateObject(this.UserContext.SolutionNode, solutionNode)
                    .Where(sub => sub.ForceTerseNamespace().StartsWith("sc:FeedbackID"))
                    .Where(IsUserFeedbackComplete)
                    .ToList()
                    .ForEach(r => { RemoveFeedbackReportsIncludingOlderReportsForSameSolution(r, solutionNode); });

                // Runs for every report, whether or not inferred feedback is enabled for its
                // solution.
                RetractUnNeededSolutionReportsFor(solutionNode);
            }
        }

        /// <summary>
        /// Complete means the first sc:Feedback value, lower-cased, is exactly "yes" or "no". So
        /// "Yes" counts, while "unknown", "ignore" and the detected values do not.
        /// </summary>
        private bool IsUserFeedbackComplete(INode userFeedbackReportSubjectNode)
        {
            string symptomResult = this.UserContext.GetFirstObjectNodeBySubjectPredicate(userFeedbackReportSubjectNode, this.UserContext.FeedbackNode).AsValuedNode().AsString().ToLower();
            return symptomResult == "yes" || symptomResult == "no";
        }

        /// <summary>
        /// Builds a whole inferred-feedback topic as a triple list and asserts it in one call at
        /// the end. The topic has its types, an initial "unknown" answer, solution, problem and
        /// symptom links, two timestamps, a delayed AskForFeedbackOn time, and a schedule for the
        /// symptom's diagnostic at that same time.
        /// </summary>
        private void AddInferredFeedbackReportTopic(IUriNode inferredReportSubjectNode, INode solutionNode, INode timeNode)
        {
            var tripleList = new List<Triple>();
            INode diagNode = null;

            // Identify the feedback topic as an Inferred feedback type in addition to be a user feedback type
            tripleList.Add(new Triple(inferredReportSubjectNode, this.UserContext.RdfTypeNode, this.UserContext.InferredFeedbackNode));
            tripleList.Add(new Triple(inferredReportSubjectNode, this.UserContext.RdfTypeNode, this.UserContext.FeedbackNode));

            // For inferred feedback always start off with an unknown result
            // to give the system time to detect a "yes" or a "no" - the result can be for some problems
            // as simple as only running the next diagnostic (which detects that the problem is gone) to as complex 
            // as actually detecting that an applied solution was successful or not.
            tripleList.Add(new Triple(inferredReportSubjectNode, this.UserContext.FeedbackNode, this.UserContext.CreateLiteralNode("unknown")));

            tripleList.Add(new Triple(inferredReportSubjectNode, this.UserContext.SolutionNode, solutionNode.CopyNode(this.UserContext)));

            // The problem is the first solution-knowledge subject listing this solution. When
            // several problems share the solution, only that first one is linked.
            Triple problemTriple = this.SolutionKnowledge.GetTriplesWithPredicateObject(this.SolutionKnowledge.SolutionNode, solutionNode).FirstOrDefault();
            if (problemTriple != null)
            {
                INode problemNodeSubject = problemTriple.Subject.CopyNode(this.UserContext);
                tripleList.Add(new Triple(inferredReportSubjectNode, this.UserContext.ProblemNode, problemNodeSubject));

                Triple symptomNodeTriple = this.SolutionKnowledge.GetTriplesWithSubjectPredicate(problemTriple.Subject, this.SolutionKnowledge.SymptomNode).FirstOrDefault();
                if (symptomNodeTriple != null)
                {
                    // This node holds the problem's first symptom, and is later used to find the
                    // diagnostic that generates it.
                    diagNode = symptomNodeTriple.Object.CopyNode(this.UserContext);
                    tripleList.Add(new Triple(inferredReportSubjectNode, this.UserContext.SymptomNode, diagNode));
                }
                else
                {
                    _logger.Error("Symptom not found  for  problem {0}", problemTriple.Subject);
                }
            }
            else
            {
                _logger.Error("Can't find problem topic for solution topic {0}", solutionNode);
            }

            // New feedback entries are "due" immediately, thus both time triples are the same.
            tripleList.Add(new Triple(inferredReportSubjectNode, this.UserContext.FeedbackProvidedOnNode, timeNode));
            // FeedbackProvidedOn and TimeStamp both take the report's time node unchanged.
            tripleList.Add(new Triple(inferredReportSubjectNode, this.UserContext.TimeStampNode, timeNode));

            // Schedule the feedback for the time when the configured delay has passed.
            // When the scheduled time is reached, the inference engine will add the missing feedback to the graph.
            TimeSpan feedbackDelayTimespan;
            DateTime reportDateTime;
            // If the report time does not parse, neither AskForFeedbackOn nor the schedule is
            // added, but the rest of the topic is still asserted.
            if (DateTime.TryParse(timeNode.ToString(), out reportDateTime))
            {
                // Without a configured delay the ask time equals the report time, so feedback is
                // due at once. Example: a report at 14:00 with a delay resolving to 2 hours gives
                // an AskForFeedbackOn of 16:00, written in "o" format.
                if (TryParseDelayFromKnowledge(
                    solutionNode,
                    this.SolutionKnowledge.InferredFeedbackDelayNode,
                    this.SolutionKnowledge.InferredFeedbackDelayUnitNode,
                    out feedbackDelayTimespan))
                {
                    // this is the new "due date" from the client's point of view.
                    reportDateTime += feedbackDelayTimespan;
                }

                ILiteralNode feedbackDelayLiteralNode =
                    this.UserContext.CreateLiteralNode(reportDateTime.ToString("o"));

                // add the new FeedbackProvidedOn time
                tripleList.Add(new Triple(inferredReportSubjectNode, this.UserContext.AskForFeedbackOnNode, feedbackDelayLiteralNode)); // Delayed feedback depending on symptom - if applicable
                
                // add a diagnostic run for the symptom on the same time
                Triple problemToSymtomTriple = this.SolutionKnowledge.GetTriplesWithPredicateObject(this.SolutionKnowledge.GeneratesSymptomNode, diagNode).FirstOrDefault();
                // The diagnostic is the first solution-knowledge subject whose GeneratesSymptom is
                // the symptom. If none is found, an error is logged and no schedule is added.
                if (problemToSymtomTriple != null)
                {
                    INode diagNodeSubject = problemToSymtomTriple.Subject.CopyNode(this.UserContext);
                    
                    // Create a unique subject name, but within the parenthesis that this:
                    // * it happens to be "stable" so the rescheduling doesn't change it
                    // * it is clear as symbolizing the "targeted diag node" the schedule is pointing to
                    INode diagNodeSubjectForScheduleTimeBlock =
                        this.UserContext.CreateUriNode(
                            diagNodeSubject.ForceTerseNamespace().Replace("sc:", "sc:Scheduled_")); 

                    // The schedule subject is the diagnostic's terse name with "sc:" replaced by
                    // "sc:Scheduled_", so sc:DiagA becomes sc:Scheduled_DiagA and repeated runs
                    // reuse one subject. Its TimeStamp and RunOn both carry the delayed time.
                    tripleList.Add(new Triple(diagNodeSubjectForScheduleTimeBlock, this.UserContext.RdfTypeNode, this.UserContext.CreateUriNode("sc:Schedule")));
                    tripleList.Add(new Triple(diagNodeSubjectForScheduleTimeBlock, this.UserContext.TimeStampNode, this.UserContext.CreateLiteralNode(reportDateTime.ToString("o"))));
                    tripleList.Add(new Triple(diagNodeSubjectForScheduleTimeBlock, this.UserContext.CreateUriNode("sc:RunOn"), this.UserContext.CreateLiteralNode(reportDateTime.ToString("o"))));
                    tripleList.Add(
                        new Triple(
                            diagNodeSubjectForScheduleTimeBlock, 
                            this.UserContext.CreateUriNode("sc:Diagnostic"), 
                            diagNodeSubject));
                }
                else
                {
                    _logger.Error("Missing Diagnostic for Symptom {0}", diagNode);
                }
            }

            // Now that we have all triples, get the client graph to assert the new triple set.
            this.UserContext.Assert(tripleList);
        }

        /// <summary>
        /// Returns true when the entry's answer was set from a symptom result recorded after the
        /// ask time. It also returns true when the subject has any triple whose object text
        /// contains "Inferred". The caller mirrors the entry into Inferences only on true.
        /// </summary>
        private bool TryInferFeedback(INode feedbackReportSubject)
        {
            bool? isResolved = null;

            INode symptomDate = null;

            List<Triple> exceptions = new List<Triple>();

            // Both checks must pass: the solution enables inferred feedback, and a symptom of the
            // problem has a result stamped no earlier than the entry's AskForFeedbackOn time.
            if (IsFeedbackInferrable(feedbackReportSubject)
                && HasSymptomResultPostSolution(feedbackReportSubject, out isResolved, out symptomDate, exceptions))
            {
                // A positive symptom result means the problem is still present
                UpdateMissingFeedbackEntry(feedbackReportSubject, !isResolved, symptomDate, exceptions);
                return true;
            }

            // The fallback matches entries that carry "Inferred" in some object, such as a type
            // link whose URI contains that text, like the topics made by
            // AddInferredFeedbackReportTopic.
            Triple missingTriple = this.UserContext.GetTriplesWithSubject(feedbackReportSubject).FirstOrDefault(t => t.Object.ToString().Contains("Inferred"));
            if (missingTriple != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True only when the report's first sc:Solution has an InferredFeedbackEnabled value whose
        /// lower-cased text contains "true". Only the first such value is examined, unlike the Any
        /// checks elsewhere.
        /// </summary>
        private bool IsFeedbackInferrable(INode feedbackReportSubject)
        {
            Triple feedbackSolutionTriple = this.UserContext.GetTriplesWithSubjectPredicate(feedbackReportSubject, this.UserContext.SolutionNode).FirstOrDefault();
            if (feedbackSolutionTriple == null)
            {
                _logger.Error("FeedbackReport {0} is missing the Solution Referrence", feedbackReportSubject);
                return false;
            }

            INode solutionNode = feedbackSolutionTriple.Object;

            // Check whether the solution allows inferred feedback to be generated
            var solutionTriple = this.SolutionKnowledge.GetTriplesWithSubjectPredicate(solutionNode, this.SolutionKnowledge.InferredFeedbackEnabledNode).FirstOrDefault();
            if (solutionTriple != null
                && solutionTriple.Object.ToString().ToLowerInvariant().Contains("true"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Finds the first symptom of the report's problem that has a user-context timestamp no
        /// earlier than the report's AskForFeedbackOn, and that has a result. It returns that
        /// result as a boolean along with the symptom's timestamp node. It also appends the
        /// symptom's exception-related triples to the list, with the report as their subject.
        /// </summary>
        private bool HasSymptomResultPostSolution(INode feedbackReportSubject, out bool? symptomResult, out INode symptomDate, List<Triple> exceptions)
        {
            var symptomQueryTriple =
                this.UserContext.GetTriplesWithSubjectPredicate(feedbackReportSubject, this.UserContext.AskForFeedbackOnNode).FirstOrDefault();
            if (symptomQueryTriple != null)
            {
                // The comparison time is the report's AskForFeedbackOn value, taken as text.
                string queryTime = symptomQueryTriple.Object.ToString();
                var probTriple =
                    this.UserContext.GetTriplesWithSubjectPredicate(feedbackReportSubject, this.UserContext.ProblemNode).FirstOrDefault();
                if (probTriple != null)
                {
                    // The problem node is copied into the solution knowledge so that its symptoms
                    // can be queried there.
                    INode probNode = probTriple.Object.CopyNode(this.SolutionKnowledge);
                    IEnumerable<Triple> symptomNodes = this.SolutionKnowledge.GetTriplesWithSubjectPredicate(probNode, this.SolutionKnowledge.SymptomNode);
                    if (symptomNodes != null)
                    {
                        foreach (var symptomNode in symptomNodes)
                        {
                            var symptomSubject = symptomNode.Object;
                            var severityTriple =
                                this.UserContext.GetTriplesWithSubjectPredicate(symptomSubject, this.UserContext.TimeStampNode)
                                    .FirstOrDefault();
                            if (severityTriple != null)
                            {
                                var symptomTimestamp = severityTriple.Object.ToString();
                                // symptomDate is set even for a symptom that is skipped below. It
                                // is reset to null at the end if nothing qualifies.
                                symptomDate = severityTriple.Object;
                                // Timestamps are compared as strings, ordinally, which matches
                                // time order only when both use the same fixed-width format such
                                // as round-trip "o". Example: "…T10:00…" against the query
                                // "…T09:30…" compares greater, so the symptom is used; an earlier
                                // symptom is skipped.
                                if (string.CompareOrdinal(symptomTimestamp, queryTime) < 0)
                                {
                                    continue;
                                }

                                Triple resultTriple =
                                    this.UserContext.GetTriplesWithSubjectPredicate(
                                        symptomSubject,
                                        this.UserContext.ResultNode).FirstOrDefault();
                                if (resultTriple == null)
                                {
                                    continue;
                                }

                                // The result node's boolean value: true means the symptom is still
                                // present.
                                symptomResult = resultTriple.Object.AsValuedNode().AsBoolean();
                                // Every triple of the symptom whose predicate URI contains
                                // "exception", in any case, is copied onto the report subject with
                                // the same predicate and object.
                                IEnumerable<Triple> exceptionTriples = this.UserContext.GetTriplesWithSubject(symptomSubject)
                                    .Where(
                                        triple => triple.Predicate.ToString().ToLowerInvariant().Contains("exception"));
                                Triple[] triples =
                                    exceptionTriples.Select(
                                        triple =>
                                        new Triple(
                                            feedbackReportSubject,
                                            triple.Predicate,
                                            triple.Object)).ToArray();
                                exceptions.AddRange(triples);

                                return true;
                            }

                            // Reached only for a symptom without a timestamp; the loop then tries
                            // the next symptom.
                            _logger.Error("Missing Symptom Timestamp for {0}", symptomSubject);
                        }
                    }
                    else
                    {
                        _logger.Error("Missing Symptom for Problem {0}", probNode);
                    }
                }
                else
                {
                    _logger.Error("Missing Problem reference for SolutionReport {0}", feedbackReportSubject);
                }
            }
            else
            {
                _logger.Error("Missing TimeStamp in SolutionReport {0}", feedbackReportSubject);
            }

            // With no qualifying symptom, both outputs are cleared so callers see null for each.
            symptomResult = null;
            symptomDate = null;

            return false;
        }

        /// <summary>Update the AskForFeedbackOn data of a missing feedback entry
        /// in the inferences and in the user context.</summary>
        /// <param name="feedbackReportSubject">The feedback report subject.</param>
        /// <param name="feedbackResult">The feedback result.</param>
        /// <param name="symptomDate">The symptom date.</param>
        /// <param name="exceptions">The exceptions.</param>
        private void UpdateMissingFeedbackEntryForUesrContext(INode feedbackReportSubject, bool? feedbackResult, INode symptomDate, List<Triple> exceptions)
        {
            // Needs both a timestamp and an AskForFeedbackOn on the entry; if either is missing,
            // nothing changes.
            Triple timestampTriple = this.UserContext.GetTriplesWithSubjectPredicate(feedbackReportSubject, this.UserContext.TimeStampNode).FirstOrDefault();
            if (timestampTriple == null)
            {
                _logger.Debug("Missing Timestamp data in MissingFeedback entry {0} with feedback value \"unknown\".", feedbackReportSubject.ToString());
                return;
            }
            
            Triple askForFeedbackOn = this.UserContext.GetTriplesWithSubjectPredicate(feedbackReportSubject, this.UserContext.AskForFeedbackOnNode).FirstOrDefault();
            if (askForFeedbackOn == null)
            {
                _logger.Debug("Missing AskForFeedbackOn data in MissingFeedback entry {0} with feedback value \"unknown\".", feedbackReportSubject.ToString());
                return;
            }

            INode askForFeedbackOnValue = askForFeedbackOn.Object;
            // The ask time is refreshed in Inferences through UpdateMissingFeedback, and in the
            // user context on the sc:FeedbackID entry derived from the timestamp.
            UpdateMissingFeedback(feedbackReportSubject, symptomDate, askForFeedbackOnValue, feedbackResult, exceptions, this.Inferences);
            UpdateMissingFeedbackForUserContext(feedbackReportSubject, askForFeedbackOnValue, this.UserContext);
        }

        /// <summary>Update the missing feedback entry in the inferences and in the user context.</summary>
        /// <param name="feedbackReportSubject">The feedback report subject.</param>
        /// <param name="feedbackResult">The feedback result.</param>
        /// <param name="symptomDate">The symptom date.</param>
        /// <param name="exceptions">The exceptions.</param>
        private void UpdateMissingFeedbackEntry(INode feedbackReportSubject, bool? feedbackResult, INode symptomDate, List<Triple> exceptions)
        {
            // Needs a timestamp and an AskForFeedbackOn, like the user-context variant; if either
            // is missing, nothing changes.
            Triple timestampTriple = this.UserContext.GetTriplesWithSubjectPredicate(feedbackReportSubject, this.UserContext.TimeStampNode).FirstOrDefault();
            if (timestampTriple == null)
            {
                _logger.Debug("Missing Timestamp data in MissingFeedback entry {0} with feedback value \"unknown\".", feedbackReportSubject.ToString());
                return;
            }



            Triple askForFeedbackOn = this.UserContext.GetTriplesWithSubjectPredicate(feedbackReportSubject, this.UserContext.AskForFeedbackOnNode).FirstOrDefault();
            if (askForFeedbackOn == null)
            {
                _logger.Debug("Missing AskForFeedbackOn data in MissingFeedback entry {0} with feedback value \"unknown\".", feedbackReportSubject.ToString());
                return;
            }

            INode askForFeedbackOnValue = askForFeedbackOn.Object;
            // The same update is applied to Inferences and then to the user context. In both calls
            // the inferred-feedback test is read from the user context, which the first call may
            // already have changed.
            UpdateMissingFeedback(feedbackReportSubject, symptomDate, askForFeedbackOnValue, feedbackResult, exceptions, this.Inferences);
            UpdateMissingFeedback(feedbackReportSubject, symptomDate, askForFeedbackOnValue, feedbackResult, exceptions, this.UserContext);
        }

        /// <summary>
        /// Derives a user-feedback id from the entry's timestamp with the pattern
        /// sc:FeedbackID-MMddyyyy-HHmmss. Entries are therefore matched to the second, and two
        /// feedbacks stamped in the same second share an id.
        /// </summary>
        private void UpdateMissingFeedbackForUserContext(INode feedbackReportSubject, INode askForFeedbackOn, TerraGraph graph)
        {
            string feedbackID = "sc:FeedbackID-{0:MMddyyyy-HHmmss}";

            Triple timestampTriple =
                this.UserContext.GetTriplesWithSubjectPredicate(feedbackReportSubject, this.UserContext.TimeStampNode)
                    .FirstOrDefault();
            if (timestampTriple == null)
            {
                _logger.Debug(
                    "Missing Timestamp data when trying to remove feedback request {0}.",
                    feedbackReportSubject.ToString());
                return;
            }

            INode timestamp = timestampTriple.Object;
            // DateTime.Parse uses the current culture, and the id drops milliseconds.
            string missingFeedbackUriString = string.Format(feedbackID, DateTime.Parse(timestamp.ToString()));
            IUriNode missingFeedbackUri = this.UserContext.CreateUriNode(missingFeedbackUriString);

            IEnumerable<INode> userFeedbackSubjectNodes = GetSubjectNodesOfType(this.UserContext, "sc:UserFeedback");
            foreach (INode userFeedbackSubjectNode in userFeedbackSubjectNodes)
            {
                if (string.CompareOrdinal(missingFeedbackUri.ToString(), userFeedbackSubjectNode.ToString()) == 0)
                {
                    // Update graph
                    IUriNode uriNode = graph.CreateUriNode("sc:AskForFeedbackOn");
                    Triple askForFeedbackOnTriple =
                        graph.GetTriplesWithSubjectPredicate(
                            userFeedbackSubjectNode,
                            uriNode).FirstOrDefault();
                    if (askForFeedbackOnTriple == null)
                    {
                        _logger.Debug(
                            "Unable to find AskForFeedbackOn node in graph {0} for node {1}",
                            graph.BaseUri,
                            userFeedbackSubjectNode.ToString());
                        // A match without an ask time ends the whole method, not just this
                        // iteration.
                        return;
                    }

                    // The old ask time is retracted and the passed value asserted, so the value is
                    // replaced rather than added.
                    graph.Retract(askForFeedbackOnTriple);
 

                    AssertOnGraph(
                        graph,
                        new Triple(
                            userFeedbackSubjectNode.CopyNode(graph),
                            uriNode,
                            askForFeedbackOn.CopyNode(graph)));
                    
                }
            }
        }

        /// <summary>Update the missing feedback node with the result data and additional information.</summary>
        /// <param name="feedbackReportSubject">The feedback report subject.</param>
        /// <param name="reportTimeStamp">The report Time Stamp.</param>
        /// <param name="askForFeedbackOn">The ask For Feedback On.</param>
        /// <param name="feedbackResult">The feedback result.</param>
        /// <param name="exceptions">The exceptions.</param>
        /// <param name="graph">The graph.</param>
        private void UpdateMissingFeedback(INode feedbackReportSubject, INode reportTimeStamp, INode askForFeedbackOn, bool? feedbackResult, List<Triple> exceptions, TerraGraph graph)
        {
            // Names the true case: a feedbackResult of true means resolved.
            const bool Resolved = true;
            // True when the report is linked to the InferredFeedback class in the user context. It
            // picks detectedYes/detectedNo instead of yes/no, and decides whether the answer is
            // written back, metrics are logged and older reports are removed.
            bool retract = this.UserContext.GetTriplesWithSubjectObject(feedbackReportSubject, this.UserContext.InferredFeedbackNode).Any();

            IUriNode uriNode = graph.CreateUriNode("sc:AskForFeedbackOn");
            Triple askForFeedbackOnTriple =
                graph.GetTriplesWithSubjectPredicate(
                    feedbackReportSubject,
                    uriNode).FirstOrDefault();
            if (askForFeedbackOnTriple == null)
            {
                _logger.Debug(
                            "Unable to find AskForFeedbackOn node in graph {0} for node {1}",
                            graph.BaseUri,
                            feedbackReportSubject.ToString());
                return;
            }

            // From here on the ask time is removed on every path. Paths without a result put the
            // same value back.
            graph.Retract(askForFeedbackOnTriple);

            // Without a result or a symptom date, only the ask time is re-asserted and the answer
            // is untouched.
            if (!feedbackResult.HasValue || reportTimeStamp == null)
            {
                AssertOnGraph(graph, new Triple(feedbackReportSubject.CopyNode(graph), uriNode, askForFeedbackOn.CopyNode(graph)));
                return;
            }

            // The old answer is removed before the new value is chosen.
            graph.RetractSubjectPredicate(feedbackReportSubject, graph.FeedbackNode);
            bool convertToFeedback = false;
            string feedbackValue = @"unknown";
            InferredFeedbackType inferredResult = InferredFeedbackType.unknown;

            // Mapping: false gives "no" ("detectedNo" for inferred feedback), and true gives "yes"
            // ("detectedYes"). TryInferFeedback passes the negated symptom result, so a symptom
            // still present yields "no".
            if (!feedbackResult.Value)
            {
                feedbackValue = retract ? @"detectedNo" : @"no";
                inferredResult = InferredFeedbackType.no;
            }
            else if (feedbackResult.Value == Resolved)
            {
                feedbackValue = retract ? @"detectedYes" : @"yes";
                inferredResult = InferredFeedbackType.yes;
            }

            // The solution node is read from the target graph and is used as the solution name in
            // the metric.
            var subjectNode = graph.GetFirstObjectNodeBySubjectPredicate(feedbackReportSubject, this.UserContext.SolutionNode);

            // Only inferred feedback with a known problem gets its answer written here and a
            // metric logged. The metric's problem-set version comes from the solution knowledge.
            if (retract)
            {
                string solutionName = "unknown";
                var nameNode = this.UserContext.GetFirstObjectNodeBySubjectPredicate(feedbackReportSubject, this.UserContext.ProblemNode);
                if (nameNode != null)
                {
                    int problemSetVersion = this.SolutionKnowledge.GetProblemSetVersion(nameNode);

                    if (subjectNode != null)
                    {
                        solutionName = subjectNode.ForceTerseNamespace();
                    }

                    graph.Assert(new Triple(feedbackReportSubject.CopyNode(graph), graph.FeedbackNode, feedbackValue.ToLiteral(graph)));

                    // Defaults to a failed detection; only a "yes" result turns it into a success.
                    var infResult = InferredResultType.solution_detection_fail;
                    switch (inferredResult)
                    {
                        case InferredFeedbackType.yes:
                            infResult = InferredResultType.solution_detection_success;
                            convertToFeedback = true;
                            break;
                        case InferredFeedbackType.no:
                            infResult = InferredResultType.solution_detection_fail;
                            convertToFeedback = true;
                            break;
                        case InferredFeedbackType.unknown:
                            infResult = InferredResultType.solution_detection_fail;
                            break;
                    }

                    // The metric kind depends on whether the problem's symptom has an
                    // ExceptionMessage0 value in the user context: a plain fix metric without one,
                    // an error metric with one.
                    INode symptomNode = this.SolutionKnowledge.GetSymptomFromProblem(nameNode);
                    bool hasException = this.UserContext.GetFirstObjectNodeBySubjectPredicate(symptomNode, this.UserContext.ExceptionMessage0) != null;
                    if (!hasException)
                    {
                        TerraIMetricEntry.LogItem(new SolutionDetectFix { SolutionID = solutionName, ProblemSetVersion = problemSetVersion, InferredResult = infResult });
                    }
                    else
                    {
                        TerraIMetricEntry.LogItem(new SolutionDetectFixError { SolutionID = solutionName, ProblemSetVersion = problemSetVersion });
                    }
                }
                else
                {
                    _logger.Error("Missing Problem for Feedback report {0}", feedbackReportSubject.ForceTerseNamespace());
                }
            }

            // Conversion runs only for inferred feedback with a definite yes or no. Older reports
            // of the same type and solution are removed first, then solution reports of that
            // solution with no pending feedback are retracted.
            if (convertToFeedback)
            {
                INode solutionNode = this.UserContext.GetFirstObjectNodeBySubjectPredicate(feedbackReportSubject, this.UserContext.SolutionNode);
                RemoveFeedbackReportsIncludingOlderReportsForSameSolution(feedbackReportSubject, solutionNode);

                if (solutionNode != null)
                {
                    // Retract all solution reports that don't have a pending feedback 
                    // (meaning report already triggered responses and we don't want them for re-triggers)
                    RetractUnNeededSolutionReportsFor(solutionNode);
                }
            }

            // Exception triples gathered from the symptom are asserted on the target graph on
            // every path that reaches this point.
            if (exceptions != null)
            {
                foreach (Triple exceptionTriple in exceptions)
                {
                    graph.Assert(exceptionTriple);
                }
            }
        }

        /// <summary>
        /// Removes every subject of the report's specific type, meaning its first rdf:type other
        /// than the Feedback class, that points at the same solution and whose timestamp text is
        /// not later than this report's. Nothing happens without a specific type or a timestamp.
        /// </summary>
        private void RemoveFeedbackReportsIncludingOlderReportsForSameSolution(INode feedbackReportSubject, INode solutionNode)
        {
            INode feedbackReportTimeStamp = this.UserContext.GetFirstObjectNodeBySubjectPredicate(feedbackReportSubject, this.UserContext.TimeStampNode);
            INode specificFeedbackTypeNode = this.UserContext.GetObjectNodesBySubjectPredicate(feedbackReportSubject, this.UserContext.RdfTypeNode).FirstOrDefault(o => !this.UserContext.FeedbackNode.Equals(o));

            // Process  old feedback report responses that have not yet been presented to user
            if (specificFeedbackTypeNode != null && feedbackReportTimeStamp != null)
            {
                // The test is ordinal and allows equality, so the report itself is removed too.
                // Example: same-type reports at 09:00, 10:00 and 11:00, with this one at 10:00,
                // lose the 09:00 and 10:00 entries.
                var oldfeedbackSubjectNodes =
                    this.UserContext
                        .GetSubjectNodesByPredicateObject(this.UserContext.SolutionNode, solutionNode)
                        .Where(t => this.UserContext.HasTopicTypeOf(t, specificFeedbackTypeNode))
                        .Where(t => this.UserContext.GetObjectNodesBySubjectPredicate(t, this.UserContext.TimeStampNode)
                            .Any(n => string.CompareOrdinal(n.AsValuedNode().AsString(), feedbackReportTimeStamp.AsValuedNode().AsString()) <= 0))
                        .ToList();

                // The subjects are materialized into a list before retracting, so the graph is not
                // changed while its query is being read.
                oldfeedbackSubjectNodes.ForEach(t => { this.UserContext.RetractSubject(t); });
            }
        }

        /// <summary>Check for all solution reports of the specified solution. If the report is still due (no pending feedback)
        /// retract it. This is done to NOT re-trigger a solution for which we already have ALL answers (keep adding new feedback
        /// and reports until the problem is finally gone).
        /// </summary>
        /// <param name="solutionSubjectNode"></param>
        private void RetractUnNeededSolutionReportsFor(INode solutionSubjectNode)
        {


            // Get a looked-up list so we can remove from graph inside of linq statement without
            // causing fault
            this.UserContext
                .GetSubjectNodesByPredicateObject(this.UserContext.SolutionNode, solutionSubjectNode)
                .Where(topic => this.UserContext.HasTopicTypeOf(topic, this.UserContext.SolutionReportNode))
                .Where(topic => !HasPendingFeedback(topic))
                .ToList()
                .ForEach(topic => { this.UserContext.RetractSubject(topic); });

        }

        /// <summary>
        /// Follows the report's sc:Solution values, then every subject pointing at those solutions,
        /// and returns true if any of them is typed as Feedback. One feedback topic for a solution
        /// therefore keeps all of that solution's reports.
        /// </summary>
        private bool HasPendingFeedback(INode solutionReportSubject)
        {
            // A report is ready for answers (new feedback topic) only if we don't have such node found in the subgraph
            return this.UserContext
                .GetObjectNodesBySubjectPredicate(solutionReportSubject, this.UserContext.SolutionNode)
                .SelectMany(solutionSubject => this.UserContext.GetSubjectNodesByPredicateObject(this.UserContext.SolutionNode, solutionSubject))
                .Any(solutionSubject => this.UserContext.HasTopicTypeOf(solutionSubject, this.UserContext.FeedbackNode));
        }

        /// <summary>
        /// Finds request-feedback entries whose sc:Feedback value is the missing-feedback id
        /// derived from this report's timestamp, and retracts them from the context.
        /// </summary>
        private void RemoveRequestFeedback(INode feedbackReport)
        {
            Triple timestampTriple = this.UserContext.GetTriplesWithSubjectPredicate(feedbackReport, this.UserContext.TimeStampNode).FirstOrDefault();
            if (timestampTriple == null)
            {
                _logger.Debug("Missing Timestamp data when trying to remove feedback request {0}.", feedbackReport.ToString());
                return;
            }

            INode timestamp = timestampTriple.Object;
            // The id pattern sc:MissingFeedbackID-MMddyyyy-HHmmss has to stay the same wherever
            // missing-feedback ids are built, or the match fails. It is precise only to the second
            // and parsed with the current culture.
            string missingFeedbackUriString = string.Format("sc:MissingFeedbackID-{0:MMddyyyy-HHmmss}", DateTime.Parse(timestamp.ToString()));
            IUriNode missingFeedbackUri = this.UserContext.CreateUriNode(missingFeedbackUriString);

            IEnumerable<INode> requestFeedbackSubjectNodes = GetSubjectNodesOfType(this.UserContext, "sc:RequestFeedback");
            foreach (INode requestFeedbackSubjectNode in requestFeedbackSubjectNodes)
            {
                Triple feedbackIdTriple = this.UserContext.GetTriplesWithSubjectPredicate(requestFeedbackSubjectNode, this.UserContext.FeedbackNode).FirstOrDefault();
                if (feedbackIdTriple == null)
                {
                    _logger.Debug("Unable to get Id for request feedback node removal from {0}.", requestFeedbackSubjectNode.ToString());
                    continue;
                }

                if (string.CompareOrdinal(feedbackIdTriple.Object.ToString(), missingFeedbackUri.ToString()) == 0)
                {
                    RetractSubjectFromContext(requestFeedbackSubjectNode);
                }
            }
        }

        /// <summary>
        /// Uses the same timestamp-derived id, but matches sc:MissingFeedback subjects in
        /// Inferences and retracts them there.
        /// </summary>
        private void RemoveMissingFeedback(INode feedbackReport)
        {
            Triple timestampTriple = this.UserContext.GetTriplesWithSubjectPredicate(feedbackReport, this.UserContext.TimeStampNode).FirstOrDefault();
            if (timestampTriple == null)
            {
                _logger.Debug("Unable to get Timestamp data to remove missing feedback entry {0}.", feedbackReport.ToString());
                return;
            }

            INode timestamp = timestampTriple.Object;
            IUriNode missingFeedbackUri = this.Inferences.CreateUriNode(string.Format("sc:MissingFeedbackID-{0:MMddyyyy-HHmmss}", DateTime.Parse(timestamp.ToString())));

            IEnumerable<INode> missingFeedbackSubjectNodes = GetSubjectNodesOfType(this.Inferences, "sc:MissingFeedback");
            foreach (INode missingFeedbackSubjectNode in missingFeedbackSubjectNodes)
            {
                if (string.CompareOrdinal(missingFeedbackSubjectNode.ToString(), missingFeedbackUri.ToString()) == 0)
                {
                    RetractSubjectFromInference(missingFeedbackSubjectNode);
                }
            }
        }

        /// <summary>
        /// Copies the revised answer and FeedbackProvidedOn from an UpdatedFeedback entry onto the
        /// sc:Feedback entry with the same id. Both old values are retracted before the new ones
        /// are asserted.
        /// </summary>
        private void UpdateContextFeedback(INode feedbackReportSubjectNode)
        {
            Triple feedbackTriple = this.UserContext.GetTriplesWithSubjectPredicate(feedbackReportSubjectNode, this.UserContext.FeedbackNode).FirstOrDefault();
            if (feedbackTriple == null)
            {
                _logger.Debug("Unable to get feedback value from feedback entry {0}.", feedbackReportSubjectNode.ToString());
                return;
            }

            INode fbvalue = feedbackTriple.Object;

            Triple timestampTriple = this.UserContext.GetTriplesWithSubjectPredicate(feedbackReportSubjectNode, this.UserContext.TimeStampNode).FirstOrDefault();
            if (timestampTriple == null)
            {
                _logger.Debug("Unable to get Timestamp data from feedback entry {0}.", feedbackReportSubjectNode.ToString());
                return;
            }
            

            // Example: sc:UpdatedFeedbackID-X maps to sc:FeedbackID-X. Every occurrence of
            // "UpdatedFeedback" in the terse name is replaced.
            string feedbackSubjectString = feedbackReportSubjectNode.ForceTerseNamespace().Replace("UpdatedFeedback", "Feedback");
            IUriNode feedbackNode = this.UserContext.CreateUriNode(feedbackSubjectString);

            Triple feedbackProvidedOnTriple = this.UserContext.GetTriplesWithSubjectPredicate(feedbackReportSubjectNode, this.UserContext.FeedbackProvidedOnNode).FirstOrDefault();
            if (feedbackProvidedOnTriple == null)
            {
                _logger.Debug("Unable to get FeedbackProvidedOn data from feedback entry {0}.", feedbackReportSubjectNode.ToString());
                return;
            }

            INode providedOnValue = feedbackProvidedOnTriple.Object;

            IEnumerable<INode> userContextFeedbackSubjectNodes = GetSubjectNodesOfType(this.UserContext, "sc:Feedback");
            foreach (INode userContextFeedbackSubjectNode in userContextFeedbackSubjectNodes)
            {
                // find the respective feedback
                if (string.CompareOrdinal(userContextFeedbackSubjectNode.ToString(), feedbackNode.ToString()) == 0)
                {
                    Triple feedbackTargetNodeTriple = this.UserContext.GetTriplesWithSubjectPredicate(userContextFeedbackSubjectNode, this.UserContext.FeedbackNode).FirstOrDefault();
                    if (feedbackTargetNodeTriple == null)
                    {
                        _logger.Debug("Unable to retract old feedback data from the UserContext for subject {0}.", userContextFeedbackSubjectNode.ToString());
                        continue;
                    }

                    // The old answer is retracted before the old FeedbackProvidedOn is looked up.
                    // If that lookup then fails, the entry is left without an answer.
                    RetractContext(feedbackTargetNodeTriple);

                    Triple feedbackTargetFeedbackProvidedOnNodeTriple = this.UserContext.GetTriplesWithSubjectPredicate(userContextFeedbackSubjectNode, this.UserContext.CreateUriNode("sc:FeedbackProvidedOn")).FirstOrDefault();
                    if (feedbackTargetFeedbackProvidedOnNodeTriple == null)
                    {
                        _logger.Debug("Unable to retract old FeedbackProvidedOn data from the UserContext for subject {0}.", userContextFeedbackSubjectNode.ToString());
                        continue;
                    }

                    RetractContext(feedbackTargetFeedbackProvidedOnNodeTriple);

                    // Nodes are copied into the user context before being asserted there.
                    AssertAsContext(new Triple(userContextFeedbackSubjectNode.CopyNode(this.UserContext), this.UserContext.FeedbackNode, fbvalue.CopyNode(this.UserContext)));
                    AssertAsContext(new Triple(userContextFeedbackSubjectNode.CopyNode(this.UserContext), this.UserContext.FeedbackProvidedOnNode, providedOnValue.CopyNode(this.UserContext)));

                    // Retract symptoms etc if "yes", because this triggers new diagnostics which will tell us if the symptom is gone
                    // for "true" sub-symptoms it also means that child-symptoms will have to detect the "disappearance" on their own. 
                    if (string.CompareOrdinal(fbvalue.ToString(), "yes") != 0)
                    {
                        // For any answer other than exactly "yes", processing stops after the
                        // update.
                        break;
                    }
                    Triple symptomTriple = this.UserContext.GetTriplesWithSubjectPredicate(userContextFeedbackSubjectNode, this.UserContext.SymptomNode).FirstOrDefault();
                    if (symptomTriple == null)
                    {
                        _logger.Debug("Unable to retrieve Symptom data from UserContext for subject {0}.", userContextFeedbackSubjectNode.ToString());
                        break;
                    }
                    else
                    {
                        var symptom = symptomTriple.Object;
                        // A "yes" moves other pending "unknown" feedbacks on the same symptom to
                        // "ignore". The loop ends after the first matching feedback entry.
                        IgnoreAllOtherMissingFeedbacksForThisSymptom(symptom.ToString());
                        break;
                    }
                }
            }
        }

        /// <summary>Check through all the feedbacks related to the symptom
        /// to check if they are in the missing feedback state. For those that are ensure that they transition
        /// to the ignore state to avoid setting their state to solution_resolved as a result of the symptom, which is no 
        /// longer true
        /// </summary>
        /// <param name="symptomName">Name of the symptom.</param>
        private void IgnoreAllOtherMissingFeedbacksForThisSymptom(string symptomName)
        {
            // Only fully linked user feedbacks are considered, that is, those with a solution, a
            // problem and a symptom.
            IEnumerable<INode> feedbackSubjectNodes = GetSubjectNodesOfType(this.UserContext, "sc:UserFeedback");
            foreach (INode feedbackSubjectNode in feedbackSubjectNodes)
            {
                if (IsFeedbackResponse(feedbackSubjectNode))
                {
                    continue;
                }

                Triple symptomTriple = this.UserContext.GetTriplesWithSubjectPredicate(feedbackSubjectNode, this.UserContext.SymptomNode).FirstOrDefault();
                if (symptomTriple == null)
                {
                    _logger.Debug("Unable to get Symptom data from feedback node {0}.", feedbackSubjectNode.ToString());
                    continue;
                }
                

                INode symptom = symptomTriple.Object;
                Triple fbTriple = this.UserContext.GetTriplesWithSubjectPredicate(feedbackSubjectNode, this.UserContext.FeedbackNode).FirstOrDefault();
                if (fbTriple == null)
                {
                    _logger.Debug("Unable to get Feedback data from feedback node {0}.", feedbackSubjectNode.ToString());
                    continue;
                }
                

                // Both the symptom text and the "unknown" answer must match exactly. "ignore"
                // replaces the answer, and the request-feedback entry is removed so the user is
                // not asked again.
                if (string.CompareOrdinal(symptom.ToString(), symptomName) == 0 &&
                    string.CompareOrdinal(fbTriple.Object.ToString(), "unknown") == 0)
                {
                    RetractContext(fbTriple);
                    AssertAsContext(new Triple(feedbackSubjectNode.CopyNode(this.UserContext), this.UserContext.FeedbackNode, this.UserContext.CreateLiteralNode("ignore")));
                    RemoveRequestFeedback(feedbackSubjectNode);
                }
            }
        }

        /// <summary>Adding the missing feedback to the Symptoms function
        /// in those cases when symptom detection could not directly determine the answer.
        /// These symptoms are passed to UI for the UI to initiate a feedback
        /// loop to the user in order to determine the actual outcome.
        /// </summary>
        /// <param name="feedbackReport">The subject node to recieve the new notification.</param>
        private void CreateMissingFeedbackEntry(INode feedbackReport)
        {
            // Requires a solution, a problem and a timestamp. The subject id replaces
            // "sc:Feedback" with "sc:MissingFeedback", so sc:FeedbackID-X becomes
            // sc:MissingFeedbackID-X, which is the form RemoveMissingFeedback and
            // InferRequestFeedback look for.
            IUriNode missingFeedbackNode = this.Inferences.MissingFeedbackNode;

            Triple solutionTriple = this.UserContext.GetTriplesWithSubjectPredicate(feedbackReport, this.UserContext.SolutionNode).FirstOrDefault();
            if (solutionTriple == null)
            {
                _logger.Debug("Unable to get Solution data from feedback report {0}.", feedbackReport.ToString());
                return;
            }

            INode solution = solutionTriple.Object;

            Triple problemTriple = this.UserContext.GetTriplesWithSubjectPredicate(feedbackReport, this.UserContext.ProblemNode).FirstOrDefault();
            if (problemTriple == null)
            {
                _logger.Debug("Unable to get Problem data from feedback report {0}.", feedbackReport.ToString());
                return;
            }

            INode problem = problemTriple.Object;
            Triple timestampTriple = this.UserContext.GetTriplesWithSubjectPredicate(feedbackReport, this.UserContext.TimeStampNode).FirstOrDefault();
            if (timestampTriple == null)
            {
                _logger.Debug("Unable to get Timestamp data from feedback report {0}.", feedbackReport.ToString());
                return;
            }

            INode timestamp = timestampTriple.Object;
            

            DateTime lastModified = DateTime.Parse(timestamp.ToString());

            Triple askForFeedbackTriple = this.UserContext.GetTriplesWithSubjectPredicate(feedbackReport, this.UserContext.AskForFeedbackOnNode).FirstOrDefault();           
            INode askForFeedback = askForFeedbackTriple == null ? null : askForFeedbackTriple.Object;
            string missingFeedbackString = feedbackReport.ForceTerseNamespace().Replace("sc:Feedback", "sc:MissingFeedback");
            IUriNode missingFeedbackNodeSubject = this.Inferences.CreateUriNode(missingFeedbackString);

            AssertAsInference(new Triple(missingFeedbackNodeSubject, this.Inferences.RdfTypeNode, missingFeedbackNode));
            AssertAsInference(new Triple(missingFeedbackNodeSubject, this.Inferences.SolutionNode, solution.CopyNode(this.Inferences)));

            AssertAsInference(new Triple(missingFeedbackNodeSubject, this.Inferences.ProblemNode, problem.CopyNode(this.Inferences)));

            AssertAsInference(new Triple(missingFeedbackNodeSubject, this.Inferences.TimeStampNode, timestamp.CopyNode(this.Inferences)));
            // The ask time is optional, but without it InferRequestFeedback never produces a
            // request for this entry.
            if (askForFeedback != null)
            {
                AssertAsInference(new Triple(missingFeedbackNodeSubject, this.Inferences.AskForFeedbackOnNode, askForFeedback.CopyNode(this.Inferences)));
            }
        }

        /// <summary>
        /// Mirrors an inferred-feedback entry into Inferences, using the same links as a
        /// missing-feedback entry. "sc:Feedback" is replaced by "sc:InferredFeedback", so
        /// sc:FeedbackID-X becomes sc:InferredFeedbackID-X, while sc:InferredFeedbackID-X contains
        /// no "sc:Feedback" and stays unchanged.
        /// </summary>
        private void CreateInferredFeedbackFeedbackEntry(INode feedbackReport)
        {
            IUriNode feedbackInferenceNode = this.Inferences.InferredFeedbackNode;

            Triple solutionTriple = this.UserContext.GetTriplesWithSubjectPredicate(feedbackReport, this.UserContext.SolutionNode).FirstOrDefault();
            if (solutionTriple == null)
            {
                _logger.Debug("Unable to get Solution data from feedback report {0}.", feedbackReport.ToString());
                return;
            }

            INode solution = solutionTriple.Object;

            Triple problemTriple = this.UserContext.GetTriplesWithSubjectPredicate(feedbackReport, this.UserContext.ProblemNode).FirstOrDefault();
            if (problemTriple == null)
            {
                _logger.Debug("Unable to get Problem data from feedback report {0}.", feedbackReport.ToString());
                return;
            }

            INode problem = problemTriple.Object;

            Triple timestampTriple = this.UserContext.GetTriplesWithSubjectPredicate(feedbackReport, this.UserContext.TimeStampNode).FirstOrDefault();
            if (timestampTriple == null)
            {
                _logger.Debug("Unable to get Timestamp data from feedback report {0}.", feedbackReport.ToString());
                return;
            }

            INode timestamp = timestampTriple.Object;

            Triple askForFeedbackTriple = this.UserContext.GetTriplesWithSubjectPredicate(feedbackReport, this.UserContext.AskForFeedbackOnNode).FirstOrDefault();
            INode askForFeedback = askForFeedbackTriple == null ? null : askForFeedbackTriple.Object;
            string feedbackInferenceString = feedbackReport.ForceTerseNamespace().Replace("sc:Feedback", "sc:InferredFeedback");
            IUriNode feedbackInferenceSubject = this.Inferences.CreateUriNode(feedbackInferenceString);

            AssertAsInference(new Triple(feedbackInferenceSubject, this.Inferences.RdfTypeNode, feedbackInferenceNode));
            AssertAsInference(new Triple(feedbackInferenceSubject, this.Inferences.SolutionNode, solution.CopyNode(this.Inferences)));

            AssertAsInference(new Triple(feedbackInferenceSubject, this.Inferences.ProblemNode, problem.CopyNode(this.Inferences)));

            AssertAsInference(new Triple(feedbackInferenceSubject, this.Inferences.TimeStampNode, timestamp.CopyNode(this.Inferences)));
            if (askForFeedback != null)
            {
                AssertAsInference(new Triple(feedbackInferenceSubject, this.Inferences.AskForFeedbackOnNode, askForFeedback.CopyNode(this.Inferences)));
            }
        }

        /// <summary>The is feedback response.</summary>
        /// <param name="feedbackReport">The feedback report.</param>
        /// <returns>The is feedback response.</returns>
        private bool IsFeedbackResponse(INode feedbackReport)
        {
            // True when any of the solution, problem or symptom links is missing. Callers skip
            // such entries and treat only fully linked ones as open feedback.
            IEnumerable<Triple> solutionRef = this.UserContext.GetTriplesWithSubjectPredicate(feedbackReport, this.UserContext.SolutionNode);
            IEnumerable<Triple> problemRef = this.UserContext.GetTriplesWithSubjectPredicate(feedbackReport, this.UserContext.ProblemNode);
            IEnumerable<Triple> symptomRef = this.UserContext.GetTriplesWithSubjectPredicate(feedbackReport, this.UserContext.SymptomNode);
            return !solutionRef.Any() || !problemRef.Any() || !symptomRef.Any();
        }

        private void InferRequestFeedback()
        {
            _logger.Info(">> Infer Request Feedback");

            // When a missing feedback has been asked for and the date is due, pass this information in an Request Feedback entry.

            IUriNode requestFeedbackNode = this.Inferences.RequestFeedbackNode;

            // For each MissingFeedback in Inferences, every AskForFeedbackOn time at or before now
            // yields a RequestFeedback entry linked back to it. Times without an offset are taken
            // as UTC. Example: an ask time of 10:00 UTC with the clock at 10:05 UTC is due.
            IEnumerable<INode> missingFeedbackNodes = GetSubjectNodesOfType(this.Inferences, "sc:MissingFeedback");
            foreach (INode missingFeedbackSubjectNode in missingFeedbackNodes)
            {
                List<Triple> askForFeedbackOnTripleList = this.Inferences.GetTriplesWithSubjectPredicate(missingFeedbackSubjectNode, this.Inferences.AskForFeedbackOnNode)
                    .Where(node => DateTime.Parse(node.Object.ToString(), CultureInfo.CurrentCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal) <= TestableTime.UtcNow)
                    .ToList();

                foreach (Triple askForFeedbackOnTriple in askForFeedbackOnTripleList)
                {
                    // The request id is the missing-feedback id with its prefix swapped, so a due
                    // entry maps to one stable request subject.
                    string requestFeedbackIdString = askForFeedbackOnTriple.Subject.ForceTerseNamespace().Replace("sc:MissingFeedbackID", "sc:RequestFeedbackID");
                    IUriNode requestFeedbackIdNode = this.Inferences.CreateUriNode(requestFeedbackIdString);

                    AssertAsInference(new Triple(requestFeedbackIdNode, this.Inferences.RdfTypeNode, requestFeedbackNode));
                    AssertAsInference(new Triple(requestFeedbackIdNode, this.Inferences.MissingFeedbackNode, askForFeedbackOnTriple.Subject));
                }
            }
        }

        /// <summary>The infer alerted problem to UI.</summary>
        private void InferAlertedProblem()
        {
            _logger.Info(">> Infer Alerted problem");
            // Alerts whose problem was not inferred this pass are removed. Fully linked alerts
            // whose problem is still inferred are copied into Inferences.
            IEnumerable<INode> alertedProblemeSubjectNodes = GetSubjectNodesOfType(this.UserContext, "sc:AlertedProblem");
            foreach (INode alertedProblemSubjectNode in alertedProblemeSubjectNodes)
            {
                if (IsIssueNotExist(alertedProblemSubjectNode))
                {
                    RemoveAlertedProblem(alertedProblemSubjectNode);
                }
                else if (!IsAlertProblemResponse(alertedProblemSubjectNode))
                {
                    CreateAlertedProblemEntry(alertedProblemSubjectNode);
                }
            }
        }

        /// <summary>The remove alerted problem notification.</summary>
        /// <param name="alertedProblem">The alerted problem node.</param>
        private void RemoveAlertedProblem(INode alertedProblem)
        {
            // Rewrites the alert node into prefix form and retracts the matching sc:AlertedProblem
            // subjects from the context and from the inferences. A node outside the expected
            // namespace leaves the string empty, and then nothing is removed.
            string alertProblemString = string.Empty;
            string alertedSurfacedProblemString = string.Empty;

            if (alertedProblem != null && alertedProblem.ToString().StartsWith("http://sony.com/Terra/0.1/"))
            {
                alertProblemString = alertedProblem.ToString().Replace("http://sony.com/Terra/0.1/", @"sc:");
            }

            IEnumerable<INode> alertedProbleme = GetSubjectNodesOfType(this.UserContext, "sc:AlertedProblem");
            foreach (var alertedSurfacedProblem in alertedProbleme)
            {
                if (alertedSurfacedProblem.ToString().StartsWith("http://sony.com/Terra/0.1/"))
                {
                    alertedSurfacedProblemString = alertedSurfacedProblem.ToString().Replace("http://sony.com/Terra/0.1/", @"sc:");
                }

                if (!string.IsNullOrEmpty(alertedSurfacedProblemString) && !string.IsNullOrEmpty(alertProblemString) && string.CompareOrdinal(alertedSurfacedProblemString, alertProblemString) == 0)
                {
                    RetractSubjectFromContext(alertedSurfacedProblem);
                }
            }

            IEnumerable<INode> alertedProblemeSubjectNodes = GetSubjectNodesOfType(this.Inferences, "sc:AlertedProblem");
            foreach (INode alertedProblemSubjectNode in alertedProblemeSubjectNodes)
            {
                if (!string.IsNullOrEmpty(alertProblemString) && string.CompareOrdinal(alertedProblemSubjectNode.ToString(), alertProblemString) == 0)
                {
                    RetractSubjectFromInference(alertedProblemSubjectNode);
                }
            }
        }

        /// <summary>
        /// This method determines that if a  given node is a response to AlertedProblem question.
        /// It looks for the that the answer is a valid Alert Problem Response message. If the answer
        /// is a valid Alert Problem Reponse message then it tries to update the AlertProblem grpah on the
        /// basis of Alert Problem Response message, otherwise it considers them to be new Feedback node.
        /// </summary>
        /// <param name="alertedProblemReport">The alertedProblemReport.</param>
        /// <returns></returns>
        private bool IsAlertProblemResponse(INode alertedProblemReport)
        {
            // True when the diagnostic link or the problem link is missing; such alerts are not
            // copied into Inferences.
            IEnumerable<Triple> dignosticRef = this.UserContext.GetTriplesWithSubjectPredicate(alertedProblemReport, this.UserContext.DignosticNode);
            IEnumerable<Triple> problemRef = this.UserContext.GetTriplesWithSubjectPredicate(alertedProblemReport, this.UserContext.ProblemNode);
            return !dignosticRef.Any() || !problemRef.Any();
        }
        
        /// <summary>
        /// Check the problem pointed by given Alert Surface triple is exist in New Shaped Problem that are recently deteceted.
        /// </summary>
        /// <param name="alertedProblemReport">The triple which has to be test.</param>
        /// <returns>The Resolved issue or not.</returns>
        private bool IsIssueNotExist(INode alertedProblemReport)
        {
            // Stays true unless some problem typed in Inferences has the same terse name as the
            // alert's problem. An alert without a problem link compares as an empty string,
            // matches nothing, and so counts as resolved.
            bool isResolved = true;
            Triple problemTriple = this.UserContext.GetTriplesWithSubjectPredicate(alertedProblemReport, this.UserContext.ProblemNode).FirstOrDefault();
            string problem = problemTriple == null ? string.Empty : problemTriple.Object.ForceTerseNamespace();

            IEnumerable<Triple> newShapeProblems = this.Inferences.GetTriplesWithPredicateObject(this.Inferences.RdfTypeNode, this.Inferences.ProblemNode);

            string newSapeProblemString = string.Empty;

            foreach (Triple triple in newShapeProblems)
            {
                newSapeProblemString = triple.Subject.ForceTerseNamespace();
                if (problem.Equals(newSapeProblemString))
                {
                    isResolved = false;
                    break;
                }
            }

            return isResolved;
        }

        /// <summary>
        /// Create the AlertProblem entry in Inference graph, which will be retrieved by UI.
        /// <param name="alertedProblemReport">The recent Alert Problem report.</param>
        /// </summary>
        private void CreateAlertedProblemEntry(INode alertedProblemReport)
        {
            // Requires a diagnostic, a problem and a timestamp. They are copied, with an optional
            // next-alert time, into Inferences under the alert's terse subject id.
            IUriNode alertedProblemNode = this.Inferences.AlertedProblemNode;
            Triple diagnosticTriple = this.UserContext.GetTriplesWithSubjectPredicate(alertedProblemReport, this.UserContext.DignosticNode).FirstOrDefault();
            if (diagnosticTriple == null)
            {
                _logger.Debug("Unable to get Solution data from alerted problem {0}.", alertedProblemReport.ToString());
                return;
            }

            INode diagnostic = diagnosticTriple.Object;

            Triple problemTriple = this.UserContext.GetTriplesWithSubjectPredicate(alertedProblemReport, this.UserContext.ProblemNode).FirstOrDefault();
            if (problemTriple == null)
            {
                _logger.Debug("Unable to get Problem data from feedback report {0}.", alertedProblemReport.ToString());
                return;
            }

            INode problem = problemTriple.Object;

            Triple timestampTriple = this.UserContext.GetTriplesWithSubjectPredicate(alertedProblemReport, this.UserContext.TimeStampNode).FirstOrDefault();
            if (timestampTriple == null)
            {
                _logger.Debug("Unable to get Timestamp data from feedback report {0}.", alertedProblemReport.ToString());
                return;
            }

            INode timestamp = timestampTriple.Object;

            Triple nextAlertTriple = this.UserContext.GetTriplesWithSubjectPredicate(alertedProblemReport, this.UserContext.NextAlertOnNode).FirstOrDefault();
            INode nextAlert = nextAlertTriple == null ? null : nextAlertTriple.Object;
            string alertedProblemString = alertedProblemReport.ForceTerseNamespace();
            IUriNode alertedProblemInferredNodeSubject = this.Inferences.CreateUriNode(alertedProblemString);

            // The subject keeps the alert's id, so the inferred entry and the user-context alert
            // share one identifier, which RemoveAlertedProblem relies on.
            AssertAsInference(new Triple(alertedProblemInferredNodeSubject, this.Inferences.RdfTypeNode, alertedProblemNode));
            AssertAsInference(new Triple(alertedProblemInferredNodeSubject, this.Inferences.DiagnosticNode, diagnostic.CopyNode(this.Inferences)));
            AssertAsInference(new Triple(alertedProblemInferredNodeSubject, this.Inferences.ProblemNode, problem.CopyNode(this.Inferences)));
            if (nextAlert != null)
            {
                AssertAsInference(new Triple(alertedProblemInferredNodeSubject, this.Inferences.NextAlertOnNode, nextAlert.CopyNode(this.Inferences)));
            }

            AssertAsInference(new Triple(alertedProblemInferredNodeSubject, this.Inferences.TimeStampNode, timestamp.CopyNode(this.Inferences)));
        }
    }
}
