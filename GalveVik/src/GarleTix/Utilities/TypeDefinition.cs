/*
 * Declares plain enums whose numbers come from member order, so inserting or reordering members
 * changes their values.
 */
namespace GarleTix.Utilities
{
    public enum AllocMethod
    {
        HGlobal,
        CoTaskMem,
    }
    public enum RevocationCheckFlags
    {
        None,
        WholeChain,
    }
    public enum StateAction
    {
        Ignore,
        Verify,
        Close,
        AutoCache,
        AutoCacheFlush,
    }
    public enum UIContext
    {
        Execute,
        Install,
    }
    public enum UiChoice
    {
        /// <summary>
        /// Numbering starts at 1, so NoUI is 2, NoGood is 4, and 0 names no member.
        /// </summary>
        All = 1,
        NoUI,
        NoBad,
        NoGood,
    }
    public enum UnionChoice
    {
        File = 1,
        Catalog,
        Blob,
        Signer,
        Cert
    }
}
