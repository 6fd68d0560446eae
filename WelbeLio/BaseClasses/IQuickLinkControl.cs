namespace WelbeLio.BaseClasses
{
    /// <summary>
    /// The quick-link panel shown beside a hub's content.
    /// </summary>
    public interface IQuickLinkControl
    {
        void SetTroubleShooterLink();
    }
}
