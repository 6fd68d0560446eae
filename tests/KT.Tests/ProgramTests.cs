/*
 * Runs the KT programs' forms inside the test process. The stage-seven test puts four plug-in
 * assemblies in one catalog as the toolkit's application service, opens the main form and
 * publishes a load event for stage 7. It then polls KTPluginsLoader.PluginsExecuteState until the
 * four plug-ins are done and checks two weekly files. The logoff test registers recording plug-ins
 * in two other toolkits, feeds session messages to the forms' WndProc through small subclasses,
 * and expects one save each, with logoff true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using GalveVik;
using Xunit;

namespace KT.Tests
{
    /// <summary>
    /// The programs from behind their signature checks (which fail here): the plug-ins are
    /// composed the way the bootstrappers' LoadPluginAspect adds them.
    /// </summary>
    [Collection("KTData")]
    public class ProgramTests : IDisposable
    {
        public ProgramTests()
        {
            KTData.Clear();
        }

        public void Dispose()
        {
            KTData.Clear();
        }

        [Fact]
        public void JalroVan_StageSevenRunsEveryKTPluginsWeeklyAggregation()
        {
            // One raw row each for the FApp and Them plug-ins, so their weekly files exist
            // afterwards.
            KTData.WriteRaw(Path.Combine(KTData.Vaio, "VTData"), "FApp" + KTData.Stamp(KTData.Day) + ".dat", "time\texe\tsize\tsid", "1\ta.exe\t0.1\tS1");
            KTData.WriteRaw(Path.Combine(KTData.Pelvovan, "VTData"), "Them" + KTData.Stamp(KTData.Day) + ".dat", "time\ttemp", "1\t40");
            var catalog = new AggregateCatalog(
                new AssemblyCatalog(typeof(VAIOKTFgrApp.FgrApp).Assembly),
                new AssemblyCatalog(typeof(IxtaRo.SystemProAnlye).Assembly),
                new AssemblyCatalog(typeof(JaldeRo.SystemPro).Assembly),
                new AssemblyCatalog(typeof(NorroVio.VAIOKTCpuTempApp).Assembly));
            // The true argument makes the container thread-safe.
            PELVOVANTmToolkit.App.AppCore.ApplicationService = new PELVOVANTmToolkit.App.ApplicationService(new CompositionContainer(catalog, true));

            using (var form = new JalroVan.JalroVan_Form())
            {
                // EventTarget 7 with both the load and initialized flags is the event that starts
                // the stage-seven aggregation.
                PELVOVANTmToolkit.PubSub.CrossModuleCommunication<PELVOVANTmToolkit.PubSub.PluginLoadXME>.Publish(
                    new PELVOVANTmToolkit.PubSub.PluginLoadXME() { EventTarget = "7", LoadEvent = true, InitializedEvent = true });

                Dictionary<string, bool> state = KTPluginsLoader.PluginsExecuteState;
                // Polls every 100 ms for up to 60 s until four entries exist and all are true.
                for (int i = 0; i < 600 && (state.Count < 4 || state.Any(item => !item.Value)); i++)
                    Thread.Sleep(100);
                // Sorted by name, since the plug-ins can finish in any order.
                Assert.Equal(new[] { "JaldeRo", "VAIOKTCpuTempApp", "VAIOKTFgrApp", "VAIOKTProAnalyseApp" }, state.Where(item => item.Value).Select(item => item.Key).OrderBy(key => key));
            }
            Assert.True(File.Exists(Path.Combine(KTData.Vaio, "KTData", "FAppAggr" + KTData.Stamp(KTData.Sunday) + ".dat1")));
            Assert.True(File.Exists(Path.Combine(KTData.Pelvovan, "KTData", "ThemAggr" + KTData.Stamp(KTData.Sunday) + ".dat1")));
        }

        [Fact]
        public void GarleTixAndObvoVik_SaveThePluginsDataAtLogoff()
        {
            var garleTixPlugin = new GarleTixPlugin();
            var garleTixContainer = new CompositionContainer();
            // Each toolkit gets its own container holding just the recording plug-in.
            garleTixContainer.ComposeExportedValue<VAIOTmToolkit.Plugins.IPlugin>(garleTixPlugin);
            VAIOTmToolkit.App.AppCore.ApplicationService = new VAIOTmToolkit.App.ApplicationService(garleTixContainer);
            var obvoVikPlugin = new ObvoVikPlugin();
            var obvoVikContainer = new CompositionContainer();
            obvoVikContainer.ComposeExportedValue<ObvoVikToolkit.Plugins.IPlugin>(obvoVikPlugin);
            ObvoVikToolkit.App.AppCore.ApplicationService = new ObvoVikToolkit.App.ApplicationService(obvoVikContainer);

            using (var garleTix = new GarleTixHost())
            using (var obvoVik = new ObvoVikHost())
            {
                garleTix.Send(GarleTix.Constants.WM_WTSSESSION_CHANGE, GarleTix.Constants.WTS_SESSION_LOGOFF);
                // A second session-change message with another wParam; the single expected save
                // shows it triggers no save.
                garleTix.Send(GarleTix.Constants.WM_WTSSESSION_CHANGE, 0x5);
                obvoVik.Send(ObvoVik.Constants.WM_ENDSESSION, 1);
            }

            Assert.Equal(new[] { true }, garleTixPlugin.Saves);
            Assert.Equal(new[] { true }, obvoVikPlugin.Saves);
        }

        /// <summary>
        /// Subclassed only to reach the protected WndProc; reading Handle creates the window handle
        /// if there is none yet.
        /// </summary>
        private class GarleTixHost : GarleTix.GarleTix_Form
        {
            public void Send(int msg, int wParam)
            {
                Message m = Message.Create(Handle, msg, (IntPtr)wParam, IntPtr.Zero);
                WndProc(ref m);
            }
        }

        private class ObvoVikHost : ObvoVik.ObvoVik_Form
        {
            public void Send(int msg, int wParam)
            {
                Message m = Message.Create(Handle, msg, (IntPtr)wParam, IntPtr.Zero);
                WndProc(ref m);
            }
        }

        private class GarleTixPlugin : VAIOTmToolkit.Plugins.IPlugin
        {
            public readonly List<bool> Saves = new List<bool>();

            public void SaveData(bool logoff)
            {
                Saves.Add(logoff);
            }
        }

        private class ObvoVikPlugin : ObvoVikToolkit.Plugins.IPlugin
        {
            public readonly List<bool> Saves = new List<bool>();

            public void SaveData(bool logoff)
            {
                Saves.Add(logoff);
            }
        }
    }
}
