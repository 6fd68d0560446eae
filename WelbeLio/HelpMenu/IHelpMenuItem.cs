namespace WelbeLio.HelpMenu
{
    /// <summary>
    /// An entry of the shell's help menu, exported with HelpMenuExport.
    /// </summary>
    public interface IHelpMenuItem
    {
    }
}
