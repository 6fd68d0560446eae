namespace OneClickCarePL.Resources
{
    /// <summary>
    /// Names the content views of this plug-in are exported under.
    /// </summary>
    public static class ContentPluginName
    {
        public const string System = "SystemContentView";
    }
}
