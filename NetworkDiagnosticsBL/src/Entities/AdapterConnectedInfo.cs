namespace NetworkDiagnosticsBL.Entities
{
    /// <summary>
    /// An adapter that is up with a gateway: its connection name, adapter id (GUID text) and
    /// gateway address.
    /// </summary>
    public class AdapterConnectedInfo
    {
        public string ConnectionName { get; set; }

        public string AdapterId { get; set; }

        public string GatewayAddress { get; set; }
    }
}
