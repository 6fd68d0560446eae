/*
 * Copies the command, data, parameter and event target of a cross-process command into a
 * cross-plugin command and publishes it to the plug-ins of this process.
 */
using WelbeLio.PubSub;
using WelbeLio.PubSub.ProcessBridge;
using WelbeLio.App;

namespace ProcessBridgeBL
{
    public class PluginBridge
    {
        public void PublishCommandToTargetPlugins(CrossProcessCommandXME xme)
        {
            // The target process is not copied, so plug-in subscribers see only these four fields.
            CrossPluginCommandXME newXme = new CrossPluginCommandXME()
            {
                Data = xme.Data,
                Command = xme.Command,
                Parameter = xme.Parameter,
                EventTarget = xme.EventTarget
            };

            CrossModuleCommunication<CrossPluginCommandXME>.Publish(newXme);
        }
    }
}
