namespace MiteVel.Utilities.VCUtilities
{
    /// <summary>
    /// Category Information of a SoftwareInformation entry
    /// </summary>
    public class SoftwareCategory
    {
    }
}
