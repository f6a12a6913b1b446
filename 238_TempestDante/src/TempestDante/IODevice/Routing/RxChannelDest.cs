/*
 * Wraps a transmit-side channel as a Dante audio destination with the channel's index and a fixed
 * route name and routing point; wrappers holding the same channel object and index compare and
 * hash as equal.
 */
using System;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
namespace PRIRORA.TempestDante.IODevice.Routing;
internal sealed class RxChannelDest(RxChannel channel) : IDanteAudioDest, IEquatable<RxChannelDest>
{
    private readonly RxChannel rxChannel = channel;

    public RxChannel RxChannel => rxChannel;

    public int Index => RxChannel.Index;

    public string RouteName => "Input";

    public RoutingPoint RoutingPoint => RoutingPoint.QUERY_TX;

    public override bool Equals(object obj)
    {
        return Equals(obj as RxChannelDest);
    }

    public override int GetHashCode()
    {
        // Wrappers that are equal share one channel object and index, so this yields the same hash
        // for them.
        return (RxChannel.GetHashCode() * 397) ^ Index.GetHashCode();
    }

    public bool Equals(RxChannelDest other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // Compares the channel by reference, not by value, so wrappers of two distinct channel
        // objects differ even if alike.
        return ReferenceEquals(RxChannel, other.RxChannel) && Index.Equals(other.Index);
    }

    public static bool operator ==(RxChannelDest left, RxChannelDest right)
    {
        // Two nulls are equal, and null never equals an instance.
        return left is null ? right is null : left.Equals(right);
    }

    public static bool operator !=(RxChannelDest left, RxChannelDest right)
    {
        return !(left == right);
    }

    public override string ToString()
    {
        return RxChannel.DebugName;
    }
}
