using System;

namespace Solution.Types.InferenceEngine.Enums
{
    /// <summary>
    /// What types of OS constraints for the problem exist. Values are FLAG-enabled.
    ///
    /// These are the "true names" of OSes to which this problem is constrained. I.E. if
    /// we look at the OS, and it DOESN'T MATCH these names, we filter the problem out.
    /// </summary>
    [Flags]
    public enum OsConstraintOption
    {
        Win7 = 0x04,
        Win8 = 0x01,
        WinBlue = 0x02,
    }
}
