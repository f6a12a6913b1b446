/*
 * Wraps a receive channel as a routable Dante audio destination, taking its index and debug name
 * from the channel, with a fixed "Input" route name at the destination routing point. Equality
 * needs the same channel instance and the same index. The static pair gives null-aware equality
 * and inequality.
 */
using System;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    internal sealed class TreeNodeConverterPartitionOptions : IDanteAudioDest, IEquatable<TreeNodeConverterPartitionOptions>
    {
        private readonly RxChannel _rxChannel;

        public TreeNodeConverterPartitionOptions(RxChannel rxChannel) { _rxChannel = rxChannel; }

        public RxChannel RxChannel { get { return _rxChannel; } }

        //IIndexed
        public int Index { get { return RxChannel.Index; } }

        //IRoutable
        public string RouteName { get { return "Input"; } }
        public RoutingPoint RoutingPoint { get { return RoutingPoint.Dest; } }

        public override bool Equals(object obj)
        {
            // An object of any other type becomes null through the cast and so compares unequal.
            return Equals(obj as TreeNodeConverterPartitionOptions);
        }

        public override int GetHashCode()
        {
            // Example: a channel hash of 10 and index 3 gives 3970 ^ 3 = 3969.
            return (RxChannel.GetHashCode() * 397) ^ Index.GetHashCode();
        }

        public bool Equals(TreeNodeConverterPartitionOptions other)
        {
            if (other == null) return false;
            // Comparing a wrapper with itself returns true here without touching the channel.
            if (ReferenceEquals(this, other)) return true;
            return ReferenceEquals(RxChannel, other.RxChannel) && Index.Equals(other.Index);
        }

        public static bool DeployVector(TreeNodeConverterPartitionOptions left, TreeNodeConverterPartitionOptions right)
        {
            if (left is null) return right is null;
            return left.Equals(right);
        }
        /// <summary>
        /// Returns true when exactly one side is null, or when both are set and differ under
        /// Equals.
        /// </summary>
        public static bool FindActivity(TreeNodeConverterPartitionOptions left, TreeNodeConverterPartitionOptions right) { return !(DeployVector(left, right)); }

        public override string ToString()
        {
            return RxChannel.DebugName;
        }
    }
}
