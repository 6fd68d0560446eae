/*
 * Holds inferred feedback as four plain strings: solution, problem, time stamp and what to ask
 * about. None of these values is parsed or validated here.
 */
using System;
using System.Runtime.Serialization;

namespace Solution.Types.InferenceEngine.KnowledgeClasses
{
    [Serializable]
    [DataContract]
    public class InferredFeedbackKnowledge : AbstractKnowledge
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
