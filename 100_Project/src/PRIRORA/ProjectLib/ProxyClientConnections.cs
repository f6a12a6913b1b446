using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using PRIRORA.NetworkTypes; //for ComponentType enum
using PRIRORA.NetworkServiceManagerLib; // for OperationContextManager
using PRIRORA.ProjectLib; //for ProxyClientDetails
using PRIRORA.Severity; //for SeverityTraceSource

namespace PRIRORA.ProjectLib
{
    //manages operation context state for a WCF service with connect/disconnect events
    //this class is Proxy Client Manager used at the backend to keep track of connected project editors, audio servers or anything else that shows up on the network
    internal class ProxyClientConnections
    { 
        //When proxy clients are connected we check their connection type against this hash of app types that are expected so we know they can contain data. 
        readonly HashSet<ComponentType> expectedComponentTypes =
            new HashSet<ComponentType>
                {
                    ComponentType.AudioServer,
                    ComponentType.FrontPanel,

                    ComponentType.AudioServerPreview,
                    ComponentType.SmallScreen,
                    ComponentType.MeterBridge,
                    ComponentType.AppManager,
                };

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("ProxyClientConnections", SourceLevels.Warning);

        public event EventHandler activeNames;
        public event EventHandler colorEnabled;
        public event EventHandler reasonInstance;

        // The main dictionary, a mapping between proxy unique ids and the actual clients
        readonly Dictionary<Guid, ProxyClient> proxyClients = new Dictionary<Guid, ProxyClient>();

        //the aggregated set of active operation contexts for all proxy clients
        //if a proxy client reconnects but uses the same unique id, then the last operation context will be used
        readonly OperationContextManagerWithKeepAlive<Guid, IProjectServiceCallback> operationContexts = new OperationContextManagerWithKeepAlive<Guid, IProjectServiceCallback>(TimeSpan.FromSeconds(45));

        public ProxyClientConnections()
        {            
        }

        public ProxyClient GetProxyClientFromGuid(Guid uniqueId)
        {
            // The dictionary is keyed by unique id, so this linear scan finds the same client as a
            // keyed lookup would; it returns null when no client has the id.
            ProxyClient proxyClient = proxyClients.Values.FirstOrDefault(client => client.UniqueId == uniqueId);
            traceSource.TraceEvent(TraceEventType.Information, 0, "GetProxyClientFromGuid returns {0}", null == proxyClient ? "null" : proxyClient.Details.ToString());
            return proxyClient;
        }

        public List<ProxyClient> GetReadyAssignedClients()
        {
            // Only clients whose comms are ready and that carry a non-blank tag name are returned;
            // a new list is built on each call, so callers may change it freely.
            return proxyClients.Values.Where(client => client.CommsReady && client.Details.AssignedToData()).ToList<ProxyClient>();
        }

        public List<ProxyClient> GetAllClients()
        {
            // Returns a snapshot copy, so callers can remove clients while iterating over the
            // result without altering the dictionary mid-enumeration.
            return proxyClients.Values.ToList<ProxyClient>();
        }

        //look for all proxy clients whose IP address matches the specified address
        public List<ProxyClient> GetClientsWithIpAddress(string ipAddress)
        {
            // Exact, case-sensitive string comparison, so several clients on one address (for
            // example a reconnect under a new id) are all returned.
            return proxyClients.Values.Where(client => client.Details.IpAddress == ipAddress).ToList<ProxyClient>();
        }


        //called when a comm channel goes down
        //It looks for the proxy client using the specified channel, cancels its current request and raises the comms down event for it.
        public void FireProxyClientCommsDown(System.ServiceModel.IContextChannel channel)
        {
            //find proxy client with supplied context, then schedule a callback for it
            RemoteProxyClient proxyClient =
                proxyClients.Values.OfType<RemoteProxyClient>().FirstOrDefault(client => client.Channel == channel);
            // Channels belonging to non-editor clients, or to clients already removed, find
            // nothing here; the event is then not raised and only the trace is written.
            if (null != proxyClient)
            {
                // The current request is cancelled before the comms-down event fires, so handlers
                // never see a request still pending on a dead channel.
                proxyClient.CancelAnyCurrentRequest();
                RaiseClientEvent(reasonInstance, proxyClient);
            }

            traceSource.TraceEvent(TraceEventType.Information, 0, "FireProxyClientCommsDown chan={0}, proxy={1}", channel.SessionId, null != proxyClient ? proxyClient.Details.ToString() : "null (not found)");
        }    

        //remove a proxy client from our collection and dispose of it. Look up the list of available proxies by Unique Guid ID
        public void RemoveProxyClientWithGuid(Guid uniqueId)
        {
            ProxyClient proxyClient;
            if (proxyClients.TryGetValue(uniqueId, out proxyClient))
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "RemoveProxyClientWithGuid called with {0} {1}",
                                    uniqueId,
                                    proxyClient.Details);                
                
