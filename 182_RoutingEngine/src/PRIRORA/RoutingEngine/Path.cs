/*
 * Represents a routing path, identified by a carried signal plus source and destination addresses,
 * together with a synchronized list of the streams currently allocated to carry it. Equality and
 * hashing use only the signal and the two endpoints, so paths with different stream allocations
 * compare equal and hash alike. AllocatePath fills the stream list and DeallocatePath empties it.
 * Involves searches both endpoints and every stream for an address, and DeepClone copies the
 * endpoints along with clones of the streams.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine {
    public class Path : IEquatable<Path>, INetDecoratable, IDeepCloneable
    {
        private readonly Signals signal;
        private readonly Address source;
        private readonly Address destination;
        /// <summary>
        /// The reference never changes; allocation only alters the list's contents, so anything
        /// holding the Streams enumerable sees later updates.
        /// </summary>
        private readonly SynchronizedList<Stream> streams = new SynchronizedList<Stream>();

        /// <summary>
        /// Creates a new path between one stream source and stream destination carrying a specific signal
        /// </summary>
        /// <param name="carriedSignal">The signal that will be carried by the path</param>
        /// <param name="startsAt">Stream source</param>
        /// <param name="finishesAt">Stream destination</param>
        public Path(Signals carriedSignal, Address startsAt, Address finishesAt)
        {
            signal = carriedSignal;
            source = startsAt;
            destination = finishesAt;
        }

        private Path()
        {

        }

        /// <summary>
        /// The carried signal this path was initialised with
        /// </summary>
        public Signals Signal
        {
            get { return signal; }
        }

        /// <summary>
        /// The source of the path
        /// </summary>
        public Address Source
        {
            get { return source; }
        }

        /// <summary>
        /// The destination of the path
        /// </summary>
        public Address Destination
        {
            get { return destination; }
        }

        /// <summary>
        /// Gets the currently allocated streams supporting this path
        /// </summary>
        public IEnumerable<Stream> Streams
        {
            get
            {
                // Returns the live list itself rather than a snapshot.
                return streams;
            }
        }

        /// <summary>
        /// Indicates if the path stays within a single domain
        /// </summary>
        public bool IsInternal {
            get { return Source.HostID == Destination.HostID; }
        }

        /// <summary>
        /// Sets this paths streams
        /// </summary>
        internal void AllocatePath(IEnumerable<Stream> pathStreams)
        {
            PriroraAssert.Assert(pathStreams != null);
            // A null sequence fails the assertion, while an empty sequence is passed on and leaves
            // the path with no streams.
            streams.SetContents(pathStreams);
        }

        internal void DeallocatePath() {
            streams.Clear();
        }

        public object DeepClone() {
            var clonedPath = new Path(Signal, Source, Destination);
            // The clone's own list is filled from streams.DeepClones() rather than holding the
            // original Stream objects.
            clonedPath.streams.AddRange(streams.DeepClones());
            return clonedPath;
        }

        internal bool Involves(Address arg)
        {
            // Matches if the address equals or nests either path endpoint, or, for any stream,
            // equals or nests its endpoints, equals the address built from its NodeID, or is
            // reported by UsesAddress. The checks short-circuit at the first hit.
            return (arg.EqualsOrNests(Source) ||
                    arg.EqualsOrNests(Destination) ||
                    streams.Any(stream => arg.EqualsOrNests(stream.Source) ||
                                          arg.EqualsOrNests(stream.Destination) ||
                                          arg.Equals(new Address(stream.NodeID)) ||
                                          stream.UsesAddress(arg)));
        }

        /// <summary>
        /// The netManager argument is ignored; the public overload resolves domain names through
        /// NetManager.Instance.
        /// </summary>
        string INetDecoratable.ToDecoratedString(NetManager netManager, DecoratedStringFlags flags) => ToDecoratedString(flags);

        public string ToDecoratedString(DecoratedStringFlags flags)
        {
            var result = new StringBuilder()
                .Append(Signal)
                .Append(" from '")
                .Append(NetManager.Instance.Domains.Lookup(Source))
                .Append("' to '")
                .Append(NetManager.Instance.Domains.Lookup(Destination))
                .Append("'");

            if (IsInternal)
                result.Append(" [internal]");

            // Each stream is written tab-prefixed with a trailing space. Without CompactStreamList
            // every stream starts on a new line; with it they all follow the header on one line.
            if (flags.HasBitFlag(DecoratedStringFlags.DecorateStreamsOfPath)) {
                bool compactStreamList = flags.HasBitFlag(DecoratedStringFlags.CompactStreamList);
                streams.ForEach(s => {
                    if (!compactStreamList)
                        result.AppendLine();
                    result.Append("\t" + s.ToDecoratedString(flags) + " ");
                });
            }

            return result.ToString();
        }

        public override string ToString()
        {
            var result = new StringBuilder("[").Append(Signal).Append("]");

            if (IsInternal)
                result.Append("[internal]");

            result.Append("[")
                .Append(Source)
                .Append("->")
                .Append(Destination)
                .Append("]");

            return result.ToString();
        }
        public bool Equals(Path other)
        {
            if (ReferenceEquals(null, other))
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Allocated streams are deliberately not compared, matching the fields used in
            // GetHashCode.
            return Source == other.Source && Destination == other.Destination && Signal == other.Signal;
        }

        public static bool operator ==(Path left, Path right) {
            // Two null paths are equal, and a null left side never equals a non-null right side.
            if (left is null)
                return right is null;

            return left.Equals(right);
        }

        public static bool operator !=(Path left, Path right) {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Path);
        }

        public override int GetHashCode()
        {
            // Overflow from the multiplications wraps instead of throwing, even in a checked build
            // context.
            unchecked
            {
                var hashCode = Source.GetHashCode();
                // Multiplying by 397 before XOR makes the hash order-sensitive, so a path from A
                // to B usually hashes differently from one going from B to A.
                hashCode = (hashCode*397) ^ Destination.GetHashCode();
                hashCode = (hashCode*397) ^ Signal.GetHashCode();
                return hashCode;
            }
        }
    }
}
