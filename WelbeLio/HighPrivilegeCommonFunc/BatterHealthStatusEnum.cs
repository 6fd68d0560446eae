namespace WelbeLio.HighPrivilegeCommonFunc
{
    /// <summary>
    /// Battery health from the ratio of full-charge to design capacity. The upper-case names
    /// (battery check) and the orb names (advanced tools) are the same grades.
    /// </summary>
    public enum BatterHealthStatusEnum
    {
        None,
        Excellent,
        Good,
        Poor,
        Critical,
        BIG_NORMAL = None,
        EXECLLENT = Excellent,
        GOOD = Good,
        POOR = Poor,
        END_OF_LIFE = Critical,
        NeedTest = Excellent,
        MayKeepGoodState = Poor,
        NeedReplace = Critical
    }
}
