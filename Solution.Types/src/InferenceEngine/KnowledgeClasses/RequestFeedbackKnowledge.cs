/*
 * Links a feedback request to a missing-feedback entry through MissingFeedbackId. Equality goes
 * through CompareHelper.AreEqual, and the constructor sets nothing, so the id is null until
 * assigned.
 */
using System;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using System.Runtime.Serialization;
using Solution.Types.Helpers;

namespace Solution.Types.InferenceEngine.KnowledgeClasses
{
    [Serializable]
    [DataContract]
    public class RequestFeedbackKnowledge : AbstractKnowledge, IEquatable<RequestFeedbackKnowledge>
    {
        public RequestFeedbackKnowledge()
        {

        }

        [DataMember]
        public string MissingFeedbackId { get; set; }

        public bool Equals(RequestFeedbackKnowledge other)
        {
            return CompareHelper.AreEqual(this, other);
        }
    }
}
