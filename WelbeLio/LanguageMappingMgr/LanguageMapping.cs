using System.ComponentModel.Composition;
using System.IO;
using WelbeLio.Localization;

namespace WelbeLio.LanguageMappingMgr
{
    /// <summary>
    /// Maps the current language to its files: the html manual is Manual\index.html in the
    /// language folder (LangRegion\&lt;region&gt;\&lt;culture&gt;). Without that file the path is
    /// empty, so the contact page drops its manual item.
    /// </summary>
    [Export(typeof(ILanguageMapping))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LanguageMapping : ILanguageMapping
    {
        public string PELVOVANManualFilePath
        {
            get
            {
                string path = Path.Combine(new LocalizationSupport().GetLangPath(), "Manual", "index.html");
                return File.Exists(path) ? path : string.Empty;
            }
        }
    }
}
