/*
 * Builds WCF bindings for named-pipe and TCP services. Each Make method returns a new binding with
 * security off, buffered transfer, at most 10 connections, 60-second open, close and send
 * timeouts, and a long receive timeout. The large-message variants first build the default binding
 * and then raise its buffer and message-size limits to int.MaxValue. Both array getters return the
 * pipe binding first and the TCP binding second.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

// ReSharper disable SwitchStatementMissingSomeCases

namespace PRIRORA.NetworkUtils.Platform
{
    public static class DefaultBindings
    {
        /// <summary>
        /// Seconds used for the open, close and send timeouts of both default bindings.
        /// </summary>
        public const double DefaultTimeoutSeconds = 60;

        /// <summary>
        /// Receive timeout shared by both default bindings: 24 days, 20 hours, 31 minutes and 23
        /// seconds, much longer than the 60-second timeouts.
        /// </summary>
        public static readonly TimeSpan ReceiveMaxTimeSpan = new TimeSpan(24, 20, 31, 23);
        /// <summary>
        /// Each call builds new instances, so a caller can change the returned bindings without
        /// affecting later calls.
        /// </summary>
        public static Binding[] GetServiceBindings()
        {
            return new Binding []
            {
                MakeDefaultNetPipeBinding(),
                MakeDefaultTcpBinding()
            };
        }

        public static Binding[] GetLargeMessageServiceBindings()
        {
            Binding netPipeBinding = MakeDefaultNetPipeBinding();
            Binding tcpBinding = MakeDefaultTcpBinding();

            // These casts hold because the Make methods create NetNamedPipeBinding and
            // NetTcpBinding instances; only the TCP path also gets a reliable session.
            SetOptimalNetNamedPipeMessageLimits((NetNamedPipeBinding) netPipeBinding);
            SetOptimalTcpMessageLimits((NetTcpBinding)tcpBinding);

            return new[]{netPipeBinding, tcpBinding};
        }

        public static Binding MakeLargeMessageTcpBinding()
        {
            Binding binding = MakeDefaultTcpBinding();
            SetOptimalTcpMessageLimits((NetTcpBinding)binding);
            return binding;
        }

        public static Binding MakeLargeMessageNetPipeBinding()
        {
            Binding binding = MakeDefaultNetPipeBinding();
            SetOptimalNetNamedPipeMessageLimits((NetNamedPipeBinding)binding);
            return binding;
        }

        /// <summary>
        /// With StrongWildcard, the listener matches requests for any host name. ListenBacklog is
        /// set only on TCP and caps queued connection requests at 10.
        /// </summary>
        public static Binding MakeDefaultTcpBinding()
        {
            NetTcpBinding tcpBinding = new NetTcpBinding
            {
                Security =
                {
                    Mode = SecurityMode.None
                },
                TransferMode = TransferMode.Buffered,
                TransactionFlow = false,
                HostNameComparisonMode = HostNameComparisonMode.StrongWildcard,
                MaxConnections = 10,
                ListenBacklog = 10,
                CloseTimeout = TimeSpan.FromSeconds(DefaultTimeoutSeconds),
                OpenTimeout = TimeSpan.FromSeconds(DefaultTimeoutSeconds),
                SendTimeout = TimeSpan.FromSeconds(DefaultTimeoutSeconds),
                ReceiveTimeout = ReceiveMaxTimeSpan,
                ReaderQuotas = BuildBindingReaderQuotas()
            };

            return tcpBinding;
        }

        public static Binding MakeDefaultNetPipeBinding()
        {
            NetNamedPipeBinding pipeBinding = new NetNamedPipeBinding
            {
                Security =
                {
                    Mode = NetNamedPipeSecurityMode.None
                },
                TransferMode = TransferMode.Buffered,
                HostNameComparisonMode = HostNameComparisonMode.StrongWildcard,
                TransactionFlow = false,
                MaxConnections = 10,
                CloseTimeout = TimeSpan.FromSeconds(DefaultTimeoutSeconds),
                OpenTimeout =  TimeSpan.FromSeconds(DefaultTimeoutSeconds),
                SendTimeout =  TimeSpan.FromSeconds(DefaultTimeoutSeconds),
                ReceiveTimeout = ReceiveMaxTimeSpan,
                ReaderQuotas = BuildBindingReaderQuotas()
            };

            return pipeBinding;
        }

        /// <summary>
        /// Raises every quota to int.MaxValue except nesting depth, which stays at 32, so large
        /// strings and arrays deserialize but deeply nested XML is still rejected.
        /// </summary>
        public static System.Xml.XmlDictionaryReaderQuotas BuildBindingReaderQuotas()
        {
            return new System.Xml.XmlDictionaryReaderQuotas
            {
                MaxArrayLength =  Int32.MaxValue,
                MaxDepth = 32,
                MaxStringContentLength = Int32.MaxValue,
                MaxBytesPerRead = Int32.MaxValue,
                MaxNameTableCharCount = Int32.MaxValue
            };
        }

        private static void SetOptimalTcpMessageLimits(NetTcpBinding binding)
        {
            // The three limits move together because buffered transfer requires MaxBufferSize to
            // equal MaxReceivedMessageSize.
            binding.MaxBufferPoolSize = int.MaxValue;
            binding.MaxBufferSize = int.MaxValue;
            binding.MaxReceivedMessageSize = int.MaxValue;
            // The settings go into the binding's own session object, as the setter would copy them;
            // Mono's NetTcpBinding has no reliable session (no setter, null), so there the binding
            // goes without one.
            if (binding.ReliableSession != null)
            {
                binding.ReliableSession.Enabled = true;
                binding.ReliableSession.Ordered = true;
                binding.ReliableSession.InactivityTimeout = TimeSpan.FromMinutes(10); // ReliableSessionBindingElement.DefaultInactivityTimeout
            }
            // These quotas match BuildBindingReaderQuotas, which MakeDefaultTcpBinding already
            // applied, so this step leaves the values unchanged.
            binding.ReaderQuotas = new System.Xml.XmlDictionaryReaderQuotas
            {
                MaxArrayLength = int.MaxValue,
                MaxDepth = 32,
                MaxStringContentLength = int.MaxValue,
                MaxBytesPerRead = int.MaxValue,
                MaxNameTableCharCount = int.MaxValue
            };
        }

        /// <summary>
        /// The pipe version raises only the three size limits and keeps the reader quotas from
        /// MakeDefaultNetPipeBinding.
        /// </summary>
        private static void SetOptimalNetNamedPipeMessageLimits(NetNamedPipeBinding binding)
        {
            binding.MaxBufferPoolSize = int.MaxValue;
            binding.MaxBufferSize = int.MaxValue;
            binding.MaxReceivedMessageSize = int.MaxValue;
        }
    }
}
