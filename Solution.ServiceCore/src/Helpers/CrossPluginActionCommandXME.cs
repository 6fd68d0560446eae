/*
 * Cross-plugin command message that also carries a callback for receiving a synchronization
 * object.
 */
using System;
using Solution.ServiceCore.Synchronization;
using WelbeLio.PubSub;

namespace Solution.ServiceCore.Helpers
{
    public class CrossPluginActionCommandXME : CrossPluginCommandXME
    {
        public Action<BaseSynchronizationObject> SyncObjectAction { set; get; }
    }
}
