/*
 * Holds the status objects that upload operations return. ServiceResults and
 * TranslationUploadResults, which adds nothing, start with an empty Details list.
 * DiagnosticScriptUploadResults is separate and leaves SymptomIds null until set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.Time;

namespace Solution.Types.InferenceEngine.WebService
{
    [Serializable]
    [DataContract]
    public class ServiceResults
    {
        public ServiceResults()
        {
            Details = new List<string>();
        }        

        [DataMember]
        public string Status { get; set; }     
        [DataMember]
        public List<string> Details { get; set; }    
    }

    [Serializable]
    [DataContract]
    public class TranslationUploadResults : ServiceResults
    {
    }

    [Serializable]
    [DataContract]
    public class DiagnosticScriptUploadResults
    {
        [DataMember]
        public string Status { get; set; }
        [DataMember]
        public List<string> SymptomIds { get; set; }
    }

    [Serializable]
    [DataContract]
    public class FixScriptUploadResults
    {
        /// <summary>
        /// Creates the nested result info up front, so ResultTextInfo.ResultInfo is an empty list
        /// rather than null.
        /// </summary>
        public FixScriptUploadResults()
        {
            ResultTextInfo = new ResultTextKnowledge();
        }

        [DataMember]
        public string Status { get; set; }
        [DataMember]
        public ResultTextKnowledge ResultTextInfo { get; set; }
    }
}
