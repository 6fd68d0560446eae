/*
 * Wraps a swappable reasoner and turns its inferred RDF graph into typed knowledge lists
 * (diagnostics, agent, symptoms, problems, solutions, feedback and alerts) that callers read as
 * properties. Context and knowledge edits go straight to the reasoner. Some edits also write the
 * user context back out as Turtle. UpdateInferences runs the whole cycle under one static lock:
 * apply the new context, infer, convert each knowledge type, then persist the user context and an
 * encrypted inferences XML. GetInferenceGram bundles the converted lists and appends the "unknown"
 * problem and solution entries before they are returned or saved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.IO;
using System.Threading;
using Solution.InferenceEngineCore.Reasoners;
using Solution.InferenceEngineCore.Graphs;
using Solution.InferenceEngineCore.Helpers;
using Solution.ServiceCore.Helpers;
using Solution.Types.InferenceEngine;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.Logger;
using WelbeLio.APIs;

namespace Solution.InferenceEngineCore.InferenceEngine
{
    public class InferenceEngine : ISolutionInferenceEngine
    {
        private readonly LoggerEx _logger = LoggerEx.Instance;

        /// <summary>
        /// Every graph property and context operation below delegates to this reasoner, so
        /// replacing it through Reasoner or SetReasoner also changes which graphs UserContext and
        /// SolutionKnowledge expose.
        /// </summary>
        private ISolutionReasoner _reasoner;

        /// <summary>
        /// Filled by MEF composition when the instance is composed through a container; it keeps
        /// the default null when the engine is built directly.
        /// </summary>
        [Import] public IMetricsLog _metricLog;

        public InferenceEngine()
        {
            // SimpleReasoner is the default. Diagnostics starts as an empty list, while Agent,
            // Symptoms, Problems and Solutions stay null until the first UpdateInferences.
            _reasoner = new SimpleReasoner();
            Diagnostics = new List<DiagnosticActionKnowledge>();
        }

        public void InitializeWithContextTtl(string knowledgeStoreTtl, string userContextTtl)
        {
            _reasoner.InitializeWithContextTtl(knowledgeStoreTtl, userContextTtl);
        }

        public UserContextGraph UserContext
        {
            get { return _reasoner.UserContext; }
            set { _reasoner.UserContext = value; }
        }

        public SolutionsGraph SolutionKnowledge
        {
            get { return _reasoner.SolutionKnowledge; }
            set { _reasoner.SolutionKnowledge = value; }
        }

        public ISolutionReasoner Reasoner
        {
            get { return _reasoner; }
            set { _reasoner = value; }
        }

        /// <summary>
        /// Static, so it serialises inference runs and inference-file writes across every engine
        /// instance. Monitor locks are re-entrant, so PersistInferencesXml can take it again while
        /// UpdateInferences holds it.
        /// </summary>
        private static readonly Object ExecutionLock = new Object();

        public void WriteUserContext(string path)
        {
            // Serialises the current UserContext graph to Turtle and gives the text to the helper,
            // which decides where it is written.
            string ttlString = GetUserContextTurtle();

            UserContextFileHelper.WriteContext(ttlString);
        }

        public void ReadSolutionKnowledge(string path)
        {
        }

        public void WriteSolutionKnowledge(string path)
        {
        }

        public void AssertContext(string turtleStringAssertions)
        {
            _reasoner.AssertContext(turtleStringAssertions);
        }

        public void RetractContext(string turtleStringAssertions)
        {
            _reasoner.RetractContext(turtleStringAssertions);
        }

        public void UpdateContext(string turtleStringAssertions, bool replaceEntireSubject)
        {
            // Persists only when the reasoner reports true, so calls it reports false for are not
            // written out.
            if (_reasoner.UpdateContext(turtleStringAssertions, replaceEntireSubject))
            {
                this.PersistUserContext();
            }
        }
        
        public void AssertSolutionKnowledge(string turtleStringAssertions)
        {
            _reasoner.AssertSolutionKnowledge(turtleStringAssertions);
        }

        public void AssertSolutionUpdates(string turtleStringAssertions)
        {
            _reasoner.AssertSolutionKnowledge(turtleStringAssertions);
        }

        public void RetractSolutionKnowledge(string turtleStringAssertions)
        {
            _reasoner.RetractSolutionKnowledge(turtleStringAssertions);
        }

        public List<DiagnosticActionKnowledge> Diagnostics { get; internal set; }

        public void UpdateInferences(string newTurtleStringAssertions)
        {
            // The whole refresh happens under the lock, so a concurrent run cannot interleave its
            // conversions with this one's or overwrite the persisted files mid-cycle.
            lock (ExecutionLock)
            {
                _logger.Debug("Start infer action with {0}", LoggerEx.LoggingFilter.Status, newTurtleStringAssertions);

                // Applies the new assertions in replace mode before inferring, so each subject
                // they name takes only its new triples.
                UpdateContext(newTurtleStringAssertions, true);

                _reasoner.UpdateInferences(null);

                _logger.Trace("Converting graph to POCO objects");

                // Each ConvertFrom call reads the same Reasoner.Inferences graph with the
                // reasoner's LanguageString, so all the lists come from a single inference pass.
                Diagnostics = RdfConverter.ConvertFrom<DiagnosticActionKnowledge>(Reasoner.Inferences, Reasoner.LanguageString);

                _logger.Trace("Converting graph to agent knowledge");
                var agents = RdfConverter.ConvertFrom<AgentKnowledge>(Reasoner.Inferences, Reasoner.LanguageString);

                // Only exactly one inferred agent is used. Zero agents, or two or more, give a
                // fresh empty AgentKnowledge, so the Agent assignments below never hit null.
                if (agents.Count == 1)
                {
                    Agent = agents[0];
                }
                else
                {
                    _logger.Debug("No Agent inferred");
                    Agent = new AgentKnowledge();
                }
                // A conversion failure here is logged and swallowed. Lists assigned before the
                // failing call hold new values, later ones keep their previous values, and the
                // feedback and alert steps below still run.
                try
                {
                    _logger.Trace("Inferring Symptoms");
                    Symptoms = RdfConverter.ConvertFrom<SymptomKnowledge>(Reasoner.Inferences, Reasoner.LanguageString);
                    _logger.Trace("Infering problems");
                    // need this property check to reset whenever we agent solution report contents change 
                    Problems = RdfConverter.ConvertFrom<ProblemKnowledge>(Reasoner.Inferences, Reasoner.LanguageString);
                
                    _logger.Trace("Infering fixes");
                    Solutions = RdfConverter.ConvertFrom<SolutionKnowledge>(Reasoner.Inferences, Reasoner.LanguageString);

                    var solutionReports = RdfConverter.ConvertFrom<SolutionReportKnowledge>(Reasoner.Inferences, Reasoner.LanguageString);
                    // Only the first converted solution report is attached. With none, the Agent
                    // keeps whatever report it already had; a freshly created Agent has none.
                    if (solutionReports.Count > 0)
                    {
                        Agent.SolutionReport = solutionReports[0];
                    }                    
                }
                catch (Exception e)
                {
                    _logger.ErrorException("Could not convert from RDF", e);
                }

                // These conversions sit outside the try, so an exception here leaves the method
                // before either persist call. The lock is still released on the way out.
                List<MissingFeedbackKnowledge> missingKnowledge = RdfConverter.ConvertFrom<MissingFeedbackKnowledge>(Reasoner.Inferences, Reasoner.LanguageString);
                Agent.MissingFeedbacks = missingKnowledge;

                List<RequestFeedbackKnowledge> feedbackRequestKnowledge = RdfConverter.ConvertFrom<RequestFeedbackKnowledge>(Reasoner.Inferences, Reasoner.LanguageString);
                Agent.RequestFeedbacks = feedbackRequestKnowledge;

                List<InferredFeedbackKnowledge> inferredFeedbackKnowledge = RdfConverter.ConvertFrom<InferredFeedbackKnowledge>(Reasoner.Inferences, Reasoner.LanguageString);
                Agent.InferredFeedbacks = inferredFeedbackKnowledge;

                List<AlertedProblemKnowledge> alertedProblems = RdfConverter.ConvertFrom<AlertedProblemKnowledge>(Reasoner.Inferences, Reasoner.LanguageString);
                Agent.AlertedProblems = alertedProblems;

                // The user context is written on every run, even if UpdateContext above already
                // wrote it.
                this.PersistUserContext();
                this.PersistInferencesXml();
            }
        }

        public AgentKnowledge Agent { get; internal set; }
        public List<SymptomKnowledge> Symptoms { get; internal set; }
        public List<ProblemKnowledge> Problems { get; internal set; }
        public List<SolutionKnowledge> Solutions { get; internal set; }

        public List<string> GetSolutionIDs(string[] solutionNames)
        {
            return _reasoner.GetSolutionIDs(solutionNames);
        }

        protected virtual void PersistInferencesXml()
        {
            lock (ExecutionLock)
            {
                // Keeps one backup: the current Inferences.xml is renamed to Inferences-old.xml
                // before the new file is written.
                string path = Path.Combine(ConfigHelper.InferencesFolder, "Inferences.xml");
                string savePath = Path.Combine(ConfigHelper.InferencesFolder, "Inferences-old.xml");

                if (File.Exists(path))
                {
                    _logger.Trace("Deleting old inference file.", LoggerEx.LoggingFilter.Status);
                    BaseFileHelper.DeleteFile(savePath);

                    // Sometimes the save file is in use and we need to wait and try again
                    int attempts = 0;
                    // A locked file gets up to 10 rename attempts with 150 ms sleeps, about 1.5 s
                    // at most. If all of them fail, the loop ends and serialisation below still
                    // runs against the existing path.
                    while ((attempts) < 10)
                    {
                        try
                        {
                            File.Move(path, savePath);
                            break;
                        }
                        catch (IOException)
                        {
                            _logger.Debug("Failed to backup existing inferences file. Attempt #{0}", attempts);
                            attempts++;
                            Thread.Sleep(150);
                        }
                        catch (Exception e)
                        {
                            _logger.ErrorException("Failed to backup inferences file", e);
                            return;
                        }
                    }
                }

                SerializationHelper.SerializeToEncryptedXml(GetInferenceGram(), path);
            }
        }

        public InferenceGram GetInferenceGram()
        {
            // The gram holds references to the engine's own lists, not copies, so the additions
            // below also change the Problems and Solutions properties.
            var ig = new InferenceGram()
            {
                Agent = Agent,
                Diagnostics = Diagnostics,
                Problems = Problems,
                Solutions = Solutions,
                Symptoms = Symptoms
            };

            // Runs only when Problems exists and does not yet contain the unknown problem id.
            // Because the list is shared, the first call adds the entry and every later call skips
            // this block until UpdateInferences replaces the list.
            if (ig.Problems != null && 
                ig.Problems.All(p => p.Id != "sc:UnknowProblem"))
            {
                // Add Unknown Problem to avoid infinit loop when customer can't find their problem
                ig.Problems.Add(new UnknownProblemKnowledge()
                                    {
                                        Alertable = false,
                                        CreateDate = null,
                                        Title = "My Problem is not listed here",
                                        Id = "sc:UnknowProblem",
                                        Description = "Click here to get help",
                                        Severity = -1
                                    });

                // Solutions must be non-null whenever Problems is non-null and lacks the unknown
                // entry, because Add is called on it directly.
                ig.Solutions.Add(new UnknownSolutionKnowledge()
                {
                    Title = "A good solution is not listed here",
                    Id = "sc:UnknownSolution",
                    Description = "Click the link to get help",
                    CreateDate = null,
                    FixProbability = -1,
                    Url = "http://203.0.113.10:81/ContactSupport.htm"
                });

                // This loop also covers the unknown problem just added, so every problem,
                // including it, lists the unknown solution id.
                foreach(var p in this.Problems)
                {
                    p.SolutionIds.Add("sc:UnknownSolution");
                }
            }

            return ig;
        }

        /// <summary>
        /// An empty list does nothing and skips persistence. A non-empty list asserts every entry
        /// first, then writes the user context at most once.
        /// </summary>
        public void AssertSchedule(List<ScheduleKnowledge> data, bool persist = true)
        {
            if (data.Count > 0)
            {
                foreach (var d in data)
                {
                    var tb = new TurtleBuilder();
                    // The subject name drops the first three characters of the Id; for example, an
                    // Id of "sc:Diag1" gives "Diag1". An Id shorter than three characters makes
                    // Substring throw ArgumentOutOfRangeException.
                    tb.BeginEntry(TurtleEntry.Schedule, d.Id.Substring(3));

                    tb.AddComponent(TurtleComponent.Diagnostic, d.Id, false);
                    // The "o" format writes RunOn as a round-trip ISO 8601 timestamp, keeping
                    // fractional seconds and offset information.
                    tb.AddComponent(TurtleComponent.RunOn, d.RunOn.ToString("o"), true);
                    tb.AddTimeStamp(d.RunOn);

                    tb.EndEntry();
                    // Retracting by subject before asserting replaces that schedule's triples, so
                    // asserting the same schedule twice leaves one entry.
                    _reasoner.RetractContextWithSubjectId(tb.SubjectId);
                    this._reasoner.AssertContext(tb.ToString());
                }

                if (persist)
                {
                    PersistUserContext();
                }
            }
        }

        public void RetractSchedule(List<string> removeList, bool persist = true)
        {
            if (removeList.Count > 0)
            {
                foreach (var item in removeList)
                {
                    // Retracts by object id, so every triple that points at the item is removed,
                    // not just triples about it.
                    _reasoner.RetractContextWithObjectId(item);
                }

                if (persist)
                {
                    PersistUserContext();
                }
            }
        }

        public List<string> GetDismissedProblemIdsFromUserContext()
        {
            var context = _reasoner.GetDismissedProblemIdsFromUserContext();
            return context;
        }

        public ComponentKnowledge GetComponentKnowledge()
        {
            var context = _reasoner.GetComponentKnowledge();
            return context;
        }

        public List<ScheduleKnowledge> GetPersistedSchedule()
        {
            var context = _reasoner.GetScheduleFromUserContext();
            return context;
        }

        public void SetReasoner(string reasonerClassName)
        {
            // Only "SimpleReasoner" is recognised. Any other name, including null, leaves the
            // current reasoner unchanged.
            switch (reasonerClassName)
            {
                case "SimpleReasoner":
                    Reasoner = new SimpleReasoner();
                    break;
            }
        }

        public void Shutdown()
        {
        }

        public void PersistUserContext()
        {
            this.WriteUserContext(BaseReasoner.UserContextFilePath);
        }

        public string GetUserContextTurtle()
        {
            // Turtle text of the current reasoner's UserContext graph, which is the string
            // PersistUserContext writes out.
            string ttlString = TerraGraph.SaveGraphAsTurtleString(this.UserContext);

            return ttlString;
        }

        public string GetInferencesTurtle()
        {
            return TerraGraph.SaveGraphAsTurtleString(Reasoner.Inferences);
        }

        public List<string> AlertedProblemIds
        {
            get
            {
                return _reasoner.GetAlertedProblemIds();
            }
            // Assigning alerted ids persists the user context at once, so each set costs a write.
            set
            {
                _reasoner.SetAlertedProblemIds(value);
                this.PersistUserContext();
            }
        }

        public List<ProblemKnowledge> AllProblems
        {
            get
            {
                return _reasoner.GetAllProblems();
            }
        }

        public List<DiagnosticActionKnowledge> AllDiagnostics
        {
            get
            {
                return _reasoner.GetAllDiagnostics();
            }
        }

        public void UpdateAlertedProblemEntryForUesrContext(AlertedProblemKnowledge alertedProblem)
        {
            _reasoner.UpdateAlertedProblemEntryForUesrContext(alertedProblem);
            // Runs a full inference cycle with empty assertions, so the updated alert entry shows
            // up in Agent and the persisted files.
            this.UpdateInferences(String.Empty);
        }

        public void RetractContextWithSubjectId(string id)
        {
            _reasoner.RetractContextWithSubjectId(id);
            this.PersistUserContext();
        }
    }
}
