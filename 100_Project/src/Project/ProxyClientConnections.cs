/*
 * Keeps the registry of connected client proxies keyed by their unique Guid, and raises
 * ProxyClientAdded, ProxyClientRemoved and ProxyClientCommsDown with the affected proxy as sender.
 * AddProxyClient accepts only the five supported component types and replaces any proxy with the
 * same Guid. Network proxies (IconDesignerSymbolSite) also have their operation context stored in
 * a keep-alive manager, which removal clears. Before a proxy leaves the registry or its comms
 * drop, any current request on it is cancelled first.
 */
namespace Project
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.ServiceModel;
    using PRIRORA.NetworkServiceManagerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;
    using PRIRORA.Severity;

    internal class ProxyClientConnections
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ProxyClientConnections", SourceLevels.Warning);

        public event EventHandler ProxyClientAdded;

        public event EventHandler ProxyClientRemoved;

        public event EventHandler ProxyClientCommsDown;

        private readonly HashSet<ComponentType> supportedTypes = new HashSet<ComponentType>() { ComponentType.RemoteTransferClient, ComponentType.IpMonitorClient, ComponentType.MatrixClient, ComponentType.TransferAgent, ComponentType.Gpio };
        private readonly Dictionary<Guid, ProxyClient> clients = new Dictionary<Guid, ProxyClient>();

        /// <summary>
        /// Only network proxies get entries here, stored in AddProxyClient and removed in
        /// RemoveProxyClientWithGuid.
        /// </summary>
        private readonly OperationContextManagerWithKeepAlive<Guid, IProjectServiceCallback> operationContexts = new OperationContextManagerWithKeepAlive<Guid, IProjectServiceCallback>(TimeSpan.FromSeconds(45));

        public ProxyClient GetProxyClientFromGuid(Guid guid)
        {
            // Scans the values and matches each proxy's UniqueId, which is also its key; returns
            // null when none matches.
            ProxyClient clientToReturn = clients.Values.FirstOrDefault(client => client.UniqueId == guid);

            trace.TraceEvent(TraceEventType.Information, 0, "GetProxyClientFromGuid returns {0}", clientToReturn != null ? clientToReturn.Details.ToString() : "null");

            return clientToReturn;
        }

        public List<ProxyClient> GetReadyAssignedClients()
        {
            return clients.Values.Where(client => client.CommsReady && client.Details.AssignedToData()).ToList();
        }

        public List<ProxyClient> GetAllClients()
        {
            return clients.Values.ToList();
        }

        public List<ProxyClient> GetClientsWithIpAddress(string ipAddress)
        {
            return clients.Values.Where(client => client.Details.IpAddress == ipAddress).ToList();
        }

        public void FireProxyClientCommsDown(IContextChannel channel)
        {
            // Matches by reference: the proxy whose ChangeCommand is this very channel object.
            // Non-network proxies are never considered, and no event is raised when none matches.
            IconDesignerSymbolSite thisProxyClient = clients.Values.OfType<IconDesignerSymbolSite>().FirstOrDefault(client => ReferenceEquals(client.ChangeCommand, channel));

            if (thisProxyClient != null)
            {
                thisProxyClient.CancelAnyCurrentRequest();
                CallProxyClientChangeEvent(ProxyClientCommsDown, thisProxyClient);
            }

            trace.TraceEvent(TraceEventType.Information, 0, "FireProxyClientCommsDown chan={0}, proxy={1}", channel.SessionId, thisProxyClient != null ? thisProxyClient.Details.ToString() : "null (not found)");
        }

        public void RemoveProxyClientWithGuid(Guid guid)
        {
            if (clients.TryGetValue(guid, out ProxyClient client))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "RemoveProxyClientWithGuid called with {0} {1}", guid, client.Details);

                // Order matters for handlers: the proxy is already out of the registry when
                // ProxyClientRemoved fires, but it is disposed only after the handlers return.
                client.CancelAnyCurrentRequest();
                clients.Remove(guid);
                if (client is IconDesignerSymbolSite)
                {
                    operationContexts.RemoveOperationContext(guid);
                }

                CallProxyClientChangeEvent(ProxyClientRemoved, client);

                client.Dispose();
            }
            else
            {
                trace.TraceEvent(TraceEventType.Information, 0, "RemoveProxyClientWithGuid did not find any client with {0}", guid);
            }
        }

        public void RemoveAllNetworkClients()
        {
            // Copied to a list first because RemoveProxyClientWithGuid removes from the
            // dictionary, which cannot change while it is being enumerated. Local network proxies
            // are skipped.
            var networkClients = clients.Values.OfType<IconDesignerSymbolSite>().ToList();

            trace.TraceEvent(TraceEventType.Information, 0, "RemoveAllNetworkClients called with {0} remotes", networkClients.Count);

            foreach (var networkClient in networkClients)
            {
                if (!networkClient.Details.IsLocal)
                {
                    RemoveProxyClientWithGuid(networkClient.UniqueId);
                }
            }
        }

        internal void DumpClients()
        {
            List<ProxyClient> clientsList = GetAllClients();
            foreach (ProxyClient client in clientsList)
            {
                Console.WriteLine("{0} {1}", client is SymbolSetSymbolSite ? "AppLocal" : "Network ", client.ToString());
            }
        }

        /// <summary>
        /// Throws InvalidOperationException for an unsupported type before touching the registry.
        /// </summary>
        internal void AddProxyClient(ProxyClient proxyClient)
        {
            if (!IsSupportedType(proxyClient))
            {
                trace.TraceEvent(TraceEventType.Error, 0, "AddProxyClient: Cannot deal with this proxy type {0} yet", proxyClient.Details.Type);
                throw new InvalidOperationException("Bad client app component type");
            }

            // A proxy with the same Guid is cancelled and disposed, then overwritten below;
            // ProxyClientRemoved is not raised for it, only ProxyClientAdded for the new one.
            if (clients.ContainsKey(proxyClient.UniqueId))
            {
                var clientAlreadyPresent = clients[proxyClient.UniqueId];
                trace.TraceEvent(TraceEventType.Information, 0, "AddProxyClient: refreshing already present client {0}", clientAlreadyPresent);
                clientAlreadyPresent.CancelAnyCurrentRequest();
                clientAlreadyPresent.Dispose();
            }

            // A second proxy with the same data index, type and machine only triggers a warning;
            // both stay registered.
            var clientAlreadyFound = clients.Values.FirstOrDefault(client =>
                Equals(client.Details.DataIndex, proxyClient.Details.DataIndex) &&
                Equals(client.Details.Type, proxyClient.Details.Type) &&
                Equals(client.Details.MachineName, proxyClient.Details.MachineName));
            if (clientAlreadyFound != null)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, $"AddProxyClient: adding a client whose details match existing client {clientAlreadyFound.Details}");
            }

            clients[proxyClient.UniqueId] = proxyClient;

            // Store the operationContext (if this client has one) so that we can 
            // store callback data on the client
            var networkClient = proxyClient as IconDesignerSymbolSite;
            if (networkClient != null)
            {
                operationContexts.StoreOperationContext(networkClient.UniqueId, networkClient.CurrentContext);
            }

            trace.TraceEvent(TraceEventType.Information, 0, "AddProxyClient called with client {0}", proxyClient.Details);

            CallProxyClientChangeEvent(ProxyClientAdded, proxyClient);
        }

        private bool IsSupportedType(ProxyClient proxyClient)
        {
            return supportedTypes.Contains(proxyClient.Details.Type);
        }

        private void CallProxyClientChangeEvent(EventHandler handler, ProxyClient proxyClient)
        {
            try
            {
                // Exceptions from a handler are logged and swallowed so registry changes complete;
                // with several subscribers, one that throws stops the later ones from being
                // called.
                handler?.Invoke(proxyClient, EventArgs.Empty);
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "CallProxyClientChangeEvent threw {0}", e);
            }
        }
    }
}
