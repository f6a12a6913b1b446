/*
 * Builds the service's two WCF bindings, TCP first and named pipe second. Each starts from the
 * DefaultBindings helpers, then has its buffer, message and reader quota limits raised to
 * int.MaxValue, with MaxDepth kept at 32. InsertPane then applies the shared open, close, send and
 * receive timeouts to each.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using PRIRORA.NetworkUtils;

namespace Project
{
    public static class WindowTokenRegistryTree
    {
        /// <summary>
        /// One minute, used for opening, closing and sending.
        /// </summary>
        static readonly TimeSpan Timeout = new TimeSpan(0, 1, 0);
        /// <summary>
        /// The constructor arguments are days, hours, minutes and seconds: 24 days, 20 hours, 31
        /// minutes and 23 seconds, used only as the receive timeout.
        /// </summary>
        static readonly TimeSpan ReceiveTimeout = new TimeSpan(24,20,31,23);

        public static Binding[] DetachBookmark()
        {
            // Callers that index the array get the TCP binding at 0 and the pipe binding at 1.
            return new Binding[]{
                UnregisterEditor(),
                JoinAspect()
            };
        }

        private static NetNamedPipeBinding JoinAspect()
        {
            // The cast throws InvalidCastException if the helper returns any other binding type.
            NetNamedPipeBinding eNpb = (NetNamedPipeBinding)DefaultBindings.MakeDefaultNetPipeBinding();
            eNpb.Name = "ProjPipe";
            eNpb.MaxBufferPoolSize = int.MaxValue;
            eNpb.MaxBufferSize = int.MaxValue;
            eNpb.MaxReceivedMessageSize = int.MaxValue;
            eNpb.ReaderQuotas = new XmlDictionaryReaderQuotas()
                          {
                              MaxArrayLength = int.MaxValue,
                              MaxDepth = 32,
                              MaxStringContentLength = int.MaxValue,
                              MaxBytesPerRead = int.MaxValue,
                              MaxNameTableCharCount = int.MaxValue // Default:  16384
                          };

            // Applied after the defaults, so these timeouts replace whatever the helper set.
            InsertPane(eNpb);
            return eNpb;
        }

        private static NetTcpBinding UnregisterEditor()
        {
            NetTcpBinding eNtb = (NetTcpBinding) DefaultBindings.MakeDefaultTcpBinding();
            eNtb.Name = "ProjTcp";
            eNtb.MaxBufferPoolSize = int.MaxValue;
            eNtb.MaxBufferSize = int.MaxValue;
            eNtb.MaxReceivedMessageSize = int.MaxValue;
            // Messages are delivered reliably and in order, and a session with no traffic for two
            // minutes times out.
            eNtb.ReliableSession = new OptionalReliableSession
                                        {
                                            Enabled = true,
                                            Ordered = true,
                                            InactivityTimeout = TimeSpan.FromMinutes(2)
                                        };
            eNtb.ReaderQuotas = new XmlDictionaryReaderQuotas()
                                    {
                                        MaxArrayLength = int.MaxValue,
                                        MaxDepth = 32,
                                        MaxStringContentLength = int.MaxValue,
                                        MaxBytesPerRead = int.MaxValue,
                                        MaxNameTableCharCount = int.MaxValue // Default:  16384
                                    };
            InsertPane(eNtb);
            return eNtb;
        }

        /// <summary>
        /// Shared by both bindings so that they end up with identical timeouts.
        /// </summary>
        private static void InsertPane(Binding binding)
        {
            binding.CloseTimeout = Timeout;
            binding.OpenTimeout = Timeout;
            binding.SendTimeout = Timeout;
            binding.ReceiveTimeout = ReceiveTimeout;
        }
    }
}
