using System;
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Remote;
using PRIRORA.RemotingFramework;

namespace PRIRORA.SolraLor.ViewModels.Logicals
{
    /// <summary>
    /// The sub-host id providers the logical devices are read with, asked of the network query
    /// service once, on first use.
    /// </summary>
    internal sealed class LogicalsSubHostIdProviders
    {
        private const string IoDeviceProviderName = "IoDevice";

        private static readonly Lazy<LogicalsSubHostIdProviders> instance =
            new Lazy<LogicalsSubHostIdProviders>(() => new LogicalsSubHostIdProviders());

        public static LogicalsSubHostIdProviders Instance => instance.Value;

        private LogicalsSubHostIdProviders()
        {
            // The service answers null when it has no such provider: no sub-host names are known.
            IoDeviceSubHostIdProvider =
                Imports.Instance.AccessService<INetQueryService, SubHostIdProvider>(
                    service => service.GetSubHostIdProvider(IoDeviceProviderName))
                ?? new SubHostIdProvider(IoDeviceProviderName, new Dictionary<string, ushort>());
        }

        /// <summary>
        /// The sub-host ids of the I/O devices by name.
        /// </summary>
        public SubHostIdProvider IoDeviceSubHostIdProvider { get; }
    }
}
