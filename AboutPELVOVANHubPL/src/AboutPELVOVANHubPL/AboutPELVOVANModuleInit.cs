using System.ComponentModel.Composition;
using AboutPELVOVANHubPL.View;
using WelbeLio.APIs;
using WelbeLio.App;
using WelbeLio.Plugins;
using WelbeLio.PubSub;

namespace AboutPELVOVANHubPL
{
    /// <summary>
    /// Answers the tray's About menu item (CrossPluginCommandXME "ABOUT_VC") with the About window.
    /// It imports nothing that only the shell exports, so the tray composes it too.
    /// </summary>
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AboutPELVOVANModuleInit : IModuleInit
    {
        private const string ABOUT_COMMAND = "ABOUT_VC";

        [Import]
        private ISystemInfomation _systemInfomation = null;

        public void Initialize()
        {
            CrossModuleCommunication<CrossPluginCommandXME>.Subscribe(OnCrossPluginCommand, DispatchThread.UIThread);
            IsInitialized = true;
        }

        public void ConfigureLocalization()
        {
        }

        public bool IsInitialized { get; set; }

        private void OnCrossPluginCommand(CrossPluginCommandXME xme)
        {
            if (xme.Command == ABOUT_COMMAND)
            {
                new AboutPELVOVAN(_systemInfomation).ShowDialog();
            }
        }
    }
}
