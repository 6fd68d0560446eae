namespace MiteVel.Utilities.KeyUtilities
{
    /// <summary>
    /// One file entry of a GZipResult.
    /// </summary>
    public class GZipFileInfo
    {
    }
}
