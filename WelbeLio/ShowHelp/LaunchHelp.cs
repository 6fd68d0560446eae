using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using WelbeLio.App;
using WelbeLio.CrossProcessCommunication;
using WelbeLio.Localization;

namespace WelbeLio.ShowHelp
{
    /// <summary>
    /// The tray shows the help: the request goes to it as "/ShowHelp+file[+topic]". The default
    /// help file is Help.chm in the language folder; topic 0 opens the file at its start.
    /// </summary>
    [Export(typeof(ILaunchHelp))]
    public class LaunchHelp : ILaunchHelp
    {
        public const string HELP_FILE = "Help.chm";

        public void ShowHelp(int topicId)
        {
            string langPath = string.Empty;
            ILocalizationSupport localizationSupport = AppCore.ApplicationService == null ? null : AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>();
            if (localizationSupport != null)
                langPath = localizationSupport.GetLangPath();
            ShowHelp(Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, langPath), HELP_FILE), topicId);
        }

        public void ShowHelp(string helpFile, int topicId)
        {
            string argument = "/ShowHelp+" + helpFile;
            if (topicId != 0)
                argument += "+" + topicId.ToString(CultureInfo.InvariantCulture);
            new CrossProcessCommunicationProxy().SendCommand(VCHostProcess.VCSystemTray, new[] { argument });
        }
    }
}
