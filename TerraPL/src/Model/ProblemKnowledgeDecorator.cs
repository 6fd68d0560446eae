/*
 * Wraps a ProblemKnowledge with three bindable flags for the solution center list. Each flag
 * setter passes its own name to the base Set, so that string must match the property's name
 * exactly, odd spelling included. Knowledge itself is a plain property that does not go through
 * Set.
 */
using Solution.Types.InferenceEngine.KnowledgeClasses;
using WelbeLio.BaseClasses;

namespace TerraPL.Model
{
    /// <summary>
    /// A problem as the solution center lists it.
    /// </summary>
    public class ProblemKnowledgeDecorator : BaseViewModel
    {
        private bool _selected;
        private bool _isHightLight;
        private bool _isDelayQuestion;

        public ProblemKnowledge Knowledge { get; set; }

        public bool Selected
        {
            get { return _selected; }
            set { Set("Selected", ref _selected, value); }
        }

        public bool IsDelayQuestion
        {
            get { return _isDelayQuestion; }
            set { Set("IsDelayQuestion", ref _isDelayQuestion, value); }
        }

        public bool IsHightLight
        {
            get { return _isHightLight; }
            set { Set("IsHightLight", ref _isHightLight, value); }
        }
    }
}
