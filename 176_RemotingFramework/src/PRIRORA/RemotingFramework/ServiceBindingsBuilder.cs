using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;

using PRIRORA.NetworkUtils.Platform;
using PRIRORA.UtilsLib;

namespace PRIRORA.RemotingFramework
{
    /// <summary>
    /// Utility for dynamically building bindings for intra-machine communication
    /// </summary>
    public static class ServiceBindingsBuilder
    {
        private static readonly TimeSpan DefaultConnectOrSendTimeout = TimeSpan.FromMinutes(1.0);
        /// <summary>
        /// This is 24 days, 20 hours, 31 minutes and 23 seconds, which keeps long-idle connections
        /// open; the others time out after one minute.
        /// </summary>
        private static readonly TimeSpan DefaultReceiveTimeout = new TimeSpan(24, 20, 31, 23);

        /// <summary>
        /// Builds the intra-machine bindings with timeouts suited for inter-process communication.
        /// </summary>
        public static Binding[] BuildBindings()
        {
            var tmp = new[] { BuildClientTcpBinding(), BuildNamedPipeBinding(), };
            // Timeouts are applied after the builders run, overriding any timeouts the defaults
            // set.
            return tmp.Select(SetTimeoutDefaults).ToArray();
        }


        /// <summary>
        /// Builds a net tcp binding with sensible settings
        /// </summary>
        public static Binding BuildClientTcpBinding()
        {
            // Despite the variable name this is the TCP binding; the cast fails unless
            // MakeDefaultTcpBinding returns a NetTcpBinding.
            var namedPipeBinding = (NetTcpBinding)DefaultBindings.MakeDefaultTcpBinding();

            namedPipeBinding.MaxBufferPoolSize = int.MaxValue;
            namedPipeBinding.MaxBufferSize = int.MaxValue;
            namedPipeBinding.MaxReceivedMessageSize = int.MaxValue;
            // Ordered reliable sessions are dropped after 10 minutes without messages,
            // independently of the receive timeout.
            // The settings go into the binding's own session object, as the setter would copy
            // them; Mono's NetTcpBinding has no reliable session (no setter, null), so there the
            // binding goes without one.
            if (namedPipeBinding.ReliableSession != null)
            {
                namedPipeBinding.ReliableSession.Enabled = true;
                namedPipeBinding.ReliableSession.Ordered = true;
                namedPipeBinding.ReliableSession.InactivityTimeout = TimeSpan.FromMinutes(10);
            }
            namedPipeBinding.ReaderQuotas = CreateReaderQuotas();

            return namedPipeBinding;
        }

        /// <summary>
        /// Builds a named pipe binding with sensible settings
        /// </summary>
        public static Binding BuildNamedPipeBinding()
        {
            var namedPipeBinding = (NetNamedPipeBinding)DefaultBindings.MakeDefaultNetPipeBinding();

            namedPipeBinding.MaxBufferPoolSize = int.MaxValue;
            namedPipeBinding.MaxBufferSize = int.MaxValue;
            namedPipeBinding.MaxReceivedMessageSize = int.MaxValue;
            namedPipeBinding.ReaderQuotas = CreateReaderQuotas();

            return namedPipeBinding;
        }

        /// <summary>
        /// Builds a reader quota with sensible settings for intra-machine ipc
        /// </summary>
        private static XmlDictionaryReaderQuotas CreateReaderQuotas()
        {
            // Every size limit is lifted except depth; messages nested deeper than 32 levels are
            // rejected.
            return new XmlDictionaryReaderQuotas
            {
                MaxArrayLength = int.MaxValue,
                MaxDepth = 32,
                MaxStringContentLength = int.MaxValue,
                MaxBytesPerRead = int.MaxValue,
                MaxNameTableCharCount = int.MaxValue,
            };
        }

        /// <summary>
        /// Set timeout are used to close connections between the service and the client in an ungraceful manner
        /// </summary>
        /// <param name="binding">binding</param>
        private static Binding SetTimeoutDefaults(Binding binding)
        {
            PriroraAssert.Assert(binding != null, "binding is null");

            // A binding passed in is changed in place as well as returned.
            binding.CloseTimeout = DefaultConnectOrSendTimeout;
            binding.OpenTimeout = DefaultConnectOrSendTimeout;
            binding.SendTimeout = DefaultConnectOrSendTimeout;
            binding.ReceiveTimeout = DefaultReceiveTimeout;
            return binding;
        }
    }
}
