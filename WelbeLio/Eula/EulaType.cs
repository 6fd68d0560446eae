namespace WelbeLio.Eula
{
    /// <summary>
    /// Which EULA text is shown: the normal one or the one of the first-run (OOBE) setup.
    /// </summary>
    public enum EulaType
    {
        Norlmal = 0,
        Oobe = 1
    }
}
