namespace SpeakerVolumeDetection
{
    /// <summary>
    /// Codes the program gives besides the volume itself (0 to 100).
    /// </summary>
    public static class Error
    {
        public enum Type
        {
            ERROR_NONE = 0,
            ERROR_VOLUME_MUTE = 101
        }
    }
}
