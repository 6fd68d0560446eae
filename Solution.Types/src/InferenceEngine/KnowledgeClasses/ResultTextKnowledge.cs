/*
 * Pairs sample result text with a list of indexed result names from a fix script upload.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Solution.Types.InferenceEngine.Enums;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.Time;

namespace Solution.Types.InferenceEngine.KnowledgeClasses
{
    [Serializable]
    [DataContract]
    public class ResultTextKnowledge
    {
        public ResultTextKnowledge()
        {
            // The list starts empty, so callers can add entries at once without a null check.
            ResultInfo = new List<FixActionResultKnowledge>();
        }        

        [DataMember]
        public string SampleResultText { get; set; }
        [DataMember]
        public List<FixActionResultKnowledge> ResultInfo { get; set; }
    }
}
