/*
 * Declares an int-backed enum with two members, BL as 0 and PL as 1.
 */
namespace Solution.Updater.Harness
{
    public enum Aspect : int
    {
        BL = 0,
        PL = 1
    }
}
