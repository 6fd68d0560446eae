using System;
using System.Collections.Generic;
using Solution.InferenceEngineCore.Graphs;
using WelbeLio;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.InferenceEngine;

namespace Solution.InferenceEngineCore.Reasoners
{
    /// <summary>
    /// Base interface for a product reasoning engine.
    /// </summary>
    public interface ISolutionReasoner
    {
        /// <summary>
        /// Derived results are kept in this graph, separate from the user context, and
        /// UpdateInferences writes its new assertions here, so asserting or retracting context does
        /// not touch it directly. The setter allows the whole graph to be replaced, so callers
        /// should not hold on to an earlier instance.
        /// </summary>
        InferencesGraph Inferences { get; set; }
        /// <summary>
        /// This is the graph that AssertContext, RetractContext, UpdateContext and the
        /// RetractContextWith... methods change, and that the schedule, dismissed-problem and
        /// problem queries read from. Replacing it through the setter changes what all of those
        /// see.
        /// </summary>
        UserContextGraph UserContext { get; set; }
        /// <summary>
        /// This graph is filled from the knowledge store TTL and changed by AssertSolutionKnowledge
        /// and RetractSolutionKnowledge. It is kept apart from the user context so that product
        /// knowledge and per-user facts can change independently.
        /// </summary>
        SolutionsGraph SolutionKnowledge { get; set; }
        /// <summary>
        /// Language, region and country are three separate settable strings with no format enforced
        /// by this contract, so each implementation decides how they are combined and what an empty
        /// value means.
        /// </summary>
        string LanguageString { get; set; }
        string RegionString { get; set; }
        string CountryString { get; set; }

        /// <summary>
        /// Initializes the reasoner with TTL for both the knowledge store and the initial
        /// user context.
        /// </summary>
        /// <param name="knowledgeStoreTtl">the application knowledge TTL</param>
        /// <param name="userContextTtl">the initial user context TTL</param>
        void InitializeWithContextTtl(String knowledgeStoreTtl, String userContextTtl);

        /// <summary>
        /// Appends the RDF assertions passed in to the existing context.
        /// </summary>
        /// <param name="turtleStringAssertions">the string of assertions</param>
        void AssertContext(String turtleStringAssertions);

        /// <summary>
        /// Retracts RDF assertions passed in from the existing context.
        /// </summary>
        /// <param name="turtleStringAssertions">the string of assertions</param>
        void RetractContext(String turtleStringAssertions);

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

        /// <summary>
        /// Updates the context but all new asserts cause prior asserts of the same subject and property to be retracted.
        /// </summary>
        /// <param name="turtleStringAssertions">the string of assertions</param>
        /// <param name="replaceEntireSubject">boolean that determines if function deletes everything with      
        ///                                     corresponding subject before inserting</param>
        Boolean UpdateContext(String turtleStringAssertions, Boolean replaceEntireSubject);

        /// <summary>
        /// Update the inference model with the new inferences supplied.
        /// </summary>
        void UpdateInferences(String newTurtleStringAssertions);

        /// <summary>
        /// Sets the alerted problems to the specified list.
        /// </summary>
        /// <param name="alertedList">list of problems that have been alerted</param>
        void SetAlertedProblemIds(List<string> alertedList);

        /// <summary>
        /// Returns the alerted problems.
        /// </summary>
        List<string> GetAlertedProblemIds();

        /// <summary>
        /// Returns a list with all of the problems in the user context.
        /// </summary>
        /// <returns>list of problems</returns>
        List<ProblemKnowledge> GetAllProblems();

        /// <summary>
        /// Retracts the RDF in context with the specified uris in triples.
        /// </summary>
        /// <param name="subjectId">the id to look for at the subject of triples</param>
        void RetractContextWithSubjectId(String subjectId);

        /// <summary>
        /// Retracts the RDF in context with the specified uris in triples.
        /// </summary>
        /// <param name="objectId">the id to look for at the object of triples</param>
        void RetractContextWithObjectId(String objectId);

        /// <summary>
        /// Gets the schedule from user context triple store.
        /// </summary>
        /// <returns>List of ScheduleKnowledge</returns>
        List<ScheduleKnowledge> GetScheduleFromUserContext();

        /// <summary>
        /// Gets the dismissed problem ids from user context.
        /// </summary>
        /// <returns>List of dismissed problem ids</returns>
        List<string> GetDismissedProblemIdsFromUserContext();

        /// <summary>
        /// Gets list of all available diagnostics.
        /// </summary>
        List<DiagnosticActionKnowledge> GetAllDiagnostics();

        /// <summary>
        /// Unlike the other getters, this takes no filter and returns a single object rather than a
        /// list, so all component knowledge comes back together in one result.
        /// </summary>
        ComponentKnowledge GetComponentKnowledge();

        /// <summary>
        /// Updated the user context entry for alerted problem
        /// </summary>
        void UpdateAlertedProblemEntryForUesrContext(AlertedProblemKnowledge alertedProblem);

        /// <summary>
        /// Returns all available solutions
        /// </summary>
        /// <param name="solutionNames">List of Solution Names</param>
        /// <returns>List of solution Ids corresponding with each Solution Name</returns>
        List<string> GetSolutionIDs(string[] solutionNames);
    }
}
