using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace TerraPL.Model
{
    /// <summary>
    /// A feedback question that is due, as the pending feedback list shows it.
    /// </summary>
    public class PendingFeedbackItem
    {
        public string Date { get; set; }
        public string DueDate { get; set; }
        public string Title { get; set; }
        public string FeedbackFor { get; set; }
        public string SolutionUsed { get; set; }
        public ProblemKnowledge Problem { get; set; }
        public FixActionKnowledge Fix { get; set; }
        public MissingFeedbackKnowledge MissingFeedback { get; set; }
    }
}
