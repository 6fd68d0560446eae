using System;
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
            var ex = Assert.ThrowsAny<TypeLoadException>(() =>
                ProgramRunner.RunMain("SpeakerVolumeDetection", "SpeakerVolumeDetection.Program"));
            Assert.Contains("SystemMetadataCollector.Speaker.GetSpeakerVolume", ex.StackTrace);
        }
    }
}
