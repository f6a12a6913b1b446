/*
 * Keeps the server's proxy clients in a dictionary keyed by UniqueId and announces changes through
 * the ProxyClientAdded, ProxyClientRemoved and ProxyClientCommsDown events. AddProxyClient admits
 * only four component types and replaces any entry with the same UniqueId, disposing the old
 * client. RemoveProxyClientWithGuid cancels, unregisters and disposes a client. Every event goes
 * through CallProxyClientChangeEvent, which passes the client as sender and keeps handler
 * exceptions from reaching the caller. The query methods return new lists, so callers can change
 * the router while iterating them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace Project
{
    internal class ClientRouter
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ProxyClientConnections", SourceLevels.Warning);
        public event EventHandler ProxyClientAdded;
        public event EventHandler ProxyClientRemoved;
        public event EventHandler ProxyClientCommsDown;

        /// <summary>
        /// AddProxyClient rejects any client whose Details.Type is not one of these four.
        /// </summary>
        private readonly HashSet<ComponentType> supportedTypes = new HashSet<ComponentType>
        {
            ComponentType.AudioServer, ComponentType.NetworkProcessor, ComponentType.MsgBrokerConsole, ComponentType.ProcessorPartner
        };
        /// <summary>
        /// Keyed by each client's UniqueId. AddProxyClient keeps key and UniqueId equal, which the
        /// value scan in GetProxyClientFromGuid relies on.
        /// </summary>
        private readonly Dictionary<Guid, ProxyClient> proxyClients = new Dictionary<Guid, ProxyClient>();

        public ProxyClient GetProxyClientFromGuid(Guid uniqueId)
        {
            var proxyClient = proxyClients.Values.FirstOrDefault(pc => pc.UniqueId == uniqueId);
            trace.TraceEvent(TraceEventType.Information, 0, "GetProxyClientFromGuid returns {0}", proxyClient != null ? proxyClient.Details.ToString() : "null");
            return proxyClient;
        }

        public List<ProxyClient> GetReadyDataClients()
        {
            return proxyClients.Values.Where(cr => cr.CommsReady && cr.Details.AssignedToData()).ToList();
        }

        public List<ProxyClient> GetAllProxyClients()
        {
            return proxyClients.Values.ToList();
        }

        public List<ProxyClient> GetProxyClientsWithIp(string ipAddress)
        {
            return proxyClients.Values.Where(cr => cr.Details.IpAddress == ipAddress).ToList();
        }

        public void FireProxyClientCommsDown(IContextChannel channel)
        {
            // Only DatabaseManagerConditionInfo clients can match a channel. The matched client
            // stays registered; only its pending request is cancelled and the event raised.
            var ctClient = proxyClients.Values.OfType<DatabaseManagerConditionInfo>().FirstOrDefault(cr => cr.CheckSelection == channel);
            if (ctClient != null)
            {
                ctClient.CancelAnyCurrentRequest();
                CallProxyClientChangeEvent(ProxyClientCommsDown, ctClient);
            }
            trace.TraceEvent(TraceEventType.Information, 0, "FireProxyClientCommsDown chan={0}, proxy={1}", channel.SessionId, ctClient != null ? ctClient.Details.ToString() : "null (not found)");
        }

        public void RemoveProxyClientWithGuid(Guid uniqueId)
        {
            ProxyClient client;
            if (proxyClients.TryGetValue(uniqueId, out client))
            {
                // Removes the client before raising ProxyClientRemoved, so handlers can no longer
                // find it through this router. It is disposed only after the handlers have run.
                trace.TraceEvent(TraceEventType.Information, 0, "RemoveProxyClientWithGuid called with {0} {1}", uniqueId, client.Details);
                client.CancelAnyCurrentRequest();
                proxyClients.Remove(uniqueId);
                CallProxyClientChangeEvent(ProxyClientRemoved, client);
                client.Dispose();
            }
            else
            {
                trace.TraceEvent(TraceEventType.Information, 0, "RemoveProxyClientWithGuid did not find any client with {0}", uniqueId);
            }
        }

        public void RemoveAllNetworkClients()
        {
            // The list is a snapshot because RemoveProxyClientWithGuid changes the dictionary,
            // which would break enumeration of its live Values. The logged count includes local
            // clients, which are kept.
            var networkClients = proxyClients.Values.OfType<DatabaseManagerConditionInfo>().ToList();
            trace.TraceEvent(TraceEventType.Information, 0, "RemoveAllNetworkClients called with {0} remotes", networkClients.Count);
            foreach (var proxy in networkClients)
            {
                if (!proxy.Details.IsLocal)
                {
                    RemoveProxyClientWithGuid(proxy.UniqueId);
                }
            }
        }

        internal void DumpClients()
        {
            foreach (var c in GetAllProxyClients())
            {
                // Clients of type MenuItemCollectionConditionInfo are labelled AppLocal, and all
                // others Network.
                Console.WriteLine("{0} {1}", (c is MenuItemCollectionConditionInfo) ? "AppLocal" : "Network ", c.ToString());
            }
        }

        internal void AddProxyClient(ProxyClient client)
        {
            if (!IsSupportedType(client))
            {
                trace.TraceEvent(TraceEventType.Error, 0, "AddProxyClient: Cannot deal with this proxy type {0} yet", client.Details.Type);
                return;
            }
            // A repeated UniqueId replaces the registered client: the old one is cancelled and
            // disposed first. ProxyClientAdded is raised for the new client either way.
            if (proxyClients.ContainsKey(client.UniqueId))
            {
                var oldProxy = proxyClients[client.UniqueId];
                trace.TraceEvent(TraceEventType.Information, 0, "AddProxyClient: refreshing already present client {0}", oldProxy);
                oldProxy.CancelAnyCurrentRequest();
                oldProxy.Dispose();
            }
            proxyClients[client.UniqueId] = client;
            trace.TraceEvent(TraceEventType.Information, 0, "AddProxyClient called with client {0}", client.Details);
            CallProxyClientChangeEvent(ProxyClientAdded, client);
        }

        private bool IsSupportedType(ProxyClient client)
        {
            return supportedTypes.Contains(client.Details.Type);
        }
        private void CallProxyClientChangeEvent(EventHandler handler, ProxyClient client)
        {
            // Handler exceptions are traced and swallowed so callers finish their bookkeeping. A
            // throwing subscriber still stops later subscribers of the same multicast delegate.
            try
            {
                var eventCopy = handler;
                if (eventCopy != null) eventCopy(client, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "CallProxyClientChangeEvent threw {0}", ex);
            }
        }
    }
}
