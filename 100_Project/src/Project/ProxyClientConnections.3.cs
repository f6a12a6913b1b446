/*
 * Keeps the registry of proxy clients keyed by Guid and raises added, removed and comms-down
 * events as they change. Clients that are NodeContextGroupAttribute also have their CurrentContext
 * stored under the same Guid in a keep-alive operation context manager, and that entry is dropped
 * again when the client is removed. Adding checks the type, disposes any client already held under
 * that Guid, warns on matching details, stores the client and then raises ProxyClientAdded.
 * Removing cancels the current request, drops the entry, raises ProxyClientRemoved and only then
 * disposes the client.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.NetworkServiceManagerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;

namespace Project 
{
    class ProxyClientConnections
    {
        /// <summary>
        /// Only these component types pass IsSupportedType, and AddProxyClient throws for any
        /// other.
        /// </summary>
        private readonly HashSet<ComponentType> supportedTypes = new HashSet<ComponentType>
                                                                     {
                                                                         ComponentType.RemControl, ComponentType.AppLocal, 
                                                                         ComponentType.AudioServer, ComponentType.AcilaryApp, ComponentType.NetworkWatchdog
                                                                     };
        /// <summary>
        /// Keyed by UniqueId, so storing a client under an existing Guid replaces the old one.
        /// </summary>
        private readonly Dictionary<Guid, ProxyClient> clients = new Dictionary<Guid, ProxyClient>();

        /// <summary>
        /// Entries exist only for NodeContextGroupAttribute clients and share the Guid keys of
        /// clients; the manager is built with a 45-second TimeSpan.
        /// </summary>
        private readonly OperationContextManagerWithKeepAlive<Guid, IProjectServiceCallback> operationContexts =
            new OperationContextManagerWithKeepAlive<Guid, IProjectServiceCallback>(TimeSpan.FromSeconds(45));

        #region Public events - tell users client state changed

        // Fired when a client is added (which may just mean reconfigured)
        public event EventHandler ProxyClientAdded;

        // Fired when a client is removed (which may just mean reconfigured)
        public event EventHandler ProxyClientRemoved;

        // Fired when a particular client state changes 
        public event EventHandler ProxyClientCommsDown;

        #endregion

        static readonly SeverityTraceSource Trace = new SeverityTraceSource("ProxyClientConnections", SourceLevels.Warning);

        #region Public interface

        public ProxyClient GetProxyClientFromGuid(Guid unique)
        {
            // This is a linear scan of the values by UniqueId, returning null when nothing
            // matches.
            var client = clients.Values.FirstOrDefault(c => c.UniqueId == unique);
            Trace.TraceEvent(TraceEventType.Information, 0, "GetProxyClientFromGuid returns {0}", client != null ?client.Details.ToString() : "null");
            return client;
        }

        public List<ProxyClient> GetReadyAssignedClients()
        {
            // Returns a new list holding only clients with CommsReady set whose details report
            // AssignedToData.
            return clients.Values.Where(c => c.CommsReady && c.Details.AssignedToData())
            .ToList();
            
        }

        public List<ProxyClient> GetAllProxyClients()
        {
            // Returns a copy, so callers may add or remove clients while iterating the result.
            return clients.Values.ToList();
        }

        public List<ProxyClient> GetProxyClientsWithIp(string ipAddress)
        {
            // Uses exact string equality on the address, and the result is empty when nothing
            // matches.
            var matches = clients.Values.Where(c => c.Details.IpAddress == ipAddress);

            return (matches.ToList());
        }

        public void FireProxyClientCommsDown(System.ServiceModel.IContextChannel channel)
        {
            // Identify any Network client supporting the callback session we received notification about
            // ....and fire the requisite event if found
            var client = clients.Values.OfType<NodeContextGroupAttribute>().FirstOrDefault(c => c.AllocateXmlFile == channel);
            if (client != null)
            {
                // The client's request is cancelled before the event is raised, but the client
                // stays registered.
                client.CancelAnyCurrentRequest();
                CallProxyClientChangeEvent(ProxyClientCommsDown, client);
            }

            Trace.TraceEvent(TraceEventType.Information, 0, "FireProxyClientCommsDown chan={0}, proxy={1}", 
                                channel.SessionId, client != null ? client.Details.ToString() : "null (not found)");
        }

        public void RemoveProxyClientWithGuid(Guid unique)
        {
            ProxyClient client;

            // An unknown Guid is only logged; no event is raised and nothing is disposed.
            if (clients.TryGetValue(unique, out client))
            {
                Trace.TraceEvent(TraceEventType.Information, 0,
                    "RemoveProxyClientWithGuid called with {0} {1}", unique, client.Details);

                client.CancelAnyCurrentRequest();

                // The client leaves the dictionary before listeners are told, and it is disposed
                // only after they have run.
                clients.Remove(unique);

                if (client is NodeContextGroupAttribute)
                {
                    // Only network clients had a context stored by AddProxyClient, so only they
                    // need one removed.
                    operationContexts.RemoveOperationContext(unique);
                }

                CallProxyClientChangeEvent(ProxyClientRemoved, client);
                client.Dispose();
            }
            else
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "RemoveProxyClientWithGuid did not find any client with {0}", unique);
            }
        }

        public void RemoveAllNetworkClients()
        {
            // Create a copy of the list because it will be modified as we go through it
            var clientProxies = clients.Values.OfType<NodeContextGroupAttribute>().ToList();

            Trace.TraceEvent(TraceEventType.Information, 0, "RemoveAllNetworkClients called with {0} remotes", clientProxies.Count);

            foreach (var clientProxy in clientProxies)
            {
                // Local network clients are kept, and clients that are not
                // NodeContextGroupAttribute are never touched here.
                if (!clientProxy.Details.IsLocal)
                {
                    RemoveProxyClientWithGuid(clientProxy.UniqueId);
                }
            }
        }

        internal void DumpClients()
        {
            foreach (var proxyClient in GetAllProxyClients())
            {
                // ClientInvokerGroupAttribute clients print as AppLocal and every other client as
                // Network.
                Console.WriteLine("{0} {1}", proxyClient is ClientInvokerGroupAttribute ? "AppLocal" : "Network ", proxyClient);
            }
        }

        internal void AddProxyClient(ProxyClient client)
        {
            // An unsupported type throws before any state changes.
            if (!IsSupportedType(client))
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "AddProxyClient: Cannot deal with this proxy type {0} yet",
                                 client.Details.Type);
                throw new InvalidOperationException("Bad client app component type");
            }

            // Remove any client already present with same guid
            if (clients.ContainsKey(client.UniqueId))
            {
                var oldClient = clients[client.UniqueId];
                Trace.TraceEvent(TraceEventType.Information, 0, "AddProxyClient: refreshing already present client {0}", oldClient);
                oldClient.CancelAnyCurrentRequest();
                oldClient.Dispose();
            }

            // Warn if there's a clash of names
            var oldClientSameName = clients.Values.FirstOrDefault(c => object.Equals(c.Details.DataIndex, client.Details.DataIndex)
                                                                       && object.Equals(c.Details.Type, client.Details.Type)
                                                                       && object.Equals(c.Details.MachineName, client.Details.MachineName));
            // This check runs before the replacement, so a refreshed client with unchanged details
            // matches its own old entry; it only warns, and the client is still added.
            if (oldClientSameName != null)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, string.Format("AddProxyClient: adding a client whose details match existing client {0}", oldClientSameName.Details));

            }
                
            clients[client.UniqueId] = client;

            // Also store operation context by Guid so that we can send callback even when no actual request pending
            var networkClient = client as NodeContextGroupAttribute;
            if (networkClient != null)
            {
                // A context already held for this Guid is overwritten only when the new client is
                // a network client.
                operationContexts.StoreOperationContext(networkClient.UniqueId, networkClient.CurrentContext);
            }

            Trace.TraceEvent(TraceEventType.Information, 0, "AddProxyClient called with client {0}", client.Details);

            CallProxyClientChangeEvent(ProxyClientAdded, client);
        }

        #endregion

        #region Support functions

        // Sanity check that we were created with a proxy type that we know how to deal with
        private bool IsSupportedType(ProxyClient client)
        {
            return supportedTypes.Contains(client.Details.Type);
        }

        // Raise an event to tell listeners the client state has changed
        private void CallProxyClientChangeEvent(EventHandler handler, ProxyClient client)
        {
            try
            {
                // The handler is null when nothing is subscribed. An exception from a handler is
                // logged and swallowed, which skips any later handlers but lets the add or remove
                // finish.
                if (handler != null)
                {
                    handler.Invoke(client, EventArgs.Empty);
                }
            }
            catch (Exception e)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "CallProxyClientChangeEvent threw {0}", e);
            }
        }

        #endregion
    }
}
