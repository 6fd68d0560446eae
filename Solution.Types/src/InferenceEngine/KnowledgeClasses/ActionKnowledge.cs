/*
 * Defines action knowledge: a base type with a version and URI, a diagnostic variant with delay,
 * interval, alert and lifecycle settings, and a solution variant with a fix probability and
 * feedback settings. Each type's Equals calls CompareHelper.AreEqual with its own type, so the
 * comparison covers its declared and inherited public properties except CreateDate.
 * DiagnosticActionKnowledge and SolutionKnowledge set CreateDate from TestableTime.Now when
 * constructed and ignore null assignments, so once the date is set it cannot be cleared.
 */
using System;
using System.Runtime.Serialization;
using Solution.Types.Helpers;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using System.Collections.Generic;
using System.Xml.Serialization;
using Solution.Types.InferenceEngine.Enums;
using Solution.Types.Logger;
using Solution.Types.Time;

namespace Solution.Types.InferenceEngine.KnowledgeClasses
{
    [DataContract]
    [Serializable]
    public class ActionKnowledge : AbstractKnowledge, IEquatable<ActionKnowledge>
    {
        public ActionKnowledge()
        {

        }

        [DataMember]
        public string VersionNumber { get; set; }
        [DataMember]
        public string ActionUri { get; set; }

        public bool Equals(ActionKnowledge other)
        {
            return CompareHelper.AreEqual(this, other);
        }
    }

    ///
    /// Actions for Diagnostics have different lifecycles, so require additional
    /// properties so that the execution of the Diagnostics can be adjusted
    /// based on the lifecycle.
    /// 
    [Serializable]
    [DataContract]
    public class DiagnosticActionKnowledge : ActionKnowledge, IEquatable<DiagnosticActionKnowledge>
    {
        public DiagnosticActionKnowledge()
        {
            GeneratesSymptomIds = new List<string>();
            // The constructor runs before any object initializer, so an initializer that assigns a
            // non-null CreateDate replaces this timestamp.
            CreateDate = TestableTime.Now;
        }

        public override DateTime? CreateDate
        {
            get
            { return base.CreateDate; }

            // A null assignment is dropped, so setting CreateDate to null on an item created at
            // some time keeps that time.
            set
            {
                if (value.HasValue)
                {
                    base.CreateDate = value;
                }
            }
        }

        [DataMember]
        public double DelaySeconds { get; set; }
        [DataMember]
        public double Interval { get; set; }
        [DataMember]
        public TimeUnit IntervalUnit { get; set; }
        [DataMember]
        public int AlertInterval { get; set; }
        [DataMember]
        public TimeUnit AlertIntervalUnit { get; set; }
        /// <summary>
        /// CompareHelper compares this list as a collection: the counts must match and every id of
        /// one side must be found in the other, with order ignored.
        /// </summary>
        [DataMember]
        public List<string> GeneratesSymptomIds { get; set;}
        [DataMember]
        public DiagnosticLifeCycle LifeCycle { get; set; }
        [DataMember]
        public DiagnosticEventTriggerType EventTriggerType { get; set; }
        [DataMember]
        public bool? VerifyFix { get; set; }

        public bool Equals(DiagnosticActionKnowledge other)
        {
            return Helpers.CompareHelper.AreEqual(this, other);
        }
    }

    ///
    /// Solution knowledge represents a Solution (or one step of a Solution).
    /// 
    [Serializable]
    [DataContract]
    [KnownType(typeof(SolutionStepKnowledge))]
    [KnownType(typeof(UnknownSolutionKnowledge))]
    [KnownType(typeof(FixActionKnowledge))]
    [XmlInclude(typeof(SolutionStepKnowledge))]
    [XmlInclude(typeof(UnknownSolutionKnowledge))]
    [XmlInclude(typeof(FixActionKnowledge))]
    public class SolutionKnowledge : ActionKnowledge, IEquatable<SolutionKnowledge>
    {
        /// <summary>
        /// FixProbability starts at 0.5 for new instances, and the setter stores any value as
        /// given.
        /// </summary>
        private double _fixProbability = 0.5;

        public SolutionKnowledge()
        {
            CreateDate = TestableTime.Now;
        }

        public override DateTime? CreateDate
        {
            get
            { return base.CreateDate; }

            set
            {
                if (value.HasValue)
                {
                    base.CreateDate = value;
                }
            }
        }

        [DataMember]
        public double FixProbability
        {
            get
            {
                return _fixProbability;
            }

            set
            {
                _fixProbability = value;
            }
        }
        [DataMember]
        public string Url { get; set; }
        [DataMember]
        public bool UserFeedbackEnabled { get; set; }
        [DataMember]
        public int UserFeedbackDelay { get; set; }
        [DataMember]
        public TimeUnit UserFeedbackDelayUnit { get; set; }
        [DataMember]
        public bool InferredFeedbackEnabled { get; set; }
        [DataMember]
        public int InferredFeedbackDelay { get; set; }
        [DataMember]
        public TimeUnit InferredFeedbackDelayUnit { get; set; }
        [DataMember]
        public string FeedbackPromptText { get; set; }

        public bool Equals(SolutionKnowledge other)
        {
            return Helpers.CompareHelper.AreEqual(this, other);
        }
    }
}
