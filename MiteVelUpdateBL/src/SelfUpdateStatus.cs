using WelbeLio.APIs;

namespace MiteVelUpdateBL
{
    /// <summary>
    /// SelfUpdate software states
    /// </summary>
    public enum SelfUpdateStatus
    {
        /// <summary>
        /// None is the default value of the enum, so it applies to any status that has not been
        /// set.
        /// </summary>
        None,
        Available,
        Downloading,
    }
}
