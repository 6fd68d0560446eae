namespace OneClickCarePL.Resources
{
    /// <summary>
    /// Resource keys of the hub names of this plug-in's views.
    /// </summary>
    public static class HubNameResourceDictionary
    {
        public const string SystemSummary = "05.02_NavBar_A";
    }
}
