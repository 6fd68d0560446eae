namespace SolveAPI.Entities
{
    /// <summary>
    /// Named by SolvePL's using alias; the troubleshooter groups are SolvePL's own enum.
    /// </summary>
    public class TroubleshootersCategories
    {
    }
}
