/*
 * Holds a nested enumeration of five troubleshooter groupings; the outer class has no members of
 * its own.
 */
namespace SolvePL.ViewModel
{
    public class TroubleshootersCategories 
    {
        #region Enumerations

        public enum TroubleshooterCategoriesEnum
        {
            ProgramAndApplications,
            NetworkAndWireless,
            System,
            ExternalDevices,
            StorageAndMedia
        };
        #endregion
    }
}
