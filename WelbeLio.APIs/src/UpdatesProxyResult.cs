namespace WelbeLio.APIs
{
    /// <summary>
    /// Results of update requests handed to the admin host; 6 is the updater's failure code.
    /// </summary>
    public enum UpdatesProxyResult
    {
        VCA_E_UNSPECIFIED_FAIL = 6
    }
}
