using System.Windows.Input;

namespace WelbeLio.HelpMenu
{
    /// <summary>
    /// An entry of the shell's help menu, exported with HelpMenuExport; choosing it runs
    /// HelpItemCommand.
    /// </summary>
    public interface IHelpMenuItem
    {
        ICommand HelpItemCommand { get; }

        bool IsEnabled { get; }
    }
}
