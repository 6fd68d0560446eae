using Solution.Types.InferenceEngine;

namespace TerraAPI.Providers
{
    /// <summary>
    /// The current inferences (problems and solutions) and notice when they change.
    /// </summary>
    public interface IInferenceProvider
    {
        InferenceGram Inferences { get; set; }

        event InferenceChangedDelegate InferenceChanged;
    }
}
