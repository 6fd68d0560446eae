/*
 * Runs the inference engine over a shared knowledge store and context, then checks the problems
 * and solutions it infers, the encrypted inferences file and the context file it saves, its
 * reasoner's answer to an unreadable update, and the title a context with no language still gets.
 */
using System.ComponentModel.Composition.Hosting;
using System.IO;
using Solution.InferenceEngineCore.InferenceEngine;
using Solution.ServiceCore.Helpers;
using Tests.Shared;
using Solution.Types.InferenceEngine;
using WelbeLio.App;
using Xunit;

namespace Solution.Engine.Tests
{
    public class InferenceEngineTests
    {
        [Fact]
        public void SymptomYieldsProblemAndSolutionAndBothFilesReadBack()
        {
            var engine = new InferenceEngine();
            engine.InitializeWithContextTtl(Knowledge.Store, Knowledge.Context);

            // Adding the symptom to the context is what produces the problem and solution asserted
            // below; both files are read back right after this call.
            engine.UpdateInferences(Knowledge.Symptom);

            Assert.Contains(engine.Problems, p => p.Id == "sc:WifiOff" && p.Title == "Wi-Fi is off");
            Assert.Contains(engine.Solutions, s => s.Id == "sc:FixWifi" && s is Solution.Types.InferenceEngine.KnowledgeClasses.FixActionKnowledge);

            // The inferences are saved as encrypted XML in the configured inferences folder, so
            // they are read back through the same helper.
            var gram = SerializationHelper.DeserializeFromEncryptedXml<InferenceGram>(Path.Combine(ConfigHelper.InferencesFolder, "Inferences.xml"));
            Assert.Contains(gram.Problems, p => p.Id == "sc:WifiOff");
            // The saved context may spell the full namespace instead of the prefix; replacing it
            // lets one assertion match either form.
            Assert.Contains("sc:NoWifi", UserContextFileHelper.ReadContext().Replace("http://sony.com/Terra/0.1/", "sc:"));
        }

        // The engine saves the context only when its reasoner reports the update as applied.
        [Fact]
        public void ContextUpdateThatCannotBeReadIsReportedAsFailed()
        {
            var engine = new InferenceEngine();
            engine.InitializeWithContextTtl(Knowledge.Store, Knowledge.Context);

            Assert.False(engine.Reasoner.UpdateContext("this is not turtle", true));
            Assert.True(engine.Reasoner.UpdateContext(Knowledge.Symptom, true));
        }

        // A context without a language takes the agent's culture through the localization service
        // (answered in-process in the agent; other hosts reach it over the agent's pipe).
        [Fact]
        public void ContextWithoutLanguageTakesTheAgentsCulture()
        {
            AppCore.HostProcess = VCHostProcess.VCAgent;
            // A container built over the AppCore assembly's catalog lets the localization service
            // resolve in-process, as it does in the agent.
            AppCore.ApplicationService = new ContainerService(new CompositionContainer(new AssemblyCatalog(typeof(AppCore).Assembly)));
            var engine = new InferenceEngine();
            // This context carries no language tag, so the title asserted below depends on the
            // agent's culture.
            engine.InitializeWithContextTtl(Knowledge.Store, "@prefix sc: <http://sony.com/Terra/0.1/> . sc:VAIO a sc:Component .");

            engine.UpdateInferences(Knowledge.Symptom);

            Assert.Contains(engine.Problems, p => p.Id == "sc:WifiOff" && p.Title == "Wi-Fi is off");
        }
    }
}
