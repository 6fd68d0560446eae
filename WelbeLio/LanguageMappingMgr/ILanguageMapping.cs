/*
 * Contract for the path of the localized html manual, empty when it is absent.
 */
namespace WelbeLio.LanguageMappingMgr
{
    public interface ILanguageMapping
    {
        string PELVOVANManualFilePath { get; }
    }
}
