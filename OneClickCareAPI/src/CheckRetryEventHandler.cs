namespace OneClickCareAPI
{
    /// <summary>
    /// An event handler for CheckRetry event.
    /// </summary>
    /// <param name="sender">event sender</param>
    /// <param name="e">CheckRetryEventArgs</param>
    public delegate void CheckRetryEventHandler(object sender, CheckRetryEventArgs e);
}
