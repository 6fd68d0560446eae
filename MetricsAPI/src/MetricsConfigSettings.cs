
namespace MetricsAPI
{    
    /// <summary>
    /// Defines the configuration settings for metrics collection.
    /// </summary>
    public class MetricsConfigSettings
    {     
        /// <summary>
        /// Gets or Sets a value indicating whether performance metrics collection feature is enabled. 
        /// </summary>
        
        public bool EnablePerfMetricsCollection
        {
            // An auto-property with no initializer, so a newly constructed instance reports false
            // until a caller sets it.
            get;
            set;
        }   
          
    }
}
