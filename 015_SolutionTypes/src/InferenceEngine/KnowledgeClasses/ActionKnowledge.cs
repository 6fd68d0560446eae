using System;
using System.Runtime.Serialization;
using Solution.Types.Helpers;
using Solution.Types.InferenceEngine.KnowledgeClasses;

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

        /// <summary>
        /// Compares the ActionKnowledge members, including the inherited ones, while subclasses
        /// passed here are still compared as ActionKnowledge only.
        /// </summary>
        public bool Equals(ActionKnowledge other)
        {
            return CompareHelper.AreEqual(this, other);
        }
    }
}
