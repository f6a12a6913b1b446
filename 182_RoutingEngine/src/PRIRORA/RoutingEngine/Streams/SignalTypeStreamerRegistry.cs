namespace PRIRORA.RoutingEngine.Streams
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Connections;
    using PRIRORA.SolraLor.Domains;

    /// <summary>
    /// Shared MEF part, so every importer sees one registry and one set of terminal and host
    /// associations.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SignalTypeStreamerRegistry
    {
        /// <summary>
        /// Guards all three collections; every public member takes it, so reads and writes never
        /// interleave.
        /// </summary>
        private readonly object mutex = new object();

        /// <summary>
        /// Streamers registered for general use, and the set any terminal or host association must
        /// be drawn from.
        /// </summary>
        private readonly HashSet<IStreamsSignalTypes> generalSignalStreamers = new HashSet<IStreamsSignalTypes>();

        private readonly Dictionary<Terminal, HashSet<IStreamsSignalTypes>> signalStreamersByTerminal
                = new Dictionary<Terminal, HashSet<IStreamsSignalTypes>>();

        private readonly Dictionary<HostID, HashSet<IStreamsSignalTypes>> signalStreamersByHostId
                = new Dictionary<HostID, HashSet<IStreamsSignalTypes>>();

        /// <summary>
        /// Initializes a new instance of the SignalTypeStreamerRegistry class,
        /// subscribes to deregistration events and registers the exported signal streamers.
        /// </summary>
        [ImportingConstructor]
        private SignalTypeStreamerRegistry(
            [ImportMany] IEnumerable<IStreamsSignalTypes> streamersExportedByApplication,
            [Import] DomainsManager domainsManager,
            [Import] ConnectionsManager connectionsManager)
        {
            // Subscribing here ties cleanup to the managers' lifetime: a leaving domain or
            // connection drops its associations automatically.
            domainsManager.DomainToBeDeregistered += this.OnDomainToBeDeregistered;
            connectionsManager.ConnectionToBeDeregistered += this.OnConnectionToBeDeregistered;

            // Exported streamers are added through the same path as runtime registrations; a
            // duplicate is silently ignored by the set.
            foreach (IStreamsSignalTypes signalStreamer in streamersExportedByApplication)
            {
                this.RegisterSignalStreamer(signalStreamer);
            }
        }

        /// <summary> All registered signal streamers. </summary>
        public HashSet<IStreamsSignalTypes> SignalStreamers
        {
            get
            {
                lock (this.mutex)
                {
                    // Returns a copy so callers can enumerate without holding the lock.
                    return new HashSet<IStreamsSignalTypes>(this.generalSignalStreamers);
                }
            }
        }

        /// <summary> All registered internal signal streamers. </summary>
        public Dictionary<HostID, HashSet<IStreamsSignalTypes>> InternalSignalStreamersByHostId
        {
            get
            {
                lock (this.mutex)
                {
                    // Copies the dictionary and each inner set so callers can enumerate without
                    // holding the lock.
                    return this.signalStreamersByHostId.ToDictionary(pair => pair.Key, pair => new HashSet<IStreamsSignalTypes>(pair.Value));
                }
            }
        }

        /// <summary> All signal streamers associated with terminals. </summary>
        public Dictionary<Terminal, HashSet<IStreamsSignalTypes>> SignalStreamersByTerminal
        {
            get
            {
                lock (this.mutex)
                {
                    // Copies as above; the per-terminal sets are not shared with the registry.
                    return this.signalStreamersByTerminal.ToDictionary(pair => pair.Key, pair => new HashSet<IStreamsSignalTypes>(pair.Value));
                }
            }
        }

        /// <summary>
        /// Registers a new instance of a signal streamer.
        /// </summary>
        /// <param name="streamer"> A new instance of a signal streamer. </param>
        #region ExternalMethods
        public void RegisterSignalStreamer(IStreamsSignalTypes streamer)
        {
            lock (this.mutex)
            {
                this.generalSignalStreamers.Add(streamer);
            }
        }

        /// <summary>
        /// Associates the signal streamer with its external terminal connection.
        /// </summary>
        /// <remarks>
        /// Define the types of signal that the signalStreamer can process.
        /// This will stream from origins or into destinations.
        /// </remarks>
        /// <param name="terminal"> The external terminal with which the signal streamer is associated. </param>
        /// <param name="signalStreamer"> The streamer to be associated with the recently changed connection. </param>
        public void AssociateStreamerWithTerminal(Terminal terminal, IStreamsSignalTypes signalStreamer)
        {
            lock (this.mutex)
            {
                // Only registered streamers may be associated, which keeps the general set a
                // superset of every per-terminal set.
                if (!this.generalSignalStreamers.Contains(signalStreamer))
                {
                    throw new ArgumentException("Signal streamer has not been registered.", "signalStreamer");
                }

                HashSet<IStreamsSignalTypes> streamers;
                // The first association for a terminal creates its set; a repeat of the same
                // streamer throws rather than being ignored.
                if (!this.signalStreamersByTerminal.TryGetValue(terminal, out streamers))
                {
                    this.signalStreamersByTerminal[terminal] = streamers = new HashSet<IStreamsSignalTypes>();
                }
                else if (streamers.Contains(signalStreamer))
                {
                    throw new ArgumentException(
                            "Signal streamer has already been associated with provided terminal",
                            "signalStreamer");
                }

                streamers.Add(signalStreamer);
            }
        }

        /// <summary>
        /// Removes all associations with the given connection.
        /// </summary>
        /// <param name="terminal"> The external terminal with which the signal streamer is associated. </param>
        /// <returns> A value indicating whether associations with the given connection ID existed. </returns>
        public bool ClearAssociationsWithTerminal(Terminal terminal)
        {
            lock (this.mutex)
            {
                // Drops every streamer for the terminal at once; returns false if none were
                // associated.
                return this.signalStreamersByTerminal.Remove(terminal);
            }
        }

        /// <summary>
        /// Associates the signal streamer with its internal host node.
        /// </summary>
        /// <remarks>
        /// Define the types of signal that the signalStreamer can process.
        /// Defines the types of streaming it can perform between external terminals.
        /// </remarks>
        /// <param name="hostId"> The HostID indicating the node with which the signal streamer is associated. </param>
        /// <param name="signalStreamer"> The streamer to be associated with the recently changed connection. </param>
        public void AssociateStreamerWithHost(HostID hostId, IStreamsSignalTypes signalStreamer)
        {
            // Checked before taking the lock, since it depends only on the streamer.
            if (!signalStreamer.SupportsInternalStreams)
            {
                throw new ArgumentException("Signal streamer must be capable of internal streaming.", "signalStreamer");
            }

            lock (this.mutex)
            {
                // Only registered streamers may be associated with a host.
                if (!this.generalSignalStreamers.Contains(signalStreamer))
                {
                    throw new ArgumentException("Signal streamer has not been registered.", "signalStreamer");
                }

                HashSet<IStreamsSignalTypes> streamers;
                if (!this.signalStreamersByHostId.TryGetValue(hostId, out streamers))
                {
                    this.signalStreamersByHostId[hostId] = streamers = new HashSet<IStreamsSignalTypes>();
                }
                else if (streamers.Contains(signalStreamer))
                {
                    throw new ArgumentException(
                            "Signal streamer has already been associated with provided terminal.",
                            "signalStreamer");
                }

                streamers.Add(signalStreamer);
            }
        }

        /// <summary>
        /// Removes all associations with the given HostID.
        /// </summary>
        /// <param name="hostId"> The HostID indicating the node with which the signal streamer is associated. </param>
        public void ClearAssociationsWithHost(HostID hostId)
        {
            lock (this.mutex)
            {
                this.signalStreamersByHostId.Remove(hostId);
                // ToArray snapshots the matching keys so the dictionary can be modified inside the
                // loop.
                foreach (Terminal terminal in this.signalStreamersByTerminal.Keys.Where(parameter => parameter.HostID.Equals(hostId)).ToArray())
                {
                    this.signalStreamersByTerminal.Remove(terminal);
                }
            }
        }

        /// <summary>
        /// Prefers a streamer associated with the stream's host; falls back to the general set,
        /// with isExplicit false, when the host has none or none carries the signal.
        /// </summary>
        public IStreamsSignalTypes GetInternalSignalStreamer(InternalStream stream, out bool isExplicit)
        {
            lock (this.mutex)
            {
                HostID hostId = stream.NodeID;
                Signals signalType = stream.Signal;

                HashSet<IStreamsSignalTypes> signalsForHostId;
                if (this.signalStreamersByHostId.TryGetValue(hostId, out signalsForHostId))
                {
                    IStreamsSignalTypes explicitFirstChoice = signalsForHostId.FirstCapableOfStreamingSignalType(signalType);
                    if (explicitFirstChoice != null)
                    {
                        isExplicit = true;
                        return explicitFirstChoice;
                    }
                }

                isExplicit = false;
                return this.generalSignalStreamers.FirstCapableOfStreamingSignalType(signalType);
            }
        }

        /// <summary>
        /// Unlike the internal lookup, a terminal with any associations never falls back: if none
        /// of its streamers carries the signal, the result is null with isExplicit still true.
        /// </summary>
        public IStreamsSignalTypes GetExternalSignalStreamer(Signals signalType, Terminal terminal, out bool isExplicit)
        {
            lock (this.mutex)
            {
                HashSet<IStreamsSignalTypes> signalsForTerminalId;
                if (this.signalStreamersByTerminal.TryGetValue(terminal, out signalsForTerminalId))
                {
                    isExplicit = true;
                }
                else
                {
                    isExplicit = false;
                    signalsForTerminalId = this.generalSignalStreamers;
                }

                return signalsForTerminalId.FirstCapableOfStreamingSignalType(signalType);
            }
        }
        #endregion

        /// <summary>
        /// Removes the associated records of a domain that is about to leave the Domains collection.
        /// </summary>
        /// <param name="sender">The domainsManager from which this method is being invoked.</param>
        /// <param name="e">The identity of the domain that is about to depart the Domains collection.</param>
        private void OnDomainToBeDeregistered(object sender, RegistrationEventArgs<Address> e)
        {
            Address address = e.Item;
            // Only host-addressed domains have host associations to clear; other addresses are
            // ignored.
            if (address.IsHostID)
            {
                this.ClearAssociationsWithHost(address.HostID);
            }
        }

        /// <summary>
        /// Removes the associated records of terminals that is about to leave their host's Connections collection.
        /// </summary>
        /// <param name="sender">The connectionsManager from which this method is being invoked.</param>
        /// <param name="e">The Terminals of the connection that is about to depart the Connections collection.</param>
        private void OnConnectionToBeDeregistered(object sender, RegistrationEventArgs<ConnectionID> e)
        {
            ConnectionID connectionId = e.Item;
            // Both ends are cleared; a terminal with no associations is a no-op.
            this.ClearAssociationsWithTerminal(connectionId.From);
            this.ClearAssociationsWithTerminal(connectionId.To);
        }
    }
}
