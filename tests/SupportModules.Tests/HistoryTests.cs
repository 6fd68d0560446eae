/*
 * Makes two checks on the History module. The first sorts rows with CompareSoftwareInstalled and
 * expects category order first, then install date: newest first by default, oldest first when
 * Ascending is given. The second hosts UpdateHistory and calls UpdateReportCheck through
 * IExportReport on a disk report the test writes. It checks that only the matching check element
 * has its Clicked attribute set.
 */
using System.IO;
using HistoryAPI;
using HistoryBL;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.App;
using WelbeLio.APIs;
using Xunit;

namespace SupportModules.Tests
{
    public class HistoryTests
    {
        [Fact]
        public void History_page_orders_by_category_then_by_date_newest_first_unless_ascending()
        {
            var oldSoftware = new SoftwareData { Category = HistoryCategory.Software, Installed = new System.DateTime(2020, 1, 1) };
            var newSoftware = new SoftwareData { Category = HistoryCategory.Software, Installed = new System.DateTime(2021, 1, 1) };
            var disk = new SoftwareData { Category = HistoryCategory.DiskDiagnostics, Installed = new System.DateTime(2019, 1, 1) };
            // The rows start out of order in both keys.
            var rows = new System.Collections.ArrayList { oldSoftware, disk, newSoftware };

            // A null direction should give the default order: the disk row first by category, then
            // the two software rows newest first.
            rows.Sort(new HistoryPL.Comparer.CompareSoftwareInstalled(null));
            Assert.Equal(new object[] { disk, newSoftware, oldSoftware }, rows.ToArray());

            rows.Sort(new HistoryPL.Comparer.CompareSoftwareInstalled(System.ComponentModel.ListSortDirection.Ascending));
            Assert.Equal(new object[] { disk, oldSoftware, newSoftware }, rows.ToArray());
        }

        // The list itself is filled through Dispatcher.Invoke(Action, DispatcherPriority), which
        // Mono's WindowsBase lacks; the report-check path runs here.
        [Fact]
        public void Report_click_is_recorded_on_the_matching_check_of_the_disk_report()
        {
            // Creates the report folder with its backslashes turned into forward slashes.
            Directory.CreateDirectory(VCPathManager.HddDiagnosticsReportFolderPath.Replace('\\', '/'));
            string disk = VCPathManager.HddDiagnosticsReportFolderPath + "HDDReport00042.xml";
            try
            {
                // Two checks on disk C:, of which only the second matches the link, argument and
                // disk passed below.
                File.WriteAllText(disk, "<Report><check Link=\"LongTest\" Arg=\"\" Disk=\"C:\" Clicked=\"0\" /><check Link=\"DiskCleanup\" Arg=\"1\" Disk=\"C:\" Clicked=\"0\" /></Report>");

                var host = new Host(typeof(UpdateHistory), VCHostProcess.VCShell);
                // The report is passed behind an arbitrary x\ prefix; the call is expected to find
                // it in the report folder by file name.
                host.GetInstanceOf<IExportReport>().UpdateReportCheck(@"x\HDDReport00042.xml", "DiskCleanup", "1", "C:");

                string text = File.ReadAllText(disk);
                Assert.Contains("Link=\"LongTest\" Arg=\"\" Disk=\"C:\" Clicked=\"0\"", text);
                Assert.Contains("Link=\"DiskCleanup\" Arg=\"1\" Disk=\"C:\" Clicked=\"1\"", text);
            }
            finally
            {
                // Deletes the report even when an assertion fails.
                File.Delete(disk);
            }
        }
    }
}
