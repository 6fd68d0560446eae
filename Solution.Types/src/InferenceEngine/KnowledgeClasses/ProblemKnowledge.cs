/*
 * Describes one problem by the ids of its symptoms and candidate solutions, a severity, alert text
 * and OS constraints. The constructor gives it empty id lists and a creation time from
 * TestableTime, so a test can fix the clock. UnknownProblemKnowledge derives from it, and
 * KnownType and XmlInclude register it so that it survives serialization through a
 * ProblemKnowledge reference. Equality is delegated to CompareHelper.AreEqual.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.Time;
using Solution.Types.Helpers;
using Solution.Types.InferenceEngine.Enums;

namespace Solution.Types.InferenceEngine.KnowledgeClasses
{
    #region Class ProblemKnowledge
    /// 
    /// A Problem has a list of Symptom Ids and a "Severity" - which will
    /// be used to decide which problem to present to the user first.
    /// 
    [Serializable]
    [DataContract]
    [KnownType(typeof(UnknownProblemKnowledge))]
    [XmlInclude(typeof(UnknownProblemKnowledge))]
    public class ProblemKnowledge : AbstractKnowledge, IEquatable<ProblemKnowledge>
    {
        public ProblemKnowledge()
        {
            SolutionIds = new List<string>();
            SymptomIds = new List<string>();
            // TestableTime.Now is the set test time if one was assigned, and DateTime.Now
            // otherwise.
            CreateDate = TestableTime.Now;
        }

        public override DateTime? CreateDate
        {
            get
            { return base.CreateDate; }

            // Assigning null is ignored, so the creation time set in the constructor can't be
            // cleared through this property; UnknownProblemKnowledge overrides this to always
            // report null.
            set
            {
                if (value.HasValue)
                {
                    base.CreateDate = value;
                }
            }
        }

        [DataMember]
        public List<string> SolutionIds { get; set; }
        [DataMember]
        public List<string> SymptomIds { get; set; }
        [DataMember]
        public double Severity { get; set; }                
        [DataMember]
        public bool Alertable { get; set; }
        [DataMember]
        public string AlertTitle { get; set; }
        [DataMember]
        public string AlertDescription { get; set; }
        [DataMember]
        public List<string> OsConstraints { get; set; }

        [DataMember]
        public int UpdatedInVersion { get; set; }

        [DataMember]
        public int PromotedInVersion { get; set; }

        public bool Equals(ProblemKnowledge other)
        {
            return CompareHelper.AreEqual(this, other);
        }        
    }
    #endregion
}
