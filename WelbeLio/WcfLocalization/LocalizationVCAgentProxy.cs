/*
 * Both public methods pass a lambda to Call, which decides where it runs. Inside the agent, it
 * runs on a new LocalizationVCAgentService. In any other process, it runs on a one-use channel
 * whose factory is opened and closed for that single question, so no connection outlives the call.
 */
using System;
using System.ComponentModel.Composition;
using System.ServiceModel;
using WelbeLio.App;
using WelbeLio.WcfHelper;

namespace WelbeLio.WcfLocalization
{
    /// <summary>
    /// Asks the agent host its culture and region: in the agent itself they are answered at once,
    /// elsewhere over the agent's pipe. A failed call throws to the caller.
    /// </summary>
    [Export(typeof(ILocalizationVCAgentServiceContract))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LocalizationVCAgentProxy : ILocalizationVCAgentServiceContract
    {
        public string GetCurrentCultureName()
        {
            return Call(service => service.GetCurrentCultureName());
        }

        public string GetCurrentRegion()
        {
            return Call(service => service.GetCurrentRegion());
        }

        private static string Call(Func<ILocalizationVCAgentServiceContract, string> call)
        {
            if (AppCore.HostProcess == VCHostProcess.VCAgent)
            {
                return call(new LocalizationVCAgentService());
            }

            // The address comes from AgentWcfHost, so it matches the pipe the agent listens on for
            // every session, whatever session this caller is in.
            var factory = new ChannelFactory<ILocalizationVCAgentServiceContract>(new NetNamedPipeBinding(),
                AgentWcfHost<LocalizationVCAgentService, ILocalizationVCAgentServiceContract>.EndpointAddress());
            try
            {
                ILocalizationVCAgentServiceContract channel = factory.CreateChannel();
                string result = call(channel);
                ((IClientChannel)channel).Close();
                factory.Close();
                return result;
            }
            catch (Exception)
            {
                // Abort is used here instead of Close, since closing a faulted factory can throw
                // again; the caught exception is then rethrown unchanged.
                factory.Abort();
                throw;
            }
        }
    }
}
