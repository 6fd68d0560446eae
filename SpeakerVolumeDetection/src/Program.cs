/*
 * Reports the speaker state through the process exit code: the volume when unmuted, the mute error
 * code when muted, or the query's own error code when the volume lookup fails.
 */
using System;
using SystemMetadataCollector;

namespace SpeakerVolumeDetection
{
    class Program
    {
        static void Main(string[] args)
        {
            int nRet = -1;
            SystemMetadataCollector.Speaker obj = new SystemMetadataCollector.Speaker();

            int volume = 0;
            bool isMute = false;
            nRet = obj.GetSpeakerVolume(ref  volume, ref isMute);
            if (nRet == (int)Error.Type.ERROR_NONE)
            {
                if (isMute)
                {
                    nRet = (int)Error.Type.ERROR_VOLUME_MUTE;
                }
                else
                {
                    nRet = volume;
                }
            }

            // Nothing is printed, so callers get the result only from this exit code.
            Environment.ExitCode = nRet;
        }
    }
}
