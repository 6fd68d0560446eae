namespace WelbeLio.APIs.PELVOVANUpdate
{
    /// <summary>
    /// State of the suite's own update, as the update plug-in answers it.
    /// </summary>
    public enum SelfUpdateStatus
    {
        None,
        Available
    }
}
