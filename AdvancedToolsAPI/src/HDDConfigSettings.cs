/*
 * Stores two settings flags and compares them by value.
 */
namespace AdvancedToolsAPI
{
    public class HDDConfigSettings
    {
        bool _showAdvancedDiagnostics;
        bool _connectPayAsYouGo;

        public bool ShowAdvancedDiagnostics { get { return _showAdvancedDiagnostics; } set { _showAdvancedDiagnostics = value; } }
        public bool ConnectPayAsYouGo { get { return _connectPayAsYouGo; } set { _connectPayAsYouGo = value; } }

        /// <summary>
        /// This overload is not an override of object.Equals, so ==, Equals(object) and collections
        /// still compare references.
        /// </summary>
        public bool Equals(HDDConfigSettings settings)
        {
            return (settings.ShowAdvancedDiagnostics == this.ShowAdvancedDiagnostics) &&
                   (settings.ConnectPayAsYouGo == this.ConnectPayAsYouGo);
        }    
    }
}
