namespace WelbeLio.PubSub
{
    /// <summary>
    /// The value after "-historychanged": which history category to reload. A new report belongs
    /// to the diagnostics category (0).
    /// </summary>
    public enum ParameterActionType
    {
        ReportChanged = 0
    }
}
