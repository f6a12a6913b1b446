/*
 * Models a stream whose source and destination are both local addresses on one node, passing every
 * constructor argument straight to Stream. Equality and hashing build on Stream's own. The plain
 * string shows Source and Destination, while the decorated string resolves both through the
 * NetManager's domain table.
 */
using System;
using System.Runtime.Serialization;
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine.Streaming
{
    [DataContract]
    public class InternalStream : Stream, IEquatable<InternalStream>
    {
        public InternalStream(HostID serverId, HostID nodeId, Signals signal, Address localSource, Address localDestination)
            : base(serverId, nodeId, signal, localSource, localDestination)
        { }


        #region IEquatable<InternalStream> and Parent

        public bool Equals(InternalStream other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return base.Equals(other);
        }

        #endregion


        #region Object Overrides

        public override bool Equals(object other)
        {
            // Comparing GetType() rather than casting means a subclass instance never equals an
            // InternalStream through this overload.
            if (ReferenceEquals(other, null) || other.GetType() != GetType())
            {
                return false;
            }
            return Equals((InternalStream)other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Starts from Stream's hash and folds in Destination with the
                // multiply-by-397-then-XOR pattern; unchecked lets the multiplication wrap instead
                // of throwing on overflow.
                var hashCode = base.GetHashCode();
                hashCode = (hashCode*397) ^ Destination.GetHashCode();
                return hashCode;
            }
        }

        public override string ToString()
        {
            return string.Format("{0} from {1} to {2}", base.ToString(), Source, Destination);
        }

        #endregion


        #region INetDecoratable Implementation

        public override string ToDecoratedString(NetManager netManager, DecoratedStringFlags flags)
        {
            string baseString = base.ToDecoratedString(netManager, flags);
            DomainName source = netManager.Domains.Lookup(Source);
            DomainName dest = netManager.Domains.Lookup(Destination);

            return string.Format("{0} from {1} to {2}", baseString, source, dest);
        }

        #endregion

        /// <summary>
        /// MemberwiseClone copies field values only, so any referenced objects are shared between
        /// the original and the clone.
        /// </summary>
        public override object DeepClone()
        {
            return MemberwiseClone();
        }
	}
}
