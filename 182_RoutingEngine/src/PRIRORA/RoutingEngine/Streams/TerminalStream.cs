/*
 * Models a stream that ends at a receiving terminal: the constructors take the node from the
 * receive terminal's host and the destination from its address, with the source defaulting to
 * Address.FullyMasked when no remote source is given. A feeding stream can be attached through the
 * explicit IStreamsIn property; it plays no part in equality or hashing and is shown only in the
 * decorated string when detail is requested. Equality and hashing add the receive specifier to
 * Stream's own.
 */
using System;
using System.Text;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;

namespace PRIRORA.RoutingEngine.Streaming
{
    public class TerminalStream : Stream, IStreamsIn, IEquatable<TerminalStream>
    {
        #region Fields

        private IStreamsOut _feedingStream;
        private TerminalSpecifier _rx;

        #endregion


        #region Constructors

        public TerminalStream(HostID serverId, Signals signal, TerminalSpecifier rxProfile)
            : this(serverId, signal, rxProfile, Address.FullyMasked)
        { }

        /// <summary>
        /// rxProfile must not be null, since its terminal's host and its address are read in the
        /// base call before the body runs.
        /// </summary>
        public TerminalStream(HostID serverId, Signals signal, TerminalSpecifier rxProfile, Address remoteSource)
            : base(serverId, rxProfile.Terminal.HostID, signal, remoteSource, rxProfile.Address)
        {
            Rx = rxProfile;
        }

        #endregion


        #region Properties

        /// <summary>
        /// Explicit implementation, so callers must go through IStreamsIn to read or set the
        /// feeder; nothing in this class sets it.
        /// </summary>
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

        #endregion


        #region IEquatable<TerminalStream> and Parent

        public bool Equals(TerminalStream other)
        {
            // No null check precedes this; other.Rx is read only when base.Equals returns true.
            return base.Equals(other) && Rx.Equals(other.Rx);
        }

        #endregion


        #region Object Overrides

        public override bool Equals(object obj)
        {
            return Equals(obj as TerminalStream);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = base.GetHashCode();
                hashCode = (hashCode * 397) ^ Rx.GetHashCode();
                hashCode = (hashCode * 397) ^ Destination.GetHashCode();
                return hashCode;
            }
        }

        public override string ToString()
        {
            return string.Format("{0} from {1} to {2}", base.ToString(), Rx, Destination);
        }

        #endregion


        #region INetDecoratable Implementation

        public override string ToDecoratedString(NetManager netManager, DecoratedStringFlags flags)
        {
            var sb = new StringBuilder(base.ToDecoratedString(netManager, flags))
                .Append(" from ")
                .Append(Rx.ToDecoratedString(netManager, flags))
                .Append(" to ")
                .Append(netManager.Domains.Lookup(Destination));

            if (flags.HasBitFlag(DecoratedStringFlags.IncludeInformation))
            {
                // A feeder that is missing, or is not a Stream, prints as none. The feeder is
                // rendered with Default flags instead of the caller's, so the caller's flags do
                // not pass on to it.
                var fs = ((IStreamsIn) this).FeedingStream as Stream;
                string fedByStr = fs != null ? fs.ToDecoratedString(netManager, DecoratedStringFlags.Default) : "none";
                sb.Append("[fed by: ").Append(fedByStr).Append("]");
            }

            return sb.ToString();
        }

        #endregion

        public override object DeepClone()
        {
            return MemberwiseClone();
        }
    }
}
