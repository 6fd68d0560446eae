/*
 * Holds one diagnostic entry as plain settable properties, with no checks or derived values. The
 * parameterless constructor gives a blank entry, and the full constructor fills every field at
 * once. IHardwareDiagnostic returns these entries in its normal and advanced lists, and one can be
 * passed back to run that tool.
 */
namespace AdvancedToolsAPI
{
    public class Diagnostics
    {
        private string _name;
        private string _description;
        private string _imagePath;
        private string _path;
        private string _id;
        private string _parameters;
        private int _displayOrder;
        private bool _isNeWDiag;


        /// <summary>
        /// A blank entry has each string empty rather than null, DisplayOrder 0 and IsNeWDiag
        /// false, so reading any string property right away gives no null.
        /// </summary>
        public Diagnostics()
        {
            this.Name = string.Empty;
            this.Description = string.Empty;
            this.ImagePath = string.Empty;
            this.Path = string.Empty;
            this.Parameters = string.Empty;
            this.Id = string.Empty;
            this.DisplayOrder = 0;
            this.IsNeWDiag = false;
        }

        /// <summary>
        /// Copies each argument as given, so a null argument stays null. Parameters and id follow
        /// path here, while the properties list Id before Parameters.
        /// </summary>
        public Diagnostics(string name, string description, string imagePath, string path, string parameters, string id,int displayOrder,bool isNeWDiag)
        {
                this.Name = name;
                this.Description = description;
                this.ImagePath = imagePath;
                this.Path = path;
                this.Parameters = parameters;
                this.Id = id;
                this.DisplayOrder = displayOrder;
                this.IsNeWDiag = isNeWDiag;
        }

        public string Name { get { return _name; } set { _name = value; } }

        public string Description { get { return _description; } set { _description = value; } }

        public string ImagePath { get { return _imagePath; } set { _imagePath = value; } }

        public string Path { get { return _path; } set { _path = value; } }

        public string Id { get { return _id; } set { _id = value; } }

        public string Parameters { get { return _parameters; } set { _parameters = value; } }

        public int DisplayOrder { get { return _displayOrder; } set { _displayOrder = value; } }

        public bool IsNeWDiag { get { return _isNeWDiag; } set { _isNeWDiag = value; } }
    }
}
