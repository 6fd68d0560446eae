using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Threading;
using Solution.InferenceEngineCore.InferenceEngine;
using Solution.Types.InferenceEngine;
using TerraAPI.Providers;
using TerraBL.Providers;
using Tests.Shared;
using WelbeLio.App;
using WelbeLio.Logger;
using Xunit;

namespace Solution.Engine.Tests
{
    public class InferenceProviderTests
    {
        [Fact]
        public void InferencesWrittenByTheEngineReachTheSolutionCenterProvider()
        {
            var engine = new InferenceEngine();
            engine.InitializeWithContextTtl(Knowledge.Store, Knowledge.Context);
            engine.UpdateInferences(Knowledge.Symptom);

            var container = new CompositionContainer(new TypeCatalog(typeof(InferenceProvider)));
            container.ComposeExportedValue<ILogger>(new BufferedLogger());
            AppCore.ApplicationService = new ContainerService(container);
            var provider = container.GetExportedValue<IInferenceProvider>();
            var changed = new ManualResetEventSlim();
            InferenceGram received = null;
            provider.InferenceChanged += gram => { received = gram; changed.Set(); };

            Assert.True(changed.Wait(30000));
            Assert.Contains(received.Problems, p => p.Id == "sc:WifiOff");
            Assert.Same(received, provider.Inferences);
        }
    }
}
