namespace SolveAPI
{
    /// <summary>
    /// A type that Utility.GetTemplate creates once and caches.
    /// </summary>
    public interface ITemplate
    {
    }
}
