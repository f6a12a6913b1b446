/*
 * Keeps the server's proxy clients keyed by unique id, plus an operation-context store used only
 * for ConfigQueueMethodTree clients. OrderMenu checks and adds or replaces a client, CleanClient
 * and ListStream remove clients, and AllocateStore handles a channel going down without removing
 * anything. Each change raises one of three events through RaiseClientEvent, with the client as
 * sender. The query methods return new lists, so callers can add or remove clients while walking
 * the result.
 */
namespace Project
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;

    using PRIRORA.NetworkServiceManagerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;
    using PRIRORA.Severity;

    internal class SelectionManagerMethodTree
    {
        /// <summary>
        /// Only these five component types pass IsSupported; OrderMenu throws for any other type
        /// before it changes any state.
        /// </summary>
        private readonly HashSet<ComponentType> supportedTypes = new HashSet<ComponentType> { ComponentType.Audio, ComponentType.Mix, ComponentType.Tempest, ComponentType.Video, ComponentType.Radio };

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("ProxyClientConnections", System.Diagnostics.SourceLevels.Warning);

        private readonly Dictionary<Guid, ProxyClient> clients = new Dictionary<Guid, ProxyClient>();

        /// <summary>
        /// Holds callback contexts only for ConfigQueueMethodTree clients, stored in OrderMenu and
        /// dropped in CleanClient; the 45-second span is passed to the keep-alive manager.
        /// </summary>
        private readonly OperationContextManagerWithKeepAlive<Guid, IProjectServiceCallback> contexts = new OperationContextManagerWithKeepAlive<Guid, IProjectServiceCallback>(TimeSpan.FromSeconds(45.0));

        /// <summary>
        /// Raised at the end of OrderMenu once a client is stored; queryPosition is raised by
        /// CleanClient and wrapperLength by AllocateStore.
        /// </summary>
        public event EventHandler cancelDisposed;

        public event EventHandler queryPosition;

        public event EventHandler wrapperLength;

        public ProxyClient OrderToolbar(Guid uniqueId)
        {
            // Scans the values instead of using the key lookup, and returns null when no client
            // has this id.
            var found = clients.Values.FirstOrDefault(client => client.UniqueId == uniqueId);

            traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "GetProxyClientFromGuid returns {0}", found != null ? found.Details.ToString() : "null");

            return found;
        }

        public List<ProxyClient> CopyConnection()
        {
            // Returns only clients whose comms are ready and whose details report an assignment to
            // data.
            return clients.Values.Where(client => client.CommsReady && client.Details.AssignedToData()).ToList();
        }

        public List<ProxyClient> JoinView()
        {
            return clients.Values.ToList();
        }

        public List<ProxyClient> DisableDirectory(string ipAddress)
        {
            return clients.Values.Where(proxyClient => proxyClient.Details.IpAddress == ipAddress).ToList();
        }

        public void AllocateStore(IContextChannel channel)
        {
            // Only ConfigQueueMethodTree clients are matched against the channel; a matched client
            // stays in the collection, with its current request cancelled and wrapperLength
            // raised.
            var found = clients.Values.OfType<ConfigQueueMethodTree>().FirstOrDefault(client => client.OrderToolbar == channel);

            if (found != null)
            {
                found.CancelAnyCurrentRequest();
                RaiseClientEvent(wrapperLength, found);
            }

            traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "FireProxyClientCommsDown chan={0}, proxy={1}", channel.SessionId, found != null ? found.Details.ToString() : "null (not found)");
        }

        public void CleanClient(Guid uniqueId)
        {
            if (clients.TryGetValue(uniqueId, out var client))
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RemoveProxyClientWithGuid called with {0} {1}", uniqueId, client.Details);

                // The request is cancelled and the entry and context removed before queryPosition
                // fires, so handlers see the client already gone but not yet disposed; Dispose
                // comes last.
                client.CancelAnyCurrentRequest();
                clients.Remove(uniqueId);
                if (client is ConfigQueueMethodTree)
                {
                    contexts.RemoveOperationContext(uniqueId);
                }

                RaiseClientEvent(queryPosition, client);

                client.Dispose();
            }
            else
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RemoveProxyClientWithGuid did not find any client with {0}", uniqueId);
            }
        }

        public void ListStream()
        {
            // The snapshot is needed because CleanClient removes entries, and changing a
            // Dictionary while enumerating its values throws InvalidOperationException. Local
            // remotes are kept.
            var remotes = clients.Values.OfType<ConfigQueueMethodTree>().ToList();

            traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RemoveAllNetworkClients called with {0} remotes", remotes.Count);

            foreach (var remote in remotes)
            {
                if (!remote.Details.IsLocal)
                {
                    CleanClient(remote.UniqueId);
                }
            }
        }

        /// <summary>
        /// Displays a list of the clients this server has at the moment.
        /// </summary>
        internal void CloneOutline()
        {
            foreach (var client in JoinView())
            {
                // Both labels are eight characters long; the trailing space after Network keeps
                // the columns lined up.
                Console.WriteLine("{0} {1}", client is ActivatorScopeMethodTree ? "AppLocal" : "Network ", client.ToString());
            }
        }

        internal void OrderMenu(ProxyClient client)
        {
            if (!IsSupported(client))
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "AddProxyClient: Cannot deal with this proxy type {0} yet", client.Details.Type);

                throw new InvalidOperationException("Bad client app component type");
            }

            // A client added again under the same id has its old instance cancelled and disposed,
            // then overwritten below, without queryPosition being raised for it.
            if (clients.ContainsKey(client.UniqueId))
            {
                var present = clients[client.UniqueId];
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "AddProxyClient: refreshing already present client {0}", present);

                present.CancelAnyCurrentRequest();
                present.Dispose();
            }

            // The old instance with the same id is still in the collection here, so replacing it
            // with an identical data index, type and machine name also logs this warning. A match
            // only warns, and the client is still added.
            var match = clients.Values.FirstOrDefault(existing => Equals(existing.Details.DataIndex, client.Details.DataIndex) && Equals(existing.Details.Type, client.Details.Type) && Equals(existing.Details.MachineName, client.Details.MachineName));
            if (match != null)
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, $"AddProxyClient: adding a client whose details match existing client {match.Details}");
            }

            clients[client.UniqueId] = client;

            if (client is ConfigQueueMethodTree remote)
            {
                contexts.StoreOperationContext(remote.UniqueId, remote.CurrentContext);
            }

            traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "AddProxyClient called with client {0}", client.Details);

            RaiseClientEvent(cancelDisposed, client);
        }

        private bool IsSupported(ProxyClient client)
        {
            return supportedTypes.Contains(client.Details.Type);
        }

        private void RaiseClientEvent(EventHandler handler, ProxyClient client)
        {
            try
            {
                // A null handler means no subscribers. An exception from a handler is logged and
                // swallowed so the add or remove still completes, though later handlers in the
                // same delegate chain do not run.
                handler?.Invoke(client, EventArgs.Empty);
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "CallProxyClientChangeEvent threw {0}", e);
            }
        }
    }
}
