using PRIRORA.SolraLor.Connections;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine.Streaming
{
    /// <summary>
    ///     A singleton containing all <see cref="IStreamsSignalTypes" />s for this <see cref="SolraLor" />
    ///     instance.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class SignalTypeStreamerRegistry
    {
        /// <summary>
        /// Set by the MEF constructor; stays null until the container builds the shared part.
        /// </summary>
        private static SignalTypeStreamerRegistry _instance;
        /// <summary>
        /// One lock guards the set and both dictionaries, so they change together.
        /// </summary>
        private readonly object _lock = new object();
        private readonly HashSet<IStreamsSignalTypes> _signalStreamers = new HashSet<IStreamsSignalTypes>();

        private readonly Dictionary<Terminal, HashSet<IStreamsSignalTypes>>
            _signalStreamersByTerminal = new Dictionary<Terminal, HashSet<IStreamsSignalTypes>>();

        private readonly Dictionary<HostID, HashSet<IStreamsSignalTypes>>
            _signalStreamersByHostId = new Dictionary<HostID, HashSet<IStreamsSignalTypes>>();

        /// <summary>
        /// Subscribing before importing means host and connection removals are handled from
        /// construction on.
        /// </summary>
        [ImportingConstructor]
        private SignalTypeStreamerRegistry([ImportMany] IEnumerable<IStreamsSignalTypes> signalStreamers)
        {
            NetManager.Instance.Domains.DomainToBeDeregistered += OnDomainToBeDeregistered;
            NetManager.Instance.Connections.ConnectionToBeDeregistered += OnConnectionToBeDeregistered;

            foreach (var signalStreamer in signalStreamers)
            {
                RegisterSignalStreamer(signalStreamer);
            }

            // Published last, so Instance is never visible while streamers are still being
            // imported.
            Instance = this;
        }

        /// <summary>
        ///     Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public static SignalTypeStreamerRegistry Instance
        {
            get { return _instance; }
            private set { _instance = value; }
        }

        /// <summary>
        ///     Gets the signal streamers.
        /// </summary>
        /// <value>The signal streamers.</value>
        public HashSet<IStreamsSignalTypes> SignalStreamers
        {
            get
            {
                lock (_lock)
                {
                    // Hands back a copy, so callers can enumerate without holding the lock.
                    return new HashSet<IStreamsSignalTypes>(_signalStreamers);
                }
            }
        }

        /// <summary>
        ///     Gets the signal streamers by host id.
        /// </summary>
        /// <value>The internal signal streamers by host identifier.</value>
        public Dictionary<HostID, HashSet<IStreamsSignalTypes>> InternalSignalStreamersByHostId
        {
            get
            {
                lock (_lock)
                {
                    // The dictionary and each inner set are copied, so callers can enumerate
                    // without holding the lock.
                    return _signalStreamersByHostId.ToDictionary(pair => pair.Key, pair => new HashSet<IStreamsSignalTypes>(pair.Value));
                }
            }
        }

        /// <summary>
        ///     Gets the signal streamers by terminal.
        /// </summary>
        /// <value>The signal streamers by terminal.</value>
        public Dictionary<Terminal, HashSet<IStreamsSignalTypes>> SignalStreamersByTerminal
        {
            get
            {
                lock (_lock)
                {
                    // Copied as above; the inner sets are not shared with the registry.
                    return _signalStreamersByTerminal.ToDictionary(pair => pair.Key, pair => new HashSet<IStreamsSignalTypes>(pair.Value));
                }
            }
        }

        /// <summary>
        ///     Registers the signal streamer.
        /// </summary>
        /// <param name="streamer">The streamer.</param>
        public void RegisterSignalStreamer(IStreamsSignalTypes streamer)
        {
            PriroraAssert.Assert(streamer != null, "streamer != null");

            lock (_lock)
            {
                // Adding a streamer twice has no effect.
                _signalStreamers.Add(streamer);
            }
        }

        /// <summary>
        ///     Associates the streamer with terminal.
        /// </summary>
        /// <param name="terminal">The terminal.</param>
        /// <param name="signalStreamer">The signal streamer.</param>
        /// <exception cref="System.ArgumentException">
        ///     Signal streamer has not been registered, or has already been associated with the terminal.
        /// </exception>
        public void AssociateStreamerWithTerminal(Terminal terminal, IStreamsSignalTypes signalStreamer)
        {
            PriroraAssert.Assert(signalStreamer != null, "signalStreamer != null");

            lock (_lock)
            {
                // A streamer must be registered before it can be tied to a terminal.
                if (!_signalStreamers.Contains(signalStreamer))
                {
                    throw new ArgumentException(
                        string.Format("Signal streamer {0} has not been registered.", signalStreamer), "signalStreamer");
                }

                HashSet<IStreamsSignalTypes> signalStreamers;
                // The first association for a terminal creates its set; a repeat of the same pair
                // throws.
                if (!_signalStreamersByTerminal.TryGetValue(terminal, out signalStreamers))
                {
                    _signalStreamersByTerminal[terminal] = signalStreamers = new HashSet<IStreamsSignalTypes>();
                }
                else if (signalStreamers.Contains(signalStreamer))
                    throw new ArgumentException(
                        string.Format("Signal streamer {0} has already been associated with provided terminal {1}",
                            signalStreamer, terminal),
                        "signalStreamer");


                signalStreamers.Add(signalStreamer);
            }
        }

        /// <summary>
        ///     Clears the associations with terminal.
        /// </summary>
        /// <param name="terminal">The terminal.</param>
        /// <returns>true if a terminal was actually removed, false otherwise.</returns>
        public bool ClearAssociationsWithTerminal(Terminal terminal)
        {
            lock (_lock)
            {
                if (!_signalStreamersByTerminal.ContainsKey(terminal))
                    return false;

                // Removes only the terminal's entry; the streamers stay registered.
                _signalStreamersByTerminal.Remove(terminal);
            }

            return true;
        }

        /// <summary>
        ///     Associates the streamer with host.
        /// </summary>
        /// <param name="hostId">The host id.</param>
        /// <param name="signalStreamer">The signal streamer.</param>
        /// <exception cref="System.ArgumentException">
        ///     Signal streamer must be capable of internal streaming.
        ///     or
        ///     Signal streamer has not been registered.
        ///     or
        ///     Signal streamer has already been associated with provided terminal.
        /// </exception>
        public void AssociateStreamerWithHost(HostID hostId, IStreamsSignalTypes signalStreamer)
        {
            // Checked outside the lock because it reads only the streamer. A null streamer is not
            // asserted here, unlike the terminal variant.
            if (!signalStreamer.SupportsInternalStreams)
                throw new ArgumentException("Signal streamer must be capable of internal streaming.", "signalStreamer");

            lock (_lock)
            {
                if (!_signalStreamers.Contains(signalStreamer))
                {
                    throw new ArgumentException("Signal streamer has not been registered.", "signalStreamer");
                }

                HashSet<IStreamsSignalTypes> signalStreamers;
                if (!_signalStreamersByHostId.TryGetValue(hostId, out signalStreamers))
                {
                    // The first association for a host creates its set; a repeat of the same pair
                    // throws.
                    _signalStreamersByHostId[hostId] = signalStreamers = new HashSet<IStreamsSignalTypes>();
                }
                else if (signalStreamers.Contains(signalStreamer))
                    throw new ArgumentException("Signal streamer has already been associated with provided terminal.",
                        "signalStreamer");


                signalStreamers.Add(signalStreamer);
            }
        }

        /// <summary>
        ///     Clears the associations with host.
        /// </summary>
        /// <param name="hostId">The host id.</param>
        public void ClearAssociationsWithHost(HostID hostId)
        {
            lock (_lock)
            {
                // Removing a host that has no entry has no effect.
                _signalStreamersByHostId.Remove(hostId);

                foreach (var terminal in
                    _signalStreamersByTerminal.Keys.Where(terminal => terminal.HostID.Equals(hostId)).ToArray())
                {
                    _signalStreamersByTerminal.Remove(terminal);
                }
            }
        }

        /// <summary>
        ///     Gets the internal signal streamer.
        /// </summary>
        /// <param name="stream">The internal stream.</param>
        /// <param name="isExplicit">if set to <c>true</c> [is explicit].</param>
        /// <returns>The signal streamer capable of streaming the stream's signal type, or null.</returns>
        public IStreamsSignalTypes GetInternalSignalStreamer(InternalStream stream, out bool isExplicit)
        {
            PriroraAssert.Assert(stream != null, "stream != null");

            HostID hostId = stream.NodeID;
            Signals signalType = stream.Signal;

            PriroraAssert.Assert(signalType != Signals.None, "signalType != Signals.None");

            lock (_lock)
            {
                HashSet<IStreamsSignalTypes> signalstreamers;
                // Streamers tied to the node's host are tried first; isExplicit reports whether
                // one of them matched.
                if (_signalStreamersByHostId.TryGetValue(hostId, out signalstreamers))
                {
                    IStreamsSignalTypes signalStreamer = signalstreamers.FirstCapableOfStreamingSignalType(signalType);
                    if (signalStreamer != null)
                    {
                        isExplicit = true;
                        return signalStreamer;
                    }
                }

                isExplicit = false;
                // Falls back to any registered streamer and may return null when none can stream
                // the signal type.
                return _signalStreamers.FirstCapableOfStreamingSignalType(signalType);
            }
        }

        /// <summary>
        ///     Gets the external signal streamer.
        /// </summary>
        /// <param name="signalType">Type of the signal.</param>
        /// <param name="terminal">The terminal.</param>
        /// <returns>IStreamsSignalTypes.</returns>
        public IStreamsSignalTypes GetExternalSignalStreamer(Signals signalType, Terminal terminal)
        {
            lock (_lock)
            {
                HashSet<IStreamsSignalTypes> signalStreamers;
                if (!_signalStreamersByTerminal.TryGetValue(terminal, out signalStreamers))
                {
                    // A terminal with no associations falls back to all registered streamers, not
                    // to an empty set.
                    signalStreamers = _signalStreamers;
                }
                return signalStreamers.FirstCapableOfStreamingSignalType(signalType);
            }
        }

        private void OnDomainToBeDeregistered(object sender, RegistrationEventArgs<Address> e)
        {
            Address address = e.Item;
            // Only addresses that are hosts carry streamer associations.
            if (address.IsHostID)
            {
                ClearAssociationsWithHost(address.HostID);
            }
        }

        private void OnConnectionToBeDeregistered(object sender, RegistrationEventArgs<ConnectionID> e)
        {
            ConnectionID connectionId = e.Item;

            // Both ends of the connection are cleared; a terminal with no entry is ignored.
            ClearAssociationsWithTerminal(connectionId.From);
            ClearAssociationsWithTerminal(connectionId.To);
        }
    }
}
