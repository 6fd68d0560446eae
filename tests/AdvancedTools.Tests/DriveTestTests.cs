/*
 * Checks the pieces of the drive test that run without its engine: the validation code computed
 * from a serial, test type, result and test length; the sub-test read from the shared drive table;
 * the model number check; and the message a finished report publishes. The drive-table test writes
 * into static fields through reflection and puts them back in a finally block. The last test runs
 * inside a Host but then replaces the application service with one that returns no plug-ins.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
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
            // This call changes the serial's letter case, the result and the test length together,
            // so it does not single out any one input.
            Assert.Equal("ABA9A80A", rma.GetRMAValidationCode("zyx00001", RmaValidationCode.SOFTWARE_TEST_TYPE, RmaValidationCode.PASS_TEST_RESULT, 0, RmaValidationCode.SHORT_TEST_LENGTH));
        }

        [Fact]
        public void Serial_with_other_characters_gets_no_code()
        {
            // The invalid-serial flag comes back as the result even though every other argument is
            // zero.
            Assert.Equal(RmaValidationCode.RMA_VC_RET_INVALID_SN_STRING, new RmaValidationCode().GetRMAValidationCode("ZYX-0001", 0, 0, 0, 0));
        }

        [Fact]
        public void A_bad_test_type_after_a_good_call_gets_the_flag_and_not_the_last_code()
        {
            var rma = new RmaValidationCode();
            rma.GetRMAValidationCode("ZYX00001", RmaValidationCode.SOFTWARE_TEST_TYPE, RmaValidationCode.FAIL_TEST_RESULT, 0, RmaValidationCode.LONG_TEST_LENGTH);

            // Reusing one instance shows a failed call returns its flag instead of the code the
            // earlier call produced.
            Assert.Equal(RmaValidationCode.RMA_VC_RET_INVALID_TEST_TYPE, rma.GetRMAValidationCode("ZYX00001", 7, RmaValidationCode.FAIL_TEST_RESULT, 0, RmaValidationCode.LONG_TEST_LENGTH));
        }

        [Fact]
        public void A_drive_with_no_current_test_gives_its_sub_test_and_a_one_letter_model_is_not_a_dalvetia_model()
        {
            // The drive table is filled by discovery through the engine; one discovered drive is
            // put there directly and the table is put back afterwards.
            Type declarations = typeof(DalvetiaTools).Assembly.GetType("DrasaRio.PubDeclarations");
            // Both are static fields, so what this test writes is seen by every later test until
            // it is put back.
            FieldInfo count = declarations.GetField("deviceCount");
            var devices = (Array)declarations.GetField("myDevices").GetValue(null);
            object previousCount = count.GetValue(null);
            object previousDevice = devices.GetValue(1);
            try
            {
                // Setting the field on the boxed object before storing it works whether the
                // element type is a class or a struct.
                object device = Activator.CreateInstance(devices.GetType().GetElementType());
                device.GetType().GetField("SubTest").SetValue(device, "Short DST");
                // Slot 1 is filled and the count set to 1, matching the drive number passed to
                // GetSubTest.
                devices.SetValue(device, 1);
                count.SetValue(null, 1);

                Assert.Equal("Short DST", new DalvetiaTools().GetSubTest(1));
            }
            finally
            {
                // Restores the earlier slot and count so the table is left as discovery left it.
                devices.SetValue(previousDevice, 1);
                count.SetValue(null, previousCount);
            }

            Assert.False((bool)new ModelNumberValidation { modelNumber = "S" }.IsDalvetiaModelNum());
        }

        // Without the diagnostic plug-in, whose finish event goes through the Dispatcher.Invoke
        // overload Mono lacks.
        private class NoPlugins : IApplicationService
        {
            /// <summary>
            /// Every lookup yields null or an empty list, so code asking for plug-ins finds none.
            /// </summary>
            public T GetInstanceOf<T>() { return default(T); }
            public System.Lazy<T, TMetadata> GetInstanceOf<T, TMetadata>(string contractName) { return null; }
            public List<T> GetManyInstancesOf<T>() { return new List<T>(); }
        }

        [Fact]
        public void A_finished_report_tells_the_history_to_reload_diagnostics_and_a_failed_run_does_not()
        {
            using (new Host())
            {
                // Must follow the Host constructor, which sets ApplicationService to the Host
                // itself.
                AppCore.ApplicationService = new NoPlugins();
                var published = new List<string>();
                // Each published message becomes its parameters joined by spaces.
                CrossModuleCommunication<CommandLineParametersXME>.Subscribe(xme => published.Add(string.Join(" ", xme.CommandLineParameters)));

                new DalvetiaFinish().OnDalvetiaFinish(FinishStatus.Fail, null);
                new DalvetiaFinish().OnDalvetiaFinish(FinishStatus.Success, "12");

                // Only the successful run publishes; the failed one with a null report adds
                // nothing.
                Assert.Equal(new[] { "-historychanged 0" }, published);
            }
        }
    }
}
