/*
 * Has the same four string members as the inferred feedback type, recording a solution and problem
 * still missing feedback. The time values stay unparsed strings.
 */
using System;
using System.Runtime.Serialization;

namespace Solution.Types.InferenceEngine.KnowledgeClasses
{
    [Serializable]
    [DataContract]
    public class MissingFeedbackKnowledge : AbstractKnowledge
    {
        [DataMember]
        public string Solution { get; set; }

        [DataMember]
        public string Problem { get; set; }
        [DataMember]
        public string TimeStamp { get; set; }
        [DataMember]
        public string AskForFeedbackOn { get; set; }


    }
}
