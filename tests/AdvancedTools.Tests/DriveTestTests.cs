using System.Collections.Generic;
using AdvancedToolsAPI;
using AdvancedToolsBL.HardwareDiagnostic.VCWcf;
using DrasaRio;
using WelbeLio.App;
using WelbeLio.PubSub;
using Xunit;

namespace AdvancedTools.Tests
{
    /// <summary>
    /// The drive test's own steps need the engine (stxcon.exe) and its script files; the code a
    /// finished test writes into the drive's log runs here.
    /// </summary>
    public class DriveTestTests
    {
        [Fact]
        public void Finished_test_gets_the_validation_code_from_serial_and_result()
        {
            var rma = new RmaValidationCode();

            Assert.Equal("ABA9A85A", rma.GetRMAValidationCode("ZYX00001", RmaValidationCode.SOFTWARE_TEST_TYPE, RmaValidationCode.FAIL_TEST_RESULT, 0, RmaValidationCode.LONG_TEST_LENGTH));
            Assert.Equal("ABA9A80A", rma.GetRMAValidationCode("zyx00001", RmaValidationCode.SOFTWARE_TEST_TYPE, RmaValidationCode.PASS_TEST_RESULT, 0, RmaValidationCode.SHORT_TEST_LENGTH));
        }

        [Fact]
        public void Serial_with_other_characters_gets_no_code()
        {
            Assert.Equal(RmaValidationCode.RMA_VC_RET_INVALID_SN_STRING, new RmaValidationCode().GetRMAValidationCode("ZYX-0001", 0, 0, 0, 0));
        }

        // Without the diagnostic plug-in, whose finish event goes through the Dispatcher.Invoke
        // overload Mono lacks.
        private class NoPlugins : IApplicationService
        {
            public T GetInstanceOf<T>() { return default(T); }
            public System.Lazy<T, TMetadata> GetInstanceOf<T, TMetadata>(string contractName) { return null; }
            public List<T> GetManyInstancesOf<T>() { return new List<T>(); }
        }

        [Fact]
        public void A_finished_report_tells_the_history_to_reload_diagnostics_and_a_failed_run_does_not()
        {
            using (new Host())
            {
                AppCore.ApplicationService = new NoPlugins();
                var published = new List<string>();
                CrossModuleCommunication<CommandLineParametersXME>.Subscribe(xme => published.Add(string.Join(" ", xme.CommandLineParameters)));

                new DalvetiaFinish().OnDalvetiaFinish(FinishStatus.Fail, null);
                new DalvetiaFinish().OnDalvetiaFinish(FinishStatus.Success, "12");

                Assert.Equal(new[] { "-historychanged 0" }, published);
            }
        }
    }
}
