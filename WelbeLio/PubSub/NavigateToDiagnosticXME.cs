namespace WelbeLio.PubSub
{
    /// <summary>
    /// Message carrying nothing but the name of its target receiver.
    /// </summary>
    public class NavigateToDiagnosticXME
    {
        public string EventTarget { get; set; }
    }
}
