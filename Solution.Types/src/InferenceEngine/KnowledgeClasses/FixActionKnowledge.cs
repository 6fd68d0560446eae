using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using Solution.Types.InferenceEngine.Enums;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.Time;

namespace Solution.Types.InferenceEngine.KnowledgeClasses
{
    /// 
    /// Fixing actions are chatting solutions. This class contains all data
    /// specified by the Solution class in the base class, and then has
    /// additional properties for progress and result text. We decided to 
    /// specifically separate out Fixing actions from more generic Solutions
    /// because:
    /// * Solutions will be referenced directly by ProblemKnowledge.
    /// * ProblemKnowledge will have a reference to a list of Solution Ids that
    /// directly matches the name of the step, so the inference engine
    /// can figure out which step to run next. 
    /// 
    [Serializable]
    [DataContract]
    [DebuggerDisplay("FixAction {Id}")]
    public class FixActionKnowledge : SolutionKnowledge, IEquatable<FixActionKnowledge>       
    {
        /// <summary>
        /// Backing field for ProgressText; the property adds no logic.
        /// </summary>
        private string _progressText;

        [DataMember]
        public bool ShowResultsSummary { get; set; }
        [DataMember]
        public string ProgressText {
            get
            {
                return _progressText;
            }
            set
            {
                _progressText = value;
            }
        }
        [DataMember]
        public string ResultText { get; set; }
        /// <summary>
        /// Not set by any constructor here, so it can be null.
        /// </summary>
        [DataMember]
        public List<string> RegionIds { get; set; }


        /// <summary>
        /// Compares ShowResultsSummary and ProgressText, then the base members. ResultText and
        /// RegionIds are not compared here. Throws if other is null.
        /// </summary>
        public bool Equals(FixActionKnowledge other)
        {
            return ShowResultsSummary == other.ShowResultsSummary
                   && ProgressText == other.ProgressText
                   && base.Equals(other);
        }
    }
}
