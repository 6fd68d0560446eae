namespace WelbeLio.Eula
{
    /// <summary>
    /// The user's answer to the EULA; EULA_NOTACCEPT is another name of NotAccepted. None means
    /// the EULA has not been answered yet.
    /// </summary>
    public enum EULAResult
    {
        None = 0,
        Accepted = 1,
        NotAccepted = 2,
        EULA_NOTACCEPT = NotAccepted,
        CloseButtonClick = 3
    }
}
