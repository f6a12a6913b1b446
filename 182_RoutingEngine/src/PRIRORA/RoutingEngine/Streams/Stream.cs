namespace PRIRORA.RoutingEngine.Streaming
{
    using PRIRORA.UtilsLib;
    using SolraLor;

    /// <summary>
    /// Object representing a single input on a node (i.e. which streams <see cref="Signal"/> values), and its associated routing information.
    /// </summary>
    public abstract class Stream : System.IEquatable<Stream>, INetDecoratable, IDeepCloneable
    {
        /// <summary>
        /// The remote host hosting this output.
        /// </summary>
        private HostID serverId;

        /// <summary>
        /// The hosting node.
        /// </summary>
        private HostID nodeId;

        /// <summary>
        /// Stream of <see cref="ISignal"/> values.
        /// </summary>
        private Signals signal;

        /// <summary>
        /// The source address of this stream.
        /// </summary>
        private Address source;

        /// <summary>
        /// The destination address of this stream.
        /// </summary>
        private Address destination;

        /// <summary>
        /// Unique ID for this object.
        /// </summary>
        private uint runtimeUid;

        /// <summary>
        /// Counter used to ensure that only a single routing request reserves this stream at a time.
        /// </summary>
        private short usageCount;

        /// <summary>
        /// See <see cref="RuntimeUid"/>.
        /// </summary>
        private static uint nextRuntimeUid = 1;

        /// <summary>
        /// Used to sync access to <see cref="RuntimeUid"/> construction.
        /// </summary>
        private static readonly object runtimeUidLock = new object();

        public abstract object DeepClone();

        /// <summary>
        /// Each instance takes the next ID under a lock so concurrent constructions never share
        /// one; IDs start at 1 and are unique only within this process.
        /// </summary>
        protected Stream(HostID serverId, HostID nodeId, Signals signal, Address source, Address destination)
        {
            ServerId = serverId;
            NodeID = nodeId;
            Signal = signal;
            Source = source;
            Destination = destination;

            // Generate a unique ID.
            lock (runtimeUidLock)
            {
                // The counter is a uint, so after 4294967295 instances it wraps to 0 and IDs
                // repeat.
                RuntimeUid = nextRuntimeUid++;
            }
        }

        /// <summary>
        /// Gets the remote host hosting this output.
        /// </summary>
        public HostID ServerId
        {
            get
            {
                return serverId;
            }

            private set
            {
                serverId = value;
            }
        }

        /// <summary>
        /// Gets the hosting node's.
        /// </summary>
        public HostID NodeID
        {
            get
            {
                return nodeId;
            }

            private set
            {
                nodeId = value;
            }
        }

        /// <summary>
        /// Gets the stream of <see cref="ISignal"/> values serviced by the source node.
        /// </summary>
        public Signals Signal
        {
            get
            {
                return signal;
            }

            private set
            {
                signal = value;
            }
        }

        /// <summary>
        /// Gets the source address of this stream.
        /// </summary>
        public Address Source
        {
            get
            {
                return source;
            }

            private set
            {
                source = value;
            }
        }

        /// <summary>
        /// Gets the destination address of this stream.
        /// </summary>
        public Address Destination
        {
            get
            {
                return destination;
            }

            private set
            {
                destination = value;
            }
        }

        /// <summary>
        /// Gets the unique ID (unique to the hosting host) of this stream.
        /// </summary>
        public uint RuntimeUid
        {
            get
            {
                return runtimeUid;
            }

            private set
            {
                runtimeUid = value;
            }
        }

        /// <summary>
        /// Gets the usage count. This value is greater than 0 when this object is being routed to its connection.
        /// </summary>
        public short UsageCount
        {
            get
            {
                return usageCount;
            }

            private set
            {
                usageCount = value;
            }
        }

        /// <summary>
        /// Always succeeds; the count is a short and is not range-checked, so past 32767 it wraps
        /// negative.
        /// </summary>
        internal bool BatchBuildMethodAndClearCommand()
        {
            // Increment the count and return success.
            UsageCount++;
            return true;
        }

        internal bool PublishCommandAndClearCommand()
        {
            // Ensure the count is non-zero before un-counting.
            if (UsageCount == 0)
            {
                return false;
            }

            // Decrement the count and return success.
            UsageCount--;
            return true;
        }

        /// <summary>
        /// True if the address equals or nests a terminal this stream transmits from or receives at,
        /// or a registered matcher finds it used by the stream.
        /// </summary>
        internal bool UsesAddress(Address address)
        {
            return (this is IStreamsOut streamsOut && address.EqualsOrNests(streamsOut.Tx.Address)) ||
                   (this is IStreamsIn streamsIn && address.EqualsOrNests(streamsIn.Rx.Address)) ||
                   StreamToAddressMatcher.IsStreamUsingAddress(this, address);
        }

        public bool Equals(Stream other)
        {
            // Are not equal if the other is null.
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            // Are equal if the references compare.
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Perform comparison, of all fields.
            HostID otherServerId = other.ServerId;
            return otherServerId.Equals(this.ServerId) && other.NodeID.Equals(this.NodeID) && other.Signal == this.Signal &&
                   other.Source == this.Source && other.Destination == this.Destination;
        }

        public override bool Equals(object other)
        {
            // A null argument is passed on to the typed overload, which returns false; objects of
            // different runtime types are never equal.
            return ReferenceEquals(null, other) || other.GetType() == this.GetType()
                   ? this.Equals((Stream)other)
                   : false;
        }

        /// <summary>
        /// Hashes the same fields that Equals compares, so equal streams share a hash code.
        /// </summary>
        public override int GetHashCode()
        {
            HostID ownServerId = this.ServerId;
            int hash = ownServerId.GetHashCode();
            // Multiplying by 397 before each XOR makes the field order matter; for example,
            // swapping Source and Destination usually gives a different hash.
            hash = (hash * 397) ^ this.NodeID.GetHashCode();
            hash = (hash * 397) ^ this.Signal.GetHashCode();
            hash = (hash * 397) ^ this.Source.GetHashCode();
            hash = (hash * 397) ^ this.Destination.GetHashCode();

            return hash;
        }

        public override string ToString()
        {
            return string.Format("Node {0} streams {1}", NodeID, Signal);
        }

        public virtual string ToDecoratedString(NetManager netManager, DecoratedStringFlags flags)
        {
            // Prints the node's domain name in place of its raw host ID.
            DomainName nodeDomain = netManager.Domains.Lookup(new Address(NodeID));
            return string.Format("Node {0} streams {1}", nodeDomain, Signal);
        }
    }
}
