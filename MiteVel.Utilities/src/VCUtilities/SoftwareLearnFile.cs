/*
 * Holds one learning entry's identifiers and content paths as plain string properties with no
 * validation. Every field starts as an empty string, so a new instance never exposes null until a
 * caller assigns one.
 */
namespace MiteVel.Utilities.VCUtilities
{
    public class SoftwareLearnFile
    {
        /// <summary>
        /// Sets the six fields declared without initializers. _operation gets its empty value from
        /// its own initializer instead.
        /// </summary>
        public SoftwareLearnFile()
        {
            _smid           = string.Empty;
            _language       = string.Empty;
            _pathLearnXML   = string.Empty;
            _pathContent    = string.Empty;
            _pathBackground = string.Empty;
            _pathMovie      = string.Empty;
        }

        private string _smid;
        private string _language;
        private string _pathLearnXML;
        private string _pathContent;
        private string _pathBackground;
        private string _pathMovie;
        private string _operation = string.Empty;

        public string SMID
        {
            get { return _smid; }
            set { _smid = value; }
        }

        /// <summary>
        /// Like the other properties, this is a direct pass-through: the setter stores whatever it
        /// receives, including null.
        /// </summary>
        public string Operation
        {
            get { return _operation; }
            set { _operation = value; }
        }

        public string Language
        {
            get { return _language; }
            set { _language = value; }
        }

        public string PathLearnXML
        {
            get { return _pathLearnXML; }
            set { _pathLearnXML = value; }
        }

        public string PathContent
        {
            get { return _pathContent; }
            set { _pathContent = value; }
        }

        public string PathBackground
        {
            get { return _pathBackground; }
            set { _pathBackground = value; }
        }

        public string PathMovie
        {
            get { return _pathMovie; }
            set { _pathMovie = value; }
        }
    }
}
