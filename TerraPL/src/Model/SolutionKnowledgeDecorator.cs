/*
 * Wraps a SolutionKnowledge with selection flags, feedback texts and a pending feedback record for
 * the solution center list. The flag and text setters pass their own names to the base Set, so
 * each string must match its property's name. Knowledge, MissingFeedbackknowledge and
 * FeedbackResult are plain properties whose changes do not go through Set.
 */
using Solution.ServiceCore.Helpers;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using WelbeLio.BaseClasses;

namespace TerraPL.Model
{
    /// <summary>
    /// A solution as the solution center lists it, with its feedback state.
    /// </summary>
    public class SolutionKnowledgeDecorator : BaseViewModel
    {
        private bool _selectedSolution;
        private bool _clickedSolution;
        private bool _displayFeedback;
        private string _processText;
        private string _feedbackText;

        public SolutionKnowledge Knowledge { get; set; }

        public MissingFeedbackKnowledge MissingFeedbackknowledge { get; set; }

        public bool SelectedSolution
        {
            get { return _selectedSolution; }
            set { Set("SelectedSolution", ref _selectedSolution, value); }
        }

        public bool ClickedSolution
        {
            get { return _clickedSolution; }
            set { Set("ClickedSolution", ref _clickedSolution, value); }
        }

        public Feedback FeedbackResult { get; set; }

        public bool DisplayFeedback
        {
            get { return _displayFeedback; }
            set { Set("DisplayFeedback", ref _displayFeedback, value); }
        }

        public string ProcessText
        {
            get { return _processText; }
            set { Set("ProcessText", ref _processText, value); }
        }

        public string FeedbackText
        {
            get { return _feedbackText; }
            set { Set("FeedbackText", ref _feedbackText, value); }
        }

        public void ClearMissingFeedback()
        {
            // Only the reference is dropped, and the change does not pass through Set as the flag
            // and text properties do.
            MissingFeedbackknowledge = null;
        }
    }
}
