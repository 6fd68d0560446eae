/*
 * Each derived host passes its service type, contract, binding and address here; the endpoint is
 * added at construction, but nothing listens until Open is called.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace WelbeLio.WcfHelper
{
    /// <summary>
    /// Common base of all WCF hosts: one ServiceHost with one endpoint.
    /// </summary>
    public abstract class WcfHostBase
    {
        private readonly ServiceHost _host;

        protected WcfHostBase(Type serviceType, Type contractType, Binding binding, EndpointAddress address)
        {
            _host = new ServiceHost(serviceType);
            // The endpoint is registered from the address's Uri alone.
            EndPoint = _host.AddServiceEndpoint(contractType, binding, address.Uri);
        }

        protected ServiceEndpoint EndPoint { get; private set; }

        public void Open()
        {
            _host.Open();
        }
    }
}
