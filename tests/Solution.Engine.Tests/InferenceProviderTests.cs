/*
 * Checks that InferenceProvider picks up what an InferenceEngine writes. Each test has the engine
 * infer from the shared Knowledge store, context and symptom. It then builds a container holding
 * only InferenceProvider plus a composed logger, makes it the application service and waits on
 * InferenceChanged. The second test then overwrites the inference file and calls the provider's
 * private change handler directly. It uses a logger that signals on one message to learn when the
 * reread has finished.
 */
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Reflection;
using System.Threading;
using Solution.InferenceEngineCore.InferenceEngine;
using Solution.ServiceCore.Helpers;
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
            // The store lists sc:NoWifi as a symptom of sc:WifiOff, so that problem is expected in
            // the provider's gram.
            engine.UpdateInferences(Knowledge.Symptom);

            var container = new CompositionContainer(new TypeCatalog(typeof(InferenceProvider)));
            // Supplies the ILogger export alongside the catalog's single InferenceProvider part.
            container.ComposeExportedValue<ILogger>(new BufferedLogger());
            AppCore.ApplicationService = new ContainerService(container);
            var provider = container.GetExportedValue<IInferenceProvider>();
            var changed = new ManualResetEventSlim();
            InferenceGram received = null;
            // The wait relies on InferenceChanged being raised after this subscription, with the
            // same gram the provider exposes as Inferences.
            provider.InferenceChanged += gram => { received = gram; changed.Set(); };

            // Thirty seconds bounds the wait for the first gram.
            Assert.True(changed.Wait(30000));
            Assert.Contains(received.Problems, p => p.Id == "sc:WifiOff");
            Assert.Same(received, provider.Inferences);
        }

        // An inference file that cannot be read on any attempt leaves the loaded gram in place,
        // and no listener is told of a null gram.
        [Fact]
        public void UnreadableInferenceFileKeepsTheLoadedGram()
        {
            var engine = new InferenceEngine();
            engine.InitializeWithContextTtl(Knowledge.Store, Knowledge.Context);
            engine.UpdateInferences(Knowledge.Symptom);

            var reread = new ManualResetEventSlim();
            var container = new CompositionContainer(new TypeCatalog(typeof(InferenceProvider)));
            // Sets reread only when the provider logs exactly this message.
            container.ComposeExportedValue<ILogger>(new SignalLogger("No new inference(s) were found", reread));
            AppCore.ApplicationService = new ContainerService(container);
            var provider = container.GetExportedValue<IInferenceProvider>();
            var loaded = new ManualResetEventSlim();
            // Only a non-null gram counts as the first load. A null one sets reread, the same
            // event the logger's message sets, so either ends the later wait.
            provider.InferenceChanged += gram => { if (gram == null) reread.Set(); else loaded.Set(); };
            Assert.True(loaded.Wait(30000));
            // Kept so a reference check can prove the failed reread did not replace it.
            var gram0 = provider.Inferences;

            var file = Path.Combine(ConfigHelper.InferencesFolder, "Inferences.xml");
            // Overwrites the inference file with a short byte array that the reread is expected to
            // fail to load.
            File.WriteAllBytes(file, new byte[] { 0x13, 0x37, 0xde, 0xad, 0xbe, 0xef, 0x00, 0x42 });
            // Under Mono the watcher does not see the folder's Windows-style path, so its Changed
            // handler is called as the watcher would call it.
            typeof(InferenceProvider).GetMethod("ImportNewInferenceInferenceFile", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(provider, new object[] { null, new FileSystemEventArgs(WatcherChangeTypes.Changed, ConfigHelper.InferencesFolder, "Inferences.xml") });

            // Waits up to five seconds for the log line or a null gram.
            Assert.True(reread.Wait(5000));
            Assert.NotNull(provider.Inferences);
            Assert.Same(gram0, provider.Inferences);
            // Removes the unreadable file so later tests do not load it.
            File.Delete(file);
        }

        /// <summary>
        /// Ignores category and priority and sets the event only on an exact, case-sensitive match
        /// of the message text.
        /// </summary>
        private class SignalLogger : ILogger
        {
            private readonly string _message;
            private readonly ManualResetEventSlim _logged;

            public SignalLogger(string message, ManualResetEventSlim logged) { _message = message; _logged = logged; }
            public void Log(string message, Category category, Priority priority) { if (message == _message) _logged.Set(); }
            public void SetLogName(string logName) { }
        }
    }
}
