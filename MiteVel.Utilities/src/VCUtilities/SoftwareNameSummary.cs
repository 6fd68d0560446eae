/*
 * Plain holder for a software entry's name and summary text along with its identifying strings.
 * Each property is a get/set pass-through that starts empty and stores any value it is given, null
 * included.
 */
namespace MiteVel.Utilities.VCUtilities
{
    public class SoftwareNameSummary
    {
        private string _smid = string.Empty;
        private string _releaseId = string.Empty;
        private string _language = string.Empty;
        private string _name = string.Empty;
        private string _summary = string.Empty;

        /// <summary>
        /// Repeats the field initializers, so a new instance is left in the same all-empty state.
        /// </summary>
        public SoftwareNameSummary()
        {
            _releaseId = string.Empty;
            _language = string.Empty;
            _name = string.Empty;
            _summary = string.Empty;
            _smid = string.Empty;
        }

        public string SMID
        {
            get { return _smid; }
            set { _smid = value; }
        }

        public string ReleaseId
        {
            get { return _releaseId; }
            set { _releaseId = value; }
        }
        public string Language
        {
            get { return _language; }
            set { _language = value; }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public string Summary
        {
            get { return _summary; }
            set { _summary = value; }
        }
    }
}
