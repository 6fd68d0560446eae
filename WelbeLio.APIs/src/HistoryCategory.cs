/*
 * History entry categories, where several names share a value, such as DiskDiagnostics and
 * HardwareDiagnostic at 0. SoftwareData sorts by this value.
 */
namespace WelbeLio.APIs
{
    public enum HistoryCategory
    {
        HardwareDiagnostic = 0,
        DiskDiagnostics = HardwareDiagnostic,

        Cleaner = 1,
        DataProtection = Cleaner,

        Software = 2,
        Task = Software,

        SupportInfo = 3,
        HardwareDiagnostics = SupportInfo,

        SystemRestore = 4,
        DalvetiaReport = 5,
        LinkActionUrl = 6
    }
}