                // Order matters: cancel the request, remove from the dictionary, drop the
                // operation context, raise the disconnect event, then dispose. Handlers therefore
                // see a client that is already gone from the registry but not yet disposed.
                proxyClient.CancelAnyCurrentRequest();
                proxyClients.Remove(uniqueId);
                // Only editors have an operation context stored (see AddProxyClient), so only they
                // need removing from the keep-alive manager.
                if (proxyClient is RemoteProxyClient)
                    operationContexts.RemoveOperationContext(uniqueId);

                RaiseClientEvent(colorEnabled, proxyClient);
                proxyClient.Dispose();
            }
            else
            {
                // Removing an unknown id is not an error; it is traced and ignored, so repeated
                // removals are harmless.
                traceSource.TraceEvent(TraceEventType.Information, 0, "RemoveProxyClientWithGuid did not find any client with {0}", uniqueId);
            }
        }

        //removes all editor clients that are not local
        public void RemoveAllNetworkClients()
        {
            // The list is copied first because RemoveProxyClientWithGuid removes from the dictionary, which
            // would break a live enumeration.
            List<RemoteProxyClient> editors = proxyClients.Values.OfType<RemoteProxyClient>().ToList();

            traceSource.TraceEvent(TraceEventType.Information, 0, "RemoveAllNetworkClients called with {0} remotes", editors.Count);

            foreach (RemoteProxyClient client in editors)
            {
                // Local editors are kept; only remote ones are removed, each raising its own
                // disconnect event.
                if (!client.Details.IsLocal)
                {
                    RemoveProxyClientWithGuid(client.UniqueId);
                }
            }
        }

        internal void DumpClients()
        {
            foreach (ProxyClient client in GetAllClients())
            {
                Console.WriteLine("{0} {1}", client is LocalProxyClient ? "AppLocal" : "Network ", client.ToString());
            }
        }

        //adds the supplied client, which must be of a type that can contain data, replacing any client with the same unique id
        internal void AddProxyClient(ProxyClient newClient)
        {
            // Types outside expectedComponentTypes, such as GUI clients, are rejected with an
            // exception before any state changes.
            if (!IsExpectedComponentType(newClient)) //we can't use GuiClients therefore
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "AddProxyClient: Cannot deal with this proxy type {0} yet", newClient.Details.Type);
                throw new InvalidOperationException("Bad client app component type");
            }

            //If we already have a connection with this ID replace it with the new one
            if (proxyClients.ContainsKey(newClient.UniqueId))
            {
                // The old client is cancelled and disposed but no disconnect event is raised for
                // it; it leaves the dictionary, so the details check below does not match it.
                ProxyClient oldClient = proxyClients[newClient.UniqueId];
                traceSource.TraceEvent(TraceEventType.Information, 0, "AddProxyClient: refreshing already present client {0}", oldClient);
                oldClient.CancelAnyCurrentRequest();
                oldClient.Dispose();
                proxyClients.Remove(newClient.UniqueId);
            }

            //is there already a client with the same details as this one?
            var alreadySameClient = proxyClients.Values.FirstOrDefault(client =>
                Equals(client.Details.DataIndex, newClient.Details.DataIndex) &&
                Equals(client.Details.Type, newClient.Details.Type) &&
                Equals(client.Details.MachineName, newClient.Details.MachineName));
            // A match on data index, type and machine name is only traced as a warning; the new
            // client is still added under its own id.
            if (null != alreadySameClient)
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0, string.Format("AddProxyClient: adding a client whose details match existing client {0}", alreadySameClient.Details));                
            }

            //in any case, put the new client into the main collection
            proxyClients[newClient.UniqueId] = newClient;

            //if this is an editor then we need to add it to  operation contexts list too
            RemoteProxyClient editor = newClient as RemoteProxyClient;
            // Storing under the same id replaces any earlier context, so a reconnecting editor's
            // latest context is the one kept alive.
            if (null != editor)
                operationContexts.StoreOperationContext(editor.UniqueId, editor.CurrentContext);

            traceSource.TraceEvent(TraceEventType.Information, 0, "AddProxyClient called with client {0}", newClient.Details);
            // The connect event is raised last, after the client and any context are registered,
            // so handlers can look the client up.
            RaiseClientEvent(activeNames, newClient);
        }

        /// <summary>
        /// is the supplied proxy client of one of the expected component types?
        /// </summary>
        /// <param name="proxyClient"></param>
        /// <returns></returns>
        /// <summary>
        /// After the host address changed, the local clients are announced again so that their data
        /// assignments are made under the new address.
        /// </summary>
        internal void UpdateLocalClients()
        {
            foreach (LocalProxyClient client in proxyClients.Values.OfType<LocalProxyClient>().ToList())
            {
                RaiseClientEvent(activeNames, client);
            }
        }

        bool IsExpectedComponentType(ProxyClient proxyClient)
        {
            return expectedComponentTypes.Contains(proxyClient.Details.Type);
        }

        void RaiseClientEvent(EventHandler handler, ProxyClient proxyClient)
        {
            // Exceptions from handlers are traced and swallowed, so a faulty subscriber cannot
            // stop a removal or an add partway through.
            try
            {
                if (handler != null)
                    handler(proxyClient, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "CallProxyClientChangeEvent threw {0}", ex);
            }
        }
    }
}
