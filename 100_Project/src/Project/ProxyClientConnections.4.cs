/*
 * Keeps the server's proxy clients in a dictionary keyed by UniqueId and raises ProxyClientAdded,
 * ProxyClientRemoved and ProxyClientCommsDown as clients are added, replaced, removed or lose
 * their channel. Adding filters clients by component type and replaces any client with the same
 * id. Removing cancels the client's current request, takes it out of the dictionary, raises the
 * event and then disposes it, in that order. All three events go through
 * CallProxyClientChangeEvent, which passes the proxy client as sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.ProjectLib;

namespace Project
{
    /// <summary>
    /// Proxy clients connect to servers. They are stored here
    /// </summary>
    class ProxyClientConnections
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ProxyClientConnections", System.Diagnostics.SourceLevels.Warning);
        public event EventHandler ProxyClientAdded;
        public event EventHandler ProxyClientRemoved;
        public event EventHandler ProxyClientCommsDown;
        /// <summary>
        /// AddProxyClient accepts only these five component types; any other type is logged and
        /// ignored.
        /// </summary>
        private readonly HashSet<ComponentType> supportedTypes = new HashSet<ComponentType>{ComponentType.Audio, ComponentType.Machine, ComponentType.Display, ComponentType.Touch, ComponentType.AudioNetworkGatewayClient};
        private readonly Dictionary<Guid, ProxyClient> clients = new Dictionary<Guid, ProxyClient>();

        public ProxyClient GetProxyClientFromGuid(Guid uniqueId)
        {
            // Scans the values rather than looking up the key, and gives null when no client has
            // this id.
            var proxyClient = clients.Values.FirstOrDefault(client => client.UniqueId == uniqueId);
            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "GetProxyClientFromGuid returns {0}", proxyClient != null ? proxyClient.Details.ToString() : "null");
            return proxyClient;
        }

        public List<ProxyClient> GetReadyAssignedClients()
        {
            // Only clients whose comms are ready and whose details report AssignedToData() are
            // returned.
            return clients.Values.Where(client => client.CommsReady && client.Details.AssignedToData()).ToList();
        }

        public List<ProxyClient> GetAllClients()
        {
            return clients.Values.ToList();
        }

        public List<ProxyClient> GetClientsAtIpAddress(string ipAddress)
        {
            return clients.Values.Where(client => client.Details.IpAddress == ipAddress).ToList();
        }

        public void FireProxyClientCommsDown(System.ServiceModel.IContextChannel channel)
        {
             // find the proxy client associated with the channel - remove if it is found:
            ProxyClient proxyClient = clients.Values.OfType<BookmarkSettingsActivityService>().FirstOrDefault(client => ReferenceEquals(client.DeployDockingPane, channel));

            // Only clients of type BookmarkSettingsActivityService are searched, matched by
            // reference between DeployDockingPane and the channel. The client stays in the
            // dictionary: only its request is cancelled and the CommsDown event raised.
            if (proxyClient != null)
            {
                proxyClient.CancelAnyCurrentRequest();
                CallProxyClientChangeEvent(ProxyClientCommsDown, proxyClient);
            }
            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "FireProxyClientCommsDown chan={0}, proxy={1}", channel.SessionId, proxyClient != null ? proxyClient.Details.ToString() : "null (not found)");
        }

        public void RemoveProxyClientWithGuid(Guid uniqueId)
        {
            ProxyClient proxyClient;
            // now remove it from the collection of proxy clients:
            if (clients.TryGetValue(uniqueId, out proxyClient))
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RemoveProxyClientWithGuid called with {0} {1}", uniqueId, proxyClient.Details);
                proxyClient.CancelAnyCurrentRequest();
                clients.Remove(uniqueId);
                // Handlers of ProxyClientRemoved get a client that is already out of the
                // dictionary but not yet disposed.
                CallProxyClientChangeEvent(ProxyClientRemoved, proxyClient);
                proxyClient.Dispose();
                return;
            }
            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RemoveProxyClientWithGuid did not find any client with {0}", uniqueId);
        }

        public void RemoveAllNetworkClients()
        {
            // make a copy of the proxy clients in a list - it may be that we need to modify the "clients" dictionary:
            var networkClients = clients.Values.OfType<BookmarkSettingsActivityService>().ToList();
            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RemoveAllNetworkClients called with {0} remotes", networkClients.Count);
            // The list copy lets RemoveProxyClientWithGuid change the dictionary without breaking
            // this loop, because changing it while enumerating clients.Values would throw. Local
            // clients are skipped.
            foreach (var proxyClient in networkClients)
            {
                if (!proxyClient.Details.IsLocal)
                {
                    RemoveProxyClientWithGuid(proxyClient.UniqueId);
                }
            }
        }

        internal void DumpClients()
        {
            foreach (var proxyClient in GetAllClients())
            {
                Console.WriteLine("{0} {1}", proxyClient is WindowStackActivityService ? "AppLocal" : "Network ", proxyClient.ToString());
            }
        }

        internal void AddProxyClient(ProxyClient proxyClient)
        {
            if (!IsSupportedType(proxyClient))
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "AddProxyClient: Cannot deal with this proxy type {0} yet", proxyClient.Details.Type);
                return;
            }
            // A client with the same UniqueId is cancelled and disposed, then overwritten. Only
            // ProxyClientAdded is raised; ProxyClientRemoved is never raised for the old client.
            if (clients.ContainsKey(proxyClient.UniqueId))
            {
                var existing = clients[proxyClient.UniqueId];
                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "AddProxyClient: refreshing already present client {0}", existing);

                existing.CancelAnyCurrentRequest();
                existing.Dispose();
            }
            clients[proxyClient.UniqueId] = proxyClient;
            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "AddProxyClient called with client {0}", proxyClient.Details);
            CallProxyClientChangeEvent(ProxyClientAdded, proxyClient);
        }

        private bool IsSupportedType(ProxyClient proxyClient)
        {
            return supportedTypes.Contains(proxyClient.Details.Type);
        }

        /// <summary>
        /// Handler exceptions are swallowed and logged at Warning level so one subscriber
        /// cannot break add or remove.
        /// </summary>
        private void CallProxyClientChangeEvent(EventHandler handler, ProxyClient proxyClient)
        {
            try
            {
                // If one subscriber throws, subscribers after it in the invocation list are not
                // called for this event.
                if (handler != null) handler(proxyClient, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "CallProxyClientChangeEvent threw {0}", ex);
            }
        }
    }
}
