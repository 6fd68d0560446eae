/*
 * Hosts UpdateEventData as the service for IUpdateEventContract and relies entirely on the generic
 * base host.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

using WelbeLio.WcfHelper;
using MiteVelUpdateBL.VCWcf;

namespace MiteVelUpdateBL.VCWcf
{
    public class UpdateEventHost : AbstractWcfHost<global::MiteVelUpdateBL.VCWcf.UpdateEventData, IUpdateEventContract>
    {
    }
}
