namespace OneClickCarePL.Resources
{
    /// <summary>
    /// The help file the views of this plug-in open.
    /// </summary>
    public static class HelpFileResourceDictionary
    {
        public const string CHMFILE = "Help.chm";
    }
}
