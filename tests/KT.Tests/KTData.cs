/*
 * Shared helpers for the KT tests: fixed data folder paths, a reference day one week back with its
 * week's Sunday for file names, cleanup, raw file writing, loading a plug-in from its assembly
 * through MEF, and a blocking weekly aggregation run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using GalveVik;
using Xunit;

namespace KT.Tests
{
    /// <summary>
    /// The KT data folders under ProgramData (the plug-ins name them with backslashes: run with
    /// MONO_IOMAP=all), emptied before and after each test.
    /// </summary>
    internal static class KTData
    {
        public static readonly string Company = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Sony Corporation");
        public static readonly string Vaio = Path.Combine(Company, "VAIO Care");
        public static readonly string Pelvovan = Path.Combine(Company, "PELVOVAN Care");

        /// <summary>A day of last week, and the Sunday that begins that week.</summary>
        public static readonly DateTime Day = DateTime.UtcNow.Date.AddDays(-7);
        /// <summary>
        /// DayOfWeek counts Sunday as 0, so a Wednesday (3) goes back three days and a Sunday stays
        /// itself.
        /// </summary>
        public static readonly DateTime Sunday = Day.AddDays(-(int)Day.DayOfWeek);

        public static void Clear()
        {
            foreach (string folder in new[] { Vaio, Pelvovan })
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
            // The parent folder is deleted only when nothing else is left in it.
            if (Directory.Exists(Company) && Directory.GetFileSystemEntries(Company).Length == 0)
                Directory.Delete(Company);
        }

        public static string Stamp(DateTime date)
        {
            // Invariant culture keeps the eight digits free of the machine's culture and calendar.
            return date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        public static string WriteRaw(string folder, string name, params string[] lines)
        {
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, name);
            // Joined with CRLF and no trailing line break, the form Lines splits on.
            File.WriteAllText(file, string.Join("\r\n", lines));
            return file;
        }

        public static IKTPlugin Plugin(Assembly pluginAssembly)
        {
            // GetExportedValue throws unless the assembly exports exactly one IKTPlugin.
            return new CompositionContainer(new AssemblyCatalog(pluginAssembly)).GetExportedValue<IKTPlugin>();
        }

        /// <summary>Runs the weekly aggregation and waits for the plug-in's completion call.</summary>
        public static void Aggregate(IKTPlugin plugin)
        {
            string key = null;
            // The plug-in has to accept Weekly before AggregateData is called; the key it returns
            // is not checked.
            Assert.True(plugin.IsSupport(ParameterEnum.Weekly, ref key));
            var done = new ManualResetEventSlim();
            plugin.AggregateData(name => done.Set());
            // The test fails if the completion callback isn't called within 60 seconds.
            Assert.True(done.Wait(60000));
        }

        public static string[] Lines(string file)
        {
            return File.ReadAllText(file).Split(new[] { "\r\n" }, StringSplitOptions.None);
        }
    }
}
