using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using PRIRORA.NetworkClientManagerLib;
using PRIRORA.NetworkServiceManagerLib;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Remote.Services.Logicals;
using PRIRORA.Tests.NetworkServiceManager;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.Tests.SolraLorNetworkClientServices
{
    /// <summary>
    /// The part as the program starts it: its assembly composed for the bootstrap components,
    /// which open every service it describes on the loopback address.
    /// </summary>
    public sealed class ClientServicesFixture : IDisposable
    {
        private readonly CompositionContainer m_container;
        private readonly List<ManagedService> m_opened;

        public ClientServicesFixture()
        {
            LoopbackHostProvider.Install();
            List<ManagedService> before = NetworkServiceManagerLib.NetworkServiceManager.Instance.GetServiceList();
            m_container = new CompositionContainer(new AssemblyCatalog(typeof(LogicalsFilteringExtensions).Assembly));
            m_container.ComposeParts(new InitComponentImporter<IServerBootstrapComponent>());
            m_opened = NetworkServiceManagerLib.NetworkServiceManager.Instance.GetServiceList().Except(before).ToList();
        }

        /// <summary>
        /// The net.tcp address the service of the contract listens at, or null.
        /// </summary>
        public Uri AddressOf<TContract>()
        {
            string address = m_opened.Where(service => service.ServiceTypeName == typeof(TContract).ToString() && service.ServiceAvailable)
                .SelectMany(service => service.BaseAddresses)
                .FirstOrDefault(baseAddress => baseAddress.StartsWith(Uri.UriSchemeNetTcp));
            return address == null ? null : new Uri(address);
        }

        public TResult Call<TContract, TResult>(Func<TContract, TResult> call) where TContract : class, IKeepAlive
        {
            var client = new SimplexManagedClient<TContract>(AddressOf<TContract>(), false, ServiceBindingsBuilder.BuildClientTcpBinding());
            // Under load, Mono's net.tcp listener now and then fails a connection's opening: connect again.
            for (int attempt = 0; attempt < 3 && !client.ConnectedOk; attempt++)
            {
                Thread.Sleep(200);
                client = new SimplexManagedClient<TContract>(AddressOf<TContract>(), false, ServiceBindingsBuilder.BuildClientTcpBinding());
            }
            try
            {
                lock (client.ClientLock)
                {
                    return call(client.Client);
                }
            }
            finally
            {
                client.Close();
            }
        }

        /// <summary>
        /// A call on the query service, whose contract is a duplex one.
        /// </summary>
        public TResult Query<TResult>(Func<INetQueryService, TResult> call)
        {
            using (var callback = new NetQueryServiceCallback())
            {
                return Query(callback, call);
            }
        }

        /// <summary>
        /// A call on the query service, whose calls back reach the callback given.
        /// </summary>
        public TResult Query<TResult>(NetQueryServiceCallback callback, Func<INetQueryService, TResult> call)
        {
            {
                // Calls back are served on the channel's own threads, not posted to the test's context.
                SynchronizationContext context = SynchronizationContext.Current;
                SynchronizationContext.SetSynchronizationContext(null);
                DuplexManagedClient<INetQueryService, INetQueryServiceCallback> client;
                try
                {
                    client = new DuplexManagedClient<INetQueryService, INetQueryServiceCallback>(callback, AddressOf<INetQueryService>(), null, ServiceBindingsBuilder.BuildClientTcpBinding());
                    // As in Call: under load a connection's opening now and then fails, connect again.
                    for (int attempt = 0; attempt < 3 && !client.ConnectedOk; attempt++)
                    {
                        client.Abort();
                        Thread.Sleep(200);
                        client = new DuplexManagedClient<INetQueryService, INetQueryServiceCallback>(callback, AddressOf<INetQueryService>(), null, ServiceBindingsBuilder.BuildClientTcpBinding());
                    }
                }
                finally
                {
                    SynchronizationContext.SetSynchronizationContext(context);
                }

                try
                {
                    lock (client.ClientLock)
                    {
                        return call(client.Client);
                    }
                }
                finally
                {
                    // Under Mono a duplex client cannot close cleanly.
                    client.Abort();
                }
            }
        }

        public void Dispose()
        {
            foreach (ManagedService service in m_opened)
            {
                service.CloseService();
            }

            m_container.Dispose();
        }
    }
}
