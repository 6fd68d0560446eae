using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace KT.Tests
{
    /// <summary>
    /// The programs' forms need an X display: when none is set, an Xvfb is started for the tests
    /// and ended after them.
    /// </summary>
    public class Display : IDisposable
    {
        private readonly Process _xvfb;

        public Display()
        {
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                return;

            int number = 100 + Process.GetCurrentProcess().Id % 100;
            _xvfb = Process.Start(new ProcessStartInfo("Xvfb", ":" + number + " -nolisten tcp") { UseShellExecute = false });
            for (int i = 0; i < 50 && !File.Exists("/tmp/.X11-unix/X" + number); i++)
                Thread.Sleep(100);
            Environment.SetEnvironmentVariable("DISPLAY", ":" + number);
        }

        public void Dispose()
        {
            if (_xvfb != null && !_xvfb.HasExited)
                _xvfb.Kill();
        }
    }

    [CollectionDefinition("KTData")]
    public class KTDataCollection : ICollectionFixture<Display>
    {
    }
}
