/*
 * Report support: fills in model details through ref parameters, gives a report address by number,
 * updates report checks, and starts disk defragmentation or cleaning.
 */
namespace HistoryAPI
{
    public interface IExportReport
    {
        void GetModelInformation(ref string modelName, ref string serialNumber, ref string stag, ref string versionVC);

        string GetDalvetiaUrl(int reportNumber);

        void UpdateReportCheck(string reportFileName, string link, string arg, string disk);

        void BeginDiskDefragmenter(string volumeLetter);

        void BeginDiskCleaner();
    }
}
