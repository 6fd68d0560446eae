/*
 * Tests VelneTor's 30-day reminder check against real registry values PopupDate and PopupStatus
 * and a flag file in the program-data folder. These are removed before and after each test. The
 * plug-in assembly is composed in a MEF container, where a RealProxy implementing
 * IHighPrivilegeCommonFunc keeps SetRegistryValue calls in memory. A small IApplicationService
 * wrapper makes that container AppCore's service locator. The tests cover the first check, due and
 * not-yet-due dates, the off-for-good status and the flag written when the shell starts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.App;
using WelbeLio.HighPrivilegeCommonFunc;
using WelbeLio.Plugins;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelneTor.Tests
{
    public class ReminderTests : IDisposable
    {
        private const string FLAG_FILE = "3bf1ccdf-1e97-405d-8f91-e57ebaa65c44.dat";
        private readonly CompositionContainer _container;
        private readonly RegistryWrites _registryWrites = new RegistryWrites();

        /// <summary>
        /// The service's registry writes, recorded.
        /// </summary>
        private class RegistryWrites : RealProxy
        {
            public readonly Dictionary<string, string> Values = new Dictionary<string, string>();

            /// <summary>
            /// Passing the interface type lets GetTransparentProxy return an object that casts to
            /// IHighPrivilegeCommonFunc and sends each of its calls to Invoke.
            /// </summary>
            public RegistryWrites() : base(typeof(IHighPrivilegeCommonFunc)) { }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                // Any method other than SetRegistryValue returns a NotSupportedException, which is
                // thrown to the caller.
                if (call.MethodName != "SetRegistryValue")
                    return new ReturnMessage(new NotSupportedException(call.MethodName), call);
                // The first two arguments are taken as name and value, and a later write to the
                // same name replaces the earlier one.
                Values[(string)call.Args[0]] = (string)call.Args[1];
                // Reports true as the call's result and hands the arguments back as they came.
                return new ReturnMessage(true, call.Args, call.ArgCount, call.LogicalCallContext, call);
            }
        }

        public ReminderTests()
        {
            _container = new CompositionContainer(new AssemblyCatalog(typeof(VelneTor).Assembly));
            _container.ComposeExportedValue((IHighPrivilegeCommonFunc)_registryWrites.GetTransparentProxy());
            AppCore.ApplicationService = new Service(_container);
            // Both the flag file and the two registry values are cleared so each test starts as if
            // the reminder had never run; Dispose clears them again.
            File.Delete(VCPathManager.VCProgramDataPath + FLAG_FILE);
            VCCommonFunc.DeleteRegistryValue("PopupDate");
            VCCommonFunc.DeleteRegistryValue("PopupStatus");
        }

        public void Dispose()
        {
            File.Delete(VCPathManager.VCProgramDataPath + FLAG_FILE);
            VCCommonFunc.DeleteRegistryValue("PopupDate");
            VCCommonFunc.DeleteRegistryValue("PopupStatus");
        }

        private class Service : IApplicationService
        {
            private readonly CompositionContainer _container;
            public Service(CompositionContainer container) { _container = container; }
            /// <summary>
            /// GetExportedValueOrDefault gives default(T) when nothing exports T and throws when
            /// more than one export does.
            /// </summary>
            public T GetInstanceOf<T>() { return _container.GetExportedValueOrDefault<T>(); }
            public Lazy<T, TMetadata> GetInstanceOf<T, TMetadata>(string contractName) { return _container.GetExport<T, TMetadata>(contractName); }
            public List<T> GetManyInstancesOf<T>() { return _container.GetExportedValues<T>().ToList(); }
        }

        [Fact]
        public void ShellStartWritesTheLaunchedFlagAndThenTheReminderIsNeverDue()
        {
            VCCommonFunc.SetRegistryValue("PopupDate", "2000/01/01");
            VCCommonFunc.SetRegistryValue("PopupStatus", "0");
            // With a date long past and status 0, the reminder is due before the shell has
            // started.
            Assert.True(new VelneTor().Check30DaysReminder());

            AppCore.HostProcess = VCHostProcess.MAIN_WINDOW;
            // Initializing the modules as MAIN_WINDOW writes the flag file, after which the same
            // registry values no longer make the reminder due.
            foreach (IModuleInit module in _container.GetExportedValues<IModuleInit>())
                module.Initialize();

            Assert.True(File.Exists(VCPathManager.VCProgramDataPath + FLAG_FILE));
            Assert.False(new VelneTor().Check30DaysReminder());
        }

        [Fact]
        public void FirstCheckSeedsTheDate29DaysAheadAndIsNotDue()
        {
            // With no PopupDate set, the first check is not due and writes through the proxy a
            // date 29 days ahead and status 0.
            Assert.False(new VelneTor().Check30DaysReminder());

            // The expected date is formatted with en-US so the slash separators hold whatever the
            // current culture is.
            Assert.Equal(DateTime.Now.AddDays(29).ToString("yyyy/MM/dd", new System.Globalization.CultureInfo("en-US")), _registryWrites.Values["PopupDate"]);
            Assert.Equal("0", _registryWrites.Values["PopupStatus"]);
        }

        [Fact]
        public void ReminderIsDueOnItsDateUnlessTurnedOffForGood()
        {
            VCCommonFunc.SetRegistryValue("PopupDate", DateTime.Now.AddDays(1).ToString("yyyy/MM/dd", new System.Globalization.CultureInfo("en-US")));
            VCCommonFunc.SetRegistryValue("PopupStatus", "0");
            // A date one day ahead is not due yet, today's date is due, and status 1 turns the
            // reminder off even on its date.
            Assert.False(new VelneTor().Check30DaysReminder());

            VCCommonFunc.SetRegistryValue("PopupDate", DateTime.Now.ToString("yyyy/MM/dd", new System.Globalization.CultureInfo("en-US")));
            Assert.True(new VelneTor().Check30DaysReminder());

            VCCommonFunc.SetRegistryValue("PopupStatus", "1");
            Assert.False(new VelneTor().Check30DaysReminder());
        }
    }
}
