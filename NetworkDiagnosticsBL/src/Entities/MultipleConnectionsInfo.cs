namespace NetworkDiagnosticsBL.Entities
{
    /// <summary>
    /// A connected adapter and the kind of device it is.
    /// </summary>
    public class MultipleConnectionsInfo
    {
        public string ConnectionName { get; set; }

        public DeviceType AdapterDeviceType { get; set; }
    }
}
