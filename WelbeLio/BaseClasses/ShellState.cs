namespace WelbeLio.BaseClasses
{
    /// <summary>
    /// The size a plug-in view asks of the shell's content panel. Callers spell the sizes several
    /// ways; the extra spellings are aliases of the same value.
    /// </summary>
    public enum ShellState
    {
        Normal = 0,
        Restored = Normal,
        Medium = Normal,
        Panel = Normal,
        MainView = Normal,
        NavBarOpen = Normal,

        Small = 1,
        MinSize = Small,
        Minimized = Small,
        Collapsed = Small,
        Height9 = Small,

        SmallCentered = 2,

        Maximized = 3,
        Expanded = Maximized,
        MaximumPlus = Maximized,

        TWO_PANEL = 4,
        StateTwo = TWO_PANEL
    }
}
