using System.Runtime.Serialization;
using WelbeLio.App;

namespace WelbeLio.PubSub.ProcessBridge
{
    /// <summary>
    /// A command for the plug-ins of another host process; the process bridge carries it there
    /// over WCF and republishes it as a CrossPluginCommandXME.
    /// </summary>
    [DataContract]
    public class CrossProcessCommandXME
    {
        [DataMember]
        public VCHostProcess TargetProcess { get; set; }

        [DataMember]
        public string EventTarget { get; set; }

        [DataMember]
        public string Command { get; set; }

        [DataMember]
        public string Parameter { get; set; }

        [DataMember]
        public object Data { get; set; }
    }
}
