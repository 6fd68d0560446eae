using System.Threading;

namespace WelbeLio.Eula
{
    /// <summary>
    /// The shell's EULA prompt: ShowDialog asks for acceptance, stores the answer (a closed
    /// window stores nothing) and tells a waiting tray, which then reads the stored state again.
    /// </summary>
    public class SEULAPrompt : EulaWindow
    {
        public SEULAPrompt()
            : base(EulaType.Norlmal, true)
        {
            Closed += (sender, e) =>
            {
                if (Result != EULAResult.CloseButtonClick)
                    new EulaBL().SetSEULAState(Result);
                else
                    ReleaseWaitingTray();
            };
        }

        private static void ReleaseWaitingTray()
        {
            EventWaitHandle waitingTray;
            if (EventWaitHandle.TryOpenExisting(EulaBL.EulaAcceptedEventName, out waitingTray))
            {
                waitingTray.Set();
                waitingTray.Close();
            }
        }
    }
}
