/*
 * Holds one entry of fix-action result information, a name paired with an integer index,
 * serialized through data contract or binary serialization.
 */
using System;
using System.Runtime.Serialization;
using Solution.Types.InferenceEngine.Enums;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.Time;

namespace Solution.Types.InferenceEngine.KnowledgeClasses
{
    [Serializable]
    [DataContract]
    public class FixActionResultKnowledge
    {
        [DataMember]
        public int Index { get; set; }
        [DataMember]
        public string Name { get; set; }
    }

}
