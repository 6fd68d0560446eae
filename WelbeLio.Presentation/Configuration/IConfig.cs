using System.Windows;

namespace WelbeLio.Configuration
{
    /// <summary>
    /// A plug-in's page in the settings window, exported with ConfigExport.
    /// </summary>
    public interface IConfig
    {
        Window ParentWindow { get; set; }

        string HelpFilePath { get; }

        int HelpFileIndex { get; }

        UIElement GetConfigView();

        void SaveConfigView(Window configurationWindow);

        void RestoreConfigView();

        void Cancel();
    }
}
