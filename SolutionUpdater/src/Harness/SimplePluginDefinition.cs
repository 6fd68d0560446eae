/*
 * Names one plugin to load; the harness joins the name and aspect into the assembly file name.
 */
namespace Solution.Updater.Harness
{
    public class SimplePluginDefinition
    {
        public SimplePluginDefinition( string pluginName, Aspect pluginAspect )
        {
            PluginName = pluginName;
            PluginAspect = pluginAspect;
        }

        public string PluginName { get; private set; }

        public Aspect PluginAspect { get; private set; }
    }
}
