/*
 * Base data contract for knowledge items, holding an id, title, description, creation date, image
 * URI and status. Equals calls CompareHelper with AbstractKnowledge as the type, so only these six
 * properties count, with CreateDate excluded. GetHashCode keeps the default object hash.
 */
using System;
using Solution.Types.InferenceEngine.Enums;
using Solution.Types.Helpers;
using System.Runtime.Serialization;

namespace Solution.Types.InferenceEngine.KnowledgeClasses
{
    [DataContract]
    [Serializable]
    public class AbstractKnowledge : IEquatable<AbstractKnowledge>
    {
        public AbstractKnowledge()
        {

        }

        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public string Title { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public virtual DateTime? CreateDate { get; set; }
        [DataMember]
        public string ImageUri { get; set; }
        [DataMember]
        public StatusType Status { get; set; }

        public bool Equals(AbstractKnowledge other)
        {
            return     CompareHelper.AreEqual(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
