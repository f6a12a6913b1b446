/*
 * Models a stream that passes through one host, entering at a receive terminal and leaving at a
 * transmit terminal. Stream gets the receive terminal's host as node and the two terminals'
 * addresses as source and destination, and the constructor rejects terminals on different hosts.
 * Like TerminalStream, it keeps a feeding stream behind the explicit IStreamsIn property, shown
 * only in the detailed decorated string. Its equality and hashing add both specifiers to Stream's
 * own.
 */
using System;
using System.Text;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;

namespace PRIRORA.RoutingEngine.Streaming
{
    public class ThroughStream : Stream, IStreamsIn, IStreamsOut, IEquatable<ThroughStream>
    {
        #region Fields

        private IStreamsOut _feedingStream;
        private TerminalSpecifier _rx;
        private TerminalSpecifier _tx;

        #endregion


        #region Constructors

        public ThroughStream(HostID serverId, Signals signal, TerminalSpecifier rxProfile, TerminalSpecifier txProfile)
            : base(serverId, rxProfile.Terminal.HostID, signal, rxProfile.Address, txProfile.Address)
        {
            // The host check runs after the base constructor has already read both profiles, so a
            // null profile fails there before this check. For example, rx on host A with tx on
            // host B throws an ArgumentException naming txProfile.
            Terminal rxTerm = rxProfile.Terminal, txTerm = txProfile.Terminal;
            if (rxTerm.HostID != txTerm.HostID)
            {
                throw new ArgumentException("Host ID of tx port does not match that of the rx port.", "txProfile");
            }

            Rx = rxProfile;
            Tx = txProfile;
        }

        #endregion


        #region Properties

        IStreamsOut IStreamsIn.FeedingStream
        {
            get { return _feedingStream; }
            set { _feedingStream = value; }
        }

        public TerminalSpecifier Rx
        {
            get { return _rx; }
            private set { _rx = value; }
        }

        public TerminalSpecifier Tx
        {
            get { return _tx; }
            private set { _tx = value; }
        }

        #endregion


        #region IEquatable<ThroughStream> and Parent

        public bool Equals(ThroughStream other)
        {
            // Rx and Tx must both match as well as Stream's own state; other.Rx is read only if
            // base.Equals returns true.
            return base.Equals(other) && Rx.Equals(other.Rx) && Tx.Equals(other.Tx);
        }

        #endregion


        #region Object Overrides

        public override bool Equals(object other)
        {
            return Equals(other as ThroughStream);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Unlike TerminalStream, Destination is not mixed in separately; Rx and then Tx
                // are each folded into Stream's hash with the 397 multiplier.
                var hashCode = base.GetHashCode();
                hashCode = (hashCode * 397) ^ Rx.GetHashCode();
                hashCode = (hashCode * 397) ^ Tx.GetHashCode();
                return hashCode;
            }
        }

        public override string ToString()
        {
            return string.Format("{0} from {1} to {2}", base.ToString(), Rx, Tx);
        }

        #endregion


        #region INetDecoratable Implementation

        public override string ToDecoratedString(NetManager netManager, DecoratedStringFlags flags)
        {
            var sb = new StringBuilder(base.ToDecoratedString(netManager, flags))
                .Append(" from ")
                .Append(Rx.ToDecoratedString(netManager, flags))
                .Append(" to ")
                .Append(Tx.ToDecoratedString(netManager, flags));

            if (flags.HasBitFlag(DecoratedStringFlags.IncludeInformation))
            {
                // Same rendering as TerminalStream: a missing or non-Stream feeder prints none,
                // and the feeder gets Default flags rather than the caller's.
                var fs = ((IStreamsIn)this).FeedingStream as Stream;
                string fedByStr = fs != null ? fs.ToDecoratedString(netManager, DecoratedStringFlags.Default) : "none";
                sb.Append("[fed by: ").Append(fedByStr).Append("]");
            }

            return sb.ToString();
        }

        #endregion

        public override object DeepClone()
        {
            // Shallow copy: the clone shares Rx, Tx and the feeding stream with the original.
            return MemberwiseClone();
        }
    }
}
