using System;
using System.Collections.Generic;
using System.Linq;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.InferenceEngine.Enums;

namespace Solution.Types.InferenceEngine
{
    /// <summary>
    /// Contract for the inference engine, which holds knowledge and context as Turtle text.
    /// </summary>
    public interface ISolutionInferenceEngine
    {
        #region Properties

        List<DiagnosticActionKnowledge> Diagnostics { get; }
        AgentKnowledge Agent { get; }
        List<SymptomKnowledge> Symptoms { get; }
        List<ProblemKnowledge> Problems { get; }
        List<SolutionKnowledge> Solutions { get; }
        List<ProblemKnowledge> AllProblems { get; }
        /// <summary>
        /// The only settable property; the others expose results the engine computes.
        /// </summary>
        List<string> AlertedProblemIds { get; set; }
        List<DiagnosticActionKnowledge> AllDiagnostics { get; }

        #endregion

        #region Methods
        /// <summary>
        /// Used on shut down to cleanly close the Jena Engine.
        /// </summary>
        void Shutdown();

        /// <summary>
        /// Initializes the Jena Engine with a Turtle string of the persisted 
        /// and user contexts
        /// </summary>
        /// <param name="knowledgeStoreTtl">The persisted store</param>
        /// <param name="userContextTtl">The user context store</param>
        void InitializeWithContextTtl(string knowledgeStoreTtl, string userContextTtl);

        /// <summary>
        /// Asserts Context string of Turtle Assertions.
        /// </summary>
        /// <param name="turtleStringAssertions">Turtle string of Assertions</param>
        void AssertContext(string turtleStringAssertions);

        /// <summary>
        /// Updates the context 
        /// </summary>
        /// <param name="turtleStringAssertions">The new assertions</param>
        /// <param name="replaceEntireSubject">If true, then retract existing 
        /// statements before updating to the new value for each subject
        /// </param>
        void UpdateContext(string turtleStringAssertions,
                               bool replaceEntireSubject);

        /// <summary>
        /// Retracts a string of Context (Turtle) from the context store.
        /// </summary>
        /// <param name="turtleStringAssertions">Turtle telling which asserts to 
        /// retract</param>
        void RetractContext(string turtleStringAssertions);

        /// <summary>
        /// Updates Inferences.
        /// </summary>
        /// <param name="newTurtleStringAssertions">Turtle string of Assertions</param>
        void UpdateInferences(string newTurtleStringAssertions);

        /// <summary>
        /// Gets the user context turtle string.
        /// </summary>
        /// <returns>string of turtle statements representing the user context</returns>
        string GetUserContextTurtle();

        /// <summary>
        /// Gets the inferences turtle string.
        /// </summary>
        /// <returns>string of turtle statements representing the inferred context</returns>
        string GetInferencesTurtle();

        /// <summary>
        /// Sets the reasoner.
        /// </summary>
        /// <param name="reasonerClassName">Name of the reasoner class.</param>
        void SetReasoner(string reasonerClassName);

        /// <summary>
        /// Gets a sparql query result for matching solution agent, problems, symptoms within
        /// inference.
        /// </summary>
        /// <returns>InferenceGram</returns>
        InferenceGram GetInferenceGram();

        /// <summary>
        /// Persist the specified schedule knowledge list into knowledge schedule pool
        /// </summary>
        /// <param name="data">
        /// Schedule Knowledge data
        /// </param>
        /// <param name="persist">
        /// Boolean variable represents whether you need to persist into knowledge pool. 
        /// if set to true, the turtle string content from persist knowledge will be updated
        /// otherwise, only the local schedule pool will be updated. 
        /// </param>
        void AssertSchedule(List<ScheduleKnowledge> data, bool persist = true);

        /// <summary>
        /// Retrieve the persisted schedule knowledge from knowledge schedule pool
        /// </summary>
        /// <returns>
        /// The schedule knowledge list in knowledge schedule pool
        /// </returns>
        List<ScheduleKnowledge> GetPersistedSchedule();

        /// <summary>
        /// Remove the schedule knowledge list from knowledge schedule pool then persist.
        /// </summary>
        /// <param name="removeList">
        /// The specified schedule knowledge list to removed from pool.
        /// </param>
        /// <param name="persist">
        /// Boolean variable represents whether you need to persist into knowledge pool. 
        /// if set to true, the turtle string content from persist knowledge will be updated
        /// otherwise, only the local schedule pool will be updated.
        /// </param>
        void RetractSchedule(List<string> removeList, bool persist = true);

        /// <summary>
        /// Retrieve the problem knowledge id list which already be dimissed by user from Persisted Knowledge store.
        /// </summary>
        /// <returns>A List&lt;string&gt; as the problem knowledge id list of having dimissed problems assertions.</returns>
        List<string> GetDismissedProblemIdsFromUserContext();

        /// <summary>
        /// Return the Component Knowledge from embedded component knowledge list
        /// </summary>
        ComponentKnowledge GetComponentKnowledge();

        /// <summary>
        /// Update Dismissed Status Turtle Statement for DG alert problem given problem id.
        /// </summary>
        /// <param name="alertedProblem">The alerted problem</param>
        void UpdateAlertedProblemEntryForUesrContext(AlertedProblemKnowledge alertedProblem);

        /// <summary>
        /// Retract all statements with specified subject id from user context.
        /// </summary>
        /// <param name="id">The subject id</param>
        void RetractContextWithSubjectId(string id);

        /// <summary>
        /// Filter out the Solution IDs given specified Solution Name array.
        /// </summary>
        /// <param name="solutionNames">solution names</param>
        /// <returns>return a List of solution ids</returns>
        List<string> GetSolutionIDs(string[] solutionNames);
        #endregion
    }
}
