using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;

using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using PRIRORA.Diagnostics.Frontend;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using System.ServiceModel;
using PRIRORA.NetworkServiceManagerLib;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Maintains the list of client proxies and raises events when they are added, removed or lose communications.
    /// </summary>
    internal class IconResolverDatabaseEditor
    {
        /// <summary>
        /// Only these component types are accepted; GenerateStore throws for any other.
        /// </summary>
        private readonly HashSet<ComponentType> supportedTypes =
            new HashSet<ComponentType>
                {
                    ComponentType.AUDIO_SERVER,
                    ComponentType.TALLY_SERVER,
                    ComponentType.INPUT,
                    ComponentType.PVW_CLIENT,
                    ComponentType.METER_SERVER
                };
        /// <summary>
        /// Client channel lookup table.
        /// </summary>
        private readonly Dictionary<Guid, ProxyClient> proxyClients = new Dictionary<Guid, ProxyClient>();

        /// <summary>
        /// Keep open connections to client proxy's client
        /// </summary>
        private readonly PRIRORA.NetworkServiceManagerLib.OperationContextManagerWithKeepAlive<Guid, IProjectServiceCallback> keepAliveOperationContexts =
            new PRIRORA.NetworkServiceManagerLib.OperationContextManagerWithKeepAlive<Guid, IProjectServiceCallback>(TimeSpan.FromSeconds(45));

        public IconResolverDatabaseEditor()
        {
        }

        /// <summary>
        /// Proxy client connections log.
        /// </summary>
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("ProxyClientConnections", SourceLevels.Warning);

        /// <summary>
        /// Raised when a client proxy is added.
        /// </summary>
        public event EventHandler variableHandle;

        /// <summary>
        /// Raised when a client proxy is removed.
        /// </summary>
        public event EventHandler idAvailable;

        /// <summary>
        /// Raised when the communications of a client proxy go down.
        /// </summary>
        public event EventHandler addressAvailable;

        /// <summary>
        /// Retrieve client proxy with given unique id.
        /// </summary>
        /// <param name="id">The unique id associated with this client.</param>
        /// <returns>Client proxy object with id <paramref name="id"/> or null if not available</returns>
        public ProxyClient DisconnectStub(Guid id)
        {
            // Scans the values rather than using the key lookup, so it depends on proxies being
            // stored under their own UniqueId, which GenerateStore ensures.
            ProxyClient result = this.proxyClients.Values.FirstOrDefault(p => p.UniqueId == id);
            Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                            "GetProxyClientFromGuid returns {0}", result != null ? result.Details.ToString() : "null");
            return result;
        }

        /// <summary>
        /// Returns a list of client proxies that are ready for communications and assigned to data.
        /// </summary>
        /// <returns>Empty list or list containing only engaged client proxies</returns>
        public List<ProxyClient> TestEmulator()
        {
            // Returns a copy, so callers may add or remove proxies while iterating the result.
            return this.proxyClients.Values.Where(p => p.CommsReady && p.Details.AssignedToData()).ToList();
        }

        /// <summary>
        /// Returns a list of client proxies.
        /// </summary>
        /// <returns>Empty list or list containing client proxies</returns>
        public List<ProxyClient> ExtractBuilder()
        {
            return this.proxyClients.Values.ToList();
        }

        /// <summary>
        /// Returns a list of client proxies' whose ip address is <paramref name="ipPortString"/></summary>
        /// <param name="ipPortString">Ip address to search on</param>
        /// <returns>Empty list or list containing client proxies</returns>
        public List<ProxyClient> CloneQueue(string ipPortString)
        {
            return this.proxyClients.Values.Where(p => p.Details.IpAddress == ipPortString).ToList();
        }

        /// <summary>
        /// Cancels any current request of the client proxy whose channel is <paramref name="channel"/> and raises
        /// the communications down event for it.
        /// </summary>
        /// <param name="channel">Channel the client is associated with</param>
        public void DisconnectToolbox(IContextChannel channel)
        {
            // Only network proxies have a channel. If none matches, nothing is cancelled and no
            // event is raised, but the call is still logged.
            ConfigHelperDatabaseEditor c = this.proxyClients.Values.OfType<ConfigHelperDatabaseEditor>().FirstOrDefault(p => p.DisconnectStub == channel);

            if (c != null)
            {
                c.CancelAnyCurrentRequest();
                // The proxy stays in the list. Removal happens separately through
                // UncheckConnection.
                this.RaiseProxyClientEvent(this.addressAvailable, c);
            }

            Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                            "FireProxyClientCommsDown chan={0}, proxy={1}", channel.SessionId, c != null ? c.Details.ToString() : "null (not found)");
        }

        /// <summary>
        /// Removes and disposes a client proxy whose unique id equals <paramref name="id"/>
        /// </summary>
        /// <param name="id">Id of client to remove</param>
        public void UncheckConnection(Guid id)
        {
            ProxyClient c;
            // An unknown id only produces a log entry, so calling this twice for the same id is
            // harmless.
            if (this.proxyClients.TryGetValue(id, out c))
            {
                Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RemoveProxyClientWithGuid called with {0} {1}", id, c.Details);

                // if we're still waiting for a response cancel that and respond on its behalf.
                c.CancelAnyCurrentRequest();

                // remove client from list
                this.proxyClients.Remove(id);

                // stop keeping the channel of this proxy alive
                if (c is ConfigHelperDatabaseEditor)
                {
                    this.keepAliveOperationContexts.RemoveOperationContext(id);
                }

                // Subscribers are notified before Dispose, so they still get a usable proxy.
                this.RaiseProxyClientEvent(this.idAvailable, c);
                c.Dispose();
            }
            else
            {
                Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RemoveProxyClientWithGuid did not find any client with {0}", id);
            }
        }

        /// <summary>
        /// Removes all non-local network client proxies.
        /// </summary>
        public void ProcessDrive()
        {
            // The list is copied first, because UncheckConnection changes the dictionary during
            // the loop.
            var remotes = this.proxyClients.Values.OfType<ConfigHelperDatabaseEditor>().ToList();
            Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RemoveAllNetworkClients called with {0} remotes", remotes.Count);

            foreach (ConfigHelperDatabaseEditor c in remotes)
            {
                // Local network proxies are kept. Only non-local ones are removed.
                if (!c.Details.IsLocal)
                {
                    this.UncheckConnection(c.UniqueId);
                }
            }
        }

        /// <summary>
        /// Print list of clients to the console.
        /// </summary>
        [Conditional("TRACE")]
        internal void PublishEditor()
        {
            foreach (ProxyClient c in this.ExtractBuilder())
            {
                Console.WriteLine("{0} {1}", c is ActivatorCollectionDatabaseEditor ? "AppLocal" : "Network ", c.ToString());
            }
        }

        /// <summary>
        /// Adds a client proxy.
        /// </summary>
        /// <param name="client">Client proxy to add</param>
        internal void GenerateStore(ProxyClient client)
        {
            // Unsupported types throw before anything is stored or raised.
            if (!this.IsSupportedClient(client))
            {
                Log.TraceEvent(
                    System.Diagnostics.TraceEventType.Error,
                    0,
                    "AddProxyClient: Cannot deal with this proxy type {0} yet",
                    client.Details.Type);
                throw new InvalidOperationException("Bad client app component type");
            }

            // there may already be one of these - if so dispose it before it is replaced
            if (this.proxyClients.ContainsKey(client.UniqueId))
            {
                // The proxy being replaced is cancelled and disposed, but its keep-alive entry is
                // not removed here. StoreOperationContext below is called with the same key.
                ProxyClient c = this.proxyClients[client.UniqueId];
                Log.TraceEvent(
                            System.Diagnostics.TraceEventType.Information,
                            0,
                            "AddProxyClient: refreshing already present client {0}",
                            c);
                c.CancelAnyCurrentRequest();
                c.Dispose();
            }

            // check that this client has arrived via a different proxy
            ProxyClient sameDetailsDifferentKey = this.proxyClients.Values.FirstOrDefault(
                p => object.Equals(p.Details.DataIndex, client.Details.DataIndex) &&
                     object.Equals(p.Details.Type, client.Details.Type) &&
                     object.Equals(p.Details.MachineName, client.Details.MachineName));
            // A match on details under a different id only produces a warning. Both entries are
            // kept.
            if (sameDetailsDifferentKey != null)
            {
                Log.TraceEvent(
                    System.Diagnostics.TraceEventType.Warning,
                    0,
                    $"AddProxyClient: adding a client whose details match existing client {sameDetailsDifferentKey.Details}");
            }

            // The indexer overwrites any entry with the same id, where Add would throw.
            this.proxyClients[client.UniqueId] = client;

            ConfigHelperDatabaseEditor readyClientAsICallbackChannel = client as ConfigHelperDatabaseEditor;

            //add context to our stored operation context as possible

            if (readyClientAsICallbackChannel != null)
            {
                    this.keepAliveOperationContexts.StoreOperationContext(readyClientAsICallbackChannel.UniqueId, readyClientAsICallbackChannel.CurrentContext);
            }

            Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                                 "AddProxyClient called with client {0}", client.Details);

            // Raised last, so handlers see the proxy already in the list with its context stored.
            this.RaiseProxyClientEvent(this.variableHandle, client);
        }

        /// <summary>
        /// Returns true if it is an acceptable project client about which we care.
        /// </summary>
        /// <param name="client">The client in question</param>
        /// <returns>True only if client is a project client about which we care.</returns>
        private bool IsSupportedClient(ProxyClient client)
        {
            return this.supportedTypes.Contains(client.Details.Type);
        }

        /// <summary>
        /// Safely call change event with null checking.
        /// </summary>
        /// <param name="eventAction">Subscribers to event</param>
        /// <param name="proxyClient">Involved proxy client proxy which triggered call</param>
        private void RaiseProxyClientEvent(EventHandler eventAction, ProxyClient proxyClient)
        {
            // Exceptions from subscribers are caught and logged at Warning level, so a failing
            // handler never breaks adding or removing proxies.
            try
            {
                if (eventAction != null)
                {
                    eventAction(proxyClient, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                Log.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "CallProxyClientChangeEvent threw {0}", ex);
            }
        }
    }
}
