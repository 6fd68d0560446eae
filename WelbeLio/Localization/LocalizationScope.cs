namespace WelbeLio.Localization
{
    /// <summary>
    /// Which resources a named lookup tries first: the plug-in's own or the host's.
    /// </summary>
    public enum LocalizationScope
    {
        Plugin,
        Host
    }
}
