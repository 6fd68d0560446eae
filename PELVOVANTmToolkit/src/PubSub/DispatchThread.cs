#if VAIOTMTOOLKIT
namespace VAIOTmToolkit.PubSub
#elif OBVOVIKTOOLKIT
namespace ObvoVikToolkit.PubSub
#else
namespace PELVOVANTmToolkit.PubSub
#endif
{
    /// <summary>
    /// Where a subscriber's handler runs.
    /// </summary>
    public enum DispatchThread
    {
        /// <summary>Synchronously on the thread that publishes.</summary>
        CurrentThread,
    }
}
