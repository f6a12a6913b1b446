using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.ProjectLib;

namespace Project
{
    /// <summary>
    /// Manage the client comming from/going to the device
    /// whatever their running location.
    /// Contains no logic of any type for communication.
    /// </summary>
    internal class ProxyClientManager
    {
        #region Members

        public event EventHandler ProxyClientAdded;
        public event EventHandler ProxyClientRemoved;
        public event EventHandler ProxyClientCommsDown;

        /// <summary>
        /// Only clients whose Details.Type is in this set are accepted by AddProxyClient; any other
        /// type is traced as Critical and dropped.
        /// </summary>
        private readonly HashSet<ComponentType> supportedTypes = new HashSet<ComponentType>
        {
            ComponentType.HttpClient, ComponentType.NativeClient, ComponentType.DualityWebServer
        };

        /// <summary>
        /// Keyed by ProxyClient.UniqueId, so at most one client is held per id; re-adding the same
        /// id replaces the earlier one.
        /// </summary>
        private readonly Dictionary<Guid, ProxyClient> proxyClients = new Dictionary<Guid, ProxyClient>();
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("ProxyClientConnections", SourceLevels.Warning, true, false);

        #endregion Members

        /// <summary>
        /// Return the first proxy client that matchs the criteria.
        /// Match on unique guid.
        /// </summary>
        /// <param name="proxyUniqueId"></param>
        /// <returns></returns>
        public ProxyClient GetProxyClientFromGuid(Guid proxyUniqueId)
        {
            // A linear scan over the values; it gives the same client as a dictionary lookup by
            // this key, since each entry is stored under its own UniqueId.
            var proxy = proxyClients.Values.FirstOrDefault(client => client.UniqueId == proxyUniqueId);
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetProxyClientFromGuid returns {0}", proxy != null ? proxy.Details.ToString() : "null");
            return proxy;
        }

        /// <summary>
        /// The list of proxies currently connected.
        /// </summary>
        /// <returns>the list of proxy current connected</returns>
        public List<ProxyClient> GetConnectedProxyClients()
        {
            // Clients that are disconnected or whose details are not user-visible are left out, so
            // this list can be shorter than GetAllProxyClients.
            return proxyClients.Values.Where(proxyClient => proxyClient.IsConnected && proxyClient.Details.IsUserVisible()).ToList();
        }

        /// <summary>
        /// Get all proxy, local as well as network
        /// </summary>
        /// <returns></returns>
        public List<ProxyClient> GetAllProxyClients()
        {
            return proxyClients.Values.ToList();
        }

        public List<ProxyClient> GetProxyClientsFromIpAddress(string ipAddress)
        {
            // Compared by exact string equality, so two spellings of the same address do not
            // match; an empty list is returned when nothing matches.
            return proxyClients.Values.Where(client => client.Details.IpAddress == ipAddress).ToList();
        }

        public void FireProxyClientCommsDown(IContextChannel channel)
        {
            // Only network clients carry a channel, so local clients are never matched here. The
            // client is disconnected but kept in the list, so it can be refreshed later by
            // AddProxyClient.
            var proxyClient = proxyClients.Values.OfType<NetworkClient>().FirstOrDefault(client => client.Channel == channel);
            if (proxyClient != null)
            {
                proxyClient.Disconnect();
                CallProxyClientChangeEvent(ProxyClientCommsDown, proxyClient);
            }
            // Channel is dereferenced here even when no client matched, so a null channel throws.
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "FireProxyClientCommsDown chan={0}, proxy={1}", channel.SessionId, proxyClient !=  null? proxyClient.Details.ToString():"null (not found)");
        }

        /// <summary>
        /// Removes the proxy client with the given unique id from the current proxyclient list.
        /// </summary>
        /// <param name="guid">the unique id of the proxy to be deleted</param>
        public void RemoveProxyClientWithGuid(Guid guid)
        {
            ProxyClient proxyClient;
            if (proxyClients.TryGetValue(guid, out proxyClient))
            {
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "RemoveProxyClientWithGuid called with {0} {1}", guid, proxyClient.Details);
                // Disconnect, then remove, then notify, then dispose: handlers of
                // ProxyClientRemoved still get a client that is not yet disposed, and it is
                // already gone from the list.
                proxyClient.Disconnect();
                proxyClients.Remove(guid);
                CallProxyClientChangeEvent(ProxyClientRemoved, proxyClient);
                proxyClient.Dispose();
            }
            else
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "RemoveProxyClientWithGuid did not find any client with {0}", guid);
        }

        /// <summary>
        /// Remove all remote clients.
        /// </summary>
        public void RemoveAllNetworkClients()
        {
            // A copy is taken because RemoveProxyClientWithGuid changes the dictionary, and
            // enumerating it directly while removing would throw.
            var networkClients = proxyClients.Values.OfType<NetworkClient>().ToList();
            
            traceSource.TraceEvent(TraceEventType.Verbose, 0,"RemoveAllNetworkClients called with {0} remotes", networkClients.Count);

            foreach (var networkClient in networkClients)
            {
                // A network client that reports itself as local is kept.
                if (!networkClient.Details.IsLocal) 
                    RemoveProxyClientWithGuid(networkClient.UniqueId);
            }
        }

        #region Debug Tool

        internal void DumpProxyClients()
        {
            foreach (var client in GetAllProxyClients())
            {
                Console.WriteLine("{0} {1}",  client is LocalClient? "AppLocal":"Network ", client.ToString());
            }
        }

        #endregion Debug Tool

        internal void AddProxyClient(ProxyClient proxyClient)
        {
            if (!CanDealWithType(proxyClient))
            {
                traceSource.TraceEvent(TraceEventType.Critical, 0,"AddProxyClient: Cannot deal with this proxy type {0} yet", proxyClient.Details.Type);
                return;
            }

            // The earlier instance with this id is disconnected and disposed before being
            // replaced, and no Removed event is raised for it; only Added fires.
            if (proxyClients.ContainsKey(proxyClient.UniqueId))
            {
                var lastClient = proxyClients[proxyClient.UniqueId];
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "AddProxyClient: refreshing already present client {0}", lastClient);
                lastClient.Disconnect();
                lastClient.Dispose();
            }

            proxyClients[proxyClient.UniqueId] = proxyClient;
            traceSource.TraceEvent(TraceEventType.Verbose, 0,"AddProxyClient called with client {0}", proxyClient.Details);
            CallProxyClientChangeEvent(ProxyClientAdded, proxyClient);
        }

        private bool CanDealWithType(ProxyClient proxyClient)
        {
            return supportedTypes.Contains(proxyClient.Details.Type);
        }

        private void CallProxyClientChangeEvent(EventHandler handler, ProxyClient proxyClient)
        {
            // ReSharper disable once AssignNullToNotNullAttribute
            try
            {
                // A throwing handler is caught here, so a faulty subscriber cannot break the add
                // or remove that raised the event. The exception is traced at Error.
                if (handler != null) handler(proxyClient, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,"CallProxyClientChangeEvent threw {0}", ex);
            }
        }
    }
}
