/*
 * Keeps a registry of proxy clients keyed by their unique id, and raises events as clients are
 * added, removed or lose their channel. QuoteResource admits only the listed component types, and
 * it disposes any client already held under the same id before storing the new one. LoadAssistant
 * and SelectProject take clients out, cancel their requests and dispose them. For
 * ImageResolverEditorSerializer clients, an operation context is stored under the same id on add
 * and dropped on removal. Every event goes through RaiseClientEvent with the client as sender.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using PRIRORA.NetworkServiceManagerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;

namespace Project {
    internal class ActivatorTypeEditorSerializer {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource( "ProxyClientConnections", SourceLevels.Warning );
        /// <summary>
        /// These are the component types QuoteResource accepts; any other type makes it throw
        /// before the registry is touched.
        /// </summary>
        private readonly HashSet<ComponentType> supportedTypes = new HashSet<ComponentType> {
            ComponentType.AudioServer,
            ComponentType.AppLocals,
            ComponentType.CommandInterpreterIii,
            ComponentType.ConfidenceServer,
            ComponentType.AudioServerExotic,
        };

        /// <summary>
        /// The key is always the client's UniqueId, as set by QuoteResource, so at most one client
        /// is held per id.
        /// </summary>
        private readonly Dictionary<Guid, ProxyClient> clients = new Dictionary<Guid, ProxyClient>();

        /// <summary>
        /// Holds the current context of each ImageResolverEditorSerializer client under the same id
        /// as clients; the manager is built with a 45 second span.
        /// </summary>
        private readonly OperationContextManagerWithKeepAlive<Guid, IProjectServiceCallback> operationContexts = new
          OperationContextManagerWithKeepAlive<Guid, IProjectServiceCallback>( TimeSpan.FromSeconds( 45 ) );

        /// <summary>
        /// Raised after QuoteResource stores a client, while valuesPosition follows a removal by
        /// LoadAssistant and uriCache follows AllocateEditor finding the client whose channel went
        /// down.
        /// </summary>
        public event EventHandler generatorInstance;
        public event EventHandler valuesPosition;
        public event EventHandler uriCache;

        public ProxyClient ViewServer(Guid id) {
            // Scans by UniqueId and returns null when nothing matches; since keys equal ids, this
            // finds the same client a key lookup would.
            ProxyClient client = clients.Values.FirstOrDefault( c => c.UniqueId == id );
            traceSource.TraceEvent( TraceEventType.Information, 0, "GetProxyClientFromGuid returns {0}", client != null ? client.Details.ToString() : "null" );
            return client;
        }

        /// <summary>
        /// Returns only clients whose comms are ready and whose details report an assignment to
        /// data. The list is a copy, so callers may change the registry while walking it.
        /// </summary>
        public List<ProxyClient> ConnectDatabase() {
            return clients.Values.Where( client => client.CommsReady && client.Details.AssignedToData() ).ToList();
        }

        public List<ProxyClient> CloseBookmark() {
            return clients.Values.ToList();
        }

        /// <summary>
        /// Uses exact string equality on the IP address, so one machine can yield several clients.
        /// </summary>
        public List<ProxyClient> OrderTreeNode(string ipAddress) {
            return clients.Values.Where( client => client.Details.IpAddress == ipAddress ).ToList();
        }

        public void AllocateEditor(IContextChannel channel) {
            // Looks for the network client whose ViewServer is the very same object as the failed
            // channel. That client stays registered; only its pending request is cancelled and
            // uriCache raised.
            ImageResolverEditorSerializer vr = clients.Values.OfType< ImageResolverEditorSerializer >().FirstOrDefault( remote => ReferenceEquals( remote.ViewServer, channel ) );
            if (vr != null) {
                vr.CancelAnyCurrentRequest();
                RaiseClientEvent( uriCache, vr );
            }
            traceSource.TraceEvent( TraceEventType.Information, 0, "FireProxyClientCommsDown chan={0}, proxy={1}", channel.SessionId,
                                      vr != null ? vr.Details.ToString() : "null (not found)" );
        }

        public void LoadAssistant(Guid id) {
            ProxyClient client;
            // An unknown id only logs and returns, with no event raised.
            if (!clients.TryGetValue(id, out client)) {
                traceSource.TraceEvent(TraceEventType.Information, 0, "RemoveProxyClientWithGuid did not find any client with {0}", id);
                return;
            }

            traceSource.TraceEvent( TraceEventType.Information, 0, "RemoveProxyClientWithGuid called with {0} {1}", id, client.Details );
            // Order matters: the request is cancelled first, then the client is removed. Handlers
            // of valuesPosition see the client already gone from the registry but not yet
            // disposed, and Dispose comes last.
            client.CancelAnyCurrentRequest();
            clients.Remove( id );

            if ( client is ImageResolverEditorSerializer ) operationContexts.RemoveOperationContext( id );

            //Fire the event straight away
            RaiseClientEvent(valuesPosition, client);
            client.Dispose();
        }

        public void SelectProject() {
            //ToList is important because removing clients modifies the collection.
            List < ImageResolverEditorSerializer > remotes = clients.Values.OfType< ImageResolverEditorSerializer >().ToList();

            traceSource.TraceEvent( TraceEventType.Information, 0, "RemoveAllNetworkClients called with {0} remotes", remotes.Count );
            foreach ( ImageResolverEditorSerializer remote in remotes ) {
                // Local clients are kept. Each removal raises valuesPosition and disposes the
                // client.
                if (!remote.Details.IsLocal) {
                    LoadAssistant( remote.UniqueId );
                }
            }
        }

        internal void QuoteTreeNode() {
            foreach ( var client in CloseBookmark() ) {
                // Writes one console line per client, labelled AppLocal for
                // NetworkFactoryEditorSerializer instances and Network for all others.
                Console.WriteLine( "{0} {1}", client is NetworkFactoryEditorSerializer ? "AppLocal" : "Network ", client );
            }
        }

        internal void QuoteResource(ProxyClient client) {
            if ( !IsSupportedType(client) ) {
                traceSource.TraceEvent( TraceEventType.Error, 0, "AddProxyClient: Cannot deal with this proxy type {0} yet", client.Details.Type );
                throw new InvalidOperationException( "Bad client app component type" );
            }

            if ( clients.ContainsKey( client.UniqueId ) ) { //Dispose of the old one with the same guid as the one we're adding                
                var alreadyPresentClient = clients[client.UniqueId];
                traceSource.TraceEvent( TraceEventType.Information, 0, "AddProxyClient: refreshing already present client {0}", alreadyPresentClient );
                // The old client is disposed but stays in the dictionary until the assignment
                // below overwrites its slot.
                alreadyPresentClient.CancelAnyCurrentRequest();
                alreadyPresentClient.Dispose();
            }

            // This only warns: a client matching on data index, type and machine name is still
            // added under its own id. The same-id entry being replaced is still present at this
            // point, so re-adding a client with unchanged details also logs this warning.
            var equivalentClient = clients.Values.FirstOrDefault( other => Equals( other.Details.DataIndex, client.Details.DataIndex ) && Equals( other.Details.Type, client.Details.Type ) && Equals( other.Details.MachineName, client.Details.MachineName ) );
            if ( equivalentClient != null ) {
                traceSource.TraceEvent( TraceEventType.Warning, 0, String.Format("AddProxyClient: adding a client whose details match existing client {0}", equivalentClient.Details) );
            }

            clients[client.UniqueId] = client; //will make new one if not previously present

            var remote = client as ImageResolverEditorSerializer;
            // Only network clients have their context kept, under the id that LoadAssistant later
            // passes to RemoveOperationContext.
            if ( remote != null ) operationContexts.StoreOperationContext(remote.UniqueId, remote.CurrentContext);
            
            
            traceSource.TraceEvent( TraceEventType.Information, 0, "AddProxyClient called with client {0}", client.Details );
            RaiseClientEvent( generatorInstance, client );
        }

        private bool IsSupportedType(ProxyClient client) {
            return supportedTypes.Contains( client.Details.Type );
        }

        /// <summary>
        /// Handler exceptions are logged at Warning level and never reach the caller.
        /// </summary>
        private void RaiseClientEvent(EventHandler handler, ProxyClient client) {
            try {
                if ( handler != null ) handler(client, EventArgs.Empty);
            }
            catch ( Exception e ) {
                traceSource.TraceEvent( TraceEventType.Warning, 0, "CallProxyClientChangeEvent threw {0}", e );
            }
        }
    }
}
