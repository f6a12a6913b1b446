using System;
using SolteRen.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.IO;

namespace DraneNo.IODevice.Routing
{
    /// <summary>
    /// Adapter between Dante channels and the routing engine
    /// </summary>
    internal sealed class RxChannelDestination : IDanteAudioDest, IEquatable<RxChannelDestination>
    {
        private readonly RxChannel rxChannel;

        /// <summary>
        /// Constructor around a Dante RxChannel (an input channel for our purposes)
        /// </summary>
        /// <param name="channel">DANTE RxChannel</param>
        public RxChannelDestination(RxChannel channel)
        {
            // The channel must not be null: Index, GetHashCode and ToString all read through it,
            // and nothing here checks it.
            rxChannel = channel;
        }

        /// <summary>
        /// The Dante RxChannel
        /// </summary>
        public RxChannel RxChannel => rxChannel;

        /// <summary>
        /// Read from the channel on every call, so the wrapper keeps no index of its own.
        /// </summary>
        public int Index => RxChannel.Index;
        /// <summary>
        /// Every receive channel reports this same route name, so only Index tells them apart.
        /// </summary>
        public string RouteName => "Input";

        /// <summary>
        /// Receive channels are where routes end, hence Destination.
        /// </summary>
        public RoutingPoint RoutingPoint => RoutingPoint.Destination;

        /// <summary>
        /// Equals method
        /// </summary>
        /// <param name="obj"> Object to compare </param>
        /// <returns> True if the object is equal to this object </returns>
        public override bool Equals(object obj) => Equals(obj as RxChannelDestination);

        /// <summary>
        /// GetHashCode method
        /// </summary>
        /// <returns>Integer hash code for the object</returns>
        public override int GetHashCode() => RxChannel.GetHashCode() * 397 ^ ((IIndexed<int>)this).Index.GetHashCode();

        /// <summary>
        /// Typed equality check
        /// </summary>
        /// <param name="other">Object to compare</param>
        /// <returns>True if objects are equal; false otherwise</returns>
        public bool Equals(RxChannelDestination other)
        {
            // This calls the overloaded ==, whose reference check returns true for null against
            // null before Equals is reached, so it cannot recurse.
            if (other == null) return false;

            // We have a reference to the same object
            if (ReferenceEquals(this, other)) return true;

            // Test data reference and default equals member (not defined by operator)
            return RxChannel == other.RxChannel && ((IIndexed<int>) this).Index.Equals(((IIndexed<int>) other).Index);
        }

        public static bool operator ==(RxChannelDestination left, RxChannelDestination right)
        {
            // Same reference or both areNull
            if (ReferenceEquals(left, right)) return true;

            // Different references but one is null
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null)) return false;

            // If neither are null, use the Equals method (which calls the == operator again)
            return left.Equals(right);
        }

        /// <summary>
        /// C# requires != whenever == is overloaded; defining it as the negation keeps the two in
        /// agreement.
        /// </summary>
        public static bool operator !=(RxChannelDestination left, RxChannelDestination right) => !(left == right);

        /// <inheritdoc />
        public override string ToString() => RxChannel.DebugName;
    }
}
