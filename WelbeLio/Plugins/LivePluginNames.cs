namespace WelbeLio.Plugins
{
    /// <summary>
    /// Keys of the live tiles exported by name constant.
    /// </summary>
    public static class LivePluginNames
    {
        public const string System = "OCCSystem";
    }
}
