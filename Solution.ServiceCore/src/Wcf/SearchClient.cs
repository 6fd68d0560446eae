/*
 * Provides a named-pipe WCF search channel. Search is the service and only logs each request at
 * debug level; SearchHost hosts it, and SearchProxy is the client. The proxy logs send failures
 * instead of throwing, and WaitForWcf retries opening it until one attempt succeeds.
 */
using System;
using System.ServiceModel;
using WelbeLio.WcfHelper;
using Solution.Types;
using Solution.ServiceCore.ServiceInterface;
using System.ComponentModel.Composition;
using Solution.Types.Logger;
using System.Threading;
using System.Diagnostics;

namespace Solution.ServiceCore.Wcf
{
    public class Search : ISearchServiceContract
    {
        private readonly LoggerEx _logger = LoggerEx.Instance;

        public void SearchPacket(string searchTerms)
        {
            if(_logger != null)
                _logger.Debug("  Got search request - search for \"{0}\"", searchTerms);
        }
    }

    public class SearchHost : AbstractWcfHost<Search, ISearchServiceContract>
    {
    }

    public class SearchProxy : ClientBase<ISearchServiceContract>, ISearchServiceContract
    {
        private readonly LoggerEx _logger = LoggerEx.Instance;

        public SearchProxy() : base(new NetNamedPipeBinding
        {
            ReceiveTimeout = TimeSpan.MaxValue,
            SendTimeout = TimeSpan.MaxValue
        }, AbstractWcfHost<Search, ISearchServiceContract>.EndpointAddress())
        {
            // When a VCAgent process runs, the first one's SessionId, held in length, selects a
            // per-session pipe address that contains the contract's full type name. For example,
            // session 2 gives a Session2 path segment.
            var procs11 = Process.GetProcessesByName("VCAgent");
            if (procs11.Length > 0)
            {
                int length = procs11[0].SessionId;
                this.Endpoint.Address = new EndpointAddress(string.Format(@"net.pipe://localhost/WCFTest/Session{0}/CrossComm/{1}", 
                    length, typeof(ISearchServiceContract)));
            }
        }

        public void SearchPacket(string searchString)
        {
            try
            {
                Channel.SearchPacket(searchString);
            }
            catch (Exception exc)
            {
                _logger.ErrorException("Failed to find the WCF channel", exc);
            }
        }

        public static bool WaitForWcf(ref SearchProxy instance)
        {
            bool success = false;
            int i = 0;
            instance = new SearchProxy();
            // Makes up to 50 attempts about one second apart, so this can block for roughly 50
            // seconds. Each failure aborts the proxy and replaces it with a new one.
            for (; i < 50; i++)
            {
                try
                {
                    instance.Open();
                }
                catch
                {
                    instance.Abort();
                    instance = new SearchProxy();
                    Thread.Sleep(1000);
                    continue;
                }
                break;
            }
            // i reaches 50 only when every attempt failed; instance is then left as a fresh,
            // unopened proxy and false is returned.
            if (i != 50)
                success = true;
            
            return success;
        }
    }
}
