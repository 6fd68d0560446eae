/*
 * Runs a fix action end to end. A script is written into the scripts folder, and a MEF container
 * is built from the PowerShell business-logic assembly plus FixFactory and installed as AppCore's
 * application service. FixFactory.Execute then runs the action for a problem. The returned
 * synchronization object's Completed event releases the wait, after which each test reads the
 * solution report in the symptoms folder. ClearSymptoms empties that folder first, so the one
 * report found belongs to this run.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Threading;
using Solution.PowerShellBL.Interfaces;
using Solution.PowerShellBL.Scripts;
using Solution.ServiceCore.Helpers;
using Solution.ServiceCore.Synchronization;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using TerraAPI.Factory;
using Tests.Shared;
using TerraBL.Factory;
using WelbeLio.App;
using Xunit;

namespace Solution.Engine.Tests
{
    public class FixActionTests
    {
        /// <summary>The script's signature check fails off Windows; the test begins behind it.</summary>
        [Export(typeof(IScriptCommandHelper))]
        public class BehindSignatureCheck : IScriptCommandHelper
        {
            /// <summary>
            /// Ignores the caller's checkSignature and always passes false to the stock
            /// ScriptCommandHelper.
            /// </summary>
            public Command CreateCommand(string scriptFile, IEnumerable<string> parameters, bool checkSignature = true)
            {
                return new ScriptCommandHelper().CreateCommand(scriptFile, parameters, false);
            }
        }

        private static BaseSynchronizationObject RunFix(string script, bool behindSignatureCheck)
        {
            // The action's ActionUri below names this same file, so the fix runs whatever script
            // text the test passes.
            ScriptCryptFileHelper.WriteFile(Path.Combine(ConfigHelper.ScriptsFolder, "TestFixWifi.ps1"), script);
            ComposablePartCatalog powerShellBL = new AssemblyCatalog(typeof(ScriptManager).Assembly);
            // When set, the stock part is dropped by matching the end of its ToString text, and
            // BehindSignatureCheck comes in from its own catalog as the IScriptCommandHelper
            // export.
            if (behindSignatureCheck)
                powerShellBL = new AggregateCatalog(new FilteredCatalog(powerShellBL, part => !part.ToString().EndsWith("ScriptCommandHelper")),
                    new TypeCatalog(typeof(BehindSignatureCheck)));
            var container = new CompositionContainer(new AggregateCatalog(powerShellBL, new TypeCatalog(typeof(FixFactory))));
            // Set before Execute, so parts resolved through AppCore come from this container.
            AppCore.ApplicationService = new ContainerService(container);
            // Report() uses Single, so a report left over from an earlier test would make it
            // throw.
            Knowledge.ClearSymptoms();

            var completed = new ManualResetEventSlim();
            var sync = ((FixFactory)container.GetExportedValue<IFixFactory>()).Execute(
                new FixActionKnowledge { Id = "sc:FixWifi", ActionUri = "TestFixWifi.ps1" }, new ProblemKnowledge { Id = "sc:WifiOff" });
            // Completed wakes this thread. The wait is capped at 60 seconds, and a timeout fails
            // the test.
            sync.Completed += s => completed.Set();
            Assert.True(completed.Wait(60000));
            return sync;
        }

        private static string Report()
        {
            // Single throws on zero or several matching reports, so each run must leave exactly
            // one.
            return File.ReadAllText(Directory.GetFiles(ConfigHelper.SymptomsFolder, "solutionReport_*.ttl").Single());
        }

        [Fact]
        public void FixScriptRunsInPowerShellAndItsOutputReachesTheSolutionReport()
        {
            RunFix("Write-Output 'wifi on'", true);

            // The report's Turtle prefixes come from the hidden TurtleResources, so only the
            // entries behind them are read here.
            Assert.Contains("sc:FixWifi", Report());
            // The script's output is expected as the quoted value of Result0.
            Assert.Contains("Result0 \"wifi on\"", Report());
        }

        [Fact]
        public void ScriptErrorIsReportedAsAnException()
        {
            RunFix("Write-Error 'adapter missing'", true);

            Assert.Contains("adapter missing", Report());
            Assert.Contains("ExceptionMessage0", Report());
        }

        [Fact]
        public void ScriptFailingItsSignatureCheckDoesNotRun()
        {
            var sync = RunFix("Write-Output 'wifi on'", false);

            // With the stock helper the signature check applies and the action reports it did not
            // run. A report is still expected, since Report() must find one.
            Assert.True(sync.DidNotRun);
            Assert.DoesNotContain("wifi on", Report());
        }
    }
}
