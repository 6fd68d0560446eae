/*
 * Checks that two resolutions of IProgressData from one container give the same object. Values a
 * task sets are then what the shell shows, and the shell's cancel command raises the task's
 * CancelRequested event.
 */
using System.ComponentModel.Composition.Hosting;
using WelbeLio.ProgressBar;
using Xunit;

namespace WelbeLio.Core.Tests
{
    public class ProgressDataTests
    {
        [Fact]
        public void TaskAndShellShareOneProgressBarWhoseCancelButtonReachesTheTask()
        {
            var container = new CompositionContainer(new AssemblyCatalog(typeof(IProgressData).Assembly));
            var task = container.GetExportedValue<IProgressData>();
            var cancelled = 0;
            task.CancelRequested += (sender, e) => cancelled++;
            task.IsVisible = true;
            task.Progress = 40;

            var shown = (ProgressData)container.GetExportedValue<IProgressData>();
            Assert.True(shown.IsVisible);
            Assert.Equal(40, shown.Progress);

            shown.CancelCommand.Execute(null);
            // One execution of the command raises the event exactly once.
            Assert.Equal(1, cancelled);
        }
    }
}
