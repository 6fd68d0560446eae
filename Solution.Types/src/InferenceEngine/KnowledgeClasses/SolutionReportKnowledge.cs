/*
 * Holds a solution report as three strings: time stamp, result text and solution.
 */
namespace Solution.Types.InferenceEngine.KnowledgeClasses
{
    public class SolutionReportKnowledge : AbstractKnowledge
    {
        public string TimeStamp { get; set; }
        public string ResultText { get; set; }
        public string Solution { get; set; }
    }
}
