/*
 * Models a stream leaving a scenario from a transmit terminal, adding that terminal (Tx) and an
 * optional fed stream to Stream. The constructors derive the base host, address and destination
 * from the terminal specifier. Equality, hashing and both string forms combine base values with
 * Tx.
 */
using System;
using System.Linq;

using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine.Streaming
{
    /// <summary>
    ///     Base class for streams flowing out of a scenario.
    /// </summary>
    public class OriginStream : Stream, IStreamsOut, IEquatable<OriginStream>
    {
        private TerminalSpecifier parentContainerAndrootName;

        /// <summary>
        /// Uses Address.FullyMasked as the remote destination when none is given.
        /// </summary>
        public OriginStream(HostID serverId, Signals signal, TerminalSpecifier txProfile)
            : this(serverId, signal, txProfile, Address.FullyMasked)
        {
        }

        /// <summary>
        /// The base receives the terminal's host ID and address, so a null txProfile or Terminal
        /// throws here.
        /// </summary>
        public OriginStream(HostID serverId, Signals signal, TerminalSpecifier txProfile,
            Address remoteDestination)
            : base(serverId, txProfile.Terminal.HostID, signal, txProfile.Address, remoteDestination)
        {
            Tx = txProfile;
        }

        public TerminalSpecifier Tx
        {
            get { return parentContainerAndrootName; }
            private set { parentContainerAndrootName = value; }
        }

        /// <summary>
        /// The stream this origin stream supplies; null when its slot was not taken from one.
        /// </summary>
        public IStreamsIn StreamToFeed { get; set; }

        public bool Equals(OriginStream other)
        {
            // Equal only when base fields and Tx match; StreamToFeed is not compared.
            return base.Equals(other) && Tx.Equals(other.Tx);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as OriginStream);
        }

        public override int GetHashCode()
        {
            var hashCode = base.GetHashCode();
                // Multiplying by 397 before XOR mixes Tx into the base hash, consistent with
                // Equals.
                hashCode = (hashCode*397) ^ Tx.GetHashCode();

            return hashCode;
        }

        /// <summary>
        ///     Returns a string that represents this stream.
        /// </summary>
        /// <returns>A string that represents this stream.</returns>
        public override string ToString()
        {
            return string.Format("{0} from {1} to {2}", base.ToString(), Source, Tx);
        }

        public override string ToDecoratedString(NetManager netManager, DecoratedStringFlags flags)
        {
            var baseString = base.ToDecoratedString(netManager, flags);
            // Source is shown as the domain netManager resolves for it.
            var sourceDomain = netManager.Domains.Lookup(Source);

            return string.Format("{0} from {1} to {2}",
                baseString,
                sourceDomain,
                Tx.ToDecoratedString(netManager, flags));
        }

        public override object DeepClone()
        {
            // The shallow copy shares the StreamToFeed reference with the original.
            return this.MemberwiseClone();
        }
    }
}
