using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using PRIRORA.Severity;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// The proxy clients the server knows, keyed by their unique id. Raises ProxyClientAdded,
    /// ProxyClientRemoved and ProxyClientCommsDown with the proxy client as sender, in
    /// subscription order. The owner (ProxyClientsManager) serialises access with its own lock.
    /// </summary>
    internal class ClientList
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ClientList", SourceLevels.Warning);

        private readonly Dictionary<Guid, ProxyClient> clients = new Dictionary<Guid, ProxyClient>();

        public event EventHandler ProxyClientAdded;

        public event EventHandler ProxyClientRemoved;

        public event EventHandler ProxyClientCommsDown;

        public ProxyClient GetClient(Guid uniqueId)
        {
            clients.TryGetValue(uniqueId, out ProxyClient client);
            return client;
        }

        public List<ProxyClient> GetAllClients()
        {
            return clients.Values.ToList();
        }

        /// <summary>
        /// The clients that can be talked to now.
        /// </summary>
        public List<ProxyClient> GetConnectedClients()
        {
            return clients.Values.Where(client => client.CommsReady).ToList();
        }

        /// <summary>
        /// A client that comes again under the same id replaces (and disposes) the one held.
        /// </summary>
        public void Add(ProxyClient proxyClient)
        {
            if (clients.TryGetValue(proxyClient.UniqueId, out ProxyClient present))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "Add: refreshing already present client {0}", present);
                present.CancelAnyCurrentRequest();
                present.Dispose();
            }

            clients[proxyClient.UniqueId] = proxyClient;
            trace.TraceEvent(TraceEventType.Information, 0, "Add called with client {0}", proxyClient.Details);
            Raise(ProxyClientAdded, proxyClient);
        }

        /// <summary>
        /// Handlers see the client already gone from the list but not yet disposed.
        /// </summary>
        public void Remove(Guid uniqueId)
        {
            if (clients.TryGetValue(uniqueId, out ProxyClient client))
            {
                client.CancelAnyCurrentRequest();
                clients.Remove(uniqueId);
                Raise(ProxyClientRemoved, client);
                client.Dispose();
            }
            else
            {
                trace.TraceEvent(TraceEventType.Information, 0, "Remove did not find any client with {0}", uniqueId);
            }
        }

        /// <summary>
        /// The remote client whose channel this is has lost its connection.
        /// </summary>
        public void ChannelDisconnected(IContextChannel channel)
        {
            RemoteProxyClient client = clients.Values.OfType<RemoteProxyClient>().FirstOrDefault(c => ReferenceEquals(c.ReplacePage, channel));
            if (client != null)
            {
                client.CancelAnyCurrentRequest();
                Raise(ProxyClientCommsDown, client);
            }

            trace.TraceEvent(TraceEventType.Information, 0, "ChannelDisconnected proxy={0}", client != null ? client.Details.ToString() : "null (not found)");
        }

        /// <summary>
        /// After the host's address changed, the local clients are announced again so that their
        /// data assignments are made under the new address.
        /// </summary>
        public void UpdateLocalClients()
        {
            foreach (LocalProxyClient client in clients.Values.OfType<LocalProxyClient>().ToList())
            {
                Raise(ProxyClientAdded, client);
            }
        }

        public void Dump()
        {
            foreach (ProxyClient client in GetAllClients())
            {
                Console.WriteLine("{0} {1}", client is LocalProxyClient ? "AppLocal" : "Network ", client);
            }
        }

        private static void Raise(EventHandler handler, ProxyClient proxyClient)
        {
            try
            {
                handler?.Invoke(proxyClient, EventArgs.Empty);
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "ClientList event handler threw {0}", e);
            }
        }
    }
}
