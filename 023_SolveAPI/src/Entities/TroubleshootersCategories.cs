namespace SolveAPI.Entities
{
    /// <summary>
    /// The troubleshooter groups shown on the hub.
    /// </summary>
    public class TroubleshootersCategories
    {
        public enum TroubleshooterCategoriesEnum
        {
            ProgramAndApplications,
            NetworkAndWireless,
            System,
            ExternalDevices,
            StorageAndMedia
        }
    }
}
