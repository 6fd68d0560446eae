/*
 * Signature for handlers told of a new set of inferences.
 */
using Solution.Types.InferenceEngine;

namespace TerraAPI.Providers
{
    public delegate void InferenceChangedDelegate(InferenceGram inference);
}
