/*
 * Tests the toolkit bootstrapper's module challenge and a signature check. The test bootstrapper
 * puts two stub modules in a container, publishes a ModuleInitializer load event and uses a shell
 * that closes as soon as it is shown. Only the module answering the challenge correctly is
 * expected to end up initialized with a real window handle. The signature test expects an unsigned
 * program assembly to fail verification.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows.Forms;
using PELVOVANTmToolkit.App;
using PELVOVANTmToolkit.Plugins;
using PELVOVANTmToolkit.PubSub;
using Xunit;

namespace KT.Tests
{
    [Collection("KTData")]
    public class ToolkitTests
    {
        [Fact]
        public void Bootstrapper_InitializesOnlyModulesThatAnswerTheChallenge()
        {
            var honest = new Module(true);
            var tampered = new Module(false);
            new Bootstrapper(honest, tampered).Run();

            Assert.True(honest.IsInitialized);
            Assert.False(tampered.IsInitialized);
        }

        [Fact]
        public void SignatureCheck_FailsForAnUnsignedProgram()
        {
            Assert.False(GarleTix.Utilities.ExtractHelper.VerifyDigitalSignature(typeof(JalroVan.JalroVan_Form).Assembly.Location));
        }

        private class Bootstrapper : BaseBootstrapper
        {
            private readonly Module[] _modules;

            public Bootstrapper(params Module[] modules)
            {
                _modules = modules;
            }

            protected override Form CreateShell()
            {
                var shell = new Form();
                // Closing on Shown means no one has to close the window.
                shell.Shown += (sender, e) => shell.Close();
                return shell;
            }

            protected override void PluginInitialization(AggregateCatalog aggregateCatalog)
            {
                var container = new CompositionContainer();
                foreach (Module module in _modules)
                    container.ComposeExportedValue<IModuleInit>(module);
                AppCore.ApplicationService = new ApplicationService(container);
                CrossModuleCommunication<PluginLoadXME>.Publish(new PluginLoadXME() { EventTarget = "ModuleInitializer", LoadEvent = true });
            }
        }

        private class Module : IModuleInit
        {
            private readonly bool _honest;

            public Module(bool honest)
            {
                _honest = honest;
            }

            public bool IsInitialized { get; private set; }

            public void Initialize(IntPtr mainWindowHandle)
            {
                // True only for a nonzero handle, so being called with IntPtr.Zero would also
                // leave it false.
                IsInitialized = mainWindowHandle != IntPtr.Zero;
            }

            public string ValidateModule(string validStr)
            {
                // The honest module encrypts the challenge as given; the tampered one appends "x"
                // first, so its answer differs.
                return new PELVOVANTmToolkit.Utility.AntiTamper().Encrypt(_honest ? validStr : validStr + "x");
            }
        }
    }
}
