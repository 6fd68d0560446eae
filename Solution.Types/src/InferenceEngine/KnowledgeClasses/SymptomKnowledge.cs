/*
 * Describes a symptom: the ids of related solutions, a detection time stamp, a first-detected time
 * and a result that can be true, false or not yet known. UnknownSolutionKnowledge, a solution with
 * no creation time, is declared alongside it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Solution.Types.InferenceEngine.Enums;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.Time;
using Solution.Types.Helpers;

namespace Solution.Types.InferenceEngine.KnowledgeClasses
{
    [Serializable]
    [DataContract]
    public class SymptomKnowledge : AbstractKnowledge, IEquatable<SymptomKnowledge>
    {
        public SymptomKnowledge()
        {
            
        }

        
        /// <summary>
        /// The constructor leaves this list null, unlike ProblemKnowledge, so callers must assign
        /// it before adding to it.
        /// </summary>
        [DataMember]
        public List<string> SolutionIds { get; set; }

        [DataMember]
        public string TimeStamp { get; set; }

        /// <summary>
        /// Null means no result has been recorded yet, as distinct from false.
        /// </summary>
        [DataMember]
        public Nullable<Boolean> Result { get; set; }

        [DataMember]
        public string FirstDetectedTime { get; set; }

        public bool Equals(SymptomKnowledge other)
        {
            return CompareHelper.AreEqual(this, other);
        }
    }

    #region unknowns

    /// 
    /// This is a solution to deal with unknown problems. It has no
    /// create date.
    /// 
    [Serializable]
    [DataContract]
    public class UnknownSolutionKnowledge : SolutionKnowledge
    {
        public override DateTime? CreateDate
        { 
            get
            { return null; }
                
            // Writes null to the base as well, so code reading the base property also sees no
            // date.
            set
            { base.CreateDate = null; }
        }
    }
    #endregion
}
