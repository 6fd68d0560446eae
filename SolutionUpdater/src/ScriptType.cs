/*
 * Script kinds; in SolutionUpdater only Diagnostic gets its own download metric records.
 */
namespace Solution.Updater
{
    public enum ScriptType : int
    {
        Diagnostic = 0,
        Solution = 1,
        Definition = 2
    }
}
