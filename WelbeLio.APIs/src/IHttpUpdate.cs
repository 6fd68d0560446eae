namespace WelbeLio.APIs
{
    /// <summary>
    /// Checks the update server for a newer package of the given kind, downloads it, unpacks it
    /// and copies the unpacked files into place.
    /// </summary>
    public interface IHttpUpdate
    {
        bool GetAvailableInformation(PatchCategory category);

        void ExecuteUpdate();

        bool ExtractFile();

        void CopyFile();
    }
}
