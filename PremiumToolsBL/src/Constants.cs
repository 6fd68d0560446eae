namespace PremiumToolsBL
{
    internal class Constants
    {
        /// <summary>
        /// Size limit of one WCF message of the program optimiser (results and drive bitmaps).
        /// </summary>
        public const int MAX_WCF_DATA_SIZE = int.MaxValue;
    }
}
