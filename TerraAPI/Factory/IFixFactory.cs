namespace TerraAPI.Factory
{
    /// <summary>
    /// Runs a solution's fix action and records its report.
    /// </summary>
    public interface IFixFactory
    {
    }
}
