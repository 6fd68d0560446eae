namespace WelbeLio.AuditMode
{
    /// <summary>
    /// Whether Windows runs in audit (factory) mode, where plug-ins neither prompt nor persist.
    /// </summary>
    public interface IAuditMode
    {
        bool IsInAuditMode();
    }
}
