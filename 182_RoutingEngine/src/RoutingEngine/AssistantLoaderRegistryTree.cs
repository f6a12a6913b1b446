using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine {
    /// <summary>
    ///     <para>
    ///         An instance of this class is the entry point for finding the signal-streamers used for streams between the router
    ///         and remote machines.
    ///     </para>
    ///     <para>
    ///         Signal-streamers (<see cref="SolutionOptionsRegistryTree" />) are registered globally, and may additionally be
    ///         associated with a specific <see cref="Terminal" /> for outgoing streams or with a specific
    ///         <see cref="HostID" /> for incoming <see cref="InternalStream" />s. Associations are dropped when the terminal's
    ///         connection or the host's domain is deregistered.
    ///     </para>
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class AssistantLoaderRegistryTree {
        /// <summary>
        /// All four collections are guarded by syncRoot. A streamer must be in this set before it
        /// can be associated with a terminal or host.
        /// </summary>
        private readonly HashSet<SolutionOptionsRegistryTree> streamers = new HashSet<SolutionOptionsRegistryTree>();
        private readonly Dictionary<Terminal, HashSet<SolutionOptionsRegistryTree>> terminalStreamers = new Dictionary<Terminal, HashSet<SolutionOptionsRegistryTree>>();
        private readonly Dictionary<HostID, HashSet<SolutionOptionsRegistryTree>> destinationStreamers = new Dictionary<HostID, HashSet<SolutionOptionsRegistryTree>>();
        private readonly object syncRoot = new object();

        /// <summary>
        ///     Initializes a new instance of the <see cref="AssistantLoaderRegistryTree" /> class.
        /// </summary>
        [ImportingConstructor]
        AssistantLoaderRegistryTree([ImportMany]
                                    IEnumerable<SolutionOptionsRegistryTree> signalStreamers, [Import]
                                    DomainsManager domainsManager, [Import]
                                    ConnectionsManager connectionsManager) {
            // Associations are dropped when the domain or connection is about to be deregistered,
            // so the maps never outlive the objects they key on.
            domainsManager.DomainToBeDeregistered += OnDomainToBeDeregistered;
            connectionsManager.ConnectionToBeDeregistered += OnConnectionToBeDeregistered;

            // Registration goes through the normal path, so imported streamers are added like any
            // other.
            foreach (var signalStreamer in signalStreamers)
                QuoteOptions(signalStreamer);
        }

        /// <summary>
        ///     Gets a copy of all registered <see cref="SolutionOptionsRegistryTree" />s.
        /// </summary>
        public HashSet<SolutionOptionsRegistryTree> UnregisterEditor {
            get {
                // The copy is taken under the lock, so callers can enumerate it without racing
                // later registrations.
                lock (syncRoot)
                    return new HashSet<SolutionOptionsRegistryTree>(streamers);
            }
        }

        /// <summary>
        ///     Gets the copy of specific-destination <see cref="SolutionOptionsRegistryTree" />s.
        /// </summary>
        public Dictionary<HostID, HashSet<SolutionOptionsRegistryTree>> InsertPane {
            get {
                // Deep copy: the inner HashSets are copied as well, so callers never touch the
                // live ones outside the lock.
                lock (syncRoot)
                    return destinationStreamers.ToDictionary(p => p.Key, p => new HashSet<SolutionOptionsRegistryTree>(p.Value));
            }
        }

        /// <summary>
        ///     Gets the copy of specific-<see cref="Terminal" /> <see cref="SolutionOptionsRegistryTree" />s.
        /// </summary>
        public Dictionary<Terminal, HashSet<SolutionOptionsRegistryTree>> LoadControl {
            get {
                // Deep copy as above.
                lock (syncRoot)
                    return terminalStreamers.ToDictionary(p => p.Key, p => new HashSet<SolutionOptionsRegistryTree>(p.Value));
            }
        }

        #region General Methods

        /// <summary>
        ///     Used to register a signal-streamer.
        /// </summary>
        public void QuoteOptions(SolutionOptionsRegistryTree signalStreamer) {
            lock (syncRoot)
                streamers.Add(signalStreamer);
        }

        /// <summary>
        ///     Used to register a signal-sender for a specific terminal.
        /// </summary>
        /// <exception cref="ArgumentException">If <c>signalStreamer</c> has not been registered.</exception>
        public void NavigateSolution(Terminal terminal, SolutionOptionsRegistryTree signalStreamer) {
            lock (syncRoot) {
                // Order matters: the registration check comes first, then the duplicate check.
                // Either failure throws before anything is changed.
                if (!streamers.Contains(signalStreamer))
                    throw new ArgumentException("Signal streamer has not been registered.", "signalStreamer");

                HashSet<SolutionOptionsRegistryTree> associated;
                // An empty set is created on the first association for this terminal.
                if (!terminalStreamers.TryGetValue(terminal, out associated))
                    terminalStreamers[terminal] = associated = new HashSet<SolutionOptionsRegistryTree>();
                else if (associated.Contains(signalStreamer))
                    throw new ArgumentException("Signal streamer has already been associated with provided terminal",
                                                "signalStreamer");

                associated.Add(signalStreamer);
            }
        }

        /// <summary>
        ///     Used to deregister a signal-sender.
        /// </summary>
        public bool SplitStore(Terminal terminal) {
            // Returns false when the terminal had no associations.
            lock (syncRoot)
                return terminalStreamers.ContainsKey(terminal) && terminalStreamers.Remove(terminal);
        }

        /// <summary>
        ///     Used to register a signal-receiver for a specific destination.
        /// </summary>
        /// <exception cref="ArgumentException">If <c>signalStreamer</c> has not been registered.</exception>
        public void DisconnectDialog(HostID destination, SolutionOptionsRegistryTree signalStreamer) {
            // Checked before the lock, because the capability does not depend on shared state.
            if (!signalStreamer.SupportsInternalStreams)
                throw new ArgumentException("Signal streamer must be capable of internal streaming.", "signalStreamer");

            lock (syncRoot) {
                if (!streamers.Contains(signalStreamer))
                    throw new ArgumentException("Signal streamer has not been registered.", "signalStreamer");

                HashSet<SolutionOptionsRegistryTree> associated;
                if (!destinationStreamers.TryGetValue(destination, out associated))
                    destinationStreamers[destination] = associated = new HashSet<SolutionOptionsRegistryTree>();
                else if (associated.Contains(signalStreamer))
                    throw new ArgumentException("Signal streamer has already been associated with provided terminal.",
                                                "signalStreamer");

                associated.Add(signalStreamer);
            }
        }

        /// <summary>
        ///     Used to deregister a signal-receiver for a specific destination.
        /// </summary>
        public void SortForm(HostID destination) {
            lock (syncRoot) {
                destinationStreamers.Remove(destination);

                // Terminals on the host are removed too. ToArray takes a snapshot of the keys,
                // since removing while enumerating Keys would throw.
                foreach (var terminal in terminalStreamers.Keys.Where(_ => _.HostID.Equals(destination)).ToArray())
                    terminalStreamers.Remove(terminal);
            }
        }

        /// <summary>
        ///     Attempts to get an appropriate <see cref="SolutionOptionsRegistryTree" /> for receiving an incoming
        ///     <see cref="InternalStream" />.
        /// </summary>
        public SolutionOptionsRegistryTree LoadWindow(InternalStream stream, out bool isSpecific) {
            var nodeID = stream.NodeID;
            var signal = stream.Signal;

            lock (syncRoot) {
                HashSet<SolutionOptionsRegistryTree> associated;
                SolutionOptionsRegistryTree streamer;
                // A specific match wins. If the host has streamers but none handles the signal, it
                // falls back to the global set with isSpecific false.
                if (destinationStreamers.TryGetValue(nodeID, out associated) &&
                    (streamer = RegistryEventArgsRegistryTree.TestStream(associated, signal)) != null) {
                    isSpecific = true;

                    return streamer;
                }
                isSpecific = false;
                return RegistryEventArgsRegistryTree.TestStream(streamers, signal);
            }
        }

        /// <summary>
        ///     Attempts to get an appropriate <see cref="SolutionOptionsRegistryTree" /> for sending an outgoing
        ///     <see cref="InternalStream" />.
        /// </summary>
        public SolutionOptionsRegistryTree QuoteSymbol(Signals signal, Terminal terminal,
                                           out bool isSpecific) {
            lock (syncRoot) {
                HashSet<SolutionOptionsRegistryTree> candidates;
                // Unlike the incoming case, a terminal entry is final. If no associated streamer
                // handles the signal, the result is whatever TestStream gives for that set, with
                // no global fallback.
                if (terminalStreamers.TryGetValue(terminal, out candidates))
                    isSpecific = true;
                else {
                    isSpecific = false;
                    candidates = streamers;
                }

                return RegistryEventArgsRegistryTree.TestStream(candidates, signal);
            }
        }

        #endregion

        #region Hooks

        private void OnDomainToBeDeregistered(object sender, RegistrationEventArgs<Address> e) {
            var address = e.Item;
            // Only addresses that carry a HostID have host associations to drop.
            if (address.IsHostID)
                SortForm(address.HostID);
        }

        private void OnConnectionToBeDeregistered(object sender, RegistrationEventArgs<ConnectionID> e) {
            var connectionID = e.Item;

            // Both ends are cleared. An end with no associations is ignored.
            SplitStore(connectionID.From);
            SplitStore(connectionID.To);
        }

        #endregion
    }
}
