using System.IO;
using System.Linq;
using Solution.InferenceEngineCore.InferenceEngine;
using Solution.ServiceCore.Helpers;
using Solution.ServiceCore.Watchers;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Xunit;

namespace Solution.Engine.Tests
{
    public class SymptomFilesTests
    {
        private static InferenceEngine EngineWithSymptom(out SymptomsWatcher watcher)
        {
            Knowledge.ClearSymptoms();
            var engine = new InferenceEngine();
            engine.InitializeWithContextTtl(Knowledge.Store, Knowledge.Context);
            watcher = new SymptomsWatcher(engine);
            File.WriteAllText(Path.Combine(ConfigHelper.SymptomsFolder, "symptom_1.ttl"), Knowledge.Symptom);
            watcher.TakeUpSymptomFiles();
            return engine;
        }

        [Fact]
        public void YesFeedbackFileRetractsTheSymptomOnTheNextInference()
        {
            SymptomsWatcher watcher;
            var engine = EngineWithSymptom(out watcher);
            var problem = engine.Problems.Single(p => p.Id == "sc:WifiOff");
            var fix = (FixActionKnowledge)engine.Solutions.Single(s => s.Id == "sc:FixWifi");

            new FeedbackHelper().SaveFeedback(problem, fix, Feedback.Yes);
            Assert.Single(Directory.GetFiles(ConfigHelper.SymptomsFolder, "feedback_*.ttl"));
            watcher.TakeUpSymptomFiles();

            Assert.Empty(Directory.GetFiles(ConfigHelper.SymptomsFolder));
            Assert.DoesNotContain(engine.Problems, p => p.Id == "sc:WifiOff");
        }

        [Fact]
        public void DismissalFileHidesTheProblemAndIsKeptInTheContext()
        {
            SymptomsWatcher watcher;
            var engine = EngineWithSymptom(out watcher);

            KnowledgeDismissalHelper.DismissEntity("sc:WifiOff");
            watcher.TakeUpSymptomFiles();

            Assert.DoesNotContain(engine.Problems, p => p.Id == "sc:WifiOff");
            Assert.Contains("sc:WifiOff", engine.Reasoner.GetDismissedProblemIdsFromUserContext());
        }
    }
}
