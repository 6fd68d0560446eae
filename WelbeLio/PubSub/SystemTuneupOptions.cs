namespace WelbeLio.PubSub
{
    /// <summary>
    /// Values of SystemTuneupXME.Options, a bit set (1 and 2 pick single tune-up steps).
    /// </summary>
    public static class SystemTuneupOptions
    {
        public const int None = 0;
    }
}
