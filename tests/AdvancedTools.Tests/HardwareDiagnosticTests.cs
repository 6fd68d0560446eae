using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using AdvancedToolsBL.WcfAgent;
using System.Collections.ObjectModel;
using System.Linq;
using AdvancedToolsAPI;
using Xunit;

namespace AdvancedTools.Tests
{
    /// <summary>
    /// A run is Windows from its first step here: the launcher batch is decrypted to the Shell32
    /// known folder, and the result goes to the UI thread through a Dispatcher.Invoke overload
    /// Mono lacks. The listing runs.
    /// </summary>
    public class HardwareDiagnosticTests
    {
        // Without the tool's own folder the program reads its list from here.
        private const string Resources = @"\Resources\en\";

        [Fact]
        public void Lists_the_tools_the_tool_files_name_whose_program_exists()
        {
            using (var host = new Host())
            {
                string fanCheck = host.Create("fancheck.exe", "");
                host.CreateAtRoot(Resources + "Diagnostics.xml",
                    "<Diagnostics><Normal><Item Id=\"FanCheck\" Order=\"1\"><Path Value=\"" + fanCheck + "\"/><Parameter Value=\"/quick\"/></Item>" +
                    "<Item Id=\"Gone\"><Path Value=\"missing.exe\"/></Item></Normal><Advanced/></Diagnostics>");
                host.CreateAtRoot(Resources + "FanCheck.xml", "<Res><Title Value=\"Fan check\"/><Text Value=\"Checks the fan\"/></Res>");
                var diagnostic = host.GetInstanceOf<IHardwareDiagnostic>();
                var normal = new ObservableCollection<Diagnostics>();
                var advanced = new ObservableCollection<Diagnostics>();

                List<HWDiagName> tools = diagnostic.GetHardwareDiagnosticTools(ref normal, ref advanced);

                Assert.Equal(HWDiagName.MEMORY, Assert.Single(tools));
                Diagnostics fan = normal.First();
                Assert.Equal("Fan check", fan.Name);
                Assert.Equal("Checks the fan", fan.Description);
                Assert.Equal("/quick", fan.Parameters);
                Assert.Equal(new[] { "Fan check", "MEMORY" }, normal.Select(d => d.Parameters == "MEMORY" ? "MEMORY" : d.Name));
                Assert.Empty(advanced);
            }
        }

        [Fact]
        public void Agent_aborts_the_running_test_by_ending_the_tool()
        {
            using (var host = new Host())
            {
                string tool = Path.Combine(host.Folder, "vhd.exe");
                File.Copy("/bin/sleep", tool);
                Process running = Process.Start(tool, "30");

                Assert.True(new AgentTools().AbortCurrentHWTest());
                Assert.True(running.WaitForExit(5000));
                Assert.False(new AgentTools().AbortCurrentHWTest());
            }
        }
    }
}
