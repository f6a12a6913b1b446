using System;
using SolteRen.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.IO;

namespace DraneNo.IODevice.Routing
{
    /// <summary>
    /// Adapter between DANTE channels and the routing engine
    /// </summary>
    internal sealed class TxChannelSource : IDanteAudioSource, IEquatable<TxChannelSource>
    {
        /// <summary>
        /// Constructor around a DANTE TxChannel
        /// </summary>
        /// <param name="channel">DANTE TxChannel</param>
        public TxChannelSource(TxChannel channel)
        {
            // The channel must not be null: Index, GetHashCode and ToString all read through it,
            // and nothing here checks it.
            txChannel = channel;
        }

        /// <summary>
        /// The Dante TxChannel
        /// </summary>
        public TxChannel TxChannel => txChannel;

        /// <summary>
        /// Read from the channel on every call, so the wrapper keeps no index of its own.
        /// </summary>
        public int Index => TxChannel.Index;
        /// <summary>
        /// Every transmit channel reports this same route name, so only Index tells them apart.
        /// </summary>
        public string RouteName => "Output";

        /// <summary>
        /// Transmit channels are where routes start, hence Source.
        /// </summary>
        public RoutingPoint RoutingPoint => RoutingPoint.Source;
        private readonly TxChannel txChannel;

        /// <summary>
        /// Equals method
        /// </summary>
        /// <param name="obj"> Object to compare </param>
        /// <returns> True if the object is equal to this object </returns>
        public override bool Equals(object obj) => Equals(obj as TxChannelSource);

        /// <summary>
        /// GetHashCode method
        /// </summary>
        /// <returns>Integer hash code for the object</returns>
        public override int GetHashCode() => TxChannel.GetHashCode() * 397 ^ ((IIndexed<int>)this).Index.GetHashCode();

        /// <summary>
        /// Typed equality check
        /// </summary>
        /// <param name="other">Object to compare</param>
        /// <returns>True if objects are equal; false otherwise</returns>
        public bool Equals(TxChannelSource other)
        {
            // The overloaded == returns true for null against null on its reference check, before
            // Equals is called again.
            if (other == null) return false;

            // We have a reference to the same object
            if (ReferenceEquals(this, other)) return true;

            // Test data reference and default equals member (not defined by operator)
            return TxChannel == other.TxChannel && ((IIndexed<int>) this).Index.Equals(((IIndexed<int>) other).Index);
        }

        public static bool operator ==(TxChannelSource left, TxChannelSource right)
        {
            // Same reference or both areNull
            if (ReferenceEquals(left, right)) return true;

            // Different references but one is null
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null)) return false;

            // If neither are null, use the Equals method (which calls the == operator again)
            return left.Equals(right);
        }

        /// <summary>
        /// Negating == keeps both operators in agreement, and C# requires the pair.
        /// </summary>
        public static bool operator !=(TxChannelSource left, TxChannelSource right) => !(left == right);

        /// <inheritdoc />
        public override string ToString() => TxChannel.DebugName;
    }
}
