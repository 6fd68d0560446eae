/*
 * Checks InferenceGram.Compare, which the tests expect to return 0 for equal grams and 1 for
 * different ones. ReadBack round-trips a gram through DataContractSerializer to get a separate
 * object graph with the same data. A zero result therefore shows that Compare goes by content
 * rather than references.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Solution.Types.InferenceEngine;
using Solution.Types.InferenceEngine.Enums;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Xunit;

namespace Solution.Types.Tests
{
    public class InferenceGramTests
    {
        private static InferenceGram ReadBack(InferenceGram gram)
        {
            var serializer = new DataContractSerializer(typeof(InferenceGram));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, gram);
            stream.Position = 0;
            // Rewinding to 0 lets ReadObject read from the start of what was just written.
            return (InferenceGram)serializer.ReadObject(stream);
        }

        [Fact]
        public void CompareFindsAChangedSolutionButNotAReadBackCopy()
        {
            var gram = new InferenceGram { Agent = new AgentKnowledge { AgentState = "Diagnostic" }, KnowledgeStoreVersion = 3 };
            // Diagnostics, problems, solutions and symptoms are all filled, so the round trip and
            // Compare cover each list.
            gram.Diagnostics.Add(new DiagnosticActionKnowledge { Id = "sc:DiagWifi", LifeCycle = DiagnosticLifeCycle.RealTime, GeneratesSymptomIds = new List<string> { "sc:NoWifi" } });
            gram.Problems.Add(new ProblemKnowledge { Id = "sc:WifiOff", SymptomIds = new List<string> { "sc:NoWifi" } });
            gram.Solutions.Add(new FixActionKnowledge { Id = "sc:FixWifi", FixProbability = 0.5, ProgressText = "Turning Wi-Fi on" });
            gram.Symptoms.Add(new SymptomKnowledge { Id = "sc:NoWifi", Result = true });

            InferenceGram reread = ReadBack(gram);
            Assert.Equal(0, InferenceGram.Compare(gram, reread));

            // Changes one field on the copy only, from 0.5 to 0.9.
            reread.Solutions[0].FixProbability = 0.9;
            Assert.Equal(1, InferenceGram.Compare(gram, reread));
        }

        [Fact]
        public void CompareFindsAnAgentMissingOnOneSide()
        {
            var withAgent = new InferenceGram { Agent = new AgentKnowledge { AgentState = "Diagnostic" } };

            // Both argument orders are checked, so a null Agent on either side must count as a
            // difference.
            Assert.Equal(1, InferenceGram.Compare(withAgent, new InferenceGram()));
            Assert.Equal(1, InferenceGram.Compare(new InferenceGram(), withAgent));
        }
    }
}
