#region Imports
using System.Collections.Generic;
using Solution.InferenceEngineCore.Graphs;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using VDS.RDF;
using Solution.Types.InferenceEngine;
using System;
using WelbeLio;

#endregion

namespace Solution.InferenceEngineCore.Reasoners
{
    /// <summary>
    /// Contract for a reasoner that holds three graphs: the solution knowledge base, the user's
    /// machine context and the inferences drawn from them.
    /// </summary>
    public partial interface ISolutionReasoner
    {
        SolutionsGraph SolutionKnowledge { get; set; }
        UserContextGraph UserContext { get; set; }
        InferencesGraph Inferences { get; set; }
        string LanguageString { get; set; }
        string RegionString { get; set; }
        string CountryString { get; set; }
        /// <summary>
        /// Implementations decide how inferences are rebuilt from new Turtle assertions.
        /// </summary>
        void UpdateInferences(string newTurtleStringAssertions);

        void UpdateAlertedProblemEntryForUesrContext(AlertedProblemKnowledge alertedProblem);
        Graph LoadFromTurtleString(string turtleString);

        void InitializeWithContextTtl(string knowledgeStoreTtl, string userContextTtl);
        void AssertContext(string turtleStringAssertions);
        /// <summary>
        /// Returns false for blank input or an update that failed; replaceEntireSubject chooses
        /// whole-subject replacement over per-predicate replacement.
        /// </summary>
        bool UpdateContext(string turtleStringAssertions, bool replaceEntireSubject);
        void RetractContext(Triple triplesToRemove);
        void RetractContext(IEnumerable<Triple> triplesToRemove);
        void RetractContext(string turtleStringAssertions);
        void RetractContextWithSubjectId(string subjectId);
        void RetractContextWithObjectId(string objectId);

        void RetractInference(Triple tripleToRemove);
        IEnumerable<INode> GetSubjectNodesOfType(Graph g, string turtleTypeString);
        List<string> GetSolutionIDs(string[] solutionNames);
        void ReadSolutionKnowledge(string path);

        #region Problems and Diagnostics
        List<ProblemKnowledge> GetAllProblems();
        List<DiagnosticActionKnowledge> GetAllDiagnostics();
        ComponentKnowledge GetComponentKnowledge();
        #endregion

        List<string> GetDismissedProblemIdsFromUserContext();
        List<ScheduleKnowledge> GetScheduleFromUserContext();

        #region Alerted Problem Tracking

        /// <summary>
        /// Replaces the whole alerted set rather than adding to it.
        /// </summary>
        void SetAlertedProblemIds(List<string> alertedList);
        List<string> GetAlertedProblemIds();

        #endregion
    }
}

namespace Solution.InferenceEngineCore.Reasoners
{
    /// <summary>
    /// Base interface for a product reasoning engine.
    /// </summary>
    public partial interface ISolutionReasoner
    {

        /// <summary>
        /// Appends solution knowledge assertions.  Used to add solution knowledge in the case where
        /// the application has multiple agent knowledge graph.
        /// </summary>
        /// <param name="turtleStringAssertions">turtle string assertions to append to the solution graph</param>
        void AssertSolutionKnowledge(String turtleStringAssertions);

        /// <summary>
        /// Retracts solution knowledge using passed in string resource.
        /// </summary>
        void RetractSolutionKnowledge(String turtleStringAssertions);
    }
}
