using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Solution.Types.Time;
using Solution.Types.Helpers;
using Solution.Types.InferenceEngine.Enums;

namespace Solution.Types.InferenceEngine.KnowledgeClasses
{
    /// 
    /// Action Step Solution - This represents one element of a multi step
    /// solution. A solution step is like chatting solution, but also has a 
    /// NextStepId, which looks up another action step.  It also has a list
    /// of solution Ids that the step "belongs to".  This is because the 
    /// solution parser will generate steps to implement the "Fix" solution
    /// and that will need to look them up - thus they are treated as special
    /// types of solutions (the solution name is listed here as well as 
    /// the search for the solution in ProblemKnowledge will encounter this 
    /// step.
    /// 
    [Serializable]
    [DataContract]
    public class SolutionStepKnowledge : SolutionKnowledge, IEquatable<SolutionStepKnowledge>
    {
        /// <summary>
        /// Only SolutionIds is initialised; NextStepId stays null until set.
        /// </summary>
        public SolutionStepKnowledge()
        {
            SolutionIds = new List<string>();
        }

        /// <summary>
        /// Ids of the solutions this step belongs to, so a search by solution name also finds the
        /// step.
        /// </summary>
        [DataMember]
        public List<string> SolutionIds { get; set; }
        /// <summary>
        /// Id of the following step. Null or empty suggests the last step, but no code here checks
        /// it.
        /// </summary>
        [DataMember]
        public string NextStepId { get; set; }

        /// <summary>
        /// Delegates to CompareHelper.
        /// </summary>
        public bool Equals(SolutionStepKnowledge other)
        {
            return CompareHelper.AreEqual(this, other);
        }
    }
}
