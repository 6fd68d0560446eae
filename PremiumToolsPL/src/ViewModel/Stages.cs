namespace PremiumToolsPL.ViewModel
{
    /// <summary>
    /// All different possible stages
    /// </summary>
    internal enum Stages
    {
        /// <summary>
        /// Values start at 1, so a default-initialized Stages (0) matches no named stage.
        /// </summary>
        SelectDrives = 1,
        SelectOptions = 2,
        OptimizeResults = 3
    }
}
