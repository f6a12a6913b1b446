using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using PRIRORA.NetworkServiceManagerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;

namespace Project
{
    /// <summary>
    /// Manages all the proxy client objects for all the connected client apps, whether on local machine, or off it across
    /// the network.
    /// </summary>
    internal class ProxyClientConnections
    {
        /// <summary>
        /// Trace source that hooks to the main severity logger at warning level.
        /// </summary>
        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource("ProxyClientConnections", System.Diagnostics.SourceLevels.Warning);


        /// <summary>
        /// Client component types we support networked proxy clients for.
        /// </summary>
        private readonly HashSet<ComponentType> supportedComponentTypes = new HashSet<ComponentType>
                                                               {
                                                                   ComponentType.AudioServer,
                                                                   ComponentType.AudioClient,
                                                                   ComponentType.LtcClient,
                                                                   ComponentType.IsolatedLiveApp,
                                                                   ComponentType.RemoteControl
                                                               };


        /// <summary>
        /// All proxy clients, keyed by their unique id.
        /// </summary>
        private readonly Dictionary<Guid, ProxyClient> proxyClients = new Dictionary<Guid, ProxyClient>();


        /// <summary>
        /// Contexts for remote clients, keep open to be able to call them back.
        /// </summary>
        private readonly OperationContextManagerWithKeepAlive<Guid, IProjectServiceCallback> operationContexts =
            new OperationContextManagerWithKeepAlive<Guid, IProjectServiceCallback>(TimeSpan.FromSeconds(45));


        /// <summary>
        /// A new client app has been added.
        /// </summary>
        public event EventHandler ProxyClientAdded;


        /// <summary>
        /// A client app has been removed.
        /// </summary>
        public event EventHandler ProxyClientRemoved;


        /// <summary>
        /// A remote client app's comms have gone down.
        /// </summary>
        public event EventHandler ProxyClientCommsDown;


        /// <summary>
        /// Return the ProxyClient that has the Guid, or null.
        /// </summary>
        public ProxyClient GetProxyClientFromGuid(Guid uniqueId)
        {
            // Searches all values rather than using the dictionary key. Returns null when no
            // client matches.
            var proxyClient = proxyClients.Values.FirstOrDefault(client => client.UniqueId == uniqueId);
            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "GetProxyClientFromGuid returns {0}", proxyClient != null ? proxyClient.Details.ToString() : "null");
            return proxyClient;
        }


        /// <summary>
        /// Return the list of ProxyClients that are assigned to data and whose comms are up.
        /// </summary>
        public List<ProxyClient> GetReadyAssignedClients()
        {
            // Returns a new list, so callers can iterate over it while clients are added or
            // removed.
            return proxyClients.Values.Where(client => client.CommsReady && client.Details.AssignedToData()).ToList();
        }

        /// <summary>
        /// Return the list of all ProxyClients.
        /// </summary>
        public List<ProxyClient> GetAllProxyClients()
        {
            return proxyClients.Values.ToList();
        }

        /// <summary>
        /// Gets the ProxyClients on the given IP address.
        /// </summary>
        public List<ProxyClient> GetProxyClientsOnIpAddress(string ipAddress)
        {
            return proxyClients.Values.Where(client => client.Details.IpAddress == ipAddress).ToList();
        }


