namespace WelbeLio.Eula
{
    /// <summary>
    /// Bits of the SEULA registry value besides the accepted bit (0x1): the EULA prompt was shown
    /// by the shell, and by a newly installed shell.
    /// </summary>
    public enum EULAStateFlag : uint
    {
        EULA_SHELL_BIT = 0x2,
        EULA_SHELLNEW_BIT = 0x4
    }
}
