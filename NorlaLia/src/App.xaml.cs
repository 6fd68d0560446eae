using System.Threading;
using System.Windows;

namespace NorlaLia
{
    /// <summary>
    /// The shell program: starts the bootstrapper with the command line. The two events mark a
    /// running shell in this session and in any session (/haltall).
    /// </summary>
    public partial class App : Application
    {
        public static EventWaitHandle _interProcessLocalEvent;
        public static EventWaitHandle _interProcessGlobalEvent;

        private void OnStartup(object sender, StartupEventArgs e)
        {
            // The licence or intro window can be the first window: closing it must not end the
            // shell before the main window opens, so the main window ends it only once it is shown.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            NorlaLiaBootstrapper bootstrapper = new NorlaLiaBootstrapper(e.Args);
            bootstrapper.Run();
            ShutdownMode = ShutdownMode.OnMainWindowClose;
        }
    }
}
