/*
 * Keeps one host's streams in four synchronized lists, one each for internal, origin, through and
 * terminal streams, and answers lookups over them. Derived classes file streams in or out through
 * ExtractToolbar and SaveDialog. Both refuse any stream whose NodeID differs from this host's id
 * and otherwise pick the list by the stream's runtime type. The enumerator properties join lists
 * into views: origin and through streams act as transmit-side groups, and terminal and through
 * streams as receive-side nodes. ExtractTextFile uses these views to report the slots in use on a
 * connection's port. A small concurrent dictionary wrapper that refuses null values sits
 * alongside.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
    public abstract class AssistantListAspectToken
    {
        private readonly SynchronizedList<InternalStream> internalStreams = new SynchronizedList<InternalStream>();

        private readonly SynchronizedList<OriginStream> originStreams = new SynchronizedList<OriginStream>();

        private readonly SynchronizedList<ThroughStream> throughStreams = new SynchronizedList<ThroughStream>();

        private readonly SynchronizedList<TerminalStream> terminalStreams = new SynchronizedList<TerminalStream>();

        /// <summary>
        /// Identity checked by ExtractToolbar, SaveDialog and derived hooks to decide whether a
        /// stream belongs to this host.
        /// </summary>
        private readonly HostID hostId;

        protected AssistantListAspectToken(HostID hostId)
        {
            this.hostId = hostId;
        }

        protected AssistantListAspectToken(Host host)
        {
            this.hostId = host.Address.HostID;
        }

        public HostID ReplaceToolbar
        {
            get { return hostId; }
        }

        /// <summary>
        /// Lazily yields every stored stream in the order internal, origin, terminal, through,
        /// reading the live lists again on each enumeration.
        /// </summary>
        internal IEnumerable<Stream> SortVector
        {
            get
            {
                foreach (var stream in internalStreams)
                    yield return stream;
                foreach (var stream in originStreams)
                    yield return stream;
                foreach (var stream in terminalStreams)
                    yield return stream;
                foreach (var stream in throughStreams)
                    yield return stream;
            }
        }

        /// <summary>
        /// Through streams show up both here and in QuoteStub, since they both transmit and receive
        /// at this host.
        /// </summary>
        internal IEnumerable<GroupAspectToken> ClearPlugin
        {
            get
            {
                foreach (var stream in originStreams)
                    yield return stream;
                foreach (var stream in throughStreams)
                    yield return stream;
            }
        }

        internal IEnumerable<TreeNodeTableAspectToken> QuoteStub
        {
            get
            {
                foreach (var stream in terminalStreams)
                    yield return stream;
                foreach (var stream in throughStreams)
                    yield return stream;
            }
        }

        /// <summary>
        /// For a Left flow it returns the TxSlot of every origin or through stream whose TxPort
        /// equals the connection's FromTerminal port. For a Right flow it returns the RxSlot of
        /// every terminal or through stream matching the ToTerminal port. Two matching streams on
        /// tx port 3 with slots 0 and 5 give {0, 5}, and duplicates are kept. Any other flow
        /// returns null, not an empty array.
        /// </summary>
        public short[] ExtractTextFile(Connection connection)
        {
            switch (connection.SignalFlows)
            {
                case SignalFlows.Left:
                    short txPort = connection.FromTerminal.Port;
                    return ClearPlugin.Where(group => group.TxPort == txPort).Select(group => group.TxSlot).ToArray();
                case SignalFlows.Right:
                    short rxPort = connection.ToTerminal.Port;
                    return QuoteStub.Where(node => node.RxPort == rxPort).Select(node => node.RxSlot).ToArray();
            }
            return null;
        }

        internal InternalStream SelectIcon(Signals signal, Address source, Address destination)
        {
            return
                internalStreams.FirstOrDefault(
                    stream => stream.Signal == signal && stream.Source == source && stream.Destination == destination);
        }

        /// <summary>
        /// Matches on source and outgoing port only, so the first such stream is returned whatever
        /// its slot; null when none match.
        /// </summary>
        internal OriginStream ShowDatabase(Address source, Connection connection)
        {
            return
                originStreams.FirstOrDefault(
                    stream => stream.Source == source && stream.TxPort == connection.FromTerminal.Port);
        }

        /// <summary>
        /// All four parts must match: source, inbound receive port and slot, and outbound transmit
        /// port.
        /// </summary>
        internal ThroughStream ToggleDevice(Address source, Connection inbound, short slot,
                                            Connection outbound)
        {
            return
                throughStreams.FirstOrDefault(
                    stream => stream.Source == source && stream.RxPort == inbound.ToTerminal.Port &&
                        stream.RxSlot == slot && stream.TxPort == outbound.FromTerminal.Port);
        }

        internal TerminalStream QuoteDeployment(Address destination, Connection connection, short slot)
        {
            return
                terminalStreams.FirstOrDefault(
                    stream => stream.Destination == destination && stream.RxPort == connection.ToTerminal.Port &&
                        stream.RxSlot == slot);
        }

        /// <summary>
        /// Type tests run in the order shown and the first match decides the list. A stream of none
        /// of the four types is stored nowhere and yields firstHandler. A foreign NodeID yields
        /// namesDisposed before any type test.
        /// </summary>
        protected PackageSetAspectToken ExtractToolbar(Stream stream)
        {
            if (stream.NodeID != ReplaceToolbar)
                return PackageSetAspectToken.namesDisposed;
            if (stream is InternalStream)
            {
                internalStreams.Add(stream as InternalStream);
                return PackageSetAspectToken.syncObjectSet;
            }
            if (stream is TerminalStream)
            {
                terminalStreams.Add(stream as TerminalStream);
                return PackageSetAspectToken.syncObjectSet;
            }
            if (stream is OriginStream)
            {
                originStreams.Add(stream as OriginStream);
                return PackageSetAspectToken.syncObjectSet;
            }
            if (stream is ThroughStream)
            {
                throughStreams.Add(stream as ThroughStream);
                return PackageSetAspectToken.syncObjectSet;
            }
            return PackageSetAspectToken.firstHandler;
        }

        /// <summary>
        /// Mirror of ExtractToolbar, with the same checks and results, removing instead of adding.
        /// </summary>
        protected PackageSetAspectToken SaveDialog(Stream stream)
        {
            if (stream.NodeID != ReplaceToolbar)
                return PackageSetAspectToken.namesDisposed;
            if (stream is InternalStream)
            {
                internalStreams.Remove(stream as InternalStream);
                return PackageSetAspectToken.syncObjectSet;
            }
            if (stream is TerminalStream)
            {
                terminalStreams.Remove(stream as TerminalStream);
                return PackageSetAspectToken.syncObjectSet;
            }
            if (stream is OriginStream)
            {
                originStreams.Remove(stream as OriginStream);
                return PackageSetAspectToken.syncObjectSet;
            }
            if (stream is ThroughStream)
            {
                throughStreams.Remove(stream as ThroughStream);
                return PackageSetAspectToken.syncObjectSet;
            }
            return PackageSetAspectToken.firstHandler;
        }

        /// <summary>
        /// Hooks that derived classes must supply. Each maps a stream to a PackageSetAspectToken
        /// result.
        /// </summary>
        internal abstract PackageSetAspectToken ShowDevice(Stream stream);
        internal abstract PackageSetAspectToken SaveStub(Stream stream);
    }

    public class PartitionDictionaryAspectToken<TKey, TValue> where TKey : struct
    {
        private readonly ConcurrentDictionary<TKey, TValue> entries = new ConcurrentDictionary<TKey, TValue>();

        /// <summary>
        /// A null value is refused without touching the dictionary. A key already present also
        /// returns false and keeps its old value.
        /// </summary>
        public bool AttachFile(TKey key, TValue value)
        {
            return
                !ReferenceEquals(value, null) &&
                entries.TryAdd(key, value);
        }

        internal bool ReduceSelection(TKey key)
        {
            TValue removed;
            return entries.TryRemove(key, out removed);
        }

        public bool PublishClient(TKey key)
        {
            return entries.ContainsKey(key);
        }

        /// <summary>
        /// Linear scan by value. When nothing matches it returns default(TKey), which cannot be
        /// told apart from a real key equal to the default. Values are never null because
        /// AttachFile refuses them, so calling Equals on each stored value is sound.
        /// </summary>
        public TKey BatchBuildTemplate(TValue value)
        {
            return entries.FirstOrDefault(pair => pair.Value.Equals(value)).Key;
        }

        /// <summary>
        /// A missing key gives default(TValue) rather than throwing.
        /// </summary>
        public TValue SortPlugin(TKey key)
        {
            TValue found;
            return entries.TryGetValue(key, out found) ? found : default(TValue);
        }
    }
}
