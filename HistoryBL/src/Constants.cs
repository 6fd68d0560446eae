/*
 * Holds the plugin name string that identifies the HistoryBL module.
 */
namespace HistoryBL {
    public class Constants {
        public const string PLUGIN_NAME = "HistoryBL";    
    }
}
