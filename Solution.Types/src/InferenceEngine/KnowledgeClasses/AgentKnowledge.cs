/*
 * Holds the agent's state: a solution report, state and facial expression strings, a count of
 * resolved problems, and four feedback and alert lists that the constructor starts empty.
 * InferenceGram.CompareAgentData compares all of these except AlertedProblems, while Equals comes
 * only from AbstractKnowledge and so covers only the inherited members.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace Solution.Types.InferenceEngine.KnowledgeClasses
{
    [DataContract]
    [Serializable]
    public class AgentKnowledge :AbstractKnowledge
    {
        public AgentKnowledge()
        {
            MissingFeedbacks = new List<MissingFeedbackKnowledge>();
            RequestFeedbacks = new List<RequestFeedbackKnowledge>();
            InferredFeedbacks = new List<InferredFeedbackKnowledge>();
            AlertedProblems = new List<AlertedProblemKnowledge>();
        }

        [DataMember]
        public SolutionReportKnowledge SolutionReport { get; set; }
        [DataMember]
        public string AgentState { get; set; }
        [DataMember]
        public string FacialExpression { get; set; }
        [DataMember]
        public int ProblemsResolved { get; set; }
        [DataMember]
        public List<MissingFeedbackKnowledge> MissingFeedbacks { get; set; }
        [DataMember]
        public List<RequestFeedbackKnowledge> RequestFeedbacks { get; set; }
        [DataMember]
        public List<InferredFeedbackKnowledge> InferredFeedbacks { get; set; }
        [DataMember]
        public List<AlertedProblemKnowledge> AlertedProblems { get; set; }
    }
}
