namespace WelbeLio.Localization
{
    /// <summary>
    /// Sales regions; the names are the region folder names under LangRegion.
    /// </summary>
    public enum RegionEnum
    {
        US,
        EU,
        JP,
        CN,
        AP
    }
}
