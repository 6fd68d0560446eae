using System;
using System.ServiceModel;
using System.Xml;

namespace WelbeLio.WcfHelper
{
    /// <summary>
    /// Host-side bindings. Sessions never expire on the host side, as the callers' proxies set
    /// ReceiveTimeout to TimeSpan.MaxValue, and large payloads are accepted.
    /// </summary>
    internal static class WcfBindings
    {
        public static NetNamedPipeBinding NamedPipe()
        {
            return new NetNamedPipeBinding
            {
                ReceiveTimeout = TimeSpan.MaxValue,
                MaxReceivedMessageSize = int.MaxValue,
                MaxBufferSize = int.MaxValue,
                ReaderQuotas = XmlDictionaryReaderQuotas.Max
            };
        }

        public static NetTcpBinding Tcp()
        {
            return new NetTcpBinding
            {
                ReceiveTimeout = TimeSpan.MaxValue,
                MaxReceivedMessageSize = int.MaxValue,
                MaxBufferSize = int.MaxValue,
                ReaderQuotas = XmlDictionaryReaderQuotas.Max
            };
        }
    }
}