        /// <summary>
        /// Client app has disconnected from the server.
        /// </summary>
        public void FireProxyClientCommsDown(IContextChannel channel)
        {
            // Only network clients are searched, matched on channel identity. If none matches,
            // nothing is fired, but the call is still logged.
            var proxyClient = proxyClients.Values.OfType<NetworkProxyClient>().FirstOrDefault(client => client.Channel == channel);
            if (proxyClient != null)
            {
                // Any pending request is cancelled before handlers run, so they never see it
                // outstanding.
                proxyClient.CancelAnyCurrentRequest();
                CallProxyClientChangeEvent(ProxyClientCommsDown, proxyClient);
            }

            // This call reads channel.SessionId, so channel must not be null.
            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "FireProxyClientCommsDown chan={0}, proxy={1}",
                             channel.SessionId,
                             proxyClient != null ? proxyClient.Details.ToString() : "null (not found)");
        }


        /// <summary>
        /// Remove the client that Guid matches.
        /// </summary>
        public void RemoveProxyClientWithGuid(Guid uniqueId)
        {
            if (proxyClients.TryGetValue(uniqueId, out var client))
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RemoveProxyClientWithGuid called with {0} {1}", uniqueId, client.Details);
                // The order is cancel, remove from the collection, drop the callback context,
                // notify, then dispose. Handlers therefore get a client that is no longer listed
                // but not yet disposed.
                client.CancelAnyCurrentRequest();
                proxyClients.Remove(uniqueId);
                if (client is NetworkProxyClient)
                {
                    operationContexts.RemoveOperationContext(uniqueId);
                }

                CallProxyClientChangeEvent(ProxyClientRemoved, client);
                client.Dispose();
            }
            else
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                                 "RemoveProxyClientWithGuid did not find any client with {0}", uniqueId);
            }
        }


        /// <summary>
        /// Remove all remote clients.
        /// </summary>
        public void RemoveAllNetworkClients()
        {
            // A snapshot list is needed because RemoveProxyClientWithGuid changes the dictionary
            // during the loop.
            var proxyClientRemoteGuiAppList = proxyClients.Values.OfType<NetworkProxyClient>().ToList();

            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                             "RemoveAllNetworkClients called with {0} remotes",
                             proxyClientRemoteGuiAppList.Count);

            foreach (var proxy in proxyClientRemoteGuiAppList)
            {
                // Network clients flagged as local are kept.
                if (!proxy.Details.IsLocal)
                {
                    RemoveProxyClientWithGuid(proxy.UniqueId);
                }
            }
        }


        /// <summary>
        /// Dump all proxy clients.
        /// </summary>
        internal void DumpProxyClients()
        {
            foreach (ProxyClient c in GetAllProxyClients())
            {
                Console.WriteLine("{0} {1}", c is LocalProxyClient ? "AppLocal" : "Network ",
                                  c.ToString());
            }
        }


        /// <summary>
        /// This proxy client has successfully connected to application, add it to the collection.
        /// </summary>
        internal void AddProxyClient(ProxyClient proxyClient)
        {
            // Unsupported types are logged and throw, and the client is never added.
            if (!IsSupportedType(proxyClient))
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                 "AddProxyClient: Cannot deal with this proxy type {0} yet",
                                 proxyClient.Details.Type);
                throw new InvalidOperationException("Bad client app component type");
            }

            // If we're adding a client that has already connected, stop any current request on the existing clients.
            if (proxyClients.ContainsKey(proxyClient.UniqueId))
            {
                // The entry with the same id is replaced. The old client is disposed, but no
                // removed event is raised for it.
                ProxyClient existingClient = proxyClients[proxyClient.UniqueId];

                Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                                 "AddProxyClient: refreshing already present client {0}",
                                 existingClient);
                existingClient.CancelAnyCurrentRequest();
                existingClient.Dispose();
            }

            // A client with the same data index, type and machine only causes a warning. Both stay
            // in the collection under their own ids.
            ProxyClient matchingClient = proxyClients.Values.FirstOrDefault(client => Equals(client.Details.DataIndex, proxyClient.Details.DataIndex) && Equals(client.Details.Type, proxyClient.Details.Type) && Equals(client.Details.MachineName, proxyClient.Details.MachineName));
            if (matchingClient != null)
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, string.Format("AddProxyClient: adding a client whose details match existing client {0}", matchingClient.Details));
            }

            // add/update the client
            proxyClients[proxyClient.UniqueId] = proxyClient;
            if (proxyClient is NetworkProxyClient remoteClient)
            {
                // The context is kept so the service can call the remote client back. It is
                // removed again in RemoveProxyClientWithGuid.
                operationContexts.StoreOperationContext(remoteClient.UniqueId, remoteClient.CurrentContext);
            }

            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "AddProxyClient called with client {0}",
                             proxyClient.Details);

            CallProxyClientChangeEvent(ProxyClientAdded, proxyClient);
        }


        /// <summary>
        /// Tell us whether the client is one we support as a proxy client for data.
        /// </summary>
        private bool IsSupportedType(ProxyClient proxyClient)
        {
            return supportedComponentTypes.Contains(proxyClient.Details.Type);
        }


        /// <summary>
        /// Call the event handler for the client change.
        /// </summary>
        private void CallProxyClientChangeEvent(EventHandler handler, ProxyClient proxyClient)
        {
            // Handler exceptions are logged and swallowed, so adding or removing a client still
            // completes.
            try
            {
                handler?.Invoke(proxyClient, EventArgs.Empty);
            }
            catch (Exception e)
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "CallProxyClientChangeEvent threw {0}", e);
            }
        }
    }
}
