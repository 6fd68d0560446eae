namespace NetworkDiagnosticsBL.Entities
{
    /// <summary>
    /// A network device of the device list: its description, class GUID and kind.
    /// </summary>
    public struct DeviceInfo
    {
        public string strDes;
        public string strGUID;
        public DeviceType deviceType;
    }
}
