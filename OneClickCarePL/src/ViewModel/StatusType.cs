namespace OneClickCarePL.ViewModel
{
    /// <summary>
    /// Which group of checks a page of the shared view model shows.
    /// </summary>
    public enum StatusType
    {
        Performance,
        Security,
        SystemSettings,
        System = SystemSettings
    }
}
