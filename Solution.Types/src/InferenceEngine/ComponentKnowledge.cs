/*
 * Holds a language and country pair that counts as empty when Language is null, empty or
 * whitespace.
 */
using System;

namespace Solution.Types.InferenceEngine
{
    public class ComponentKnowledge 
    {
        public string Language { get; set; }
        public string Country { get; set; }

        public bool IsEmpty()
        {
            return String.IsNullOrWhiteSpace(Language);
        }
    }
}
