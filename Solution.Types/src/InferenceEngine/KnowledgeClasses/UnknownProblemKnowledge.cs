using System;
using System.Runtime.Serialization;

namespace Solution.Types.InferenceEngine.KnowledgeClasses
{
    /// <summary>
    /// This is a specification of "unknown problems" that has no create date.
    /// </summary>
    [Serializable]
    [DataContract]
    public class UnknownProblemKnowledge : ProblemKnowledge
    {
        /// <summary>
        /// Always reports no date, whatever is assigned. A set forwards null to the base.
        /// </summary>
        public override DateTime? CreateDate
        {
            get
            { return null; }

            set
            { base.CreateDate = null; }
        }
    }
}
