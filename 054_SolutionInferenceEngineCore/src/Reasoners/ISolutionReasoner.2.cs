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
