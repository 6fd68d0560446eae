using System;
using System.Runtime.Serialization;

namespace Solution.Types.InferenceEngine.KnowledgeClasses
{
    /// <summary>
    /// The AlertedProblemKnowledge stores the information that has been output by our agent in the form of a feedback event, or text output to the screen.
    /// A typical example is "Your battery is low!" or "Your laptop still may contain dust". We store this information so that we know the types and 
    /// levels of content that we have outputted so that we do not repeat our feedback, for example; we want to make sure we do not tell the users too
    /// many times that their battery is low and avoid the SPAM-style-effect.
    /// </summary>
    [DataContract]
    [Serializable]
    public class AlertedProblemKnowledge : AbstractKnowledge
    {
        /// <summary>
        /// This is the text that was outputted on the screen by the agent.  For example, "Your battery is low!"
        /// </summary>
        [DataMember]
        public string Problem { get; set; }

        /// <summary>
        /// This is the type of information that was outputted.  For example, it might be of the DiagnosticType, IncorrrectPlugInOutput,
        /// or of the type ProblemAlert.
        /// </summary>
        [DataMember]
        public string Diagnostic { get; set; }

        /// <summary>
        /// This stores the date and time that the content was outputted to the screen.
        /// </summary>
        [DataMember]
        public string TimeStamp { get; set; }

        /// <summary>
        /// This is the date and time to next alert the user with a similar event.  This prevents repeatedly telling
        /// the user that their battery is low.
        /// </summary>
        [DataMember]
        public string NextAlertOn { get; set; }
    }
}
