using Xunit;

namespace Programs.Tests
{
    public class SpeakerVolumeDetectionTests
    {
        [Fact]
        public void MainAsksTheSpeakerThroughTheWindowsLoader()
        {
            // The volume comes from the vendor's EPWrapper.dll, loaded with kernel32 LoadLibrary:
            // Windows is the host, so here the run stops at that call.
            string output;
            ProgramRunner.Run("SpeakerVolumeDetection", out output);
            Assert.Contains("Speaker.LoadLibrary", output);
            Assert.Contains("SystemMetadataCollector.Speaker.GetSpeakerVolume", output);
        }
    }
}
