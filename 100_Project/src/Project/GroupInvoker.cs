/*
 * Keeps the registry of proxy clients keyed by Details.TagName, with every dictionary access taken
 * under syncRoot. Adding a client subscribes to its pathCache event and raises previousHandler;
 * removing it unsubscribes and raises activePropStore; a state change from a client still
 * registered raises session. The query methods return new lists filtered by assignment state, and
 * ReplaceToolbar also clears every client's InSyncWithLoadedData flag first. Separately,
 * seenClientNames records tag names passed to ShowDatabase so ToggleDevice can report when both
 * named constants have appeared.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;

using PRIRORA.Severity;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.Utils.Misc;


namespace Project {
    public class GroupInvoker {
        public const string queryID = "AudioServer0";
        public const string activeFont = "FrontPanel0";

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("CurrentProxyClients", SourceLevels.Warning, true, false);
        private readonly object syncRoot = new object();
        /// <summary>
        /// Keyed by TagName; ExtractTextFile rejects a second client with the same key.
        /// </summary>
        private readonly Dictionary<string, ControlManager> clients = new Dictionary<string, ControlManager>();
        /// <summary>
        /// Tag names passed to ShowDatabase; a HashSet, so a repeated name counts once.
        /// </summary>
        private readonly HashSet<string> seenClientNames = new HashSet<string>();
        
        public GroupInvoker() {
            // The PartitionFactory is not stored here; it only receives this instance.
            new PartitionFactory(this);
        }

        public event EventHandler<MenuSite> previousHandler;

        public event EventHandler<MenuSite> activePropStore;

        public event EventHandler<MenuSite> session;

        #region Accessors

        /// <summary>
        /// The flag is cleared on all clients, not only those returned, before filtering for ones
        /// with ShowDevice set and state AssignedToServer.
        /// </summary>
        public List<ControlManager> ReplaceToolbar() {
            lock (syncRoot) {
                // Clear client save modification status
                clients.Values.ToList().ForEach(ClearInSyncFlag); 
                return clients.Values.Where(IsAssigned).ToList();
            }
        }

        public List<ControlManager> SortVector() {
            lock (syncRoot) {
                return clients.Values.Where(IsAssignedOriginator).ToList();
            }
        }

        /// <summary>
        /// Copying to a new list lets callers enumerate after the lock is released while other
        /// threads add or remove clients.
        /// </summary>
        public IEnumerable<ControlManager> ClearPlugin() {
            lock (syncRoot) {
                return clients.Values.ToList(); // snapshot - IMPORTANT!
            }
        }

        #endregion

        /// <summary>
        /// Returns null for an unknown tag name instead of throwing.
        /// </summary>
        public ControlManager QuoteStub(string queryID) {
            lock (syncRoot) {
                return clients.ContainsKey(queryID) ? clients[queryID] : null;
            }
        }

        public void ExtractTextFile(ControlManager queryID) {
            lock (syncRoot) {
                // The duplicate check comes before any change, so a rejected add leaves the
                // registry and subscriptions untouched.
                if (clients.ContainsKey(queryID.Details.TagName)) {
                    throw new InvalidOperationException(
                        "CurrentProxyClients.AddProxyClient: attempted to add duplicate Proxy Client key!");
                }
                clients.Add(queryID.Details.TagName, queryID);
                queryID.pathCache += OnClientStateChange;
                traceSource.TraceEvent(TraceEventType.Information, 0, "AddProxyClient called with client {0}", queryID.Details);
                // Events are raised while syncRoot is held, so handlers run under the lock;
                // Monitor is reentrant, so a handler on this thread can call back into this class.
                RaiseClientEvent(previousHandler, new ProxyClientDetails(queryID.Details));
            }
        }

        /// <summary>
        /// Returns false and raises nothing when the tag name is not registered.
        /// </summary>
        public bool SelectIcon(string queryID) {
            lock (syncRoot) {
                if (clients.ContainsKey(queryID)) {
                    var details = clients[queryID].Details;
                    traceSource.TraceEvent(TraceEventType.Information, 0, "RemoveProxyClient called with client {0}", details);
                    // The state-change handler attached on add is detached here.
                    clients[queryID].pathCache -= OnClientStateChange;
                    clients.Remove(queryID);
                    RaiseClientEvent(activePropStore, new ProxyClientDetails(details));
                    return true;
                }
                return false;
            }
        }

        public void ShowDatabase(ProxyClientDetails queryID) {
            seenClientNames.Add(queryID.TagName);
        }

        public bool ToggleDevice() {
            // True only after both AudioServer0 and FrontPanel0 have been passed to ShowDatabase,
            // in any order.
            return seenClientNames.Contains(GroupInvoker.queryID) && seenClientNames.Contains(GroupInvoker.activeFont);
        }

        /// <summary>
        /// Names not in the registry are skipped silently; each known client's flag is set to the
        /// given value.
        /// </summary>
        public void QuoteDeployment(IEnumerable<string> queryID, bool activeFont) {
            lock (syncRoot) {
                foreach (var name in queryID.Where(IsKnownClient)) {
                    traceSource.TraceEvent(TraceEventType.Information, 0, "SetClientsInSyncWithLoadedDataFlag called with client {0}->{1}", name, activeFont);
                    clients[name].InSyncWithLoadedData = activeFont;
                }
            }
        }

        public void ExtractToolbar() {
            lock (syncRoot) {
                foreach (var client in clients.Values) {
                    Console.WriteLine("Client: {0}", client);
                }
            }
        }

        private void OnClientStateChange(object sender, EventArgs args) {
            lock (syncRoot) {
                var client = sender as ControlManager;
                traceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "OnClientStateChange called with client {0}",
                    client.Details);

                // A client removed in the meantime raises no session event, since only registered
                // tag names pass this check.
                if (clients.ContainsKey(client.Details.TagName)) {
                    RaiseClientEvent(session, new ProxyClientDetails(client.Details));
                }
            }
        }

        #region Helpers

        private static void ClearInSyncFlag(ControlManager client) {
            client.InSyncWithLoadedData = false;
        }

        void RaiseClientEvent(EventHandler<MenuSite> handler, ProxyClientDetails details) {
            // Copying the delegate to a local means the null check and the call see the same
            // handler list.
            EventHandler<MenuSite> callback = handler;
            if (callback != null) {
                callback(this, new MenuSite(details));
            }
        }

        private static bool IsAssigned(ControlManager client) {
            return client.ShowDevice && client.SaveStub == (ClientState.AssignedToServer);
        }

        /// <summary>
        /// Same as IsAssigned, with the added requirement that the client originates data.
        /// </summary>
        private static bool IsAssignedOriginator(ControlManager client) {
            return client.ShowDevice && 
                client.SaveStub == (ClientState.AssignedToServer) &&
                client.Details.CommandBehaviour == (ClientDataBehaviour.DataOriginator);
        }

        private bool IsKnownClient(string name)
        {
            return clients.ContainsKey(name);
        }

        #endregion
    }
}
