/*
 * Holds an SMID, a Categroyid and one string property per code, such as cns_CN, ja_JP or tr. Each
 * property is a plain get/set pass-through over a private field. All fields start empty through
 * both their initializers and the constructor, so a new instance never returns null until a setter
 * stores one. No property validates or converts its value.
 */
namespace MiteVel.Utilities.VCUtilities
{
    public class SoftwareLocationInfo
    {
        /// <summary>
        /// Each field name is its property name with a leading underscore, casing included (_En_GB
        /// for En_GB).
        /// </summary>
        private string _smid = string.Empty;
        private string _categroyid = string.Empty;
        private string _cns_CN = string.Empty; 
        private string _cnt_TW = string.Empty;
        private string _en_int = string.Empty;
        private string _fr_int = string.Empty;
        private string _ja_JP = string.Empty;
        private string _ko_KR = string.Empty;
        private string _de_DE = string.Empty;
        private string _En_GB = string.Empty;
        private string _es_ES = string.Empty;
        private string _fr_FR = string.Empty;
        private string _it_IT = string.Empty;
        private string _nl_NL = string.Empty;
        private string _ru_RU = string.Empty;
        private string _en_CA = string.Empty;
        private string _en_US = string.Empty;
        private string _es_lat = string.Empty;
        private string _fr_CA = string.Empty;
        private string _pt_BR = string.Empty;
        private string _el    = string.Empty;
        private string _hu    = string.Empty;
        private string _cs    = string.Empty;
        private string _pl    = string.Empty;
        private string _sk    = string.Empty;
        private string _th = string.Empty;
        private string _bg = string.Empty;
        private string _ro = string.Empty;
        private string _tr = string.Empty;

        /// <summary>
        /// Assigns again the same empty values the initializers already set, so a new instance is
        /// in the same state with or without it.
        /// </summary>
        public SoftwareLocationInfo()
        {
            _smid = string.Empty;
            _categroyid = string.Empty;
            _cns_CN = string.Empty;
            _cnt_TW = string.Empty;
            _en_int = string.Empty;
            _fr_int = string.Empty;
            _ja_JP = string.Empty;
            _ko_KR = string.Empty;
            _de_DE = string.Empty;
            _En_GB = string.Empty;
            _es_ES = string.Empty;
            _fr_FR = string.Empty;
            _it_IT = string.Empty;
            _nl_NL = string.Empty;
            _ru_RU = string.Empty;
            _en_CA = string.Empty;
            _en_US = string.Empty;
            _es_lat = string.Empty;
            _fr_CA = string.Empty;
            _pt_BR = string.Empty;
            _el = string.Empty;
            _hu = string.Empty;
            _cs = string.Empty;
            _pl = string.Empty;
            _sk = string.Empty;
            _th = string.Empty;
            _bg = string.Empty;
            _ro = string.Empty;
            _tr = string.Empty;
        }

        /// <summary>
        /// A pass-through like every property here, with no trimming, null check or change
        /// notification.
        /// </summary>
        public string SMID
        {
            get
            {
                return _smid;
            }
            set
            {
                _smid = value;
            }
        }

        /// <summary>
        /// Spelled Categroyid in both the field and the property, so code that refers to it must
        /// use that exact spelling.
        /// </summary>
        public string Categroyid
        {
            get
            {
                return _categroyid;
            }
            set
            {
                _categroyid = value;
            }
        }

        /// <summary>
        /// From here on, each property maps to the field of the same name with a leading
        /// underscore.
        /// </summary>
        public string cns_CN
        {
            get
            {
                return _cns_CN;
            }
            set
            {
                _cns_CN = value;
            }

        }

        public string cnt_TW
        {
            get
            {
                return _cnt_TW;
            }
            set
            {
                _cnt_TW = value;
            }
        }

        public string en_int
        {
            get
            {
                return _en_int;
            }
            set
            {
                _en_int = value;
            }
        }

        public string fr_int
        {
            get
            {
                return _fr_int;
            }
            set
            {
                _fr_int = value;
            }
        }

        public string ja_JP
        {
            get
            {
                return _ja_JP;
            }
            set
            {
                _ja_JP = value;
            }
        }

        public string ko_KR
        {
            get
            {
                return _ko_KR;
            }
            set
            {
                _ko_KR = value;
            }
        }

        public string de_DE
        {
            get
            {
                return _de_DE;
            }
            set
            {
                _de_DE = value;
            }
        }

        /// <summary>
        /// Starts with a capital E, unlike en_CA, en_US and en_int. C# names are case-sensitive, so
        /// there is no en_GB member.
        /// </summary>
        public string En_GB
        {
            get
            {
                return _En_GB;
            }
            set
            {
                _En_GB = value;
            }
        }

        public string es_ES
        {
            get
            {
                return _es_ES;
            }
            set
            {
                _es_ES = value;
            }
        }

        public string fr_FR
        {
            get
            {
                return _fr_FR;
            }
            set
            {
                _fr_FR = value;
            }
        }

        public string it_IT
        {
            get
            {
                return _it_IT;
            }
            set
            {
                _it_IT = value;
            }
        }

        public string nl_NL
        {
            get
            {
                return _nl_NL;
            }
            set
            {
                _nl_NL = value;
            }
        }

        public string ru_RU
        {
            get
            {
                return _ru_RU;
            }
            set
            {
                _ru_RU = value;
            }
        }

        public string en_CA
        {
            get
            {
                return _en_CA;
            }
            set
            {
                _en_CA = value;
            }
        }

        public string en_US
        {
            get
            {
                return _en_US;
            }
            set
            {
                _en_US = value;
            }
        }

        /// <summary>
        /// es_lat, en_int and fr_int have suffixes that are not two uppercase letters, but they
        /// behave like the rest.
        /// </summary>
        public string es_lat
        {
            get
            {
                return _es_lat;
            }
            set
            {
                _es_lat = value;
            }
        }

        public string fr_CA
        {
            get
            {
                return _fr_CA;
            }
            set
            {
                _fr_CA = value;
            }
        }


        public string pt_BR
        {
            get
            {
                return _pt_BR;
            }
            set
            {
                _pt_BR = value;
            }
        }

        /// <summary>
        /// el through tr are bare two-letter names with no suffix, and they are still plain
        /// pass-throughs.
        /// </summary>
        public string el
        {
            get
            {
                return _el;
            }
            set
            {
                _el = value;
            }
        }
        
        public string hu
        {
            get
            {
                return _hu;
            }
            set
            {
                _hu = value;
            }
        }

        public string cs
        {
            get
            {
                return _cs;
            }
            set
            {
                _cs = value;
            }
        }

        public string pl
        {
            get
            {
                return _pl;
            }
            set
            {
                _pl = value;
            }
        }

        public string sk
        {
            get
            {
                return _sk;
            }
            set
            {
                _sk = value;
            }
        }

        public string th
        {
            get
            {
                return _th;
            }
            set
            {
                _th = value;
            }
        }

        public string bg
        {
            get
            {
                return _bg;
            }
            set
            {
                _bg = value;
            }
        }

        public string ro
        {
            get
            {
                return _ro;
            }
            set
            {
                _ro = value;
            }
        }

        /// <summary>
        /// Last of the properties. Adding another needs a field, a constructor line and a property
        /// in this same pattern.
        /// </summary>
        public string tr
        {
            get
            {
                return _tr;
            }
            set
            {
                _tr = value;
            }
        }
    }
}
