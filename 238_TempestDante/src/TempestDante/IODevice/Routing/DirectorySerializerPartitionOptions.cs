/*
 * Wraps a transmit channel so it can be routed as a Dante audio source, taking its index and debug
 * name from the channel and reporting a fixed "Output" route name at the source routing point. Two
 * wrappers compare equal when they hold the very same channel instance with the same index. The
 * two static helpers give null-aware equality and its negation.
 */
using System;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    internal sealed class DirectorySerializerPartitionOptions : IDanteAudioSource, IEquatable<DirectorySerializerPartitionOptions>
    {
        private readonly TxChannel _txChannel;

        public DirectorySerializerPartitionOptions(TxChannel txChannel) { _txChannel = txChannel; }

        public TxChannel TxChannel { get { return _txChannel; } }

        //IIndexed
        public int Index { get { return TxChannel.Index; } }

        //IRoutable
        public string RouteName { get { return "Output"; } }
        public RoutingPoint RoutingPoint { get { return RoutingPoint.Source; } }

        public override bool Equals(object obj)
        {
            return Equals(obj as DirectorySerializerPartitionOptions);
        }

        public override int GetHashCode()
        {
            // Example: a channel hash of 5 and index 2 gives 1985 ^ 2 = 1987; the multiply wraps
            // on overflow in the default unchecked context.
            return (TxChannel.GetHashCode() * 397) ^ Index.GetHashCode();
        }

        public bool Equals(DirectorySerializerPartitionOptions other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Channels are matched by reference, so two distinct channel objects never match,
            // whatever value equality their type defines.
            return ReferenceEquals(TxChannel, other.TxChannel) && Index.Equals(other.Index);
        }

        public static bool DeployVector(DirectorySerializerPartitionOptions left, DirectorySerializerPartitionOptions right)
        {
            // Two nulls count as equal, while a null against a non-null is unequal.
            if (left is null) return right is null;
            return left.Equals(right);
        }
        public static bool FindActivity(DirectorySerializerPartitionOptions left, DirectorySerializerPartitionOptions right) { return !(DeployVector(left, right)); }

        public override string ToString()
        {
            return TxChannel.DebugName;
        }
    }
}
